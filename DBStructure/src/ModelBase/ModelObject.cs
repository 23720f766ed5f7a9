/*
 * Abstract base for the schema model classes here, holding a private name, a public label and the
 * key strings they share.
 */
using System;
using System.Xml;
using VCLib.Expressions.Enums;

namespace ModelBase;

public abstract partial class ModelObject 
   {
   public const string IndexKey = "Index";
   public const string NameKey = "Name";
   public const string ShortNameKey = "ShortName";
   public const string TypeKey = "Type";
   public const string ColumnKey = "Column";
   public const string DescriptionKey = "Description";
   public const string RequiredKey = "Required";
   private string name;
   public string Label;

   /// <summary>
   /// Every concrete subclass must implement both GetTypeName and ToXmlNode.
   /// </summary>
   public abstract string GetTypeName ();

   /// <summary>
   /// Nodes are built through the given document.
   /// </summary>
   public abstract XmlNode ToXmlNode (XmlDocument document);
   }
