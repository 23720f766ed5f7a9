using System.Xml;

namespace PrimaryKeyModel;

public partial class PrimaryKeyInfo
   {
   public override string GetTypeName ()
      {
      return PrimaryKeyKind;
      }

   /// <summary>
   /// The key's columns are written straight inside it.
   /// </summary>
   public override XmlNode ToXmlNode (XmlDocument document)
      {
      XmlElement node = NewNode(document,Name);
      AppendList(document,node,null,KeyColumns);
      return node;
      }
   }
