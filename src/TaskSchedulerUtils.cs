/*
 * Creates, checks and removes Windows Task Scheduler tasks through the COM TaskScheduler interop,
 * using one connection that the static constructor opens and every method shares. Callers describe
 * a task with a TaskDataBase. ScheduleTask registers a hidden daily task with an exec action in
 * that object's folder, and TaskExists and UnscheduleTask look the task up or delete it by folder
 * and name. All three go through GetTaskFolder, which starts the scheduler service when it reports
 * not running and creates the folder under the root when GetFolder throws IOException. The public
 * methods swallow their failures, which show up only as false or as no change.
 */
using System;
using System.Globalization;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;
using TaskScheduler;

namespace Intel.SBA.Utils
{
    public class TaskSchedulerUtils
    {
        #region Constants

        protected const string TaskSchedulerDateTimeFormat = "yyyy-MM-ddTHH:mm:ss";
        /// <summary>
        /// This is a signed HRESULT larger than int.MaxValue, so comparisons with
        /// ExternalException.ErrorCode use an unchecked cast to get the matching negative int.
        /// </summary>
        private const uint TaskSchedulerNotRunning = 0x80041315;

        #endregion

        #region Members

        private static readonly TaskSchedulerClass TaskSchedulerClass;

        #endregion

        #region Constructors

        static TaskSchedulerUtils()
        {
            TaskSchedulerClass = new TaskSchedulerClass();
            // Null arguments connect to the local machine as the current user. If this throws, the
            // type fails to initialize, and every later use of the class throws
            // TypeInitializationException.
            TaskSchedulerClass.Connect(null, null, null, null);
        }

        #endregion

        #region Public Methods

        public static bool TaskExists(TaskDataBase taskData)
        {
            try
            {
                // Any exception counts as the task being absent, including a folder that cannot be
                // opened.
                GetTaskFolder(taskData.TaskFolderPath).GetTask(taskData.TaskName);
            }
            catch
            {
                return false;
            }
            return true;
        }

        public static void ScheduleTask(TaskDataBase taskData)
        {
            try
            {
                // An existing task with the same folder and name is left untouched, so changed
                // TaskDataBase values only take effect after UnscheduleTask. Because of this early
                // return, the TASK_CREATE_OR_UPDATE flag below only ever creates.
                SbaLogger.Instance.Verbose("Scheduling " + taskData.TaskName);
                //if object already exist return don't bother to create one
                if (TaskExists(taskData))
                {
                    SbaLogger.Instance.Verbose("Scheduling " + taskData.TaskName + " already exists");
                    return;
                }

                ITaskDefinition task = TaskSchedulerClass.NewTask(0);

                //set it's security option
                task.Settings.Hidden = true;
                // StartWhenAvailable lets a start that was missed while the machine was off run as
                // soon as possible afterwards. The two battery settings keep the task starting and
                // running on battery power.
                task.Settings.StartWhenAvailable = true;
                task.Settings.DisallowStartIfOnBatteries = false;
                task.Settings.StopIfGoingOnBatteries = false;
                task.Settings.MultipleInstances = taskData.TaskInstancesPolicy;
                task.Principal.RunLevel = taskData.TaskRunLevel;

                //Task's description
                task.RegistrationInfo.Author = taskData.ProductName;
                task.RegistrationInfo.Description = string.Format(LocalizedMessages.GetMessage(MessagesId.HealthCenterTaskSchedulerTasksDescription), taskData.ProductName);

                //Schedule the trigger
                DateTime dt = DateTime.Now.AddDays(taskData.FirstRunDelayDays);
                // StartBoundary is local time with no offset, written with the invariant culture
                // so its digits and separators don't change with the user's locale. For example,
                // FirstRunDelayDays 3 and TaskFrequencyInDays 7 give a first run three days from
                // now at the current clock time, then a run every seventh day.
                string time = dt.ToString(TaskSchedulerDateTimeFormat, CultureInfo.InvariantCulture);
                IDailyTrigger daily = task.Triggers.Create(_TASK_TRIGGER_TYPE2.TASK_TRIGGER_DAILY) as IDailyTrigger;
                SbaLogger.Instance.Verbose("Start date in  " + taskData.FirstRunDelayDays + " days is at " + time);
                SbaLogger.Instance.Verbose("Runs every " + taskData.TaskFrequencyInDays + " days");
                daily.StartBoundary = time;
                daily.DaysInterval = taskData.TaskFrequencyInDays;
                SbaLogger.Instance.Verbose("Creating the trigger ");

                //Schedule an action
                IExecAction action = task.Actions.Create(_TASK_ACTION_TYPE.TASK_ACTION_EXEC) as IExecAction;
                SbaLogger.Instance.Verbose("Running " + taskData.ActionPath);
                action.Path = taskData.ActionPath;
                action.Arguments = taskData.Arguments;
                // Registration is what makes the task exist. It uses the caller's user id and
                // logon type with a null password, and if it throws, the definition built above is
                // dropped and the catch hides the failure from the caller.
                GetTaskFolder(taskData.TaskFolderPath).RegisterTaskDefinition(taskData.TaskName, task, (int)_TASK_CREATION.TASK_CREATE_OR_UPDATE, taskData.UserId, null, taskData.LogonType, "");
                SbaLogger.Instance.Verbose("Scheduling " + taskData.TaskName + " DONE");
            }
            catch(Exception) 
            {
            }
        }

