/*
 * Holds a check constraint's name and expression text, with the key strings that label them.
 */
using ModelBase;

namespace CheckConstraintModel;

public partial class CheckConstraint : ModelObject
   {
   public string Expression;
   public const string ValueKey = "Value";
   public const string CheckConstraintKey = "CheckConstraint";
   public string ConstraintName;
   }
