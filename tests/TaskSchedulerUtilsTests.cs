/*
 * Schedules, checks and unschedules one task in the Windows Task Scheduler, and checks a support
 * text read from the library's resources.
 */
using TaskScheduler;
using Xunit;

namespace Intel.SBA.Utils.Tests
{
    public class TaskSchedulerUtilsTests
    {
        [Fact]
        public void ScheduledTaskExistsUntilItIsUnscheduled()
        {
            TaskDataBase task = new TaskDataBase
            {
                TaskName = "PC Health Check",
                ProductName = "Intel(R) Small Business Advantage",
                ActionPath = "/bin/true",
                Arguments = "--check",
                LogonType = _TASK_LOGON_TYPE.TASK_LOGON_SERVICE_ACCOUNT,
                UserId = "SYSTEM",
                TaskFrequencyInDays = 1,
                FirstRunDelayDays = 1
            };

            Assert.Equal("\\SBA", task.TaskFolderPath);
            // The machine must not already hold this task in the \SBA folder, or the test fails
            // here.
            Assert.False(TaskSchedulerUtils.TaskExists(task));

            TaskSchedulerUtils.ScheduleTask(task);
            Assert.True(TaskSchedulerUtils.TaskExists(task));
            // Scheduling the same task a second time must not throw and must leave it in place.
            TaskSchedulerUtils.ScheduleTask(task);
            Assert.True(TaskSchedulerUtils.TaskExists(task));

            TaskSchedulerUtils.UnscheduleTask(task);
            Assert.False(TaskSchedulerUtils.TaskExists(task));
            // Unscheduling a task that is already gone must still complete without throwing.
            TaskSchedulerUtils.UnscheduleTask(task);
        }

        [Fact]
        public void SupportInfoTextsComeFromTheResource()
        {
            // The expected text holds a literal backslash followed by n rather than a line break,
            // plus a {0} placeholder for the folder path.
            Assert.Equal("Task Folder path \"{0}\" could not be loaded.\\n Please make sure Windows task scheduler service is running", SupportInfo.GetTaskFolderPathFails);
        }
    }
}