        public static void UnscheduleTask(TaskDataBase taskData)
        {
            try
            {
                // A missing task or folder throws, and the exception is ignored, so unscheduling
                // twice is harmless.
                GetTaskFolder(taskData.TaskFolderPath).DeleteTask(taskData.TaskName, 0);
            }
            catch
            {
                //throw trashed silently, if the scheduled task doesn't exist
            }
        }

        #endregion

        #region Protected Static Methods

        /// <summary>
        /// The folder is returned directly, returned after starting a stopped scheduler service, or
        /// created under the root when GetFolder throws IOException. A COM error with any other
        /// code, or an error raised inside those handlers, reaches code that at most starts the
        /// service or logs. Execution then falls through to a final GetFolder outside any try, so a
        /// lasting failure reaches the caller as an exception.
        /// </summary>
        protected static ITaskFolder GetTaskFolder(string taskFolderPath)
        {
            try
            {
                try
                {
                    return TaskSchedulerClass.GetFolder(taskFolderPath);
                }
                catch (ExternalException comException)
                {
                    //Scheduler not running, starting the service
                    if ( comException.ErrorCode == unchecked((int)TaskSchedulerNotRunning) )
                    {
                        WindowsServiceAPIs.StartService(WindowsServiceAPIs.TaskSchedulerServiceName, 1);
                        return TaskSchedulerClass.GetFolder(taskFolderPath);
                    }
                }
                catch (IOException)
                {
                    // Creates the requested path under the root folder and returns the new folder
                    // in place of the lookup.
                    return TaskSchedulerClass.GetFolder("\\").CreateFolder(taskFolderPath);
                }
            }
            catch (ExternalException comException)
            {
               //Scheduler service not running, starting the service
                  if (comException.ErrorCode == unchecked((int)TaskSchedulerNotRunning))
                  {
                    WindowsServiceAPIs.StartService(WindowsServiceAPIs.TaskSchedulerServiceName, 1);
                 }
            }            
            catch (Exception)
            {
                SbaLogger.Instance.SupportInfo(string.Format(Intel.SBA.Utils.SupportInfo.GetTaskFolderPathFails, taskFolderPath));
            }

            return TaskSchedulerClass.GetFolder(taskFolderPath);
        }

        #endregion

    }

    public class TaskDataBase
    {
        #region Public Properties

        public _TASK_LOGON_TYPE LogonType { get; set; }

        public string ProductName { get; set; }

        public string UserId { get; set; }

        public string ActionPath { get; set; }

        public string Arguments { get; set; }

        public string TaskName { get; set; }

        /// <summary>
        /// Virtual so that subclasses can choose another folder. The default is one folder directly
        /// under the root, named by a non-localized message.
        /// </summary>
        public virtual string TaskFolderPath
        {
            get { return "\\" + LocalizedMessages.GetMessage(NonLocalizedMessagesId.ProgramDataFolderName); }
        }

        public _TASK_RUNLEVEL TaskRunLevel { get; set; }

        public _TASK_INSTANCES_POLICY TaskInstancesPolicy { get { return _taskInstancesPolicy; } set { _taskInstancesPolicy = value; } }

        /// <summary>
        /// The default IGNORE_NEW means a trigger that fires while a previous run is still going
        /// starts nothing. The other properties default to null or zero.
        /// </summary>
        private _TASK_INSTANCES_POLICY _taskInstancesPolicy = _TASK_INSTANCES_POLICY.TASK_INSTANCES_IGNORE_NEW;

        /// <summary>
        /// A short because the daily trigger's DaysInterval it is copied into is a short.
        /// </summary>
        public short TaskFrequencyInDays { get; set; }

        /// <summary>
        /// Added to DateTime.Now as days, so 0 puts the first run at the moment of scheduling.
        /// </summary>
        public int FirstRunDelayDays { get; set; }

        #endregion
    }
}
