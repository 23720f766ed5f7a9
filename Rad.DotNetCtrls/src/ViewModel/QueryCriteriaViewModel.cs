/*
 * Holds one row of query criteria: a set of prompts with one selected, plus the input state that
 * row needs. Choosing a prompt through SelectedCriteria runs UpdateSelectedPrompts. That copies
 * the prompt's input kind, limits, defaults and tooltip into flat properties, and for a
 * non-default prompt it may send SelectedCriteriaMessage and DefaultCriteriaMessage. The
 * constructors fill the prompt collection through AddCriteria, which also picks an initial
 * selection; DisplayDefaultCriteria then moves the selection to a prompt flagged IsDefault.
 * GetPromptValue turns the current input into a caret-separated query, UpdateNumericValue clamps
 * typed digits to the limits, and RemoveCommand sends RemoveCriteriaMessage.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Rad.DotNetCtrls.Message;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows;
using Xceed.Wpf.Toolkit;

namespace Rad.DotNetCtrls.ViewModel
{
    /// <summary>
    /// Most setters here raise no change notification of their own; the methods that change them
    /// raise the property names explicitly afterwards.
    /// </summary>
    public class QueryCriteriaViewModel : ViewModelBase
    {
        /// <summary>
        /// Starts at int.MaxValue, so numeric input has no upper bound until a prompt supplies one.
        /// </summary>
        private int _upperLimit = int.MaxValue;
        private string _numericValue = "";
        private string _freeTextValue = "";
        private string _tooltip = string.Empty;
        private bool _isFocused = true;

        /// <summary>
        /// Backing store for every prompt, hidden ones included; stays null if a constructor gets a
        /// null or empty list.
        /// </summary>
        private ObservableCollection<PromptViewModel> _criterias;
        private PromptViewModel _selectedCriteria;
        private ListValueViewModel _selectedPromptValue;
        private OpValueViewModel _selectedPromptOp;
        private int _lowerLimit;
        private bool _hasToolTip;

        public RelayCommand RemoveCommand { get; private set; }

        public ObservableCollection<PromptViewModel> Criterias
        {
            // Builds a new filtered collection on each read, so items added to the returned
            // collection never reach _criterias, and bindings see IsShow changes only after
            // UpdateCriteria raises "Criterias".
            get
            {
                // only show visible prompts
                if (_criterias != null)
                    return new ObservableCollection<PromptViewModel>(_criterias.Where(item => item.IsShow == true).ToList());
                return _criterias;
            }
        }

        /// <summary>
        /// Unlike Criterias, returns the backing collection itself, with hidden prompts.
        /// </summary>
        public ObservableCollection<PromptViewModel> AllCriterias
        {
            get { return _criterias; }
        }

        public PromptViewModel SelectedCriteria
        {
            get
            {
                return _selectedCriteria;
            }
            set
            {
                // PromptOps and PromptValues are raised before UpdateSelectedPrompts so bound
                // lists show the new prompt's items. "SelectedCriteria" itself is not raised here;
                // DisplayDefaultCriteria raises it. Assigning the current value does nothing and
                // sends no messages.
                if (_selectedCriteria != value)
                {
                    _selectedCriteria = value;
                    RaisePropertyChanged("PromptOps");
                    RaisePropertyChanged("PromptValues");
                    UpdateSelectedPrompts();
                }
            }
        }
        
        public ObservableCollection<ListValueViewModel> PromptValues
        {
            get
            {
                // Null when nothing is selected, which callers such as ResetPromptValue and
                // UpdateSelectedPrompts check for.
                return _selectedCriteria != null ? _selectedCriteria.ListValue : null;
            }
        }

        public ListValueViewModel SelectedPromptValue
        {
            get
            {
                return _selectedPromptValue;
            }
            set
            {
                // Raises nothing; callers raise "SelectedPromptValue" after setting it.
                if (_selectedPromptValue != value)
                {
                    _selectedPromptValue = value;
                }
            }
        }

        public ObservableCollection<OpValueViewModel> PromptOps
        {
            get
            {
                return _selectedCriteria != null ? _selectedCriteria.OpValue : null;
            }
        }

        public OpValueViewModel SelectedPromptOp
        {
            get
            {
                return _selectedPromptOp;
            }
            set
            {
                if (_selectedPromptOp != value)
                {
                    _selectedPromptOp = value;
                }
            }
        }

        /// <summary>
        /// Resets the input control of the current kind. Because allowAutofill is false, autofill
        /// stays empty: free text and numeric values become empty strings, and a list selects its
        /// first item, or null for an empty list.
        /// </summary>
        public void ResetPromptValue()
        {
            string autofill = string.Empty;
            bool allowAutofill = false; // This flag indicates whether we want autofill feature or not.
            if (SelectedCriteria != null && (allowAutofill == true))
            {
                // enable autofill for default search 
                autofill = SelectedCriteria.AUTOFILL;
            }
            // Only one branch runs, checked in the order free text, numeric, list; a prompt with
            // none of these flags is left unchanged.
            if (IsFreeText == true)
            {
                FreeTextValue = autofill;
                RaisePropertyChanged("FreeTextValue");
            }
            else if (IsNumeric == true)
            {
                NumericValue = autofill;
                RaisePropertyChanged("NumericValue");
            }
            else if (IsList && PromptValues != null)
            {
                // A match is made on the item's Value, while GetPromptValue reads the item's Id.
                if (!string.IsNullOrEmpty(autofill))
                    SelectedPromptValue = PromptValues.Where(item => item.Value.Equals(autofill)).FirstOrDefault();
                else
                    SelectedPromptValue = PromptValues.FirstOrDefault();
                RaisePropertyChanged("SelectedPromptValue");
            }
        }

        /// <summary>
        /// These flags are plain auto-properties written by UpdateSelectedPrompts, which raises
        /// their notifications itself. IsMultiple and IsDefault are set there but not raised.
        /// </summary>
        public bool HasListValues { get; set; }

        public bool HasOpsValues { get; set; }

        public bool IsList { get; set; }

        public bool IsNumeric { get; set; }

        public bool IsFreeText { get; set; }

        public bool IsMandatory { get; set; }

        public bool IsDefault { get; set; }

        public bool IsMultiple { get; set; }

        /// <summary>
        /// When false, the next selection of a non-default prompt sends no messages and flips this
        /// back to true. AddCriteria sets it false whenever a default prompt is passed in.
        /// </summary>
        public bool NotifyToParent { get; set; }
        
        public bool HasMultipleCriteria
        {
            get
            {
                // Counts every prompt, hidden ones too; true only for two or more.
                if(_criterias != null)
                {
                    if (_criterias.Count > 1)
                        return true;
                    else
                        return false;
                }
                else
                {
                    return false;
                }
            }
        }

        public int LowerLimit
        {
            get
            {
                return _lowerLimit;
            }
            set
            {
                // Not raised here; UpdateSelectedPrompts raises "LowerLimit" after setting it.
                if (_lowerLimit != value)
                {
                    _lowerLimit = value;
                }
            }
        }

        public int UpperLimit
        {
            get
            {
                return _upperLimit;
            }
            set
            {
                if (_upperLimit != value)
                {
                    _upperLimit = value;
                }
            }
        }

        /// <summary>
        /// Kept as a string so an empty field is possible; UpdateNumericValue parses it.
        /// </summary>
        public string NumericValue
        {
            get
            {
                return _numericValue;
            }
            set
            {
                if (_numericValue != value)
                {
                    _numericValue = value;
                }
            }
        }

        public string FreeTextValue
        {
            get
            {
                return _freeTextValue;
            }
            set
            {
                if (_freeTextValue != value)
                {
                    _freeTextValue = value;
                }
            }
        }

        public string ToolTip
        {
            get
            {
                return _tooltip;
            }
            set
            {
                if (_tooltip != value)
                {
                    _tooltip = value;
                }
            }
        }

        public bool HasToolTip
        {
            get
            {
                return _hasToolTip;
            }
            set
            {
                if (_hasToolTip != value)
                {
                    _hasToolTip = value;
                }
            }
        }

        /// <summary>
        /// The only setter in this class that raises its own change notification.
        /// </summary>
        public bool IsFocused
        {
            get
            {
                return _isFocused;
            }
            set
            {
                if (_isFocused != value)
                {
                    _isFocused = value;
                    RaisePropertyChanged("IsFocused");
                }
            }
        }

        /// <summary>
        /// Has three results: null when the value is empty and the prompt is not required; a filled
        /// result whose Key is this view model; and an empty QueryResultViewModel when nothing is
        /// selected or an exception is caught.
        /// </summary>
        public QueryResultViewModel GetPromptValue()
        {
            try
            {
                string promptVal = string.Empty;

                if (_selectedCriteria != null)
                {
                    // Get prompt value per criteria
                    promptVal = string.Empty;
                    string op = string.Empty;

                    // Get prompt value
                    if (IsNumeric)
                    {
                        // The value source follows the flags in the order numeric, free text,
                        // list, which differs from the order in ResetPromptValue.
                        promptVal = NumericValue;
                    }
                    else if (IsFreeText)
                    {
                        promptVal = FreeTextValue;
                    }
                    else if (IsList)
                    {
                        if (SelectedPromptValue != null)
                        {
                            // A list with no selected item leaves promptVal empty, so the result
                            // depends on IsRequired.
                            promptVal = SelectedPromptValue.Id;
                        }
                    }

                    // Validate - Empty prompt
                    if (string.IsNullOrEmpty(promptVal) && _selectedCriteria.IsRequired() == false)
                        return null;

                    //Get operation
                    if (HasOpsValues && SelectedPromptOp != null)
                    {
                        // The operator is added only when the prompt has operators; otherwise op
                        // is empty and the query ends in "^".
                        op = SelectedPromptOp.Id;
                    }

                    // Fields are joined with "^". For example, ID "7", value "42" and no operator
                    // give "7^42^".
                    return new QueryResultViewModel
                    {
                        Key = this,
                        Query = string.Format("{0}^{1}^{2}", _selectedCriteria.ID, promptVal, op),
                        PromptValue = promptVal
                    };
                }
            }
            catch (Exception)
            {
            }
            // Reached when no criteria is selected or when an exception was swallowed above.
            return new QueryResultViewModel();
        }

        /// <summary>
        /// The prompt is passed as both item and default, so it is added and selected with
        /// NotifyToParent false, and its first selection sends no messages.
        /// </summary>
        public QueryCriteriaViewModel(PromptViewModel prompt)
        {
            // Each constructor creates RemoveCommand first; AddCriteria also creates it when it is
            // still null.
            RemoveCommand = new RelayCommand(() => OnRemove());

            AddCriteria(prompt, prompt);
        }
    
        /// <summary>
        /// With no default prompt, the first AddCriteria call selects the first item with
        /// NotifyToParent true, so messages can be sent at once. DisplayDefaultCriteria then
        /// switches to an IsDefault item if one exists.
        /// </summary>
        public QueryCriteriaViewModel(ObservableCollection<PromptViewModel> prompts)
        {
            RemoveCommand = new RelayCommand(() => OnRemove());

            if (prompts != null && prompts.Count > 0)
            {
                // Iterates over a ToList snapshot of the caller's collection.
                prompts.ToList().ForEach((item) =>
                {
                    AddCriteria(item);
                });

                DisplayDefaultCriteria();
            }
        }

        /// <summary>
        /// Each item is added with prompt as the default. An item whose LABEL matches prompt's
        /// LABEL is replaced by prompt itself, and prompt stays selected without messages until
        /// DisplayDefaultCriteria runs.
        /// </summary>
        public QueryCriteriaViewModel(ObservableCollection<PromptViewModel> prompts, PromptViewModel prompt)
        {
            RemoveCommand = new RelayCommand(() => OnRemove());

            if (prompts != null && prompts.Count > 0)
            {
                prompts.ToList().ForEach((item) =>
                {
                    AddCriteria(item, prompt);
                });

                DisplayDefaultCriteria();
            }
        }

        /// <summary>
        /// Call this after changing IsShow on a prompt so bindings rebuild the filtered Criterias
        /// view.
        /// </summary>
        public void UpdateCriteria()
        {
            RaisePropertyChanged("Criterias");
        }

        /// <summary>
        /// Prevent input number out of range.
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public bool UpdateNumericValue(TextCompositionEventArgs args)
        {
            // Simulates the edit before it is applied: the selected text is removed, the typed
            // text is inserted at the caret, and the result is parsed. For example, with limits
            // 0..100, "5" plus typed "00" gives 500, so NumericValue becomes "100" and the method
            // returns true. Otherwise it returns false, and any exception also gives false.
            try
            {
                string text = args.Text;
                double value = 0;
                // Insertion falls back to the end of the value when the source is not a
                // WatermarkTextBox.
                int insertPos = NumericValue.Length;
                bool adjusted = false;

                if ((args.OriginalSource as WatermarkTextBox) != null)
                {
                    int length = (args.OriginalSource as WatermarkTextBox).SelectionLength;
                    int offset = (args.OriginalSource as WatermarkTextBox).SelectionStart;
                    insertPos = offset;

                    // Removing the selection changes NumericValue itself, even when no clamping
                    // follows, and raises nothing.
                    NumericValue = NumericValue.Remove(offset, length);
                }

                text = NumericValue.Insert(insertPos, text);

                // The parse result is ignored, so unparseable text counts as 0. It is clamped only
                // when LowerLimit is above 0; for example, "-" with LowerLimit 5 gives "5".
                double.TryParse(text, out value);

                // Adjust value to boundary
                if(value < LowerLimit)
                {
                    NumericValue = LowerLimit.ToString();
                    adjusted = true;
                }
                else if(value > UpperLimit)
                {
                    NumericValue = UpperLimit.ToString();
                    adjusted = true;
                }

                // A notification is raised only when the value was clamped.
                if (adjusted)
                    RaisePropertyChanged("NumericValue");

                return adjusted;
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Prevent input empty string.
        /// </summary>
        /// <param name="text"></param>
        public void Validate(string text)
        {
            // Only empty input changes anything, and the field is cleared without a notification.
            try
            {
                if (string.IsNullOrEmpty(text))
                {
                    if(IsNumeric)
                        NumericValue = string.Empty;
                    else if (IsFreeText)
                        FreeTextValue = string.Empty;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Adds a prompt unless one with the same LABEL is already present, in which case the first
        /// prompt is kept. The selection logic below still runs in either case. Returns false if an
        /// exception was caught.
        /// </summary>
        private bool AddCriteria(PromptViewModel prompt, PromptViewModel defaultPrompt = null)
        {
            try
            {
                if (RemoveCommand == null)
                    RemoveCommand = new RelayCommand(() => OnRemove());

                if (_criterias == null)
                    _criterias = new ObservableCollection<PromptViewModel>();

                if (_criterias.ToList().FirstOrDefault(item => item.LABEL == prompt.LABEL) == null)
                {
                    // replace default prompt if labels are similar
                    if (defaultPrompt != null && prompt.LABEL == defaultPrompt.LABEL)
                    {
                        // Clearing the selection makes the block below see null and reassign the
                        // default, which reruns UpdateSelectedPrompts for the swapped-in prompt.
                        SelectedCriteria = null;
                        prompt = defaultPrompt;
                    }

                    _criterias.Add(prompt);
                }

                if (SelectedCriteria == null)
                {
                    // When a default is given, its selection is silent; without one, selecting the
                    // first item notifies the parent.
                    NotifyToParent = defaultPrompt == null ? true : false;

                    // The first prompt added becomes the selection when no default was given.
                    if (defaultPrompt == null)
                        defaultPrompt = _criterias[0];

                    SelectedCriteria = defaultPrompt;
                }

                UpdateCriteria();

                return true;
            }
            catch (Exception)
            {
            }

            return false;
        }

        private bool DisplayDefaultCriteria()
        {
            try
            {
                // SingleOrDefault throws if more than one prompt is flagged IsDefault; the
                // exception is caught, the method returns false and the selection stays unchanged.
                PromptViewModel defaultCriteria = _criterias.SingleOrDefault(item => item.IsDefault);
                if (defaultCriteria != null)
                {
                    // "SelectedCriteria" is raised explicitly because its setter does not raise
                    // it.
                    SelectedCriteria = defaultCriteria;

                    // Raise event
                    RaisePropertyChanged("SelectedCriteria");
                }

                return true;
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Reads the new prompt's default list item and operator first, then recomputes every input
        /// flag. A prompt with IsDefault set is forced to list-only with no operators, not
        /// mandatory, limits 0..int.MaxValue and a numeric value of "0".
        /// </summary>
        private bool UpdateSelectedPrompts()
        {
            try
            {
                if (PromptValues != null && PromptValues.Count > 0 && _selectedCriteria != null)
                {
                    // PromptValues already reflects the new prompt here, because _selectedCriteria
                    // was assigned before this call.
                    SelectedPromptValue = _selectedCriteria.GetDefaultList();
                    RaisePropertyChanged("SelectedPromptValue");
                }

                if (PromptOps != null && PromptOps.Count > 0 && _selectedCriteria != null)
                {
                    SelectedPromptOp = _selectedCriteria.GetDefaultOp();
                    RaisePropertyChanged("SelectedPromptOp");
                }

                if (_selectedCriteria != null)
                {
                    IsList = _selectedCriteria.IsDefault ? true : _selectedCriteria.IsList();
                    IsNumeric = _selectedCriteria.IsDefault ? false : _selectedCriteria.IsNumeric();
                    IsFreeText = _selectedCriteria.IsDefault ? false : _selectedCriteria.IsFreeText();
                    HasOpsValues = _selectedCriteria.IsDefault ? false : _selectedCriteria.HasOpsValues();
                    HasListValues = _selectedCriteria.IsDefault ? false : _selectedCriteria.HasListValues();
                    IsMandatory = _selectedCriteria.IsDefault ? false : true;
                    LowerLimit = _selectedCriteria.IsDefault ? 0 : _selectedCriteria.GetLowerLimit();
                    UpperLimit = _selectedCriteria.IsDefault ? int.MaxValue : _selectedCriteria.GetUpperLimit();
                    NumericValue = _selectedCriteria.IsDefault ? "0" : _selectedCriteria.GetDefaultNumeric();
                    FreeTextValue = _selectedCriteria.IsDefault ? string.Empty : _selectedCriteria.GetDefaultFreeText();
                    ToolTip = _selectedCriteria.IsDefault ? string.Empty : _selectedCriteria.GetToolTip();
                    // True for any non-empty tooltip; a default prompt always gets an empty
                    // tooltip, so this is false for it.
                    HasToolTip = string.IsNullOrEmpty(ToolTip) == false;

                    IsDefault = _selectedCriteria.IsDefault;
                    IsMultiple = _selectedCriteria.IsMultiple();

                    RaisePropertyChanged("IsList");
                    RaisePropertyChanged("IsNumeric");
                    RaisePropertyChanged("IsFreeText");
                    RaisePropertyChanged("HasOpsValues");
                    RaisePropertyChanged("HasListValues");
                    RaisePropertyChanged("IsMandatory");
                    RaisePropertyChanged("LowerLimit");
                    RaisePropertyChanged("UpperLimit");
                    RaisePropertyChanged("NumericValue");
                    RaisePropertyChanged("ToolTip");
                    RaisePropertyChanged("HasToolTip");
                    RaisePropertyChanged("FreeTextValue");

                    // Default prompts never send messages. For others, a suppressed notification
                    // only lasts one selection, because NotifyToParent is set back to true.
                    if (_selectedCriteria.IsDefault == false)
                    {
                        if (NotifyToParent == true)
                        {
                            DefaultCriteriaMessage.Send(true);
                            SelectedCriteriaMessage.Send(this);
                        }
                        else
                        {
                            NotifyToParent = true;
                        }
                    }
                }

                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        private void OnRemove()
        {
            // Only announces the request; whoever receives RemoveCriteriaMessage does the removal.
            RemoveCriteriaMessage.Send(this);
        }
    }
}
