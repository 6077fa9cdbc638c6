// Stand-in for the robot controller (a device): an in-memory controller with no robot behind it,
// written from what TpsCtrlModPos calls; not the controller's own code. A module is a list of
// text lines; rows and columns count from 0.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace DRAVEVIO.Robotics.Dcl
{
    /// <summary>
    /// Return codes of the controller
    /// </summary>
    public enum ReturnCodeRobAPI
    {
        scNoError = 0,
        scMpExtAxisNotActive,
        scContextConflictTaskMayBeLost,
        scMpUrlError,
        scMpTooldataNotMatching,
        scMpWobjdataNotMatching,
        scMpMecunitNotInLmt,
        scIllegalPos,
        scSymbolNotFound,
        scMpObjNotMpable,
        scMpStrategyNotActiveReject,
        scMpNoTCPRobotActive
    }

    /// <summary>
    /// Controller error, carrying its return code as HResult
    /// </summary>
    public class GeneralException : Exception
    {
        public GeneralException(ReturnCodeRobAPI code)
            : this(code.ToString(), (int)code, null)
        {
        }

        public GeneralException(string message, int hResult, Exception inner)
            : base(message, inner)
        {
            HResult = hResult;
        }
    }
}

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
    public enum TaskMotionState { Normal, Single }

    public enum ModPosExternalAxis { UsedIfSpecified, NotUsed }

    public enum ReplaceMode { NoReplace }

    public enum QueryMode { NoQuery, Query }

    public enum SymbolType { Variable, Persistent, Constant }

    /// <summary>
    /// A task and its robot's state. A new task joins Rapid.Tasks.
    /// </summary>
    public class TaskInfo
    {
        public TaskInfo(string name)
        {
            Name = name;
            Rapid.Tasks.Add(this);
        }

        public string Name { get; private set; }
        public List<ModuleInfo> Modules { get; } = new List<ModuleInfo>();
        public TaskMotionState MotionPointerState { get; set; }
        public TextPos MotionPointer { get; set; }
        public TextPos ProgramPointer { get; set; }
        public bool Active { get; set; } = true;
        public string RobotPosition { get; set; } = "[[0,0,0],[1,0,0,0],[0,0,0,0],[9E9,9E9,9E9,9E9,9E9,9E9]]";
        public string Tool { get; set; } = "tool0";
        public string WorkObject { get; set; } = "wobj0";
        public bool ExternalAxesActive { get; set; } = true;
    }

    /// <summary>
    /// A module of a task: its text lines. A new module joins its task's Modules.
    /// </summary>
    public class ModuleInfo
    {
        public ModuleInfo(TaskInfo task, string name, params string[] lines)
        {
            TaskInfo = task;
            Name = name;
            Lines = lines;
            task.Modules.Add(this);
        }

        public TaskInfo TaskInfo { get; private set; }
        public string Name { get; private set; }
        public string[] Lines { get; private set; }
    }

    public class TextPos
    {
        public TextPos(ModuleInfo module, int row, int startColumn, int endColumn)
        {
            ModuleInfo = module;
            StartRow = row;
            StartColumn = startColumn;
            EndColumn = endColumn;
        }

        public ModuleInfo ModuleInfo { get; private set; }
        public int StartRow { get; private set; }
        public int StartColumn { get; private set; }
        public int EndColumn { get; private set; }
    }

    public class RoutineInfo
    {
    }

    /// <summary>
    /// A robtarget declared in a module, and the row that uses it (null for none)
    /// </summary>
    public class SymbolInfo
    {
        internal SymbolInfo(ModuleInfo module, int row, string name, SymbolType type, TextPos usedOn)
        {
            Module = module;
            Row = row;
            Name = name;
            Type = type;
            UsedOn = usedOn;
        }

        public string Name { get; private set; }
        public SymbolType Type { get; private set; }
        internal ModuleInfo Module { get; private set; }
        internal int Row { get; private set; }
        internal TextPos UsedOn { get; private set; }
    }

    public class TargetCollection : List<SymbolInfo>
    {
    }

    public class PositionCollection : List<TextPos>
    {
    }

    /// <summary>
    /// All tasks of the controller
    /// </summary>
    public class Rapid : IDisposable
    {
        public static readonly List<TaskInfo> Tasks = new List<TaskInfo>();

        /// <summary>
        /// The motion pointer of each active task that has one
        /// </summary>
        public PositionCollection GetAllModPossible()
        {
            PositionCollection all = new PositionCollection();
            foreach (TaskInfo task in Tasks)
            {
                if (task.Active && task.MotionPointer != null)
                {
                    all.Add(task.MotionPointer);
                }
            }
            return all;
        }

        /// <summary>
        /// Modifies the first target at each motion pointer
        /// </summary>
        public void ModifyAllPositions(ModPosExternalAxis checkExtAxis)
        {
            foreach (TextPos pos in GetAllModPossible())
            {
                new TargetData(new Module(pos.ModuleInfo).GetSymbol(pos)).ModifyPosition(checkExtAxis, false);
            }
        }

        /// <summary>
        /// Holds nothing to free
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class Task : IDisposable
    {
        private TaskInfo _info;

        public Task(TaskInfo info)
        {
            _info = info;
        }

        public TaskMotionState MotionPointerState
        {
            get { return _info.MotionPointerState; }
        }

        /// <summary>
        /// Modifies the robtarget that url names: RAPID/task/module/name
        /// </summary>
        public void ModifyPositionByUrl(string url, ModPosExternalAxis checkExtAxis, bool allowDeactivated)
        {
            string[] parts = url.Split('/');
            TaskInfo task = (parts.Length == 4 && parts[0] == "RAPID") ?
                Rapid.Tasks.Find(t => t.Name == parts[1]) : null;
            ModuleInfo module = (task == null) ? null : task.Modules.Find(m => m.Name == parts[2]);
            if (module == null)
            {
                throw new GeneralException(ReturnCodeRobAPI.scMpUrlError);
            }
            SymbolInfo symbol = new Module(module).Declarations(null).Find(s => s.Name == parts[3]);
            if (symbol == null)
            {
                throw new GeneralException(ReturnCodeRobAPI.scSymbolNotFound);
            }
            new TargetData(symbol).ModifyPosition(checkExtAxis, allowDeactivated);
        }

        /// <summary>
        /// Holds nothing to free
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class Module : IDisposable
    {
        /// <summary>
        /// A robtarget declaration up to its value
        /// </summary>
        internal static readonly Regex Declaration =
            new Regex(@"^\s*(VAR|PERS|CONST)\s+robtarget\s+(\w+)\s*:=\s*");
        private ModuleInfo _info;

        public Module(ModuleInfo info)
        {
            _info = info;
        }

        /// <summary>
        /// The robtargets declared in the module whose names stand as words on pos's row. A
        /// declaration row offers none.
        /// </summary>
        public TargetCollection ModPossible(TextPos pos)
        {
            TargetCollection result = new TargetCollection();
            string row = _info.Lines[pos.StartRow];
            if (!Declaration.IsMatch(row))
            {
                result.AddRange(Declarations(pos).FindAll(s => Regex.IsMatch(row, @"\b" + s.Name + @"\b")));
            }
            return result;
        }

        public SymbolInfo GetSymbol(TextPos pos)
        {
            TargetCollection targets = ModPossible(pos);
            if (targets.Count == 0)
            {
                throw new GeneralException(ReturnCodeRobAPI.scSymbolNotFound);
            }
            return targets[0];
        }

        /// <summary>
        /// Replaces the columns [StartColumn, EndColumn) of pos's row with text. The program
        /// pointer on that row is lost with QueryMode.Query, and stops it with NoQuery.
        /// </summary>
        public void SetText(TextPos pos, string text, ReplaceMode replaceMode, QueryMode queryMode)
        {
            TextPos pp = _info.TaskInfo.ProgramPointer;
            if (pp != null && pp.ModuleInfo == _info && pp.StartRow == pos.StartRow)
            {
                if (queryMode == QueryMode.NoQuery)
                {
                    throw new GeneralException(ReturnCodeRobAPI.scContextConflictTaskMayBeLost);
                }
                _info.TaskInfo.ProgramPointer = null;
            }
            string row = _info.Lines[pos.StartRow];
            _info.Lines[pos.StartRow] = row.Substring(0, pos.StartColumn) + text + row.Substring(pos.EndColumn);
        }

        /// <summary>
        /// The robtargets declared in the module, as used on the row usedOn
        /// </summary>
        internal List<SymbolInfo> Declarations(TextPos usedOn)
        {
            List<SymbolInfo> result = new List<SymbolInfo>();
            for (int row = 0; row < _info.Lines.Length; row++)
            {
                Match m = Declaration.Match(_info.Lines[row]);
                if (m.Success)
                {
                    string kind = m.Groups[1].Value;
                    result.Add(new SymbolInfo(_info, row, m.Groups[2].Value, (kind == "VAR") ? SymbolType.Variable :
                        (kind == "PERS") ? SymbolType.Persistent : SymbolType.Constant, usedOn));
                }
            }
            return result;
        }

        /// <summary>
        /// Holds nothing to free
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class TargetData : IDisposable
    {
        private SymbolInfo _symbol;

        public TargetData(SymbolInfo symbol)
        {
            _symbol = symbol;
        }

        /// <summary>
        /// Writes the task's RobotPosition as the value of the robtarget's declaration, once the
        /// task, the row's tool and work object and the external axes allow it.
        /// </summary>
        public void ModifyPosition(ModPosExternalAxis checkExtAxis, bool allowDeactivated)
        {
            ModuleInfo module = _symbol.Module;
            TaskInfo task = module.TaskInfo;
            if (!task.Active && !allowDeactivated)
            {
                throw new GeneralException(ReturnCodeRobAPI.scMpNoTCPRobotActive);
            }
            if (_symbol.UsedOn != null)
            {
                string row = module.Lines[_symbol.UsedOn.StartRow];
                if (row.Substring(row.LastIndexOf(',') + 1).Split('\\', ';')[0].Trim() != task.Tool)
                {
                    throw new GeneralException(ReturnCodeRobAPI.scMpTooldataNotMatching);
                }
                Match wobj = Regex.Match(row, @"\\WObj\s*:=\s*(\w+)");
                if ((wobj.Success ? wobj.Groups[1].Value : "wobj0") != task.WorkObject)
                {
                    throw new GeneralException(ReturnCodeRobAPI.scMpWobjdataNotMatching);
                }
            }
            if (!task.ExternalAxesActive && checkExtAxis == ModPosExternalAxis.UsedIfSpecified)
            {
                throw new GeneralException(ReturnCodeRobAPI.scMpExtAxisNotActive);
            }
            module.Lines[_symbol.Row] = Module.Declaration.Match(module.Lines[_symbol.Row]).Value +
                task.RobotPosition + ";";
        }

        /// <summary>
        /// Holds nothing to free
        /// </summary>
        public void Dispose()
        {
        }
    }
}
