/*
 * Holds a view's body text as a model object, with key strings.
 */
using ModelBase;

namespace ViewModel;

public partial class ViewDefinition : ModelObject
   {
   public const string TextKey = "Text";
   public const string ViewKey = "View";
   public string ViewBody;
   }
