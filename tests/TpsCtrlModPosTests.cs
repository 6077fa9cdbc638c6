using System;
using System.Linq;
using System.Windows.Forms;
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
        private const string Old = "[[0,0,0],[1,0,0,0],[0,0,0,0],[9E9,9E9,9E9,9E9,9E9,9E9]]";
        private const string RobotPosition = "[[1,2,3],[1,0,0,0],[0,0,0,0],[9E9,9E9,9E9,9E9,9E9,9E9]]";
        private Form _form = new Form();
        private TaskInfo _task;
        private ModuleInfo _module;
        private int _closed;

        public TpsCtrlModPosTests()
        {
            Rapid.Tasks.Clear();
            _task = new TaskInfo("T_ROB1") { RobotPosition = RobotPosition };
            _module = _newModule(_task);
            _form.Show();
        }

        public void Dispose()
        {
            _form.Dispose();
        }

        #region helpers
        /// <summary>
        /// Rows: 0 and 1 declare p10 and p20, 2 uses p10, 3 uses both, 4 uses none.
        /// </summary>
        private static ModuleInfo _newModule(TaskInfo task)
        {
            return new ModuleInfo(task, "MainModule",
                "VAR robtarget p10 := " + Old + ";",
                "PERS robtarget p20 := " + Old + ";",
                "MoveL p10, v100, fine, tool0;",
                "MoveC p10, p20, v100, fine, tool0;",
                "WaitTime 1;");
        }

        private TpsCtrlModPos _control(int row)
        {
            TpsCtrlModPos modPos = new TpsCtrlModPos(new TextPos(_module, row, 0, 0));
            modPos.ActiveRapidScope(_task, _module, null);
            modPos.Closed += delegate { _closed++; };
            return modPos;
        }

        private Control _box()
        {
            return _form.Controls[0];
        }

        private string _boxText()
        {
            return string.Join("\n", _box().Controls.OfType<Label>().Select(l => l.Text));
        }

        private void _click(string text)
        {
            _box().Controls.OfType<Button>().First(b => b.Text == text).PerformClick();
        }

        private bool _modified(ModuleInfo module, int row)
        {
            return module.Lines[row].Contains(RobotPosition);
        }

        private static string _text(string key)
        {
            return new TpsResourceManager().GetString(key);
        }
        #endregion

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

        [Fact]
        public void CloseDialogAfterCancelledReplaceFindsNoBox()
        {
            TpsCtrlModPos modPos = _control(2);
            modPos.ModPosOnTargetString(_form, "p20", true);
            _click("Cancel");
            Assert.False(modPos.CloseDialog());
            Assert.Equal(1, _closed);
        }
    }
}
