/*
 * Holds a function's body text as a model object, with its key strings.
 */
using ModelBase;

namespace FunctionModel;

public partial class FunctionDefinition : ModelObject
   {
   public const string TextKey = "Text";
   public const string FunctionKey = "Function";
   public string Body;
   }
