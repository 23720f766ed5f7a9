/*
 * Wraps a single column definition as a model object.
 */
using ModelBase;

namespace ObjectModel;

public partial class ColumnHolder : ModelObject
   {
   public ColumnDefinitions.ColumnDefinition Definition;
   }
