/*
 * Drives a dynamic query form. It parses prompt definitions from XML into header prompts, fixed
 * criteria rows and optional criteria, then sends the user's values out through QueryEvent.
 * DisplayPrompts must run first, since it builds every collection the other methods read. Criteria
 * rows report back through registered messages to remove a value, add a default row or announce a
 * new selection, and the remove and select paths rerun UpdateSingleValueCriteria to hide optional
 * prompts that a single-value row has already chosen. Run and Clear collect values with
 * GetQueryParams, parse the host's reply with GetRPCQueryResponse and signal the host through
 * CloseEvent.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using NLog;
using Rad.DotNetCtrls.Message;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Xml.Linq;

namespace Rad.DotNetCtrls.ViewModel
{
    public class DynamicQueryViewModel : ViewModelBase
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Cache behind PromptHeaders2D; null means it is rebuilt from PromptHeaders on the next
        /// read.
        /// </summary>
        private PromptHeaderBaseViewModel[,] promptHeaderData;

        #region Request Running Query Event Handler
        /// <summary>
        /// Raised with CLOSE from the cancel command and with SUCCESS after a run whose reply has
        /// no errors; an exception from a handler is logged and swallowed in OnCancel.
        /// </summary>
        public delegate void CloseEventHandler(QUERY_REQID reqId);
        public event CloseEventHandler CloseEvent;
        #endregion
        #region Request GET/CLEAR Query Event Handler
        /// <summary>
        /// The host performs the transaction and hands back the raw reply through response; RUN and
        /// CLEAR pass an array of Query strings, GET passes null.
        /// </summary>
        public delegate void QueryEventHandler(QUERY_TXID txId, object input, out string response);
        public event QueryEventHandler QueryEvent;
        #endregion

        #region Binding Commands and Actions
        public RelayCommand RunCommand { get; private set; }
        public RelayCommand ClearCommand { get; private set; }
        public RelayCommand CancelCommand { get; private set; }
        #endregion

        #region Binding Properties
        /// <summary>
        /// Every parsed prompt: header prompts first, then list prompts, then optional ones, each
        /// group in document order.
        /// </summary>
        public ObservableCollection<PromptViewModel> Prompts { get; set; }
        /// <summary>
        /// Non-header, non-optional prompts; each one gets its own fixed criteria row in
        /// UpdateDefaultPrompts.
        /// </summary>
        public ObservableCollection<PromptViewModel> PromptLists { get; set; }
        /// <summary>
        /// Optional non-header prompts; after the first load the "(Add Criteria)" placeholder is
        /// its first entry.
        /// </summary>
        public ObservableCollection<PromptViewModel> PromptOptionals { get; set; }
        public ObservableCollection<PromptHeaderBaseViewModel> PromptHeaders { get; set; }
        public ObservableCollection<QueryCriteriaViewModel> QueryCriterias { get; set; }
        public QueryCriteriaViewModel SelectedQueryCriteria { get; set; }
        #endregion

        /// <summary>
        /// Lays PromptHeaders out as a single row for grid binding: with three headers it builds a
        /// 1x3 array holding them at [0,0], [0,1] and [0,2]. The array is built only when the cache
        /// is null, so headers added after a read do not appear until the cache is reset to null.
        /// </summary>
        public PromptHeaderBaseViewModel[,] PromptHeaders2D
        {
            get
            {
                if (PromptHeaders != null && promptHeaderData == null)
                {
                    int dataInc = 0;
                    promptHeaderData = new PromptHeaderBaseViewModel[ 1, PromptHeaders.Count ];

                    new List<PromptHeaderBaseViewModel>( PromptHeaders ).ForEach( item =>
                    {
                        promptHeaderData[ 0, dataInc++ ] = item;
                    } );
                }
                return promptHeaderData;
            }
            private set
            {
                promptHeaderData = value;
            }
        }

        /// <summary>
        /// Wires the three commands and registers this instance for messages from criteria rows;
        /// the handlers assume DisplayPrompts has already filled QueryCriterias and
        /// PromptOptionals.
        /// </summary>
        public DynamicQueryViewModel()
        {
            RunCommand = new RelayCommand(() =>
            {
                OnRunQuery();
            });
            ClearCommand = new RelayCommand( () =>
            {
                OnClearQuery();
            } );
            CancelCommand = new RelayCommand(() =>
            {
                OnCancel( QUERY_REQID.CLOSE );
            });

            #region Registration Of Criteria Action Evant
            // The row's value is reset, and visibility is then recomputed with no row excluded, so
            // every row is refreshed.
            RemoveCriteriaMessage.Register( this, action =>
            {
                OnRemoveCriteria( action );
            } );

            // Only whether some row already reports IsDefault decides the outcome; the boolean
            // payload does not change it.
            DefaultCriteriaMessage.Register( this, action =>
            {
                AddDefaultCriteria( action );
            } );

            SelectedCriteriaMessage.Register( this, action =>
            {
                OnSelectedCriteria( action );
            } );
            #endregion
        }

        #region Register Final Query Actions
        /// <summary>
        /// Does nothing when no host handles QueryEvent. The wait cursor is cleared in finally, so
        /// every path restores it, including the early return on a failed value.
        /// </summary>
        private void OnRunQuery()
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                if (QueryEvent != null )
                {
                    string rpcResponse = string.Empty;
                    List<QueryResultViewModel> queryParams = GetQueryParams();
                    // Stops at the first value that fails its own check: the error is logged and
                    // shown, focus moves to that value's editor, and no query is sent.
                    QueryResultViewModel qryResultItem = queryParams.FirstOrDefault( item => !item.Validate() );
                    if( qryResultItem != null )
                    {
                        _logger.Error( qryResultItem.Description );
                        MessageBox.Show( qryResultItem.Description, "Create/Edit Query", MessageBoxButton.OK, MessageBoxImage.Error );
                        qryResultItem.Focus();
                        return;
                    }
                    // Sends only the Query strings, in the order GetQueryParams produced them.
                    QueryEvent( QUERY_TXID.RUN, queryParams.Select( item => item.Query ).ToArray(), out rpcResponse );
                    // Empty text from the parser means success, which closes the form with
                    // SUCCESS; otherwise the form stays open and the errors are shown.
                    string errors = GetRPCQueryResponse( rpcResponse );
                    if( !string.IsNullOrEmpty( errors ) )
                    {
                        _logger.Error( "OnRunQuery parse the rpc response error: " + errors );
                        MessageBox.Show( errors, "Create/Edit Query", MessageBoxButton.OK, MessageBoxImage.Error );
                    }
                    else
                    {
                        OnCancel( QUERY_REQID.SUCCESS );
                    }
                }
            }
            catch (Exception exc)
            {
                // Any failure here, including one rethrown by GetQueryParams, is only logged, and
                // no message reaches the user.
                _logger.Error("OnRunQuery exception => " + exc.Message);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Collects header values first, then criteria rows, skipping rows marked IsDefault and any
        /// prompt that returns null. An exception is logged and thrown on, so the caller sends no
        /// query.
        /// </summary>
        private List<QueryResultViewModel> GetQueryParams()
        {
            try
            {
                List<QueryResultViewModel> queryParams = new List<QueryResultViewModel>();
                // A null PromptHeaders throws here, so DisplayPrompts must have run before a query
                // is built.
                new List<PromptHeaderBaseViewModel>(PromptHeaders).ForEach(item =>
                {
                    // Context is read without a check; UpdatePromptHeaders sets it on every header
                    // it adds.
                    QueryResultViewModel qryResult = item.Context.GetPromptValue();
                    if (qryResult != null)
                    {
                        queryParams.Add(qryResult);
                    }
                });

                new List<QueryCriteriaViewModel>(QueryCriterias).ForEach(item =>
                {
                    if (!item.IsDefault)
                    {
                        QueryResultViewModel qryResult = item.GetPromptValue();
                        if (qryResult != null)
                        {
                            queryParams.Add(qryResult);
                        }
                    }
                });
                return queryParams;
            }
            catch (Exception exc)
            {
                _logger.Error("GetQueryParams exception => " + exc.Message);
                throw;
            }
        }

        /// <summary>
        /// Returns empty text on success, otherwise the text to show. The reply is expected as a
        /// prefix, '^', then status '~' errors, with errors separated by ';'. Example: "x^1~Bad
        /// date; Missing name" gives "Bad date\nMissing name", and "x^0~" gives empty text. An
        /// empty reply, one lacking '^' or a '~' after it, or a failure status with no error text
        /// ("x^1~") gives the generic message, with the raw reply appended when it is not empty.
        /// </summary>
        private string GetRPCQueryResponse(string rpcResponse)
        {
            string errorMessage = "Invalid Create/Edit Query rpc response.";
            try
            {
                if (string.IsNullOrEmpty(rpcResponse))
                {
                    return errorMessage;
                }

                // Only the second '^' segment is read: "a^0~^b" still counts as success, because
                // later segments are ignored.
                string[] rpcUnits = rpcResponse.Split('^');
                if (rpcUnits.Length == 1)
                {
                    return string.Format("{0}\n{1}", errorMessage, rpcResponse);
                }

                // Status and errors come only from the first two '~' fields: "x^1~A~B" reports
                // just "A".
                string[] rpcValues = rpcUnits[1].Split('~');
                if (rpcValues.Length == 1)
                {
                    return string.Format("{0}\n{1}", errorMessage, rpcResponse);
                }

                // Any status other than exactly "0", such as "00" or " 0", is treated as a
                // failure.
                if (rpcValues[0] == "0") // successful
                {
                    return string.Empty;
                }

                string errors = string.Empty;
                // Each ';' part is trimmed and ended with a newline, so "A ; B" becomes "A\nB\n"
                // before the trim; an empty part such as in "A;;B" leaves a blank line between the
                // errors.
                new List<string>(rpcValues[1].Split(';')).ForEach(item =>
                {
                    errors += item.Trim();
                    errors += "\n";
                });
                // Removes the newline added after the last error. A failure without error text
                // gives the generic message with the raw reply.
                errors = errors.TrimEnd('\n');
                errorMessage = errors != string.Empty ? errors : string.Format("{0}\n{1}", errorMessage, rpcResponse);
            }
            catch (Exception exc)
            {
                // An exception leaves errorMessage holding the generic text without the raw reply,
                // so the caller still sees a failure.
                _logger.Error("GetRunQueryResponse exception => " + exc.Message);
            }
            return errorMessage;
        }
        /// <summary>
        /// Sends CLEAR with the current values. On success it asks the host for a fresh definition
        /// with GET and rebuilds the whole form from that reply through DisplayPrompts.
        /// </summary>
        private void OnClearQuery()
        {
            try
            {
                string rpcResponse = string.Empty;
                QueryEvent(QUERY_TXID.CLEAR, GetQueryParams().Select(item=>item.Query).ToArray(), out rpcResponse);
                string errors = GetRPCQueryResponse(rpcResponse);
                if( !string.IsNullOrEmpty( errors ) )
                {
                    _logger.Error( "OnClearQuery parse the rpc response error: " + errors );
                    MessageBox.Show( errors, "Create/Edit Query", MessageBoxButton.OK, MessageBoxImage.Error );
                }
                else
                {
                    rpcResponse = string.Empty;
                    // An empty GET reply makes DisplayPrompts fall back to reading its fixed local
                    // file.
                    QueryEvent( QUERY_TXID.GET, null, out rpcResponse );
                    DisplayPrompts( rpcResponse );
                }
            }
            catch( Exception exc )
            {
                _logger.Error( "OnClearQuery exception => " + exc.Message );
            }
        }
        private void OnCancel(QUERY_REQID reqId)
        {
            try
            {
                if (CloseEvent != null )
                {
                    CloseEvent( reqId );
                }
            }
            catch (Exception exc)
            {
                _logger.Error("OnCancel exception => " + exc.Message);
            }
        }
        #endregion

        #region Add New Or Remove Criteria Actions
        /// <summary>
        /// The row stays in QueryCriterias and only its value is reset; passing null excludes no
        /// row from the visibility refresh.
        /// </summary>
        private void OnRemoveCriteria(QueryCriteriaViewModel criteria)
        {
            try
            {
                criteria.ResetPromptValue();
                UpdateSingleValueCriteria(null, false);
            }
            catch (Exception exc)
            {
                _logger.Error("OnRemoveCriteria exception => " + exc.Message);
            }
        }

        /// <summary>
        /// A new row over PromptOptionals is appended only when rows already exist and none of them
        /// reports IsDefault, so repeated calls never stack default rows. With QueryCriterias
        /// empty, nothing is added.
        /// </summary>
        private void AddDefaultCriteria(bool data)
        {
            try
            {
                // Add New Default Criteria - Observable Collection
                if (QueryCriterias.Count > 0)
                {
                    if (!new List<QueryCriteriaViewModel>(QueryCriterias).Exists(item => item.IsDefault))
                    {
                        QueryCriterias.Add(new QueryCriteriaViewModel(PromptOptionals));
                    }
                }
            }
            catch (Exception exc)
            {
                _logger.Error("AddDefaultCriteria exception => " + exc.Message);
            }
        }
        #endregion

        #region Display Prompt Queries, Criteria Values
        /// <summary>
        /// Rebuilds the form from a prompt definition XML document. It returns true on success and
        /// false when parsing or building fails. With empty input it reads a fixed local file
        /// instead, and returns false if that file does not exist. PROMPTS_HEADER, PROMPTS_LIST and
        /// PROMPTS_LIST_OPTIONAL elements are found at any depth, and each of their child nodes
        /// becomes one prompt.
        /// </summary>
        public bool DisplayPrompts( string prompts = "" )
        {
            try
            {
                IEnumerable<XElement> xelements;
                if( string.IsNullOrEmpty( prompts ) )
                {
                    string sampleFile = @"D:\VELVOVO\SVN\Imaging\Main\Rad\DotNetCtrls\Dynamic Query.xml";
                    if( !System.IO.File.Exists( sampleFile ) )
                    {
                        _logger.Error( "File is not existes => " + sampleFile );
                        return false;
                    }
                    prompts = System.IO.File.ReadAllText( @"D:\VELVOVO\SVN\Imaging\Main\Rad\DotNetCtrls\Dynamic Query.xml" );
                }
                if( _logger.IsDebugEnabled )
                {
                    _logger.Debug( "*********************** Prompts ***********************" );
                    _logger.Debug( prompts );
                    _logger.Debug( "*********************** Prompts ***********************" );
                }
                Mouse.OverrideCursor = Cursors.Wait;
                // Parsed before any collection is replaced, so malformed XML keeps the rows shown.
                XDocument xdoc = XDocument.Parse( prompts );
                // Collections are replaced with new instances rather than cleared, and the header
                // cache is dropped so that PromptHeaders2D rebuilds from the new headers.
                QueryCriterias = new ObservableCollection<QueryCriteriaViewModel>();
                Prompts = new ObservableCollection<PromptViewModel>();
                PromptOptionals = new ObservableCollection<PromptViewModel>();
                PromptHeaders = new ObservableCollection<PromptHeaderBaseViewModel>();
                PromptLists = new ObservableCollection<PromptViewModel>();
                PromptHeaders2D = null;

                // Exactly one PROMPTS_HEADER element is accepted; with none or several, no header
                // prompts are created.
                xelements = xdoc.Descendants( "PROMPTS_HEADER" );
                if( xelements != null && xelements.Count() == 1 )
                {
                    // Every child node becomes a prompt, not only elements; a text or comment node
                    // yields a prompt with empty fields, because the attribute readers fall back
                    // to their defaults.
                    IEnumerable<XNode> nodes = xelements.Nodes();
                    if( nodes != null && nodes.Count() > 0 )
                    {
                        nodes.ToList().ForEach( item =>
                        {
                            Prompts.Add( CreatePrompt( item, isHeader: true, isOptional: false ) );
                        } );
                    }
                }
                // Any number of PROMPTS_LIST elements contribute, and their children are taken in
                // document order.
                xelements = xdoc.Descendants( "PROMPTS_LIST" );
                if( xelements != null && xelements.Count() > 0 )
                {
                    IEnumerable<XNode> nodes = xelements.Nodes();
                    if( nodes != null && nodes.Count() > 0 )
                    {
                        nodes.ToList().ForEach( item =>
                        {
                            Prompts.Add( CreatePrompt( item, isHeader: false, isOptional: false ) );
                        } );
                    }
                }
                xelements = xdoc.Descendants( "PROMPTS_LIST_OPTIONAL" );
                if( xelements != null && xelements.Count() > 0 )
                {
                    IEnumerable<XNode> nodes = xelements.Nodes();
                    if( nodes != null && nodes.Count() > 0 )
                    {
                        nodes.ToList().ForEach( item =>
                        {
                            Prompts.Add( CreatePrompt( item, isHeader: false, isOptional: true ) );
                        } );
                    }
                }
                // Splits the list by the flags CreatePrompt set; header prompts stay only in
                // Prompts and feed PromptHeaders.
                if( Prompts.Count > 0 )
                {
                    PromptOptionals = new ObservableCollection<PromptViewModel>( Prompts
                        .Where( item => item.IsOptional && !item.IsHeader ).ToList() );
                    PromptLists = new ObservableCollection<PromptViewModel>( Prompts
                        .Where( item => !item.IsOptional && !item.IsHeader ).ToList() );

                    // Headers are built before the default rows; the first-load flag adds
                    // auto-fill rows and the "(Add Criteria)" placeholder.
                    UpdatePromptHeaders();
                    UpdateDefaultPrompts( isAddCriteriaPrompt: true ); // for the first time
                }
                // Returns true even when no prompt was found, leaving every collection empty.
                return true;
            }
            catch( Exception exc )
            {
                _logger.Error( "DisplayPrompts exception => " + exc.Message );
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
            return false;
        }
        /// <summary>
        /// Reads the attribute named by expression directly, with no query evaluation. A missing or
        /// empty attribute, or a node that is not an element, gives defaultValue: for an element
        /// whose LABEL attribute is empty, with a default of "x", the result is "x".
        /// </summary>
        public string XPathGetText(XNode element, string expression, string defaultValue = "")
        {
            try
            {
                XAttribute attr = ( element as XElement ).Attribute(expression);
                string value = attr == null ? "" : attr.Value;
                if (string.IsNullOrEmpty(value))
                {
                    value = defaultValue;
                }
                return value;
            }
            catch (Exception ) { }
            return defaultValue;
        }
        /// <summary>
        /// A DATA_TYPE of LIST builds ListValueViewModel entries; failing that, an OPERATOR of
        /// OPLIST builds OpValueViewModel entries. In both cases there is one entry per child node,
        /// holding its ID attribute and inner text, and both comparisons are case-sensitive. Any
        /// other pairing, or a failure while reading, gives an empty collection, so the shown
        /// callers never receive null.
        /// </summary>
        public ObservableCollection<IListValue> XPathGetList(XNode element, string dataType, string operatorType)
        {
            try
            {
                if (dataType.CompareTo("LIST") == 0)
                {
                    ObservableCollection<IListValue> values = new ObservableCollection<IListValue>();

                    IEnumerable<XNode> nodes = (element as XElement).Nodes();
                    if (nodes != null && nodes.Count() > 0)
                    {
                        nodes.ToList().ForEach(item =>
                        {
                            ListValueViewModel listValue = new ListValueViewModel()
                            {
                                Id = XPathGetText(item, "ID", ""),
                                Value = ( item as XElement ).Value
                            };
                            values.Add(listValue);
                        } );
                    }
                    return values;
                }
                else if( operatorType.CompareTo( "OPLIST" ) == 0 )
                {
                    ObservableCollection<IListValue> values = new ObservableCollection<IListValue>();

                    IEnumerable<XNode> nodes = (element as XElement).Nodes();
                    if (nodes != null && nodes.Count() > 0)
                    {
                        nodes.ToList().ForEach(item =>
                        {
                            OpValueViewModel opValue = new OpValueViewModel()
                            {
                                Id = XPathGetText(item, "ID", ""),
                                Value = (item as XElement).Value
                            };
                            values.Add(opValue);
                        });
                    }
                    return values;
                }
            }
            catch (Exception ) { }
            return new ObservableCollection<IListValue>();
        }
        /// <summary>
        /// Maps one definition node's attributes onto a PromptViewModel, keeping every attribute as
        /// raw text. Choices go to ListValue or OpValue depending on which kind XPathGetList
        /// produced; the other stays null, and both stay null when there are no choices. Header
        /// prompts start hidden, all others shown. A failure is logged and null is returned.
        /// </summary>
        private PromptViewModel CreatePrompt(XNode element, bool isHeader, bool isOptional)
        {
            try
            {
                ObservableCollection<IListValue> values = XPathGetList(element, XPathGetText(element, "DATA_TYPE", ""), XPathGetText(element, "OPERATOR", ""));
                ObservableCollection<ListValueViewModel> listValues = null;
                ObservableCollection<OpValueViewModel> opValues = null;
                if (values != null && values.Count > 0)
                {
                    // XPathGetList fills a collection with one kind only, so finding a single
                    // entry of a type decides the cast.
                    if (values.ToList().Exists(item => item is ListValueViewModel))
                    {
                        listValues = new ObservableCollection<ListValueViewModel>( values.Cast<ListValueViewModel>().ToList());
                    }
                    else if (values.ToList().Exists(item => item is OpValueViewModel))
                    {
                        opValues = new ObservableCollection<OpValueViewModel>(values.Cast<OpValueViewModel>().ToList());
                    }
                }
                return new PromptViewModel()
                {
                    ID = XPathGetText(element, "ID", ""),
                    LABEL = XPathGetText(element, "LABEL", ""),
                    DATA_TYPE = XPathGetText(element, "DATA_TYPE", ""),
                    REQUIRED = XPathGetText(element, "REQUIRED", ""),
                    LOWER_LIMIT = XPathGetText(element, "LOWER_LIMIT", ""),
                    UPPER_LIMIT = XPathGetText(element, "UPPER_LIMIT", ""),
                    COL_WIDTH_PCT = XPathGetText(element, "COL_WIDTH_PCT", ""),
                    HELP_TEXT = XPathGetText(element, "HELP_TEXT", ""),
                    OPERATOR = XPathGetText(element, "OPERATOR", ""),
                    ALLOW_MULTIPLE = XPathGetText(element, "ALLOW_MULTIPLE", ""),
                    AUTOFILL = XPathGetText(element, "AUTOFILL", ""),
                    AUTOFILL_OP = XPathGetText(element, "AUTOFILL_OP", ""),
                    DISPLAYONLY = XPathGetText(element, "DISPLAYONLY", ""),
                    ListValue = listValues,
                    OpValue = opValues,
                    IsHeader = isHeader,
                    IsOptional = isOptional,
                    IsShow = !isHeader
                };
            }
            catch (Exception exc)
            {
                _logger.Error("CreatePrompt exception => " + exc.Message);
            }

            return null;
        }
        /// <summary>
        /// Adds one fixed row per list prompt. On first load it also adds a row for each optional
        /// prompt whose IsAutoFill holds, then inserts the "(Add Criteria)" placeholder and appends
        /// the default row. Returns false and adds nothing when there are no list prompts, so
        /// optional prompts on their own produce no rows.
        /// </summary>
        private bool UpdateDefaultPrompts(bool isAddCriteriaPrompt = false)
        {
            try
            {
                if (PromptLists.Count > 0)
                {
                    PromptLists.ToList().Where(item => !item.IsOptional && !item.IsHeader).ToList()
                        .ForEach(item =>
                    {
                        QueryCriterias.Add(new QueryCriteriaViewModel(item));
                    });

                    if (isAddCriteriaPrompt)
                    {
                        List<PromptViewModel> prompts = PromptOptionals.Where(item => item.IsOptional && !item.IsHeader && item.IsAutoFill()).ToList();
                        if (prompts != null && prompts.Count > 0)
                        {
                            prompts.ForEach(item =>
                            {
                                QueryCriterias.Add(new QueryCriteriaViewModel(PromptOptionals, item));
                            });
                        }

                        // Inserted after the auto-fill rows are built, at index 0 so that it is
                        // the first entry of PromptOptionals.
                        PromptOptionals.Insert(0, new PromptViewModel()
                        {
                            IsDefault = true,
                            LABEL = "(Add Criteria)",
                            IsOptional = true,
                            IsShow = true,
                            ALLOW_MULTIPLE = "1"
                        });
                    }

                    // Rows already exist at this point, so only the IsDefault check decides
                    // whether a default row is appended.
                    AddDefaultCriteria(true);
                    // QueryCriterias is a new instance from DisplayPrompts, so the binding is told
                    // to pick it up.
                    RaisePropertyChanged("QueryCriterias");
                    return true;
                }
            }
            catch (Exception exc)
            {
                _logger.Error("UpdateDefaultPrompts exception => " + exc.Message);
            }
            return false;
        }
        #endregion

        #region Prompt Queries, Criteria Values -> Update Multiple and Single Values
        /// <summary>
        /// The row that changed is excluded, so its own option list is left as it is.
        /// </summary>
        private void OnSelectedCriteria(QueryCriteriaViewModel criteria)
        {
            UpdateSingleValueCriteria(criteria, false);
        }
        /// <summary>
        /// Hides each optional prompt already chosen by a single-value row, so that it cannot be
        /// picked twice. The auto-fill pass, which the view runs once on load, refreshes only
        /// multiple-value rows. Otherwise every row except criteria is refreshed. Returns false
        /// only when an exception is logged.
        /// </summary>
        public bool UpdateSingleValueCriteria(QueryCriteriaViewModel criteria, bool isAutoFill)
        {
            try
            {
                IEnumerable<QueryCriteriaViewModel> singleCriterias = QueryCriterias
                    .Where( item => !item.IsMultiple && item.SelectedCriteria.IsOptional );
                List<PromptViewModel> prompts = null;
                if (singleCriterias != null)
                {
                    // Prompts are later matched by reference: a prompt is hidden only if it is the
                    // same instance that a single-value row selected.
                    prompts = singleCriterias.Select(sc => sc.SelectedCriteria).ToList();
                }

                if (isAutoFill)
                {
                    // Returns true without refreshing anything when no single-value optional row
                    // exists.
                    if (prompts != null && prompts.Count > 0)
                    {
                        QueryCriterias.Where(item => item.IsMultiple && item.SelectedCriteria.IsOptional).ToList()
                            .ForEach(multiple =>
                            {
                                multiple.AllCriterias.ToList().ForEach(p =>
                                {
                                    bool isShow = true;
                                    if (prompts != null && prompts.Exists(prompt => prompt == p) && p.IsOptional)
                                    {
                                        isShow = false;
                                    }
                                    p.IsShow = isShow;
                                });
                                multiple.UpdateCriteria();
                            });
                    }
                    return true;
                }
                
                QueryCriterias.ToList().ForEach(item =>
                {
                    if (item != criteria)
                    {
                        item.AllCriterias.ToList().ForEach(p =>
                        {
                            bool isShow = true;
                            if (prompts != null && prompts.Exists(prompt => prompt == p) && p.IsOptional)
                            {
                                isShow = false;
                            }
                            p.IsShow = isShow;
                        });

                        // A single-value row keeps its own choice visible, even though that choice
                        // is among the prompts just hidden.
                        if (!item.IsMultiple && !item.SelectedCriteria.IsShow)
                        {
                            item.SelectedCriteria.IsShow = true;
                        }
                        item.UpdateCriteria();
                    }
                });
                return true;
            }
            catch (Exception exc)
            {
                _logger.Error("UpdateSingleValueCriteria exception => " + exc.Message);
            }
            return false;
        }
        #endregion

        #region Update Prompt Header Values
        /// <summary>
        /// Wraps each header prompt, in Prompts order, in a PromptHeaderBaseViewModel around a new
        /// PromptHeaderViewModel and appends it to PromptHeaders. Both header properties are then
        /// announced, so bindings reread them.
        /// </summary>
        private bool UpdatePromptHeaders()
        {
            try
            {
                ObservableCollection<PromptViewModel> prompts = new ObservableCollection<PromptViewModel>(
                    Prompts.Where(item => item.IsHeader).ToList());
                if (prompts != null)
                {
                    prompts.ToList().ForEach(item =>
                    {
                        PromptHeaders.Add(new PromptHeaderBaseViewModel()
                        {
                            Context = new PromptHeaderViewModel()
                            {
                                Prompt = item
                            }
                        });
                    });
                    // The cache must still be null at this point, which DisplayPrompts ensures;
                    // otherwise the grid keeps its old array.
                    RaisePropertyChanged("PromptHeaders2D");
                    RaisePropertyChanged("PromptHeaders");
                }
                return true;
            }
            catch (Exception exc)
            {
                _logger.Error("UpdatePromptHeaders exception => " + exc.Message);
            }

            return false;
        }
        #endregion
    }
}
