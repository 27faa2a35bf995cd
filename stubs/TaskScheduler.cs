// Stands in for the Windows Task Scheduler: each registered task is a text file named after the
// task, in the folder that TASKS_DIR names ("tasks" when it is unset).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.Win32.TaskScheduler
{
    public class TaskService : IDisposable
    {
        internal static string Folder
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable("TASKS_DIR") ?? "tasks";
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        public IEnumerable<Task> AllTasks => Directory.GetFiles(Folder).Select(f => new Task { Name = Path.GetFileName(f) });

        public TaskFolder RootFolder { get; } = new TaskFolder();

        public TaskDefinition NewTask()
        {
            return new TaskDefinition();
        }

        /// <summary>
        /// The real TaskService releases its connection to the Task Scheduler when disposed, but
        /// this stub's Dispose does nothing.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class Task
    {
        public string Name { get; set; }
    }

    public class TaskFolder
    {
        /// <summary>
        /// Writes a text summary to a file and returns nothing, whereas the library registers the
        /// task with the scheduler and returns the registered Task.
        /// </summary>
        public void RegisterTaskDefinition(string path, TaskDefinition definition)
        {
            var lines = new[] { definition.RegistrationInfo.Description }
                .Concat(definition.Triggers.Select(t => "Daily from " + t.StartBoundary.ToString("s") + " every " + t.DaysInterval
                    + " day(s), repeating every " + t.Repetition.Interval + " for " + t.Repetition.Duration))
                .Concat(definition.Actions.Select(a => "Run " + a.Path));
            File.WriteAllLines(Path.Combine(TaskService.Folder, path), lines);
        }
    }

    public class TaskDefinition
    {
        public TaskRegistrationInfo RegistrationInfo { get; } = new TaskRegistrationInfo();
        public List<DailyTrigger> Triggers { get; } = new List<DailyTrigger>();
        public List<ExecAction> Actions { get; } = new List<ExecAction>();
    }

    public class TaskRegistrationInfo
    {
        public string Description { get; set; }
    }

    public class DailyTrigger
    {
        public DateTime StartBoundary { get; set; }
        public short DaysInterval { get; set; }
        public RepetitionPattern Repetition { get; set; }
    }

    public class RepetitionPattern
    {
        public RepetitionPattern(TimeSpan interval, TimeSpan duration)
        {
            Interval = interval;
            Duration = duration;
        }

        public TimeSpan Interval { get; }
        public TimeSpan Duration { get; }
    }

    public class ExecAction
    {
        public ExecAction(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }
}
