/*
 * Runs the KeepServicesAlive program as a separate dotnet process against the stub service manager
 * and task scheduler, then checks the files it leaves behind. Run writes the service list beside
 * the program, clears the log, points SERVICES_DIR and TASKS_DIR at fresh temporary folders from
 * NewFolder, and returns the exit code. Each test then reads the stub's task file, the service
 * files or the log to check task registration, the starting of services and the logging of errors.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace KeepServicesAlive.Tests
{
    // The tests share the program's list and log beside it, so they stay in one class, run in turn.
    public class ProgramTests
    {
        private static readonly string Folder = AppContext.BaseDirectory;
        private static readonly string Log = Path.Combine(Folder, "KeepServicesAlive.log");

        private static string NewFolder()
        {
            return Directory.CreateTempSubdirectory().FullName;
        }

        /// <summary>
        /// Deleting the log first means the log read afterwards holds only this run's lines, and
        /// File.Delete does nothing when the file is absent.
        /// </summary>
        private static int Run(string list, string services, string tasks)
        {
            File.WriteAllText(Path.Combine(Folder, "KeepServicesAlive.config"), list);
            File.Delete(Log);
            var start = new ProcessStartInfo("dotnet", "KeepServicesAlive.dll") { WorkingDirectory = Folder };
            // These variables point the stub ServiceController and TaskService at the given
            // folders instead of their "services" and "tasks" defaults under the working
            // directory.
            start.Environment["SERVICES_DIR"] = services;
            start.Environment["TASKS_DIR"] = tasks;
            using (var process = Process.Start(start))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        [Fact]
        public void FirstRunRegistersTheTaskAndLaterRunsLeaveIt()
        {
            var tasks = NewFolder();
            Run("", NewFolder(), tasks);
            var file = Path.Combine(tasks, "KeepServicesAlive");
            var text = File.ReadAllText(file);
            Assert.Contains("Check services and start them if necessary", text);
            // Both spans come from the stub's trigger line, which writes the repetition interval
            // and duration as TimeSpan text.
            Assert.Contains("00:11:25", text);
            Assert.Contains("23:59:00", text);
            Assert.Contains(Path.Combine(Folder, "KeepServicesAlive.exe"), text);

            // The file still reads "changed" after a second run, which shows that the program does
            // not register the task again when AllTasks already lists a task of that name.
            File.WriteAllText(file, "changed");
            Run("", NewFolder(), tasks);
            Assert.Equal("changed", File.ReadAllText(file));
        }

        [Fact]
        public void StartsStoppedListedServicesAndWarnsOfMissingOnes()
        {
            var services = NewFolder();
            File.WriteAllText(Path.Combine(services, "Alpha"), "Stopped");
            File.WriteAllText(Path.Combine(services, "Beta"), "Stopped");
            File.WriteAllText(Path.Combine(services, "Gamma"), "Running");
            File.SetAttributes(Path.Combine(services, "Beta"), FileAttributes.ReadOnly);
            // The expected log has exactly four messages, so the first five lines and the words
            // after Alpha name no service of their own. Alpha is listed three times but started
            // once, and Gamma, already Running, gets no message.
            var list = "/ Alpha\n: x\n  # x\n' x\n\nAlpha first of all\nBeta\nGamma\nAlpha\nMissingOne\nMissingTwo\n";

            Assert.Equal(0, Run(list, services, NewFolder()));
            Assert.Equal("Running", File.ReadAllText(Path.Combine(services, "Alpha")));
            var lines = File.ReadAllLines(Log);
            Assert.All(lines, l => Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d,\d{3} \S", l));
            // Each log line is a date, a time and a message, so splitting on spaces into at most
            // three parts leaves the whole message, spaces included, as the third part.
            var messages = lines.Select(l => l.Split(' ', 3)[2]).ToList();
            // The three start messages are sorted before the comparison, so their order is left
            // open, but the summary of missing services must come after them.
            Assert.Equal(new[] { "Cannot start service Beta", "Start Alpha", "Start Beta" }, messages.Take(3).Order());
            Assert.Equal(new[] { "Services not found on this machine: MissingOne, MissingTwo" }, messages.Skip(3));
        }

        [Fact]
        public void LogsAServiceManagerFailureAndExitsWithZero()
        {
            // A folder that does not exist makes the stub's GetServices throw
            // DirectoryNotFoundException, and the program must log its message and still exit with
            // 0.
            var missing = Path.Combine(NewFolder(), "missing");
            Assert.Equal(0, Run("Alpha\n", missing, NewFolder()));
            Assert.Contains("Could not find a part of the path '" + missing, File.ReadAllText(Log));
        }
    }
}
