using System.Globalization;
using System.Xml;

namespace ColumnModel;

public partial class ColumnDescriptor
   {
   /// <summary>
   /// A named type: its position and the base type it stands for.
   /// </summary>
   public override string GetTypeName ()
      {
      return TypeKey;
      }

   public override XmlNode ToXmlNode (XmlDocument document)
      {
      XmlElement node = NewNode(document,Name);
      node.SetAttribute(IndexKey,Position.ToString(CultureInfo.InvariantCulture));
      SetOptional(node,BaseTypeName,DataType);
      return node;
      }
   }
