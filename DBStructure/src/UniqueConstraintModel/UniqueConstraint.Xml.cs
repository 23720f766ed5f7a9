using System.Xml;

namespace UniqueConstraintModel;

public partial class UniqueConstraint
   {
   public override string GetTypeName ()
      {
      return UniqueConstraintKey;
      }

   /// <summary>
   /// The constraint's columns are written straight inside it.
   /// </summary>
   public override XmlNode ToXmlNode (XmlDocument document)
      {
      XmlElement node = NewNode(document,ConstraintName);
      AppendList(document,node,null,ColumnList);
      return node;
      }
   }
