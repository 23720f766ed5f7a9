/*
 * Holds a unique constraint's name, column list and enforcement flag, with its key string.
 */
using System.Collections;
using ModelBase;

namespace UniqueConstraintModel;

public partial class UniqueConstraint : ModelObject
   {
   public const string UniqueConstraintKey = "UniqueConstraint";
   public ArrayList ColumnList;
   public string ConstraintName;
   public bool IsEnforced;
   }
