/*
 * xUnit tests drive TpsCtrlModPos against the in-memory controller. Each test runs on a fresh
 * class instance: the constructor empties the static Rapid.Tasks, creates task T_ROB1 with a known
 * RobotPosition and a six-row module, and shows a Form that serves as the parent. Message boxes
 * are read as the form's first child and answered by clicking a button with the given text. A row
 * counts as modified once it contains RobotPosition, and _closed counts Closed events. Parallel
 * runs are disabled because every test shares Rapid.Tasks.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Tps.Resources;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DRAVEVIO.Robotics.Tps.Controls.Tests
{
    /// <summary>
    /// Drives TpsCtrlModPos as a pendant view does: a shown Form as parent, the stand-in
    /// controller with a few rows, and the box's buttons clicked by their text.
    /// </summary>
    public class TpsCtrlModPosTests : IDisposable
    {
        /// <summary>
        /// Every declaration starts with this value, which differs from RobotPosition, so _modified
        /// can tell which rows were rewritten.
        /// </summary>
        private const string Old = "[[0,0,0],[1,0,0,0],[0,0,0,0],[9E9,9E9,9E9,9E9,9E9,9E9]]";
        private const string RobotPosition = "[[1,2,3],[1,0,0,0],[0,0,0,0],[9E9,9E9,9E9,9E9,9E9,9E9]]";
        private Form _form = new Form();
        private TaskInfo _task;
        private ModuleInfo _module;
        /// <summary>
        /// Tests expect this to stay 0 while a box is still waiting for an answer and to reach 1
        /// when a flow ends.
        /// </summary>
        private int _closed;

        public TpsCtrlModPosTests()
        {
            // TaskInfo constructors append to the static list, so tasks from an earlier test would
            // otherwise show up in GetAllModPossible and in URL lookups.
            Rapid.Tasks.Clear();
            _task = new TaskInfo("T_ROB1") { RobotPosition = RobotPosition };
            _module = _newModule(_task);
            // Button.PerformClick raises Click only when the button can be selected, which needs
            // the controls to be visible, so the form is shown.
            _form.Show();
        }

        public void Dispose()
        {
            _form.Dispose();
        }

        #region helpers
        /// <summary>
        /// Rows: 0 and 1 declare p10 and p20, 2 uses p10, 3 uses p20, 4 uses both, 5 uses none.
        /// </summary>
        private static ModuleInfo _newModule(TaskInfo task)
        {
            // p10 is VAR and p20 is PERS, so both kinds match the declaration pattern. The rows
            // that use a target have tool0 and no WObj, matching the task's defaults.
            return new ModuleInfo(task, "MainModule",
                "VAR robtarget p10 := " + Old + ";",
                "PERS robtarget p20 := " + Old + ";",
                "MoveL p10, v100, fine, tool0;",
                "MoveL p20, v100, fine, tool0;",
                "MoveC p10, p20, v100, fine, tool0;",
                "WaitTime 1;");
        }

        /// <summary>
        /// Hands the control its scope and counts its Closed events, as the pendant view does.
        /// </summary>
        private TpsCtrlModPos _hosted(TpsCtrlModPos modPos)
        {
            // Scope is set before any Show or ModPos call, as in the example program.
            modPos.ActiveRapidScope(_task, _module, null);
            modPos.Closed += delegate { _closed++; };
            return modPos;
        }

        private TpsCtrlModPos _control(int row)
        {
            // Columns 0 and 0 suffice for the ShowMe paths; the target-string tests build TextPos
            // with a real column range instead.
            return _hosted(new TpsCtrlModPos(new TextPos(_module, row, 0, 0)));
        }

        private Control _box()
        {
            // GTPUMessageBox adds the box and calls BringToFront, which moves it to index 0, so
            // the newest box is the first child.
            return _form.Controls[0];
        }

        private string _boxText()
        {
            // The caption and the message are both Labels, so a Contains check searches both.
            return string.Join("\n", _box().Controls.OfType<Label>().Select(l => l.Text));
        }

        private void _click(string text)
        {
            // First throws when no button has this text, which fails the test if the expected box
            // is missing.
            _box().Controls.OfType<Button>().First(b => b.Text == text).PerformClick();
        }

        private bool _modified(ModuleInfo module, int row)
        {
            // For example, after a change row 0 reads "VAR robtarget p10 := " + RobotPosition +
            // ";".
            return module.Lines[row].Contains(RobotPosition);
        }

        private static string _text(string key)
        {
            // Assertions compare against the resource text instead of repeating its wording.
            return new TpsResourceManager().GetString(key);
        }
        #endregion

        /// <summary>
        /// Row 2 uses only p10, so one target is offered; Modify should rewrite declaration row 0
        /// and leave row 1 alone.
        /// </summary>
        [Fact]
        public void ShowMeOneObjectConfirmedModifiesIt()
        {
            TpsCtrlModPos modPos = _control(2);
            modPos.ShowMe(_form);
            _click("Modify");
            Assert.True(_modified(_module, 0));
            Assert.False(_modified(_module, 1));
            Assert.Equal(DialogResult.OK, modPos.DialogResult);
            Assert.Equal(1, _closed);
        }

        /// <summary>
        /// A Single motion pointer state with a motion pointer set takes the modify-all path. With
        /// external axes inactive the first attempt fails, and Closed must wait until Yes retries
        /// it.
        /// </summary>
        [Fact]
        public void ModPosAllWithExternalAxesNotActiveRetriesAllOnYes()
        {
            _task.MotionPointerState = TaskMotionState.Single;
            _task.MotionPointer = new TextPos(_module, 2, 0, 0);
            _task.ExternalAxesActive = false;
            TpsCtrlModPos modPos = _control(2);
            modPos.ShowMe(_form);
            _click("Modify");
            Assert.Equal(0, _closed);
            _click("Yes");
            Assert.True(_modified(_module, 0));
            Assert.Equal(1, _closed);
        }

        /// <summary>
        /// Tool tool1 against the row's tool0 makes ModifyPosition throw scMpTooldataNotMatching.
        /// The error box should name the task, and Closed should come only after OK.
        /// </summary>
        [Fact]
        public void ModPosAllErrorRaisesClosedOnceTheBoxIsClosed()
        {
            _task.MotionPointerState = TaskMotionState.Single;
            _task.MotionPointer = new TextPos(_module, 2, 0, 0);
            _task.Tool = "tool1";
            TpsCtrlModPos modPos = _control(2);
            modPos.ShowMe(_form);
            _click("Modify");
            Assert.Contains(_text("VIEWRCO_TXT_MPWRONGTOOL"), _boxText());
            Assert.Contains("T_ROB1", _boxText());
            Assert.Equal(0, _closed);
            _click("OK");
            Assert.False(_modified(_module, 0));
            Assert.Equal(DialogResult.Cancel, modPos.DialogResult);
            Assert.Equal(1, _closed);
        }

        /// <summary>
        /// Cancelling the replace confirmation raises Closed and removes the box, so CloseDialog
        /// afterwards has nothing to close.
        /// </summary>
        [Fact]
        public void CloseDialogAfterCancelledReplaceFindsNoBox()
        {
            TpsCtrlModPos modPos = _control(2);
            modPos.ModPosOnTargetString(_form, "p20", true);
            _click("Cancel");
            Assert.False(modPos.CloseDialog());
            Assert.Equal(1, _closed);
        }

        /// <summary>
        /// Row 5 uses no target, and row 4 (MoveC) uses both p10 and p20. DialogResult is already
        /// Cancel while the information box is open.
        /// </summary>
        [Theory]
        [InlineData(5, "VIEWRCO_TXT_MODPOSNO")]
        [InlineData(4, "VIEWRCO_TXT_MODPOSMANY")]
        public void ShowMeWithNoneOrTwoTargetsOnlyInforms(int row, string key)
        {
            TpsCtrlModPos modPos = _control(row);
            modPos.ShowMe(_form);
            Assert.Contains(_text(key), _boxText());
            Assert.Equal(DialogResult.Cancel, modPos.DialogResult);
            Assert.Equal(0, _closed);
            _click("OK");
            Assert.False(_modified(_module, 0) || _modified(_module, 1));
            Assert.Equal(1, _closed);
        }

        /// <summary>
        /// Both tasks are active with motion pointers: row 2 of _module uses p10 (declared on row
        /// 0), and row 3 of module2 uses p20 (declared on row 1). The second task's entry is
        /// expected to break off after "line" with an ellipsis.
        /// </summary>
        [Fact]
        public void ShowMeWithSingleMotionPointerListsAndModifiesAllPositions()
        {
            TaskInfo task2 = new TaskInfo("T_ROB2_WITH_A_VERY_LONG_NAME") { RobotPosition = RobotPosition };
            ModuleInfo module2 = _newModule(task2);
            _task.MotionPointerState = TaskMotionState.Single;
            _task.MotionPointer = new TextPos(_module, 2, 0, 0);
            task2.MotionPointer = new TextPos(module2, 3, 0, 0);
            TpsCtrlModPos modPos = _control(2);
            modPos.ShowMe(_form);
            Assert.Contains("T_ROB1: line (2): p10\n", _boxText());
            Assert.Contains("T_ROB2_WITH_A_VERY_LONG_NAME: line ...\n", _boxText());
            _click("Modify");
            Assert.True(_modified(_module, 0) && _modified(module2, 1));
            Assert.False(_modified(_module, 1) || _modified(module2, 0));
            Assert.Equal(DialogResult.OK, modPos.DialogResult);
            Assert.Equal(1, _closed);

            modPos = _control(3);
            // With modify-all turned off, the Single state no longer lists all pointers, and the
            // single-target warning names row 3's p20.
            modPos.AllowModPosAll = false;
            modPos.ShowMe(_form);
            Assert.Contains(string.Format(_text("VIEWRCO_TXT_MODPOSWARNING"), "p20"), _boxText());
        }

        /// <summary>
        /// In the Single state the motion pointer on row 3 decides the target, not the control's
        /// row 2, so p20 changes. In the Normal state the control's row decides, so p10 changes.
        /// </summary>
        [Fact]
        public void ModPosWithOutConfirmModifiesWithoutAsking()
        {
            _task.MotionPointerState = TaskMotionState.Single;
            _task.MotionPointer = new TextPos(_module, 3, 0, 0);
            _control(2).ModPosWithOutConfirm(_form);
            Assert.True(_modified(_module, 1));
            Assert.False(_modified(_module, 0));

            _task.MotionPointerState = TaskMotionState.Normal;
            _control(2).ModPosWithOutConfirm(_form);
            Assert.True(_modified(_module, 0));
            Assert.Empty(_form.Controls);
            Assert.Equal(2, _closed);
        }

        /// <summary>
        /// Columns [6, 9) cover "p10" in "MoveL p10, ...": "MoveL " takes indexes 0 to 5, and the
        /// end column is exclusive.
        /// </summary>
        [Fact]
        public void ModPosOnTargetStringReplacesTheRange()
        {
            _hosted(new TpsCtrlModPos(new TextPos(_module, 2, 6, 9))).ModPosOnTargetString(_form, "p20", false);
            Assert.Equal("MoveL p20, v100, fine, tool0;", _module.Lines[2]);

            TpsCtrlModPos modPos = _hosted(new TpsCtrlModPos(new TextPos(_module, 3, 6, 9)));
            modPos.ModPosOnTargetString(_form, "p30", true);
            // With confirm on, the row stays unchanged until Modify is clicked.
            Assert.Equal("MoveL p20, v100, fine, tool0;", _module.Lines[3]);
            _click("Modify");
            Assert.Equal("MoveL p30, v100, fine, tool0;", _module.Lines[3]);
            Assert.Equal(DialogResult.OK, modPos.DialogResult);
            Assert.Equal(2, _closed);
        }

        /// <summary>
        /// SetText on the program pointer's row throws with QueryMode.NoQuery, so a warning box is
        /// expected. OK should replace the text and clear ProgramPointer, as SetText does with
        /// QueryMode.Query. Cancel should leave both unchanged.
        /// </summary>
        [Theory]
        [InlineData("OK", "MoveL p20, v100, fine, tool0;", DialogResult.OK)]
        [InlineData("Cancel", "MoveL p10, v100, fine, tool0;", DialogResult.Cancel)]
        public void ModPosOnTargetStringOnProgramPointerRowAsksFirst(string button, string row, DialogResult result)
        {
            TextPos programPointer = new TextPos(_module, 2, 0, 0);
            _task.ProgramPointer = programPointer;
            TpsCtrlModPos modPos = _hosted(new TpsCtrlModPos(new TextPos(_module, 2, 6, 9)));
            modPos.ModPosOnTargetString(_form, "p20", false);
            Assert.Contains(_text("RAPIDEDIT_TXT_PPWILLBELOST"), _boxText());
            _click(button);
            Assert.Equal(row, _module.Lines[2]);
            Assert.Equal((button == "OK") ? null : programPointer, _task.ProgramPointer);
            Assert.Equal(result, modPos.DialogResult);
            Assert.Equal(1, _closed);
        }

        /// <summary>
        /// The URL form RAPID/task/module/name looks the target up by name, with no using row, so
        /// the tool and work object checks are skipped.
        /// </summary>
        [Fact]
        public void ModPosOnSymbolUrlModifiesTheNamedTarget()
        {
            TpsCtrlModPos modPos = _hosted(new TpsCtrlModPos("RAPID/T_ROB1/MainModule/p20"));
            modPos.ModPosOnSymbolUrl(_form, true);
            Assert.Contains(string.Format(_text("VIEWRCO_TXT_MODPOSWARNING"), "p20"), _boxText());
            _click("Modify");
            Assert.True(_modified(_module, 1));
            Assert.Equal(DialogResult.OK, modPos.DialogResult);

            _hosted(new TpsCtrlModPos("RAPID/T_ROB1/MainModule/p10")).ModPosOnSymbolUrl(_form, false);
            Assert.True(_modified(_module, 0));
            Assert.Equal(2, _closed);
        }

        /// <summary>
        /// p99 is not declared, so ModifyPositionByUrl throws scSymbolNotFound, and an error box
        /// should report it.
        /// </summary>
        [Fact]
        public void ModPosOnSymbolUrlOfAnUndeclaredNameShowsTheError()
        {
            TpsCtrlModPos modPos = _hosted(new TpsCtrlModPos("RAPID/T_ROB1/MainModule/p99"));
            modPos.ModPosOnSymbolUrl(_form, false);
            Assert.Contains(_text("VIEWRCO_TXT_MPSYMBOLNOTFOUND"), _boxText());
            _click("OK");
            Assert.Equal(1, _closed);
        }

        /// <summary>
        /// CloseDialog on an open confirm box should remove the box without modifying anything and
        /// raise Closed once. A second call then finds no box.
        /// </summary>
        [Fact]
        public void CloseDialogClosesTheOpenConfirmBox()
        {
            TpsCtrlModPos modPos = _control(2);
            modPos.ShowMe(_form);
            Assert.True(modPos.CloseDialog());
            Assert.Empty(_form.Controls);
            Assert.False(_modified(_module, 0));
            Assert.Equal(DialogResult.Cancel, modPos.DialogResult);
            Assert.Equal(1, _closed);
            Assert.False(modPos.CloseDialog());
        }

        /// <summary>
        /// When the modPosTool argument is empty, a tool mismatch gives an error box and leaves
        /// code 0. When it is "Yes", a warning box appears instead: Yes records
        /// scMpTooldataNotMatching, and No leaves 0. No case modifies the row.
        /// </summary>
        [Theory]
        [InlineData("", "VIEWRCO_TXT_MODPOS_REPLACETOOL_ERROR_MSG", "OK", 0)]
        [InlineData("Yes", "VIEWRCO_TXT_MODPOS_REPLACETOOL_WARNING_MSG", "Yes", (int)ReturnCodeRobAPI.scMpTooldataNotMatching)]
        [InlineData("Yes", "VIEWRCO_TXT_MODPOS_REPLACETOOL_WARNING_MSG", "No", 0)]
        public void ToolMismatchAnswersAfterTheToolSetting(string modPosTool, string key, string button, int code)
        {
            _task.Tool = "tool1";
            TpsCtrlModPos modPos = _hosted(new TpsCtrlModPos(new TextPos(_module, 2, 0, 0), modPosTool, ""));
            modPos.ShowMe(_form);
            _click("Modify");
            Assert.Contains(_text(key), _boxText());
            _click(button);
            Assert.Equal(code, modPos.ModPosErrorCode);
            Assert.False(_modified(_module, 0));
            Assert.Equal(1, _closed);
        }

        /// <summary>
        /// The row has no WObj, so its work object counts as wobj0, which differs from the task's
        /// wobj1, and ModifyPosition throws scMpWobjdataNotMatching.
        /// </summary>
        [Fact]
        public void WorkObjectMismatchShowsTheError()
        {
            _task.WorkObject = "wobj1";
            TpsCtrlModPos modPos = _control(2);
            modPos.ModPosWithOutConfirm(_form);
            Assert.Contains(_text("VIEWRCO_TXT_MODPOS_REPLACEWOBJ_ERROR_MSG"), _boxText());
            Assert.Equal((int)ReturnCodeRobAPI.scMpWobjdataNotMatching, modPos.ModPosErrorCode);
            Assert.False(_modified(_module, 0));
        }

        /// <summary>
        /// The same retry prompt is expected both from ShowMe on row 2 and from the URL path. Only
        /// Yes modifies p10.
        /// </summary>
        [Theory]
        [InlineData(null, "Yes", true)]
        [InlineData(null, "No", false)]
        [InlineData("RAPID/T_ROB1/MainModule/p10", "Yes", true)]
        public void ExternalAxesNotActiveRetriesWithoutThemOnYes(string url, string button, bool modified)
        {
            _task.ExternalAxesActive = false;
            TpsCtrlModPos modPos = (url == null) ? _control(2) : _hosted(new TpsCtrlModPos(url));
            if (url == null)
            {
                modPos.ShowMe(_form);
            }
            else
            {
                modPos.ModPosOnSymbolUrl(_form, true);
            }
            _click("Modify");
            Assert.Contains(_text("VIEWRCO_TXT_MPEXTAXDEACTMSG"), _boxText());
            _click(button);
            Assert.Equal(modified, _modified(_module, 0));
            Assert.Equal(1, _closed);
        }

        /// <summary>
        /// An inactive task makes ModifyPosition throw scMpNoTCPRobotActive unless deactivated
        /// tasks are allowed. Setting AllowDeactivatedTask on the same control lets the second call
        /// succeed.
        /// </summary>
        [Fact]
        public void DeactivatedTaskIsModifiedOnlyWhenAllowed()
        {
            _task.Active = false;
            TpsCtrlModPos modPos = _control(2);
            modPos.ModPosWithOutConfirm(_form);
            Assert.Contains(_text("VIEWRCO_TXT_MPNOACTIVETCPROBOT"), _boxText());
            _click("OK");
            Assert.False(_modified(_module, 0));

            modPos.AllowDeactivatedTask = true;
            modPos.ModPosWithOutConfirm(_form);
            Assert.True(_modified(_module, 0));
            Assert.Equal(2, _closed);
        }

        /// <summary>
        /// GTPUMessageBox adds a CheckBox only when checkMark is set, so with ShowCheckMark off the
        /// confirm box has none.
        /// </summary>
        [Fact]
        public void CheckMarkTickedOnConfirmOpensTheInformationBox()
        {
            TpsCtrlModPos modPos = _control(2);
            modPos.ShowMe(_form);
            _box().Controls.OfType<CheckBox>().Single().Checked = true;
            _click("Modify");
            Assert.True(modPos.CheckMark);
            Assert.Contains(_text("VIEWRCO_TXT_MODPOS_DLG_INFOMSG"), _boxText());
            Assert.True(_modified(_module, 0));

            modPos = _control(3);
            modPos.ShowCheckMark = false;
            modPos.ShowMe(_form);
            Assert.Empty(_box().Controls.OfType<CheckBox>());
        }
    }
}
