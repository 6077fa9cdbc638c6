/*
 * Runs the teach-pendant "modify position" dialog flow: it asks the user through GTPUMessageBox
 * boxes, then rewrites a robot position in a RAPID program through a Module, TargetData, Task or
 * Rapid call. A caller picks one entry point: ShowMe, ModPosWithOutConfirm, ModPosOnSymbolUrl or
 * ModPosOnTargetString. Each entry point either shows a box whose reply handler carries on the
 * work or calls one of the private _modPos... workers directly. The workers catch controller error
 * codes and turn them into follow-up boxes, some of which retry with external axes not used or in
 * query mode. The outcome is kept in DialogResult, CheckMark and ModPosErrorCode, and the Closed
 * event is raised when a flow ends. The position, the symbol URL and the scope from
 * ActiveRapidScope must be set before the entry point that reads them.
 */
using System;
using System.Text;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Tps;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Resources;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    /// <summary>
    /// ModifyPosition Controller
    /// </summary>
    public class TpsCtrlModPos : TpsControl
    {
        #region Declarations
        /*
         * Privates
         */
        private Control _parent;
        /// <summary>
        /// Handle of the open confirmation box, filled through the out parameter of the button-text
        /// overload of GTPUMessageBox.Show. CloseDialog uses it, and each confirm handler sets it
        /// back to null once the box is answered. Error and info boxes never fill it.
        /// </summary>
        private Control _msgBoxCtrl;
        /// <summary>
        /// Built in _Init; every text and image the user sees is looked up through it by key.
        /// </summary>
        private TpsResourceManager _tpsRM;
        /// <summary>
        /// Only the string constructor sets this, before _Init runs, so _Init can pick the URL
        /// reply handler when it is non-empty.
        /// </summary>
        private string _symbolURL = string.Empty;
        /// <summary>
        /// Text range of the position to modify. ShowMe and ModPosWithOutConfirm read its
        /// ModuleInfo first thing, and the replace-text worker passes it to SetText, so it must be
        /// set by a constructor or ModifiablePosistions before those calls.
        /// </summary>
        private TextPos _modifiablepos;
        /// <summary>
        /// Set only by ActiveRapidScope. _modPosByUrl builds its Task from it, and _modPosAll puts
        /// its Name into error text.
        /// </summary>
        private TaskInfo _taskinfo;
        /// <summary>
        /// Set only by ActiveRapidScope; _modPosByReplaceText opens its Module from this, not from
        /// the module of _modifiablepos.
        /// </summary>
        private ModuleInfo _moduleinfo;
        private RoutineInfo _routineinfo;            
        /// <summary>
        /// Filled by ModPossible in ShowMe or ModPosWithOutConfirm; _modPos always works on element
        /// 0, which those callers only reach when the count is exactly 1.
        /// </summary>
        private TargetCollection _modPossibleObjects;
        /// <summary>
        /// Reply handler for the single-position confirm box, chosen once in _Init: the URL handler
        /// when a symbol URL was given, otherwise _onModifyPos.
        /// </summary>
        private MessageBoxEventHandler _onModifyPosHandler;
        /// <summary>
        /// Handler for boxes that end a flow; it only raises Closed.
        /// </summary>
        private MessageBoxEventHandler _onClosingThisHandler;
        /// <summary>
        /// Index 0 is the confirm label and index 1 the cancel label. Handlers compare e.ButtonText
        /// with index 0, so any other reply counts as a decline.
        /// </summary>
        private string[] _btnTexts = new string[2];
        /// <summary>
        /// Becomes OK only when the user confirms. Every catch for a controller error sets it back
        /// to Cancel, so a failed change reports Cancel even after a confirmation.
        /// </summary>
        private DialogResult _dialogResult;
        /// <summary>
        /// Copied from e.CheckMark of the answered confirm box; when true the handlers also show
        /// the info dialog.
        /// </summary>
        private bool _checkMark;
        /// <summary>
        /// Read through ModPosErrorCode. _Init sets it to scNoError, _modPos stores the tool or
        /// work-object mismatch code, and _onUserReply resets it unless the reply was Yes.
        /// </summary>
        private int _hres;
        /// <summary>
        /// When true and the task's motion pointer state is Single, ShowMe and ModPosWithOutConfirm
        /// modify every modifiable position instead of one.
        /// </summary>
        private bool _allowModPosAll = true;
        /// <summary>
        /// Passed to each confirm box to decide whether it shows the check mark.
        /// </summary>
        private bool _bShowCheckMark = true;
        /// <summary>
        /// Passed as the last argument to ModifyPosition and ModifyPositionByUrl.
        /// </summary>
        private bool _allowDeact;
        /// <summary>
        /// Reply for a tool mismatch: "No" or empty gives an OK-only error box in _modPos; any
        /// other value gives a Yes/No warning.
        /// </summary>
        private string _modPosTool = string.Empty;
        /// <summary>
        /// Same rule as _modPosTool, applied when the work object does not match.
        /// </summary>
        private string _modPosWobj = string.Empty;

        /*
         * Events
         */
        public event EventHandler Closed;        

        /*
         * Properties
         */
        /// <summary>
        /// Gets the dialog result.
        /// </summary>
        public DialogResult DialogResult
        {
            get { return _dialogResult; }
        }

        /// <summary>
        /// Sets ModifiablePosistions
        /// </summary>
        public TextPos ModifiablePosistions
        { set { _modifiablepos = value; } }

        /// <summary>
        /// Mod position all in task
        /// </summary>
        public bool AllowModPosAll
        { set { _allowModPosAll = value; } }
        /// <summary>
        /// Gets user confirm check mark state
        /// </summary>
        public bool CheckMark
        {
            get { return _checkMark; }
        }
        /// <summary>
        /// Show user confirm check mark or not on information dialog
        /// </summary>
        public bool ShowCheckMark
        {
            set { _bShowCheckMark = value; }
        }

        /// <summary>
        /// To be able to mod. deactivated tasks
        /// </summary>
        public bool AllowDeactivatedTask
        { set { _allowDeact = value; } }

        /// <summary>
        /// Gets error code
        /// </summary>
        public int ModPosErrorCode
        {
            // Still holds the mismatch code after the user answers Yes to the tool or work-object
            // warning; after any other reply it is scNoError again.
            get { return _hres; }
        }
        #endregion


        #region constructors
        /// <summary>
        /// Only this constructor presets _dialogResult to Cancel; the others leave the enum
        /// default, DialogResult.None, until a flow sets it.
        /// </summary>
        public TpsCtrlModPos()
        {
            try
            {
                _dialogResult = DialogResult.Cancel;
                _Init();

            }
            catch (System.Exception e)
            {
                ExceptionHelp.GenerateException(this, "TpsCtrlModPos", e);
            }
        }

        /// <summary>
        /// The range is stored before _Init; because no URL is set, confirmations go to
        /// _onModifyPos.
        /// </summary>
        public TpsCtrlModPos(TextPos TextRange)
        {
            try
            {
                _modifiablepos = TextRange;
                _Init();

            }
            catch (System.Exception e)
            {
                ExceptionHelp.GenerateException(this, "TpsCtrlModPos", e);
            }
        }

        /// <summary>
        /// The URL is assigned before _Init so _Init sees it and wires the confirm box to
        /// _onModifyPosByUrl.
        /// </summary>
        public TpsCtrlModPos(string symbolURL)
        {
            try
            {
                _symbolURL = symbolURL;
                _Init();
            }
            catch (System.Exception e)
            {
                ExceptionHelp.GenerateException(this, "TpsCtrlModPos", e);
            }
        }

        /// <summary>
        /// Adds the tool and work-object replies that _modPos reads when the controller reports a
        /// mismatch.
        /// </summary>
        public TpsCtrlModPos(TextPos TextRange, string modPosTool, string modPosWobj)
        {
            try
            {
                _modPosTool = modPosTool;
                _modPosWobj = modPosWobj;
                _modifiablepos = TextRange;
                _Init();

            }
            catch (System.Exception e)
            {
                ExceptionHelp.GenerateException(this, "TpsCtrlModPos", e);
            }
        }
        #endregion

        #region public Methods
        /// <summary>
        /// Closes the open confirmation box with Cancel and records Cancel. Returns false when no
        /// confirm box is tracked, for example after it was answered or when only an error box is
        /// showing.
        /// </summary>
        public bool CloseDialog()
        {
            bool result = true;
            try
            {
                if (_msgBoxCtrl != null)
                {
                    GTPUMessageBox.CloseMessageBox(_msgBoxCtrl, DialogResult.Cancel);
                    _dialogResult = DialogResult.Cancel;
                }
                else
                {
                    result = false;
                }

            }            
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "CloseDialog", ex);
            }
            catch (System.Exception e)
            {
                ExceptionHelp.GenerateException(this, "CloseDialog", e);
            }
            return result;
        }

        /// <summary>
        /// Replaces the text of _modifiablepos with target in the module set by ActiveRapidScope,
        /// so both must be set first.
        /// </summary>
        public void ModPosOnTargetString(Control newParent, string target, bool displayWarning)
        {
            try
            {

                _parent = newParent;
                // The warning text is formatted with an empty name. Target goes in as the box
                // state, and _onModifyPosByReplaceText reads it back from e.State after the user
                // confirms.
                if (displayWarning)
                {
                    GTPUMessageBox.Show(newParent, _onModifyPosByReplaceText,
                     string.Format(_tpsRM.GetString("VIEWRCO_TXT_MODPOSWARNING"),
                     string.Empty),
                     _tpsRM.GetString("VIEWRCO_TXT_MODPOSTITLE"),
                     _tpsRM.GetImage("tpu-waringSign32.png"), _btnTexts,
                     out _msgBoxCtrl, _bShowCheckMark, target);
                }
                else
                {
                    // No box: the text is replaced at once, and DialogResult and CheckMark keep
                    // their earlier values.
                    _modPosByReplaceText(target);
                }

            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "ModPosOnTarget", ex);
            }
            catch (System.Exception e)
            {
                ExceptionHelp.GenerateException(this, "ModPosOnTarget", e);
            }
        }

        /// <summary>
        /// Modifies the symbol named by _symbolURL in the task from ActiveRapidScope, either after
        /// a confirm box or at once.
        /// </summary>
        public void ModPosOnSymbolUrl(Control newParent, bool displayWarning)
        {
            try
            {              
              _parent = newParent;
              if (displayWarning)
              {
                  // Takes the last path segment as the shown name: for "a/b/p10" LastIndexOf gives
                  // 3 and Substring(4) gives "p10". With no slash the index is -1 and the whole
                  // string is used.
                  int startIndex = _symbolURL.LastIndexOf('/');
                  string exposedObject = _symbolURL.Substring(startIndex + 1);
                  // The box replies through _onModifyPosHandler, which is the URL handler only
                  // when the object was built with the string constructor; otherwise the reply
                  // goes to _onModifyPos.
                  msgBoxOneModPossibleObjects(newParent,
                      string.Format(_tpsRM.GetString("VIEWRCO_TXT_MODPOSWARNING"),
                      exposedObject));  
              
              }
              else
              {
                  // External axes are first tried as UsedIfSpecified; if the controller reports
                  // them not active, _modPosByUrl asks whether to retry without them.
                  _modPosByUrl(ModPosExternalAxis.UsedIfSpecified);
              }
                                          
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "ModPosOnSymbolUrl", ex);
            }
            catch (System.Exception e)
            {
                ExceptionHelp.GenerateException(this, "ModPosOnSymbolUrl", e);
            }
        }

        /// <summary>
        /// Follows the same decision as ShowMe, but when all positions or exactly one would be
        /// changed it changes them at once without a confirm box. The zero and many cases still end
        /// in an info box.
        /// </summary>
        public void ModPosWithOutConfirm(
            Control newParent)
        {
            try
            {
                _parent = newParent;

                //Check task state
                bool oneTask = false;
                // The Task is only opened to read the motion pointer state and is disposed
                // straight after.
                using (DRAVEVIO.Robotics.Dcl.Rapid.Task taskTest =
                                          new Task(_modifiablepos.ModuleInfo.TaskInfo))
                {
                    oneTask = (taskTest.MotionPointerState ==
                                               TaskMotionState.Single);
                }

                // Modify-all path: only with a Single motion pointer state and AllowModPosAll left
                // true.
                if ((oneTask == true) && (_allowModPosAll == true))
                {
                    PositionCollection all;
                    using (Rapid rapidTest = new Rapid())
                    {
                        // Collects every modifiable position in the whole Rapid program, across
                        // tasks.
                        all = rapidTest.GetAllModPossible();
                    }

                    StringBuilder lines = new StringBuilder();
                    foreach (TextPos posi in all)
                    {
                        StringBuilder line = new StringBuilder();
                        string objName = String.Empty;
                        using (Module mod = new Module(posi.ModuleInfo))
                        {
                            //If the object has symbol then it will be shown in MessageBox
                            try
                            {
                                // A failed lookup is swallowed by the empty catch, and objName
                                // stays empty.
                                SymbolInfo symbol = mod.GetSymbol(posi);
                                if ((symbol.Type == SymbolType.Variable) ||
                                    (symbol.Type == SymbolType.Persistent) ||
                                    (symbol.Type == SymbolType.Constant))
                                {
                                    objName = symbol.Name;
                                }
                                else
                                {
                                    // Other symbol types are shown as "*" instead of a name.
                                    objName = "*";
                                }
                            }
                            catch
                            {
                                //Symbol not found
                            }
                        }

                        line.Append(posi.ModuleInfo.TaskInfo.Name);
                        line.Append(String.Format(": {0} (",
                            _tpsRM.GetString("VIEWRCO_TXT_MODPOSALLLINE")));
                        line.Append(posi.StartRow.ToString());
                        line.Append("): ");
                        line.Append(objName);

                        // Keeps each line at most 38 characters: a 50-character line is cut to its
                        // first 35 characters plus "...", which makes 38.
                        if (line.Length > 38)
                        {
                            line.Remove(35, line.Length - 35);
                            line.Append("...");
                        }

                        lines.Append(line);
                        lines.Append("\n");
                    }
                    // Changes all positions in one call; an external-axis error still opens a
                    // Yes/No box that can retry.
                    _modPosAll(ModPosExternalAxis.UsedIfSpecified);

                }
                else
                {      
                    //  Get expresses that can be modified
                    using (Module mod = new Module(_modifiablepos.ModuleInfo))
                    {
                        // Stored in a field because _modPos later reads element 0 from it.
                        _modPossibleObjects = mod.ModPossible(_modifiablepos);
                        switch (_modPossibleObjects.Count)
                        {
                            case 0:
                                msgBoxNoModPossibleObjects(newParent,
                                    _tpsRM.GetString("VIEWRCO_TXT_MODPOSNO"));
                                break;
                            case 1:
                                // Exactly one candidate: it is modified at once with no box.
                                _modPos(ModPosExternalAxis.UsedIfSpecified);
                                break;
                            default:
                                msgBoxToManyModPossibleObjects(newParent,
                                    _tpsRM.GetString("VIEWRCO_TXT_MODPOSMANY"));
                                break;
                        }
                    }
                }

            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "ModPosWithOutConfirm", ex);
            }
            catch (System.Exception e)
            {
                ExceptionHelp.GenerateException(this, "ModPosWithOutConfirm", e);
            }
        }

        /// <summary>
        /// Starts the confirmed flow. In modify-all mode it lists every modifiable position and
        /// asks once. Otherwise it asks ModPossible which targets the range holds: none or several
        /// end in an info box, and exactly one opens a confirm box.
        /// </summary>
        public void ShowMe(
            Control newParent)
        {
            try
            {
                _parent = newParent;

                //Check task state
                bool oneTask = false;
                // The Task is only opened to read the motion pointer state, then disposed.
                using (DRAVEVIO.Robotics.Dcl.Rapid.Task taskTest =
                                          new Task(_modifiablepos.ModuleInfo.TaskInfo))
                {
                    oneTask = (taskTest.MotionPointerState ==
                                               TaskMotionState.Single);
                }

                // Modify-all path: needs a Single motion pointer state and AllowModPosAll left
                // true.
                if ((oneTask == true) && (_allowModPosAll == true))
                {
                    PositionCollection all;
                    using (Rapid rapidTest = new Rapid())
                    {
                        all = rapidTest.GetAllModPossible();
                    }

                    // Builds one line per position of the form "task: label (row): name". Each
                    // line ends with "\n" and is put into the VIEWRCO_TXT_MODPOSALL text.
                    StringBuilder lines = new StringBuilder();
                    foreach (TextPos posi in all)
                    {
                        StringBuilder line = new StringBuilder();
                        string objName = String.Empty;
                        using (Module mod = new Module(posi.ModuleInfo))
                        {
                            //If the object has symbol then it will be shown in MessageBox
                            try
                            {
                                // If the symbol lookup throws, the empty catch keeps objName empty
                                // and the line still shows.
                                SymbolInfo symbol = mod.GetSymbol(posi);
                                if ((symbol.Type == SymbolType.Variable) ||
                                    (symbol.Type == SymbolType.Persistent) ||
                                    (symbol.Type == SymbolType.Constant))
                                {
                                    objName = symbol.Name;
                                }
                                else
                                {
                                    // Symbols that are not variables, persistents or constants are
                                    // shown as "*".
                                    objName = "*";
                                }
                            }
                            catch
                            {
                                //Symbol not found
                            }
                        }

                        line.Append(posi.ModuleInfo.TaskInfo.Name);
                        line.Append(String.Format(": {0} (",
                            _tpsRM.GetString("VIEWRCO_TXT_MODPOSALLLINE")));
                        line.Append(posi.StartRow.ToString());
                        line.Append("): ");
                        line.Append(objName);

                        // Cuts lines over 38 characters to 35 characters plus "...": a
                        // 50-character line becomes 38 characters long.
                        if (line.Length > 38)
                        {
                            line.Remove(35, line.Length - 35);
                            line.Append("...");
                        }

                        lines.Append(line);
                        lines.Append("\n");
                    }
                    // The confirm reply goes to _onModifyPosAll.
                    msgBoxModPosAll(newParent, lines.ToString());

                }
                else
                {      
                    //  Get expresses that can be modified
                    using (Module mod = new Module(_modifiablepos.ModuleInfo))
                    {
                        _modPossibleObjects = mod.ModPossible(_modifiablepos);
                        switch (_modPossibleObjects.Count)
                        {
                            case 0:
                                msgBoxNoModPossibleObjects(newParent,
                                    _tpsRM.GetString("VIEWRCO_TXT_MODPOSNO"));
                                break;
                            case 1:
                                // The name of the single target goes into the warning text; the
                                // reply goes to _onModifyPosHandler.
                                msgBoxOneModPossibleObjects(newParent,
                                    string.Format(_tpsRM.GetString("VIEWRCO_TXT_MODPOSWARNING"),
                                    _modPossibleObjects[0].Name));
                                break;
                            default:
                                // Several targets cannot be changed as one; the info box ends the
                                // flow through Closed.
                                msgBoxToManyModPossibleObjects(newParent,
                                    _tpsRM.GetString("VIEWRCO_TXT_MODPOSMANY"));
                                break;
                        }
                    }
                }

            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "ShowMe", ex);
            }
            catch (System.Exception e)
            {
                ExceptionHelp.GenerateException(this, "ShowMe", e);
            }
        }

        /// <summary>
        /// Stores the scope that the workers use: the task for the URL worker and the modify-all
        /// error text, and the module for the replace-text worker. Call it before the entry point.
        /// </summary>
        public void ActiveRapidScope(TaskInfo activeTask, ModuleInfo activeModule, RoutineInfo activeRoutine)
        {
            _taskinfo = activeTask;
            _moduleinfo = activeModule;
            _routineinfo = activeRoutine;
        }
        #endregion


        #region Private Methods
        /// <summary>
        /// Raises Closed with this as sender and empty args. Internal callers pass null sender and
        /// args, and it also serves as the reply handler of boxes that end a flow.
        /// </summary>
        private void _onClosingOfThis(Object sender, MessageBoxEventArgs e)
        {
            try
            {
                if (Closed != null)
                {
                    Closed(this, new EventArgs());
                }
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.HandleException(this, "_onClosingOfThis", ex);
            }
        }

        /// <summary>
        /// Reply to the warning from ModPosOnTargetString.
        /// </summary>
        private void _onModifyPosByReplaceText(Object sender, MessageBoxEventArgs e)
        {
            try
            {
                // The box is answered, so CloseDialog must no longer try to close it.
                _msgBoxCtrl = null;
                if (e.ButtonText == _btnTexts[0])
                {
                    // The target text comes back as the state object given to Show; if it is
                    // missing, the user gets an error box and the result is Cancel.
                    string newTarget = e.State as string;
                    if (newTarget != null)
                    {
                        _checkMark = e.CheckMark;
                        _dialogResult = DialogResult.OK;
                        _modPosByReplaceText(newTarget);
                    }
                    else
                    {
                        GTPUMessageBox.Show(_parent, _onClosingThisHandler,
                            string.Format(_tpsRM.GetString("VIEWRCO_TXT_MPERRORMSG"),
                            "Could not get new position."),
                            _tpsRM.GetString("VIEWRCO_TXT_MPERRORTITLE"),
                            MessageBoxIcon.Hand, MessageBoxButtons.OK);

                        _dialogResult = DialogResult.Cancel;
                    }
                }
                else
                {
                    // Declined: the flow ends with Cancel and Closed.
                    _dialogResult = DialogResult.Cancel;
                    _onClosingOfThis(null, null);
                }
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.HandleException(this, "_onModifyPosByReplaceText", ex);
            }
        }

        /// <summary>
        /// Reply to the box warning that the program pointer may be lost. It checks e.DialogResult
        /// because that box uses standard OK/Cancel buttons rather than the custom labels.
        /// </summary>
        private void _onContextConflictMsgClosed(Object sender, MessageBoxEventArgs e)
        {
            try
            {
                if (e.DialogResult == DialogResult.OK)
                {
                    string newTarget = e.State as string;
                    if (newTarget != null)
                    {
                        _dialogResult = DialogResult.OK;
                        // Retries the same replacement in query mode with the target carried
                        // through the box state.
                        _modPosByReplaceText(newTarget, QueryMode.Query);
                    }
                    else
                    {
                        GTPUMessageBox.Show(_parent, _onClosingThisHandler,
                            string.Format(_tpsRM.GetString("VIEWRCO_TXT_MPERRORMSG"),
                            "Could not get new position."),
                            _tpsRM.GetString("VIEWRCO_TXT_MPERRORTITLE"),
                            MessageBoxIcon.Hand, MessageBoxButtons.OK);

                        _dialogResult = DialogResult.Cancel;
                    }
                }
                else
                {
                    // Cancel leaves the text unchanged and ends the flow.
                    _dialogResult = DialogResult.Cancel;
                    _onClosingOfThis(null, null);
                }
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.HandleException(this, "_onContextConflictMsgClosed", ex);
            }
        }

        /// <summary>
        /// Modifies position(message box == true)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _onModifyPosByUrl(Object sender, MessageBoxEventArgs e)
        {
            try
            {
                // Cleared first so CloseDialog does not try to close a box that is already
                // answered.
                _msgBoxCtrl = null;
                if (e.ButtonText == _btnTexts[0])
                {
                    _checkMark = e.CheckMark;
                    // The info dialog is shown before the change starts, and it has no reply
                    // handler.
                    if (_checkMark)
                    {
                        _showInfoDialog();
                    }
                    _dialogResult = DialogResult.OK;
                    
                    // Changes the symbol; errors from here open their own follow-up boxes.
                    _modPosByUrl(ModPosExternalAxis.UsedIfSpecified);
                }
                else
                {
                    _dialogResult = DialogResult.Cancel;
                    _onClosingOfThis(null, null);
                }
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.HandleException(this, "_onModifyPosByUrl", ex);
            }
        }

        /// <summary>
        /// Modifies the pos at one place
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _onModifyPos(Object sender, MessageBoxEventArgs e)
        {
            try
            {
                // Cleared first so CloseDialog sees no open confirm box.
                _msgBoxCtrl = null;
                if (e.ButtonText == _btnTexts[0])
                {
                    _checkMark = e.CheckMark;
                    if (_checkMark)
                    {
                        _showInfoDialog();
                    }
                    _dialogResult = DialogResult.OK;
                    // Changes the single target found by ShowMe, element 0 of _modPossibleObjects.
                    _modPos(
                        ModPosExternalAxis.UsedIfSpecified);
                }
                else
                {
                    _dialogResult = DialogResult.Cancel;
                    _onClosingOfThis(null, null);
                }
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.HandleException(this, "_onModifyPos", ex);
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.HandleException(this, "_onModifyPos", ex);
            }
        }

        /// <summary>
        /// Reply to the modify-all box from msgBoxModPosAll. A confirm sets OK, shows the info
        /// dialog if the check mark is on, then changes every position.
        /// </summary>
        private void _onModifyPosAll(Object sender, MessageBoxEventArgs e)
        {
            try
            {
                _msgBoxCtrl = null;
                if (e.ButtonText == _btnTexts[0])
                {
                    _checkMark = e.CheckMark;
                    _dialogResult = DialogResult.OK;
                    if (_checkMark)
                    {
                        _showInfoDialog();
                    }
                    _modPosAll(
                        ModPosExternalAxis.UsedIfSpecified);
                }
                else
                {
                    _dialogResult = DialogResult.Cancel;
                    _onClosingOfThis(null, null);
                }
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.HandleException(this, "_onModifyPosAll", ex);
            }
        }

        /// <summary>
        /// Reply to the external-axis question from _modPos. Yes retries the same target with
        /// external axes not used; any other answer ends the flow.
        /// </summary>
        private void _answerExtAxisNotActive(
            Object sender,
            MessageBoxEventArgs e)
        {
            try
            {
                if (e.DialogResult == DialogResult.Yes)
                {
                    _modPos(
                        ModPosExternalAxis.NotUsed);
                }
                else
                {
                    _onClosingOfThis(null, null);
                }

            }
            catch (System.Exception ex)
            {
                ExceptionHelp.HandleException(this, "_answerExtAxisNotActive", ex);
            }
        }

        /// <summary>
        /// Reply to the external-axis question from _modPosAll; any answer other than Yes ends the
        /// flow through Closed.
        /// </summary>
        private void _answerExtAxisNotActiveAll(
            Object sender,
            MessageBoxEventArgs e)
        {
            try
            {
                if (e.DialogResult == DialogResult.Yes)
                {
                    // Answering Yes repeats the modification of all positions with external axes
                    // not used.
                    _modPosAll(
                        ModPosExternalAxis.NotUsed);
                }
                else
                {
                    _onClosingOfThis(null, null);
                }

            }
            catch (System.Exception ex)
            {
                ExceptionHelp.HandleException(this, "_answerExtAxisNotActiveAll", ex);
            }
        }

        /// <summary>
        /// Reply to the external-axis question from _modPosByUrl. Yes retries the URL change with
        /// external axes not used.
        /// </summary>
        private void _answerExtAxisNotActiveByUrl(
            Object sender,
            MessageBoxEventArgs e)
        {
            try
            {
                if (e.DialogResult == DialogResult.Yes)
                {
                    _modPosByUrl(
                        ModPosExternalAxis.NotUsed);                   
                }
                else
                {
                    _onClosingOfThis(null, null);
                }

            }
            catch (System.Exception ex)
            {
                ExceptionHelp.HandleException(this, "_answerExtAxisNotActive", ex);
            }
        }


        /// <summary>
        /// Handle reply from user, user acceptant of Replace of tool or wobj
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _onUserReply(Object sender, MessageBoxEventArgs e)
        {
            try
            {
                // Yes keeps the mismatch code in _hres so ModPosErrorCode reports it. Any other
                // reply, including OK on the error-only box, resets it to scNoError. Both paths
                // raise Closed with the box's sender and args.
                if (e.DialogResult == DialogResult.Yes)
                {
                    _onClosingOfThis(sender, e);
                }
                else
                {
                    _hres = (int)ReturnCodeRobAPI.scNoError;
                    _onClosingOfThis(sender, e);
                }
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.HandleException(this, "_onUserReply", ex);
            }
        }


        /// <summary>
        /// Info box for a range with no modifiable target; it records Cancel and ends through
        /// Closed when dismissed.
        /// </summary>
        private void msgBoxNoModPossibleObjects(Control owner, string text)
        {
            try
            {
                _dialogResult = DialogResult.Cancel;

                GTPUMessageBox.Show(owner, _onClosingThisHandler, text,
                  _tpsRM.GetString("VIEWRCO_TXT_MODPOSTITLE"),
                  MessageBoxIcon.Asterisk, MessageBoxButtons.OK);

            }
            catch (System.Exception e)
            {
                ExceptionHelp.GenerateException(this, "msgBoxNoModPossibleObjects", e);
            }
        }

        /// <summary>
        /// Confirm box with the custom button labels; the handle goes into _msgBoxCtrl so
        /// CloseDialog can close it.
        /// </summary>
        private void msgBoxOneModPossibleObjects(Control owner,
            string text)
        {
            try
            {
                GTPUMessageBox.Show(owner, _onModifyPosHandler, text,
                 _tpsRM.GetString("VIEWRCO_TXT_MODPOSTITLE"),
                 _tpsRM.GetImage("tpu-waringSign32.png"), _btnTexts,
                 out _msgBoxCtrl, _bShowCheckMark);
            }
            catch (System.Exception e)
            {
                ExceptionHelp.GenerateException(this, "msgBoxOneModPossibleObjects", e);
            }
        }

        /// <summary>
        /// Info box for a range with several targets; it records Cancel and always shows the
        /// VIEWRCO_TXT_MODPOSMANY text.
        /// </summary>
        private void msgBoxToManyModPossibleObjects(Control owner,
            string text)
        {
            try
            {
                _dialogResult = DialogResult.Cancel;
                GTPUMessageBox.Show(owner, _onClosingThisHandler,
                 _tpsRM.GetString("VIEWRCO_TXT_MODPOSMANY"),
                 _tpsRM.GetString("VIEWRCO_TXT_MODPOSTITLE"),
                 MessageBoxIcon.Asterisk, MessageBoxButtons.OK);
            }
            catch (System.Exception e)
            {
                ExceptionHelp.GenerateException(this, "msgBoxToManyModPossibleObjects", e);
            }
        }

        /// <summary>
        /// Confirm box for modify-all; text is the list of lines built by ShowMe, and its handle is
        /// tracked for CloseDialog.
        /// </summary>
        private void msgBoxModPosAll(Control owner, string text)
        {
            try
            {
                GTPUMessageBox.Show(owner, _onModifyPosAll,
                    String.Format(_tpsRM.GetString("VIEWRCO_TXT_MODPOSALL"), text),
                    _tpsRM.GetString("VIEWRCO_TXT_MODPOSTITLE"),
                    _tpsRM.GetImage("tpu-information32.png"), _btnTexts,
                    out _msgBoxCtrl, _bShowCheckMark);
            }
            catch (System.Exception e)
            {
                ExceptionHelp.GenerateException(this, "msgBoxModPosAll", e);
            }
        }

        /// <summary>
        /// Plain replacement without query mode, used from the warning reply and the no-warning
        /// path.
        /// </summary>
        private void _modPosByReplaceText(string newTarget)
        {
            try
            {
                _modPosByReplaceText(newTarget, QueryMode.NoQuery);
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "_modPosByReplaceText", ex);
            }
            catch (System.Exception e)
            {
                ExceptionHelp.GenerateException(this, "_modPosByReplaceText", e);
            }
        }

        /// <summary>
        /// Replaces the range of _modifiablepos with newTarget in the module from ActiveRapidScope,
        /// with no replace. Closed is raised only on success; errors open boxes.
        /// </summary>
        private void _modPosByReplaceText(string newTarget, QueryMode queryMode)
        {
            try
            {
                using (Module mod = new Module(_moduleinfo))
                {
                    mod.SetText(_modifiablepos, newTarget, ReplaceMode.NoReplace, queryMode);
                    _onClosingOfThis(null, null);
                }
            }
            catch (GeneralException ex)
            {
                _dialogResult = DialogResult.Cancel;
                string message = string.Empty;

                // A possible loss of the program pointer gets an OK/Cancel box carrying newTarget
                // as state, so _onContextConflictMsgClosed can retry in query mode.
                if (ex.HResult == (int)ReturnCodeRobAPI.scContextConflictTaskMayBeLost)
                {
                    GTPUMessageBox.Show(_parent, _onContextConflictMsgClosed,
                        _tpsRM.GetString("RAPIDEDIT_TXT_PPWILLBELOST"),
                       _tpsRM.GetString("VIEWRCO_TXT_ERRMODPOSCAPTION"),
                       MessageBoxIcon.Asterisk, MessageBoxButtons.OKCancel, newTarget);
                }
                else if (!_hResultOk(ex.HResult, out message))
                {
                    // The message from _hResultOk is placed into the error box text; closing the
                    // box raises Closed.
                    GTPUMessageBox.Show(_parent, _onClosingThisHandler,
                        string.Format(_tpsRM.GetString("VIEWRCO_TXT_MPERRORMSG"),
                        message),
                        _tpsRM.GetString("VIEWRCO_TXT_MPERRORTITLE"),
                        MessageBoxIcon.Hand, MessageBoxButtons.OK);
                }
                else
                {
                    ExceptionHelp.ReThrowException(this, "_modPosByReplaceText", ex);
                }                
            }
            catch (System.Exception e)
            {
                ExceptionHelp.GenerateException(this, "_modPosByReplaceText", e);
            }
        }

        /// <summary>
        /// Changes the symbol at _symbolURL inside the task set by ActiveRapidScope; Closed is
        /// raised only on success.
        /// </summary>
        private void _modPosByUrl(ModPosExternalAxis checkExtAxis)
        {
            try
            {
                using (Task taskactive = new Task(_taskinfo))
                {                    
                    taskactive.ModifyPositionByUrl(_symbolURL, checkExtAxis, _allowDeact);
                    _onClosingOfThis(null, null);
                }

            }
            catch (GeneralException ex)
            {
                _dialogResult = DialogResult.Cancel;
                string message = string.Empty;

                if (ex.HResult == (int) ReturnCodeRobAPI.scMpExtAxisNotActive)
                {
                    // External axes not active: asks Yes/No, and Yes retries through
                    // _answerExtAxisNotActiveByUrl with NotUsed.
                    GTPUMessageBox.Show(_parent, _answerExtAxisNotActiveByUrl,
                                   string.Format(
                                   _tpsRM.GetString(
                                   "VIEWRCO_TXT_MPEXTAXDEACTMSG")),
                                   _tpsRM.GetString(
                                   "VIEWRCO_TXT_MPEXTAXDEACTTITLE"),
                                   MessageBoxIcon.Question,
                                   MessageBoxButtons.YesNo);
                }
                else if (!_hResultOk(ex.HResult, out message))
                {                 
                     GTPUMessageBox.Show(_parent, _onClosingThisHandler,
                         string.Format(_tpsRM.GetString("VIEWRCO_TXT_MPERRORMSG"), 
                         message),
                         _tpsRM.GetString("VIEWRCO_TXT_MPERRORTITLE"),
                         MessageBoxIcon.Hand, MessageBoxButtons.OK);        
                }
                else
                {
                    ExceptionHelp.ReThrowException(this, "_modPosByUrl", ex);
                }             
            }
            catch (System.Exception e)
            {
                ExceptionHelp.GenerateException(this, "_modPosUrl", e);
            }
        }

        /// <summary>
        /// Changes element 0 of _modPossibleObjects to the current robot position. Tool or
        /// work-object mismatches are decided by the tool and work-object replies, and other errors
        /// go through _hResultOk.
        /// </summary>
        private void _modPos(
            ModPosExternalAxis checkExtAxis)
        {
            try
            {
                //  Modify to current
                using (TargetData data = new TargetData(_modPossibleObjects[0]))
                {
                    data.ModifyPosition(checkExtAxis, _allowDeact);
                    _onClosingOfThis(null, null);
                }
            }
            catch (GeneralException ex)
            {
                _dialogResult = DialogResult.Cancel;
                string message = string.Empty;

                if (ex.HResult == (int)ReturnCodeRobAPI.scMpExtAxisNotActive)
                {
                    // Yes in this box retries the same target with external axes not used.
                    GTPUMessageBox.Show(_parent, _answerExtAxisNotActive,
                                  string.Format(
                                   _tpsRM.GetString(
                                   "VIEWRCO_TXT_MPEXTAXDEACTMSG")),
                                   _tpsRM.GetString(
                                   "VIEWRCO_TXT_MPEXTAXDEACTTITLE"),
                                   MessageBoxIcon.Question,
                                   MessageBoxButtons.YesNo);
                    
                }
                else if (ex.HResult == (int) ReturnCodeRobAPI.scMpTooldataNotMatching)
                {
                    // The code is kept in _hres so ModPosErrorCode can report it after
                    // _onUserReply.
                    _hres = (int) ReturnCodeRobAPI.scMpTooldataNotMatching;
                    // Example: with _modPosTool "No" or empty the user only gets an error with OK,
                    // and _hres is reset. With any other value a Yes/No warning is shown, and Yes
                    // keeps the code.
                    if (_modPosTool == "No" || string.IsNullOrEmpty(_modPosTool))
                    {
                        GTPUMessageBox.Show(_parent, _onUserReply,
                              _tpsRM.GetString("VIEWRCO_TXT_MODPOS_REPLACETOOL_ERROR_MSG"),
                              _tpsRM.GetString("VIEWRCO_TXT_MPERRORTITLE"),
                              MessageBoxIcon.Hand, MessageBoxButtons.OK);
                    }
                    else
                    {
                        GTPUMessageBox.Show(_parent, _onUserReply,
                           _tpsRM.GetString("VIEWRCO_TXT_MODPOS_REPLACETOOL_WARNING_MSG"),
                            _tpsRM.GetString("VIEWFPSYS_TXT_MODPOSWARNING"),
                            MessageBoxIcon.Warning, MessageBoxButtons.YesNo);
                    }
                }
                else if (ex.HResult == (int) ReturnCodeRobAPI.scMpWobjdataNotMatching)
                {
                    // Same handling as the tool mismatch, driven by _modPosWobj.
                    _hres = (int)ReturnCodeRobAPI.scMpWobjdataNotMatching;
                    if (_modPosWobj == "No" || string.IsNullOrEmpty(_modPosWobj))
                    {
                        GTPUMessageBox.Show(_parent, _onUserReply,
                              _tpsRM.GetString("VIEWRCO_TXT_MODPOS_REPLACEWOBJ_ERROR_MSG"),
                              _tpsRM.GetString("VIEWRCO_TXT_MPERRORTITLE"),
                              MessageBoxIcon.Hand, MessageBoxButtons.OK);
                    }
                    else
                    {
                        GTPUMessageBox.Show(_parent, _onUserReply,
                             _tpsRM.GetString("VIEWRCO_TXT_MODPOS_REPLACEWOBJ_WARNING_MSG"),
                              _tpsRM.GetString("VIEWFPSYS_TXT_MODPOSWARNING"),
                              MessageBoxIcon.Warning, MessageBoxButtons.YesNo);
                    }
                }
                else if (!_hResultOk(ex.HResult, out message))
                {
                    // Other known codes are shown with their text from _hResultOk; closing the box
                    // raises Closed.
                    GTPUMessageBox.Show(_parent, _onClosingThisHandler,
                        string.Format(_tpsRM.GetString("VIEWRCO_TXT_MPERRORMSG"),
                        message),
                        _tpsRM.GetString("VIEWRCO_TXT_MPERRORTITLE"),
                        MessageBoxIcon.Hand, MessageBoxButtons.OK);
                }
                else
                {
                    ExceptionHelp.ReThrowException(this, "_modPos", ex);
                }
            }
            catch (System.Exception e)
            {
                ExceptionHelp.GenerateException(this, "_modPos", e);
            }
        }

        /// <summary>
        /// Changes every modifiable position in the Rapid program in one call; Closed is raised
        /// only on success.
        /// </summary>
        private void _modPosAll(ModPosExternalAxis checkExtAxis)
        {
            try
            {
                //  Modify to current
                using (Rapid rap = new Rapid())
                {
                    rap.ModifyAllPositions(checkExtAxis);
                    _onClosingOfThis(null, null);
                }
                
            }
            catch (GeneralException ex)
            {
                _dialogResult = DialogResult.Cancel;
                string message = string.Empty;

                // Yes on the external-axis question repeats the whole operation through
                // _answerExtAxisNotActiveAll.
                if (ex.HResult == (int)ReturnCodeRobAPI.scMpExtAxisNotActive)
                {
                    GTPUMessageBox.Show(_parent, _answerExtAxisNotActiveAll,
                                   string.Format(
                                   _tpsRM.GetString(
                                   "VIEWRCO_TXT_MPEXTAXDEACTMSG")),
                                   _tpsRM.GetString(
                                   "VIEWRCO_TXT_MPEXTAXDEACTTITLE"),
                                   MessageBoxIcon.Question,
                                   MessageBoxButtons.YesNo);
                }
                else if (!_hResultOk(ex.HResult, out message))
                {
                    // Adds the name of the task set by ActiveRapidScope to the error text.
                    message += string.Format(_tpsRM.GetString("VIEWRCO_TXT_MPALLERRORTASKNAME"),
                        _taskinfo.Name);
                    GTPUMessageBox.Show(_parent, _onClosingThisHandler,
                        string.Format(_tpsRM.GetString("VIEWRCO_TXT_MPERRORMSG"), 
                        message),
                        _tpsRM.GetString("VIEWRCO_TXT_MPERRORTITLE"),
                        MessageBoxIcon.Hand, MessageBoxButtons.OK);
                }
                else
                {
                    ExceptionHelp.ReThrowException(this, "_modPosAll", ex);
                }
            }
            catch (System.Exception e)
            {
                ExceptionHelp.GenerateException(this, "_modPosAll", e);
            }
        }

        /// <summary>
        /// Maps a controller return code to a message for the error box, returning false for every
        /// code listed here and for the default. The message is localized text for the listed error
        /// codes and empty for scNoError, the default and the two codes callers handle first.
        /// </summary>
        private bool _hResultOk(int hRes, out string message)
        {
            bool result = false;
            message = string.Empty;

            try
            {
                // The cast lets any int through; values outside the listed members fall into
                // default.
                switch ((ReturnCodeRobAPI)(hRes))
                {
                    // Not handled
                    case ReturnCodeRobAPI.scMpExtAxisNotActive:
                    // These two codes are handled by their callers before this method runs, so no
                    // message is set here.
                    case ReturnCodeRobAPI.scContextConflictTaskMayBeLost:
                        {
                            break;
                        }
                    case ReturnCodeRobAPI.scMpUrlError:
                        {
                            message = _tpsRM.GetString(
                            "VIEWRCO_TXT_MPURLERROR");
                            result = false;
                            break;
                        }
                    case ReturnCodeRobAPI.scMpTooldataNotMatching:
                        {
                            message = _tpsRM.GetString(
                            "VIEWRCO_TXT_MPWRONGTOOL");
                            result = false;
                            break;
                        }
                    case ReturnCodeRobAPI.scMpWobjdataNotMatching:
                        {
                            message =  _tpsRM.GetString(
                            "VIEWRCO_TXT_MPWRONGWOBJ");
                            result = false;
                            break;
                        }
                    case ReturnCodeRobAPI.scMpMecunitNotInLmt:
                        {
                            message =  _tpsRM.GetString(
                            "VIEWRCO_TXT_MPMECUNITNOTINLMT");
                            result = false;
                            break;
                        }

                    case ReturnCodeRobAPI.scIllegalPos:
                        {
                            message =  _tpsRM.GetString(
                            "VIEWRCO_TXT_MPILLEGALPOS");
                            result = false;
                            break;
                        }                        

                    //  Display correct error message
                    case ReturnCodeRobAPI.scSymbolNotFound:
                        {
                            message =  _tpsRM.GetString(
                            "VIEWRCO_TXT_MPSYMBOLNOTFOUND");
                            result = false;
                            break;
                        }

                    case ReturnCodeRobAPI.scMpObjNotMpable:
                        {
                            message =  _tpsRM.GetString(
                            "VIEWRCO_TXT_MPOBJNOTMPABLE");
                            result = false;
                            break;
                        }

                    case ReturnCodeRobAPI.scMpStrategyNotActiveReject:
                        {
                            message =  _tpsRM.GetString(
                            "VIEWRCO_TXT_MPNOTACTIVEREJECT");
                            result = false;
                            break;
                        }

                    case ReturnCodeRobAPI.scMpNoTCPRobotActive:
                        {
                            message =  _tpsRM.GetString(
                            "VIEWRCO_TXT_MPNOACTIVETCPROBOT");
                            result = false;
                            break;
                        }
                    // No text for a success code; callers still show the error box, formatted with
                    // an empty message.
                    case ReturnCodeRobAPI.scNoError:
                        {
                            message = string.Empty;
                            result = false;
                            break;
                        }
                    default:
                        {
                            message = string.Empty;
                            result = false;
                            break;
                        }
                }
                return result;
            }
            catch (System.Exception e)
            {
                ExceptionHelp.GenerateException(this, "_hResultOk", e);
            }
            return result;
        }

        /// <summary>
        /// Runs last in every constructor, so it can read whatever the constructor has just set. It
        /// builds the resource manager, picks the confirm handler, fills the button labels and sets
        /// _hres to scNoError.
        /// </summary>
        private void _Init()
        {
            try
            {
                _tpsRM = new TpsResourceManager();
                // The URL handler is chosen only when a non-empty symbol URL was set before this
                // call; setting one later would not change the handler.
                if (_symbolURL != string.Empty)
                {
                    _onModifyPosHandler = new MessageBoxEventHandler(_onModifyPosByUrl);
                }
                else
                {
                    _onModifyPosHandler = new MessageBoxEventHandler(_onModifyPos);
                }
                _onClosingThisHandler = new MessageBoxEventHandler(_onClosingOfThis);
                
                // Index 0 must hold the confirm label, because every confirm handler compares
                // e.ButtonText with it.
                _btnTexts[0] = _tpsRM.GetString("VIEWRCO_TXT_MODPOSOK");
                _btnTexts[1] = _tpsRM.GetString("COMMON_TXT_CANCEL");
                _hres = (int)ReturnCodeRobAPI.scNoError;
            }
            catch (System.Exception e)
            {
                ExceptionHelp.GenerateException(this, "TpsCtrlModPos", e);
            }
        }

        /// <summary>
        /// Shows a dialog to the user. The user can select not to show it again.
        /// </summary>
        private void _showInfoDialog()
        {
            // Has no reply handler, so closing this box does not raise Closed or change any state.
            GTPUMessageBox.Show(_parent, null,
            _tpsRM.GetString("VIEWRCO_TXT_MODPOS_DLG_INFOMSG"),
            _tpsRM.GetString("COMMON_TXT_INFORMATION"),
            MessageBoxIcon.Asterisk, MessageBoxButtons.OK);
        }
        #endregion

        #region Others
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                // Passes disposal to the base only once, when the control is not yet disposed.
                if (!IsDisposed)
                {
                    base.Dispose(disposing);
                }

            }
            catch (System.Exception e)
            {
                ExceptionHelp.GenerateException(this, "Dispose", e);
            }

        }
        #endregion


    }//class TpsCtrlModPos
}//namespace DRAVEVIO.Robotics.Tps.Controls
