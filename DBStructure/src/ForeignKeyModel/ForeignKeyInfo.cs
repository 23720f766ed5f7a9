/*
 * Describes one foreign key link: the column and its table, the referenced column, both ordinals,
 * the constraint name, and key strings for cascade rules and attributes.
 */
using ModelBase;

namespace ForeignKeyModel;

public partial class ForeignKeyInfo : ModelObject
   {
   public int ColumnOrdinal;
   public int ReferenceOrdinal;
   public string ColumnName;
   public string TableName;
   public string ForeignKeyName;
   public string ReferencedColumn;
   /// <summary>
   /// Rule names for cascading deletes and updates.
   /// </summary>
   public const string CascadeDeleteRule = "CascadeDelete";
   public const string CascadeUpdateRule = "CascadeUpdate";
   /// <summary>
   /// Hides ModelObject.ColumnKey, same text.
   /// </summary>
   public new const string ColumnKey = "Column";
   public const string TableKey = "Table";
   public const string TableColumnKey = "TableColumn";
   public const string ForeignKeyKind = "ForeignKey";
   private bool isModified;
   }
