using ModelBase;

namespace DefaultConstraintModel;

public partial class DefaultConstraint : ModelObject
   {
   /// <summary>
   /// Suffixed so it does not hide ModelObject.ColumnKey, same text.
   /// </summary>
   public const string ColumnKey4 = "Column";
   public const string ValueKey = "Value";
   public const string DefaultConstraintKey = "DefaultConstraint";
   public string DefaultExpression;
   }
