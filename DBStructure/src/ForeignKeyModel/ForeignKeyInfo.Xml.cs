using System.Xml;

namespace ForeignKeyModel;

public partial class ForeignKeyInfo
   {
   public override string GetTypeName ()
      {
      return ForeignKeyKind;
      }

   /// <summary>
   /// Column is the key's own column; Table and TableColumn name what it references.
   /// </summary>
   public override XmlNode ToXmlNode (XmlDocument document)
      {
      XmlElement node = NewNode(document,ForeignKeyName);
      SetOptional(node,ColumnKey,ColumnName);
      SetOptional(node,TableKey,TableName);
      SetOptional(node,TableColumnKey,ReferencedColumn);
      return node;
      }
   }
