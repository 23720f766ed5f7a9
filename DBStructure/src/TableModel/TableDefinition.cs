/*
 * Describes one table: its columns, primary key, index, foreign key, check, default and unique
 * constraint lists, triggers, referenced and referencing tables, and the key strings naming each
 * collection.
 */
using System.Collections;
using ModelBase;
using PrimaryKeyModel;

namespace TableModel;

public partial class TableDefinition : ModelObject
   {
   /// <summary>
   /// Every list here is an untyped ArrayList, so element types are not checked when items are
   /// added.
   /// </summary>
   public ArrayList CheckConstraintList;
   public ArrayList ColumnList;
   public ArrayList DefaultConstraintList;
   private ArrayList dependencyList;
   public ArrayList IndexList;
   public ArrayList ForeignKeyList;
   public ArrayList UniqueConstraintList;
   public ArrayList ReferencedTables;
   public ArrayList ReferencingTables;
   public PrimaryKeyInfo PrimaryKey;
   public const string CheckConstraintsKey = "CheckConstraints";
   public const string ColumnsKey = "Columns";
   public const string DefaultConstraintsKey = "DefaultConstraints";
   public const string ForeignKeysKey = "ForeignKeys";
   public const string IndexesKey = "Indexes";
   public const string TableKey = "Table";
   public const string UniqueConstraintsKey = "UniqueConstraints";
   public ArrayList Triggers;
   private string schemaName;
   private string ownerName;
   }
