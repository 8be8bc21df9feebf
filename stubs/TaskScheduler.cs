// Stand-in for the Task Scheduler's COM interop (there is no COM here). It keeps the folders
// and the registered tasks in memory for the life of the process: the root folder "\" exists,
// a folder or task that isn't there throws FileNotFoundException, TASK_CREATE_OR_UPDATE
// registers or replaces a task and DeleteTask removes it.
using System;
using System.Collections.Generic;
using System.IO;

namespace TaskScheduler
{
    #region Enumerations

    public enum _TASK_TRIGGER_TYPE2
    {
        TASK_TRIGGER_DAILY = 2
    }

    public enum _TASK_ACTION_TYPE
    {
        TASK_ACTION_EXEC = 0
    }

    public enum _TASK_CREATION
    {
        TASK_CREATE_OR_UPDATE = 6
    }

    public enum _TASK_LOGON_TYPE
    {
        TASK_LOGON_NONE = 0,
        TASK_LOGON_PASSWORD = 1,
        TASK_LOGON_S4U = 2,
        TASK_LOGON_INTERACTIVE_TOKEN = 3,
        TASK_LOGON_GROUP = 4,
        TASK_LOGON_SERVICE_ACCOUNT = 5
    }

    public enum _TASK_RUNLEVEL
    {
        TASK_RUNLEVEL_LUA = 0,
        TASK_RUNLEVEL_HIGHEST = 1
    }

    public enum _TASK_INSTANCES_POLICY
    {
        TASK_INSTANCES_PARALLEL = 0,
        TASK_INSTANCES_QUEUE = 1,
        TASK_INSTANCES_IGNORE_NEW = 2,
        TASK_INSTANCES_STOP_EXISTING = 3
    }

    #endregion

    #region Interfaces

    public interface ITaskFolder
    {
        IRegisteredTask GetTask(string path);

        IRegisteredTask RegisterTaskDefinition(string path, ITaskDefinition definition, int flags, object userId, object password, _TASK_LOGON_TYPE logonType, object sddl);

        void DeleteTask(string name, int flags);

        ITaskFolder CreateFolder(string subFolderName, object sddl = null);
    }

    public interface ITaskDefinition
    {
        TaskSettings Settings { get; }

        TaskPrincipal Principal { get; }

        RegistrationInfo RegistrationInfo { get; }

        TriggerCollection Triggers { get; }

        ActionCollection Actions { get; }
    }

    public interface IDailyTrigger
    {
        string StartBoundary { get; set; }

        short DaysInterval { get; set; }
    }

    public interface IExecAction
    {
        string Path { get; set; }

        string Arguments { get; set; }
    }

    public interface IRegisteredTask
    {
    }

    #endregion

    #region Classes

    public class TaskSchedulerClass
    {
        private static readonly Dictionary<string, TaskFolder> Folders = new Dictionary<string, TaskFolder>(StringComparer.OrdinalIgnoreCase)
        {
            { "\\", new TaskFolder("\\") }
        };

        /// <summary>
        /// Connect does nothing in this stub, while the real scheduler connects to the Task
        /// Scheduler service and fails when it cannot reach it.
        /// </summary>
        public void Connect(object serverName, object user, object domain, object password)
        {
        }

        public ITaskFolder GetFolder(string path)
        {
            lock (Folders)
            {
                TaskFolder folder;
                if (!Folders.TryGetValue(path, out folder))
                {
                    throw new FileNotFoundException("The task folder does not exist.", path);
                }
                return folder;
            }
        }

        public ITaskDefinition NewTask(uint flags)
        {
            return new TaskDefinition();
        }

        private class TaskFolder : ITaskFolder
        {
            private readonly string _path;
            private readonly Dictionary<string, RegisteredTask> _tasks = new Dictionary<string, RegisteredTask>(StringComparer.OrdinalIgnoreCase);

            public TaskFolder(string path)
            {
                _path = path;
            }

            public IRegisteredTask GetTask(string path)
            {
                lock (_tasks)
                {
                    RegisteredTask task;
                    if (!_tasks.TryGetValue(path, out task))
                    {
                        throw new FileNotFoundException("The task does not exist.", path);
                    }
                    return task;
                }
            }

            public IRegisteredTask RegisterTaskDefinition(string path, ITaskDefinition definition, int flags, object userId, object password, _TASK_LOGON_TYPE logonType, object sddl)
            {
                lock (_tasks)
                {
                    // Every flags value registers or replaces the task in this stub, and the
                    // definition, account, password, logon type and security descriptor are
                    // ignored; the real folder honours the flags and stores the definition under
                    // the given account.
                    return _tasks[path] = new RegisteredTask();
                }
            }

            public void DeleteTask(string name, int flags)
            {
                lock (_tasks)
                {
                    if (!_tasks.Remove(name))
                    {
                        throw new FileNotFoundException("The task does not exist.", name);
                    }
                }
            }

            public ITaskFolder CreateFolder(string subFolderName, object sddl = null)
            {
                string path = _path.TrimEnd('\\') + "\\" + subFolderName.TrimStart('\\');
                lock (Folders)
                {
                    if (Folders.ContainsKey(path))
                    {
                        throw new IOException("The task folder already exists: " + path);
                    }
                    return Folders[path] = new TaskFolder(path);
                }
            }
        }

        private class RegisteredTask : IRegisteredTask
        {
        }

        private class TaskDefinition : ITaskDefinition
        {
            public TaskSettings Settings { get; } = new TaskSettings();

            public TaskPrincipal Principal { get; } = new TaskPrincipal();

            public RegistrationInfo RegistrationInfo { get; } = new RegistrationInfo();

            public TriggerCollection Triggers { get; } = new TriggerCollection();

            public ActionCollection Actions { get; } = new ActionCollection();
        }
    }

    public class TaskSettings
    {
        public bool Hidden { get; set; }

        public bool StartWhenAvailable { get; set; }

        public bool DisallowStartIfOnBatteries { get; set; }

        public bool StopIfGoingOnBatteries { get; set; }

        public _TASK_INSTANCES_POLICY MultipleInstances { get; set; }
    }

    public class TaskPrincipal
    {
        public _TASK_RUNLEVEL RunLevel { get; set; }
    }

    public class RegistrationInfo
    {
        public string Author { get; set; }

        public string Description { get; set; }
    }

    public class TriggerCollection : List<IDailyTrigger>
    {
        /// <summary>
        /// Any trigger type gives a daily trigger in this stub; the real collection creates a
        /// trigger of the requested type.
        /// </summary>
        public object Create(_TASK_TRIGGER_TYPE2 type)
        {
            var trigger = new DailyTrigger();
            Add(trigger);
            return trigger;
        }

        private class DailyTrigger : IDailyTrigger
        {
            public string StartBoundary { get; set; }

            public short DaysInterval { get; set; }
        }
    }

    public class ActionCollection : List<IExecAction>
    {
        /// <summary>
        /// Any action type gives an exec action in this stub, unlike the real collection, which
        /// creates the requested kind.
        /// </summary>
        public object Create(_TASK_ACTION_TYPE type)
        {
            var action = new ExecAction();
            Add(action);
            return action;
        }

        private class ExecAction : IExecAction
        {
            public string Path { get; set; }

            public string Arguments { get; set; }
        }
    }

    #endregion
}
