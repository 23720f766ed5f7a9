/*
 * Describes one column as model data: its maximum size, default constraint, optional character set
 * and extended properties, private identity and modification flags, and the key strings used to
 * label these attributes.
 */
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
   /// Hides ModelObject.IndexKey, which holds the same text, as TypeKey and ColumnKey do below.
   /// </summary>
   public new const string IndexKey = "Index";
   public const string IsNullableKey = "IsNullable";
   public const string LengthKey = "Length";
   public const string PrecisionKey = "Precision";
   public const string ScaleKey = "Scale";
   public new const string TypeKey = "Type";
   public const string IdentityKey = "Identity";
   public new const string ColumnKey = "Column";
   public const string CommentKey = "Comment";
   public DefaultConstraint DefaultValue;
   private bool isIdentity;
   /// <summary>
   /// Nullable, so null stands for a column with no character set given.
   /// </summary>
   public CharacterSet? CharacterSet;
   private bool isModified;
   }
