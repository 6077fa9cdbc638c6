/*
 * Builds a RAPID program in the in-memory controller, with one task and one module, and lists the
 * module's rows in a ListBox. Clicking the button hosts a TpsCtrlModPos for the selected row. When
 * that control raises Closed, the list is reloaded from module.Lines so that a rewritten
 * declaration shows up.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Tps.Controls;

namespace DRAVEVIO.Robotics.Tps.Example
{
    /// <summary>
    /// Hosts TpsCtrlModPos as a pendant view does, on the stand-in controller: select a row and
    /// press the button to modify the position that the row uses.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            // The TaskInfo constructor adds the task to the static Rapid.Tasks, which URL lookups
            // and GetAllModPossible search.
            TaskInfo task = new TaskInfo("T_ROB1");
            // TargetData.ModifyPosition writes this text as the new value of the modified
            // declaration.
            task.RobotPosition = "[[500,100,600],[1,0,0,0],[0,0,0,0],[9E9,9E9,9E9,9E9,9E9,9E9]]";
            // Row 4 is "MoveJ p10, ...", which uses tool0, the task's default Tool, so the tool
            // check passes there.
            ModuleInfo module = new ModuleInfo(task, "MainModule",
                "MODULE MainModule",
                "  CONST robtarget p10 := [[400,0,700],[1,0,0,0],[0,0,0,0],[9E9,9E9,9E9,9E9,9E9,9E9]];",
                "  PERS robtarget p20 := [[400,200,500],[1,0,0,0],[0,0,0,0],[9E9,9E9,9E9,9E9,9E9,9E9]];",
                "  PROC main()",
                "    MoveJ p10, v500, z50, tool0;",
                "    MoveL p20, v100, fine, tool0;",
                "  ENDPROC",
                "ENDMODULE");

            Form form = new Form { Text = "MainModule", Size = new Size(640, 360) };
            ListBox rows = new ListBox { Dock = DockStyle.Fill, HorizontalScrollbar = true };
            Button modPosButton = new Button { Text = "Modify Position", Dock = DockStyle.Bottom, Height = 32 };
            rows.Items.AddRange(module.Lines);
            // Starting on row 4 means a first click finds exactly one target, p10.
            rows.SelectedIndex = 4;
            modPosButton.Click += delegate
            {
                // Only the row of this TextPos is used here; both columns are 0.
                TpsCtrlModPos modPos = new TpsCtrlModPos(new TextPos(module, rows.SelectedIndex, 0, 0));
                // The control gets its task and module before ShowMe, in the same order the tests'
                // _hosted helper uses.
                modPos.ActiveRapidScope(task, module, null);
                modPos.Closed += delegate
                {
                    // Items.Clear drops the selection, so the index is saved first and restored
                    // after the reload.
                    int selected = rows.SelectedIndex;
                    rows.Items.Clear();
                    // ModifyPosition stores new strings into the Lines array, and the ListBox
                    // still holds the old ones until it is refilled.
                    rows.Items.AddRange(module.Lines);
                    rows.SelectedIndex = selected;
                };
                modPos.ShowMe(form);
            };
            form.Controls.Add(rows);
            form.Controls.Add(modPosButton);
            Application.Run(form);
        }
    }
}
