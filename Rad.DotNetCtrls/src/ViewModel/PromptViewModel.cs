/*
 * Holds the state behind one query prompt. PromptViewModel carries the prompt's raw string
 * settings and turns them into typed flags, limits and defaults, and PromptHeaderViewModel exposes
 * them to input controls. Assigning PromptHeaderViewModel.Prompt copies the prompt's type flags,
 * limits and default values into the header's own properties and then raises change notifications
 * for them, because most of those setters raise none. Input handlers call AllowDecimal and
 * UpdateNumericValue to vet numeric keystrokes, and Validate or UpdateDateValue to clamp dates.
 * Setting DateValue also refreshes the compact Date string, and GetPromptValue reads the active
 * type's value and packs it into a caret-separated query entry.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;
using Xceed.Wpf.Toolkit;

namespace Rad.DotNetCtrls.ViewModel
{
    /// <summary>
    /// Only IsFocused raises PropertyChanged from its setter. Every other change reaches bindings
    /// through the explicit RaisePropertyChanged calls in UpdatePrompts, UpdateNumericValue and
    /// UpdateDateValue, so a new setter needs its own notification if the view must see the change.
    /// </summary>
    public class PromptHeaderViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        /// <summary>
        /// Returns the prompt's own collection rather than a copy, so edits to
        /// PromptViewModel.ListValue show up in bindings. It is null until a prompt is assigned.
        /// </summary>
        public ObservableCollection<ListValueViewModel> PromptValues
        {
            get { return _prompt == null ? null : _prompt.ListValue; }
        }
        private ListValueViewModel _selectedPromptValue;
        public ListValueViewModel SelectedPromptValue
        {
            get { return _selectedPromptValue; }
            set
            {
                if (_selectedPromptValue != value)
                    _selectedPromptValue = value;
            }
        }
        public string Header
        {
            get { return _prompt == null ? string.Empty : _prompt.LABEL; }
        }
        /// <summary>
        /// A new brush is built on every read. Required prompts get the fixed RGB brush and all
        /// others get DarkGray. UpdatePrompts raises Background because the brush depends on the
        /// prompt's REQUIRED flag.
        /// </summary>
        public Brush Background {
            get { return _prompt != null && _prompt.IsRequired() ? new SolidColorBrush(Color.FromRgb(58, 182, 225)) : new SolidColorBrush(Colors.DarkGray) ;}
        }
        private PromptViewModel _prompt;
        public PromptViewModel Prompt
        {
            get { return _prompt; }
            set
            {
                if (_prompt != value)
                {
                    _prompt = value;
                    UpdatePrompts();
                }
            }
        }
        /// <summary>
        /// UpdatePrompts sets these four flags together from the single DATA_TYPE string, so at
        /// most one of them is true for a prompt. GetPromptValue and Validate check them in date,
        /// numeric, free-text order.
        /// </summary>
        public bool IsDate { get; set; }
        public bool IsList { get; set; }
        public bool IsNumeric { get; set; }
        public bool IsFreeText { get; set; }
        /// <summary>
        /// Compact MMddyyyy form of DateValue, written by UpdateDate. For date prompts
        /// GetPromptValue sends this string, not DateValue.
        /// </summary>
        public string Date { get; set; }
        private double _lowerLimit;
        public double LowerLimit
        {
            get { return _lowerLimit; }
            set
            {
                if (_lowerLimit != value)
                    _lowerLimit = value;
            }
        }
        /// <summary>
        /// Starts at int.MaxValue so no upper clamp applies before a prompt is assigned.
        /// UpdatePrompts replaces it with the prompt's own limit.
        /// </summary>
        private double _upperLimit=int.MaxValue;
        public double UpperLimit
        {
            get { return _upperLimit; }
            set
            {
                if (_upperLimit != value)
                    _upperLimit = value;
            }
        }
        private string _numericValue = "";
        public string NumericValue
        {
            get { return _numericValue; }
            set
            {
                if (_numericValue != value)
                    _numericValue = value;
            }
        }
        private string _freeTextValue = "";
        public string FreeTextValue
        {
            get { return _freeTextValue; }
            set
            {
                if (_freeTextValue != value)
                    _freeTextValue = value;
            }
        }
        private string _dateLowerLimit = string.Empty;
        public string DateLowerLimit
        {
            get { return _dateLowerLimit; }
            set
            {
                if (_dateLowerLimit != value)
                    _dateLowerLimit = value;
            }
        }
        private string _dateUpperLimit = string.Empty;
        public string DateUpperLimit
        {
            get { return _dateUpperLimit; }
            set
            {
                if (_dateUpperLimit != value)
                    _dateUpperLimit = value;
            }
        }
        /// <summary>
        /// Display form of the date, as the MM/dd/yyyy strings produced by PromptViewModel. Each
        /// change also rewrites Date through UpdateDate.
        /// </summary>
        private string _dateValue = string.Empty;
        public string DateValue
        {
            get { return _dateValue; }
            set
            {
                if (_dateValue != value)
                {
                    _dateValue = value;
                    UpdateDate();
                }
            }
        }
        private string _tooltip = string.Empty;
        public string ToolTip
        {
            get { return _tooltip; }
            set
            {
                if (_tooltip != value)
                    _tooltip = value;
            }
        }

        private bool _hasToolTip;
        public bool HasToolTip
        {
            get { return _hasToolTip; }
            set
            {
                if (_hasToolTip != value)
                    _hasToolTip = value;
            }
        }
        private bool _isFocused = true;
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
        public PromptHeaderViewModel()
        {

        }

        /// <summary>
        /// Takes the value of the active input type. For a list prompt it sends the selected item's
        /// Id, not its Value. With no prompt assigned, or if anything throws, it returns an empty
        /// QueryResultViewModel instead of null.
        /// </summary>
        public QueryResultViewModel GetPromptValue()
        {
            try
            {
                if (_prompt != null)
                {
                    string promptValue = string.Empty;
                    if (IsDate)
                        promptValue = Date;
                    else if (IsNumeric)
                        promptValue = NumericValue;
                    else if (IsFreeText)
                        promptValue = FreeTextValue;
                    else if (IsList && SelectedPromptValue != null)
                        promptValue = SelectedPromptValue.Id;
                    if (string.IsNullOrEmpty(promptValue) && !_prompt.IsRequired())
                        return null; // no prompt added if there is no value and prompt is not required
                    // Query has the form ID^value^ with an empty third field; for a prompt with ID
                    // P1 and numeric value 5 it is P1^5^. A required prompt with no value still
                    // gets an entry, with an empty value.
                    return new QueryResultViewModel() { Key = this, Query = string.Format("{0}^{1}^{2}", Prompt.ID, promptValue, string.Empty), PromptValue = promptValue };
                }
            }
            catch (Exception ex)
            {

            }
            return new QueryResultViewModel();
        }

        /// <summary>
        /// Previews the text the keystroke would produce by dropping the selected span from
        /// NumericValue and inserting the typed text at the caret. This assumes NumericValue
        /// mirrors the box's text, so the selection indexes fit it. Returns true only when the
        /// preview fell outside a limit and NumericValue was replaced by that limit.
        /// </summary>
        public bool UpdateNumericValue(System.Windows.Input.TextCompositionEventArgs args)
        {
            try
            {
                string str = args.Text;
                int pos = NumericValue.Length;
                if ((args.OriginalSource as WatermarkTextBox) != null)
                {
                    int selectionLength = (args.OriginalSource as WatermarkTextBox).SelectionLength;
                    int selectionStart = (args.OriginalSource as WatermarkTextBox).SelectionStart;
                    pos = selectionStart;
                    // NumericValue loses the selected text here even when no clamp follows.
                    NumericValue = NumericValue.Remove(selectionStart, selectionLength);
                }
                str = NumericValue.Insert(pos, str);
                double value = 0;
                bool valueChanged = false;
                // Text that does not parse, such as a lone minus sign, leaves value at 0, which is
                // then checked against the limits like any other number.
                double.TryParse(str, out value);
                if (value < LowerLimit)
                {
                    // The limit is written with two decimals in the current culture and replaces
                    // the typed text outright.
                    NumericValue = LowerLimit.ToString("F2");
                    valueChanged = true;
                }
                else if (value > UpperLimit)
                {
                    // Example: NumericValue 12 with the caret at the end and limits 0 to 100;
                    // typing 5 previews 125, so NumericValue becomes 100.00 and the method returns
                    // true.
                    NumericValue = UpperLimit.ToString("F2");
                    valueChanged = true;
                }
                if (valueChanged)
                    RaisePropertyChanged("NumericValue");
                return valueChanged;
            }
            catch (Exception ex)
            {

            }
            return false;
        }

        /// <summary>
        /// Refuses a decimal point when the box already holds one that the current selection would
        /// not replace, which keeps the text to a single point. Any exception also refuses it.
        /// Sources other than a WatermarkTextBox are always allowed.
        /// </summary>
        internal bool AllowDecimal(System.Windows.Input.TextCompositionEventArgs args)
        {
            bool allow = true;
            try
            {
                if ((args.OriginalSource as WatermarkTextBox) != null)
                {
                    string selectedText = (args.OriginalSource as WatermarkTextBox).SelectedText;
                    if ((args.OriginalSource as WatermarkTextBox).Text.Contains(".") && !selectedText.Contains("."))
                        allow = false;
                }
            }
            catch (Exception ex)
            {
                return false;
            }
            return allow;
        }

        /// <summary>
        /// An empty entry clears the field of the active type and leaves list prompts alone.
        /// Non-empty text is checked only for date prompts, where UpdateDateValue may clamp it;
        /// numeric and free-text values are not touched here.
        /// </summary>
        public void Validate(string text)
        {
            try
            {
                if (string.IsNullOrEmpty(text))
                {
                    if (IsDate)
                        Date = string.Empty;
                    else if (IsNumeric)
                        NumericValue = string.Empty;
                    else if (IsFreeText)
                        FreeTextValue = string.Empty;
                    return;
                }
                if (IsDate)
                {
                    UpdateDateValue(text);
                }
            }
            catch(Exception ex)
            {

            }
        }

        /// <summary>
        /// Parses the entry and both limits with one format list, where the first matching format
        /// wins. An ambiguous entry whose first two parts are both 12 or less is therefore read
        /// month first. A string that fails to parse keeps DateTime's default value. All three are
        /// written as dd-MM-yyyy and parsed back, so they compare as plain dates. A date outside a
        /// limit is replaced by that limit's string. Any exception resets DateValue to the prompt's
        /// default with AUTOFILL ignored, which is today for a date prompt. Returns true when
        /// DateValue was replaced.
        /// </summary>
        public bool UpdateDateValue(string dateTime)
        {
            var update = false;
            try
            {
                var format = "dd-MM-yyyy";
                var lower = DateLowerLimit;
                var upper = DateUpperLimit;
                DateTime dt = new DateTime();
                DateTime lt = new DateTime();
                DateTime up = new DateTime();
                var formats = new string[] { "MM/dd/yyyy",
                                      "M/dd/yyyy",
                                      "M/d/yyyy",
                                      "dd/MM/yyyy",
                                      "MM-dd-yyyy",
                                      "M-dd-yyyy",
                                      "M-d-yyyy",
                                      "dd-MM-yyyy" };
                DateTime.TryParseExact(dateTime, formats, null, System.Globalization.DateTimeStyles.None, out dt);
                DateTime.TryParseExact(lower, formats, null, System.Globalization.DateTimeStyles.None, out lt);
                DateTime.TryParseExact(upper, formats, null, System.Globalization.DateTimeStyles.None, out up);

                dateTime = dt.ToString(format);
                lower = lt.ToString(format);
                upper = up.ToString(format);


                if (DateTime.ParseExact(dateTime, format, null) < DateTime.ParseExact(lower, format, null))
                {
                    // Setting DateValue runs UpdateDate, so Date follows the clamped value. The
                    // change notification is raised once, in the finally block.
                    DateValue = _prompt.GetDateLowerLimit();
                    update = true;
                }
                else if (DateTime.ParseExact(dateTime, format, null) > DateTime.ParseExact(upper, format, null))
                {
                    DateValue = _prompt.GetDateUpperLimit();
                    update = true;
                }
            }
            catch (Exception)
            {
                DateValue = _prompt.GetDefaultDate(false);
                update = true;
            }
            finally
            {
                if (update)
                    RaisePropertyChanged("DateValue");
            }
            return update;
        }

        /// <summary>
        /// Only the first space-separated token is parsed, so a trailing time part is ignored. If
        /// no format matches, dateResult keeps DateTime's default and Date becomes that default in
        /// MMddyyyy form. Returns true unless an exception escapes.
        /// </summary>
        private bool UpdateDate()
        {
            try
            {
                if (!string.IsNullOrEmpty(_dateValue))
                {
                    DateTime dateResult = new DateTime();
                    var dates = _dateValue.Split(new char[] { ' ' });
                    // Unlike the list in UpdateDateValue, this one has no day-first formats, so a
                    // day-first entry with a day above 12 matches nothing here.
                    var formats = new string[] { "MM/dd/yyyy",
                                      "M/dd/yyyy",
                                      "M/d/yyyy",
                                      "MM-dd-yyyy",
                                      "M-dd-yyyy",
                                      "M-d-yyyy"
                                      };
                    DateTime.TryParseExact(dates[0], formats, null, System.Globalization.DateTimeStyles.None, out dateResult);
                    Date = dateResult.ToString("MMddyyyy");
                }
                return true;
            }
            catch (Exception ex)
            {

            }
            return false;
        }

        /// <summary>
        /// Copies everything the view needs from the newly assigned prompt, then raises
        /// PropertyChanged for each copied property in one batch, because the setters used above
        /// raise nothing themselves. If an exception stops the copy part-way, nothing is raised and
        /// the method returns false.
        /// </summary>
        private bool UpdatePrompts()
        {
            try
            {
                if (_prompt != null)
                {
                    IsList = _prompt.IsList();
                    IsNumeric = _prompt.IsNumeric();
                    IsFreeText = _prompt.IsFreeText();
                    IsDate = _prompt.IsDate();
                    LowerLimit = _prompt.GetLowerLimit();
                    UpperLimit = _prompt.GetUpperLimit();


                    NumericValue = _prompt.GetDefaultNumeric();
                    FreeTextValue = _prompt.GetDefaultFreeText();
                    ToolTip = _prompt.GetToolTip();
                    HasToolTip = !string.IsNullOrEmpty(ToolTip);
                    // HasListValues requires more than one item, so a list with a single value
                    // leaves the selection null.
                    if (_prompt.HasListValues())
                        _selectedPromptValue = _prompt.GetDefaultList();
                    else
                        _selectedPromptValue = null; // a previous prompt's selection is not kept
                    // Date limits and DateValue are assigned only for date prompts, so after a
                    // non-date prompt is assigned they still hold the previous prompt's values.
                    if (_prompt.IsDate())
                    {
                        DateLowerLimit = _prompt.GetDateLowerLimit();
                        DateUpperLimit = _prompt.GetDateUpperLimit();
                        DateValue = _prompt.GetDefaultDate();
                    }
                    RaisePropertyChanged("IsList");
                    RaisePropertyChanged("IsNumeric");
                    RaisePropertyChanged("IsFreeText");
                    RaisePropertyChanged("IsDate");
                    RaisePropertyChanged("LowerLimit");
                    RaisePropertyChanged("UpperLimit");
                    RaisePropertyChanged("NumericValue");                    
                    RaisePropertyChanged("DateLowerLimit");
                    RaisePropertyChanged("DateUpperLimit");
                    RaisePropertyChanged("DateValue");
                    RaisePropertyChanged("ToolTip");
                    RaisePropertyChanged("SelectedPromptValue");
                    RaisePropertyChanged("FreeTextValue");
                    RaisePropertyChanged("Background");
                }
                return true;
            }
            catch (Exception ex)
            {

            }
            return false;
        }

    }

    /// <summary>
    /// Id is what GetDefaultList matches against AUTOFILL and what GetPromptValue sends for a list
    /// prompt.
    /// </summary>
    public class ListValueViewModel : IListValue
    {
        public string Id { get; set; }
        public string Value { get; set; }

        public ListValueViewModel() { }
    }

    /// <summary>
    /// GetDefaultOp matches Id against AUTOFILL_OP.
    /// </summary>
    public class OpValueViewModel : IListValue
    {
        public string Id { get; set; }
        public string Value { get; set; }

        public OpValueViewModel() { }
    }


    /// <summary>
    /// Keeps every setting as a string; the methods below turn the strings into typed flags, limits
    /// and defaults. DATA_TYPE is compared case-sensitively with fixed upper-case names, and the
    /// numeric flags count as set only when they parse as the integer 1.
    /// </summary>
    public class PromptViewModel
    {
        // Main Prompt values
        public ObservableCollection<ListValueViewModel> ListValue { get; set; }
        public ObservableCollection<OpValueViewModel> OpValue { get; set; }
        public string ID { get; set; }

        public string LABEL { get; set; }

        public string DATA_TYPE { get; set; } //(only one type of prompt will be displayed at a time)

        public string REQUIRED { get; set; } //(flag to denote that prompt is required)

        public string LOWER_LIMIT { get; set; }

        public string UPPER_LIMIT { get; set; }

        public string COL_WIDTH_PCT { get; set; }

        public string HELP_TEXT { get; set; } //(comes up as the prompt tool tip)

        public string Prompts_List_Columns_Pct { get; set; }

        public string OPERATOR { get; set; } //(used only for combo prompt)

        public string ALLOW_MULTIPLE { get; set; } //(used only for combo prompt)

        public string AUTOFILL { get; set; }

        public string AUTOFILL_OP { get; set; }

        public string DISPLAYONLY { get; set; } //(read-only)

        public bool IsHeader { get; set; }

        public bool IsOptional { get; set; }

        public bool IsShow { get; set; }

        public bool IsDefault { get; set; }

        public PromptViewModel()
        {
            ListValue = new ObservableCollection<ListValueViewModel>();
            OpValue = new ObservableCollection<OpValueViewModel>();
        }

        #region IsType checks
        public bool IsList()
        {
            return (DATA_TYPE == "LIST");
        }

        public bool IsNumeric()
        {
            return (DATA_TYPE == "NUMERIC");
        }

        public bool IsFreeText()
        {
            return (DATA_TYPE == "FREE_TEXT");
        }

        public bool IsDate()
        {
            return (DATA_TYPE == "DATE");
        }

        /// <summary>
        /// The count must exceed one, so a collection with a single entry counts as having no
        /// values and GetDefaultOp returns null. HasListValues applies the same rule.
        /// </summary>
        public bool HasOpsValues()
        {
            if (OpValue != null && OpValue.Count > 1)
                return true;
            return false;
        }

        public bool HasListValues()
        {
            if (ListValue != null && ListValue.Count > 1)
                return true;
            return false;
        }
        #endregion

        /// <summary>
        /// Missing or non-integer text gives 0, so the default lower bound for numeric input is
        /// zero.
        /// </summary>
        public int GetLowerLimit()
        {
            int val = 0;
            int.TryParse(LOWER_LIMIT, out val);
            return val;
        }

        public int GetUpperLimit()
        {
            int val;
            // A missing or non-integer limit means no upper limit.
            return int.TryParse(UPPER_LIMIT, out val) ? val : int.MaxValue;
        }

        /// <summary>
        /// Returns empty text unless AUTOFILL is set. In that case AUTOFILL is parsed as a double
        /// in the current culture and written back with default formatting, so 5.50 becomes 5.5 and
        /// non-numeric text becomes 0.
        /// </summary>
        public string GetDefaultNumeric()
        {
            string value = string.Empty;
            if (IsNumeric())
            {
                double val = string.Compare(LABEL, "Age To", true) == 0 ? GetUpperLimit() : GetLowerLimit();
                if (!string.IsNullOrEmpty(AUTOFILL))
                {
                    double.TryParse(AUTOFILL, out val);
                    value = val.ToString("");
                }
                else
                    value = string.Empty;
            }
            return value;
        }

        /// <summary>
        /// Uses the operator whose Id equals AUTOFILL_OP, or the first operator if none matches.
        /// SingleOrDefault throws if two operators share that Id.
        /// </summary>
        public OpValueViewModel GetDefaultOp()
        {
            OpValueViewModel value = null;
            if (HasOpsValues())
            {
                value = OpValue.SingleOrDefault(item => item.Id == AUTOFILL_OP);
                if (value == null)
                    value = OpValue.FirstOrDefault();
            }
            return value;
        }

        /// <summary>
        /// Uses the entry whose Id equals AUTOFILL, or the first entry if none matches.
        /// SingleOrDefault throws if two entries share that Id.
        /// </summary>
        public ListValueViewModel GetDefaultList()
        {
            ListValueViewModel value = null;
            if (HasListValues())
            {
                value = ListValue.SingleOrDefault(item => item.Id == AUTOFILL);
                if (value == null)
                    value = ListValue.FirstOrDefault();
            }
            return value;
        }

        /// <summary>
        /// Returns an MM/dd/yyyy string, or empty text for non-date prompts. AUTOFILL is first read
        /// as yyyyMMdd; if that throws, it is reread as MMddyyyy. When the reread works, AUTOFILL
        /// itself is rewritten in yyyyMMdd form, so later calls succeed on the first attempt. Any
        /// further failure falls back to today. Passing false skips AUTOFILL and yields today.
        /// </summary>
        public string GetDefaultDate(bool useAutoFill = true)
        {
            var date = string.Empty;
            var currentDate = DateTime.Now.ToString("yyyyMMdd");
            if (IsDate())
            {
                try
                {
                    string value = currentDate;
                    if (!string.IsNullOrEmpty(AUTOFILL) & useAutoFill)
                        value = AUTOFILL;
                    date = GetDateString(value);
                }
                catch (Exception)
                {
                    try
                    {
                        string value = currentDate;
                        if (!string.IsNullOrEmpty(AUTOFILL)  & useAutoFill)
                        {
                            value = AUTOFILL;
                            // This branch is reached when the yyyyMMdd reading threw. An example
                            // is an eight-digit MMddyyyy value whose year starts with 19 or 20,
                            // because those two digits land in the month position.
                            int month = int.Parse(value.Substring(0, 2));
                            int day = int.Parse(value.Substring(2, 2));
                            int year = int.Parse(value.Substring(4, 4));
                            AUTOFILL = new DateTime(year, month, day).ToString("yyyyMMdd");
                            value = AUTOFILL;
                        }
                        date = GetDateString(value);
                    }
                    catch (Exception)
                    {
                        date = GetDateString(currentDate);
                    }
                    
                }

            }
            return date;
        }

        public string GetDefaultFreeText()
        {
            var text = string.Empty;
            if (IsFreeText())
            {
                text = string.IsNullOrEmpty(AUTOFILL) ? string.Empty : AUTOFILL;
            }
            return text;
        }

        public bool IsAutoFill()
        {
            return !string.IsNullOrEmpty(AUTOFILL);
        }

        /// <summary>
        /// Only text that parses to 1, such as 1 or 01, counts as true; empty text or any other
        /// number gives false. IsRequired and IsReadonly follow the same rule.
        /// </summary>
        public bool IsMultiple()
        {
            int value = 0;
            int.TryParse(ALLOW_MULTIPLE, out value);
            if (value != 1)
                return false;
            return true;
        }

        /// <summary>
        /// Drives the header's Background and decides whether GetPromptValue may drop a prompt that
        /// has no value.
        /// </summary>
        public bool IsRequired()
        {
            int value = 0;
            int.TryParse(REQUIRED, out value);
            if (value != 1)
                return false;
            return true;
        }
        public bool IsReadonly()
        {
            int value = 0;
            int.TryParse(DISPLAYONLY, out value);
            if (value != 1)
                return false;
            return true;
        }

        /// <summary>
        /// Expects LOWER_LIMIT as yyyyMMdd. An empty limit yields today, and malformed
        /// eight-character text throws from GetDateString to the caller.
        /// </summary>
        public string GetDateLowerLimit()
        {
            return GetDateString(LOWER_LIMIT);
        }

        public string GetDateUpperLimit()
        {
            return GetDateString(UPPER_LIMIT);
        }

        public string GetToolTip()
        {
            if (string.IsNullOrEmpty(HELP_TEXT))
                return string.Empty;
            return HELP_TEXT;
        }

        /// <summary>
        /// Afterwards the default getters return empty text, today's date, and the first operator
        /// or list entry, unless an entry's Id is itself empty and so matches.
        /// </summary>
        public void ResetAutoFill()
        {
            AUTOFILL = string.Empty;
            AUTOFILL_OP = string.Empty;
        }

        #region Private Methods

        /// <summary>
        /// Empty text or TODAY gives now. An eight-character value is read as yyyyMMdd and capped
        /// at now, so a future date is never returned. Text of any other length also gives now.
        /// Non-digit or out-of-range parts throw to the caller. In the MM/dd/yyyy output the slash
        /// becomes the current culture's date separator.
        /// </summary>
        private string GetDateString(string dateString)
        {
            var date = DateTime.Now;
            if (!string.IsNullOrEmpty(dateString))
            {
                if (dateString == "TODAY")
                    date = DateTime.Now;
                else if (dateString.Length == 8)
                {
                    var value = dateString;
                    int year = int.Parse(value.Substring(0, 4));
                    int month = int.Parse(value.Substring(4, 2));
                    int day = int.Parse(value.Substring(6, 2));
                    date = new DateTime(year, month, day);
                    if (date > DateTime.Now)
                        date = DateTime.Now;
                }
            }
            return date.ToString("MM/dd/yyyy"); ;
        }

        #endregion
    }
}
