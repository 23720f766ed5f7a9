/*
 * Serializes a table as an element named by Name whose children keep a fixed order: columns, then
 * the primary key, then indexes, foreign keys, check, default and unique constraints. Each list
 * goes into its own group through AppendList.
 */
using System.Xml;

namespace TableModel;

public partial class TableDefinition
   {
   public override string GetTypeName ()
      {
      return TableKey;
      }

   /// <summary>
   /// Writes the primary key and each list that is set, in its group.
   /// </summary>
   public override XmlNode ToXmlNode (XmlDocument document)
      {
      XmlElement node = NewNode(document,Name);
      AppendList(document,node,ColumnsKey,ColumnList);
      // The primary key is optional and becomes a direct child of the table element, not part of a
      // group.
      if (PrimaryKey!=null)
         node.AppendChild(PrimaryKey.ToXmlNode(document));
      AppendList(document,node,IndexesKey,IndexList);
      AppendList(document,node,ForeignKeysKey,ForeignKeyList);
      AppendList(document,node,CheckConstraintsKey,CheckConstraintList);
      AppendList(document,node,DefaultConstraintsKey,DefaultConstraintList);
      AppendList(document,node,UniqueConstraintsKey,UniqueConstraintList);
      return node;
      }
   }
