using System.Xml;

namespace SortingModel;

public partial class SortingInfo
   {
   /// <summary>
   /// Chooses which of the two sort order values is written out.
   /// </summary>
   public bool Descending;

   public override string GetTypeName ()
      {
      return SortingKey;
      }

   public override XmlNode ToXmlNode (XmlDocument document)
      {
      XmlElement node = NewNode(document,Name);
      SetOptional(node,ColumnKey,SortColumnName);
      node.SetAttribute(OrderKey,Descending ? DescendingKey : AscendingKey);
      return node;
      }
   }
