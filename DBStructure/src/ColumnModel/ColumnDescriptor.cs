/*
 * Records a column's position and data type name as a model object, with option key strings.
 */
using ColumnDefinitions;
using ModelBase;

namespace ColumnModel;

public partial class ColumnDescriptor : ModelObject
   {
   public int Position;
   public string DataType;
   public const string AllowNullsOption = "AllowNulls";
   public const string BaseTypeName = "BaseType";
   }
