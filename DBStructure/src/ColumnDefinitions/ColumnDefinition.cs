using System;
using System.Collections.Generic;
using VCLib.Expressions.Enums;
using ModelBase;
using DefaultConstraintModel;

namespace ColumnDefinitions;

public partial class ColumnDefinition : ModelObject
   {
   public Dictionary<string, string> ExtendedProperties;
   public int MaxSize;
   /// <summary>
   /// Suffixed so it does not hide ModelObject.IndexKey, which holds the same text.
   /// </summary>
   public const string IndexKey3 = "Index";
   public const string IsNullableKey = "IsNullable";
   public const string LengthKey = "Length";
   public const string PrecisionKey = "Precision";
   public const string ScaleKey = "Scale";
   public const string TypeKey2 = "Type";
   public const string IdentityKey = "Identity";
   public const string ColumnKey5 = "Column";
   public const string CommentKey = "Comment";
   public DefaultConstraint DefaultValue;
   private bool isIdentity;
   /// <summary>
   /// Nullable, so a column can carry no character set at all.
   /// </summary>
   public CharacterSet? CharacterSet;
   private bool isModified;
   }
