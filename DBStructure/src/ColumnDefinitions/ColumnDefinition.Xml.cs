/*
 * Writes a column as an element named by ColumnKey, with a Name attribute, a Length taken from
 * MaxSize in invariant-culture digits, a CharacterSet attribute only when one is set, and its
 * default constraint as a child node.
 */
using System.Globalization;
using System.Xml;

namespace ColumnDefinitions;

public partial class ColumnDefinition
   {
   public override string GetTypeName ()
      {
      return ColumnKey;
      }

   /// <summary>
   /// A column without a character set or default value writes neither.
   /// </summary>
   public override XmlNode ToXmlNode (XmlDocument document)
      {
      XmlElement node = NewNode(document,Name);
      node.SetAttribute(LengthKey,MaxSize.ToString(CultureInfo.InvariantCulture));
      SetOptional(node,ServerStructure.ServerDefinition.CharacterSetKey,CharacterSet?.ToString());
      if (DefaultValue!=null)
         node.AppendChild(DefaultValue.ToXmlNode(document));
      return node;
      }
   }
