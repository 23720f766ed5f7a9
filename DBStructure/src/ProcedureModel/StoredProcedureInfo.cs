/*
 * Holds a stored procedure's body text as a model object, with kind strings.
 */
using ModelBase;

namespace ProcedureModel;

public partial class StoredProcedureInfo : ModelObject
   {
   public const string TextKind = "Text";
   public const string StoredProcedureKind = "StoredProcedure";
   public string Body;
   }
