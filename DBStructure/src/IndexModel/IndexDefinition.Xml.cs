using System.Xml;
using SortingModel;

namespace IndexModel;

public partial class IndexDefinition
   {
   public override string GetTypeName ()
      {
      return IndexKey;
      }

   /// <summary>
   /// Indexed columns are written straight inside the index, included ones in their own group.
   /// The owning Table is not written, as the index is written inside it.
   /// </summary>
   public override XmlNode ToXmlNode (XmlDocument document)
      {
      XmlElement node = NewNode(document,Name);
      AppendList(document,node,null,IndexedColumns);
      AppendList(document,node,SortingInfo.IncludingColumnKey,IncludedColumns);
      return node;
      }
   }
