/*
 * Holds one prompt answer. Key is either a PromptHeaderViewModel or a QueryCriteriaViewModel, and
 * the prompt that Validate checks is taken from it.
 */
using Rad.DotNetCtrls.Common.Database;
using System;

namespace Rad.DotNetCtrls.ViewModel {

  public class QueryResultViewModel {
    public string Query { get; set; }
    public Object Key { get; set; }
    public string PromptValue { get; set; }
    public string Description { get; set; }
    public bool Validate() {
      var retVal = true;
      Description = string.Empty;
      try {
        PromptViewModel prompt = null;
        // If Key is null or of any other type, prompt stays null and the result is valid.
        if (Key is PromptHeaderViewModel) {
          prompt = (Key as PromptHeaderViewModel).Prompt;
        } else if (Key is QueryCriteriaViewModel) {
          prompt = (Key as QueryCriteriaViewModel).SelectedCriteria;
        }
        if (prompt != null) {
          if (prompt.IsRequired()) {
            // Example: a required prompt labelled Date with an empty PromptValue gives false and
            // sets Description to "Date is required and can't be empty."
            retVal = !string.IsNullOrEmpty(PromptValue);
            if (!retVal) {
              Description = string.Format("{0} is required and can't be empty.", prompt.LABEL);
            }
          }
        }
        return retVal;
      } catch (Exception) {
        // If the check throws, the answer is treated as valid.
        retVal = true;
      }
      return retVal;
    }

    public bool Focus() {
      try {
        // Setting the flag to false and then true forces the IsFocused change callback to run
        // again, even when the flag was already true.
        if (Key is PromptHeaderViewModel) {
          (Key as PromptHeaderViewModel).IsFocused = false;
          (Key as PromptHeaderViewModel).IsFocused = true;
        } else if (Key is QueryCriteriaViewModel) {
          (Key as QueryCriteriaViewModel).IsFocused = false;
          (Key as QueryCriteriaViewModel).IsFocused = true;
        }
        return true;
      } catch (Exception) {
      }
      return false;
    }
  }
}
