/*
 * Describes sorting on a column, with direction strings ASC and DESC and attribute key strings.
 */
using ModelBase;

namespace SortingModel;

public partial class SortingInfo : ModelObject
   {
   public string SortColumnName;
   public const string AscendingKey = "ASC";
   public const string DescendingKey = "DESC";
   public const string SortingKey = "Sorting";
   public const string OrderKey = "Order";
   /// <summary>
   /// Hides ModelObject.ColumnKey, same text.
   /// </summary>
   public new const string ColumnKey = "Column";
   public const string IncludingColumnKey = "IncludingColumn";
   }
