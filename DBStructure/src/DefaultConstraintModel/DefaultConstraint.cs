/*
 * Declares the default constraint's expression together with the key strings that its XML form
 * uses for the value and the type name.
 */
using ModelBase;

namespace DefaultConstraintModel;

public partial class DefaultConstraint : ModelObject
   {
   /// <summary>
   /// Hides ModelObject.ColumnKey, same text.
   /// </summary>
   public new const string ColumnKey = "Column";
   public const string ValueKey = "Value";
   public const string DefaultConstraintKey = "DefaultConstraint";
   public string DefaultExpression;
   }
