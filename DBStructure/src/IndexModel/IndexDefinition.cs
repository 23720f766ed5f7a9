/*
 * Describes an index and its owning table: indexed and included columns, fill factor, page and row
 * counts, priority, and key strings for index options.
 */
using System.Collections;
using VCLib.Expressions.Enums;
using ModelBase;
using TableModel;

namespace IndexModel;

public partial class IndexDefinition : ModelObject
   {
   public int FillFactor;
   /// <summary>
   /// Untyped ArrayList, so element types are not checked when items are added.
   /// </summary>
   public ArrayList IndexedColumns;
   public ArrayList IncludedColumns;
   public const string ClusteredKey = "Clustered";
   public const string UniqueKey = "Unique";
   public const string ConcurrentlyKey = "Concurrently";
   /// <summary>
   /// Hides ModelObject.IndexKey, same text.
   /// </summary>
   public new const string IndexKey = "Index";
   public int PageCount;
   public int RowCount;
   public int Priority;
   public TableDefinition Table;
   }
