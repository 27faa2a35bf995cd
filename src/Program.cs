/*
 * Each run first makes sure a scheduled task exists that reruns this executable through the day.
 * It then sets up logging to a .log file beside the executable and reads service names from a
 * .config file beside it. Installed services that are listed and stopped get started, and listed
 * names with no matching service are logged as a warning.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using Microsoft.Win32.TaskScheduler;

namespace KeepServicesAlive
{
    internal static class Program
    {
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof (Program));

        [STAThread]
        public static void Main()
        {
            CreateScheduledTask();
            // Given C:\Tools\KeepServicesAlive.exe, this gives C:\Tools\KeepServicesAlive.config,
            // and the log becomes C:\Tools\KeepServicesAlive.log.
            var path = Path.ChangeExtension(GetAssemblyFullPath(), "config");
            LoggerConfiguration.Configure(Path.ChangeExtension(path, ".log"));
            // Names are de-duplicated, so each matched service removes its entry and the names
            // left afterwards are those not installed.
            var serviceNames = GetServiceNames(path).Distinct().ToList();

            try
            {
                foreach (var service in ServiceController.GetServices().Where(x => serviceNames.Contains(x.ServiceName)))
                {
                    serviceNames.Remove(service.ServiceName);
                    // Only the Stopped state triggers a start, so services that are running or
                    // pending are left alone.
                    if (service.Status != ServiceControllerStatus.Stopped)
                        continue;
                    Logger.Info("Start " + service.ServiceName);
                    try
                    {
                        service.Start();
                    }
                    catch (Exception e)
                    {
                        // A failed start is logged and the loop moves on to the next service.
                        Logger.Error(e.Message);
                    }
                }
                if (serviceNames.Any())
                {
                    Logger.Warn("Service" + (serviceNames.Count == 1 ? "" : "s") + " not found on this machine: " + string.Join(", ", serviceNames));
                }
            }
            catch (Exception e)
            {
                // Other failures are logged rather than rethrown.
                Logger.Fatal(e.Message, e);
            }
        }

        private static void CreateScheduledTask()
        {
            using (var ts = new TaskService())
            {
                // If a task with this name already exists, it is kept unchanged and nothing is
                // registered.
                if (ts.AllTasks.Any(t => t.Name == "KeepServicesAlive"))
                    return;
                var task = ts.NewTask();
                task.RegistrationInfo.Description = "Check services and start them if necessary";
                task.Triggers.Add(
                    new DailyTrigger
                    {
                        StartBoundary = new DateTime(2000, 1, 1, 0, 0, 0),
                        DaysInterval = 1,
                        Repetition = new RepetitionPattern(new TimeSpan(0, 11, 25), new TimeSpan(0, 24 * 60 - 1, 0)),
                    });
                task.Actions.Add(new ExecAction(Path.ChangeExtension(GetAssemblyFullPath(), "exe")));
                ts.RootFolder.RegisterTaskDefinition("KeepServicesAlive", task);
            }
        }

        private static string GetAssemblyFullPath()
        {
            // CodeBase is a file URI, so the path is taken from it and unescaped, turning %20 back
            // into spaces.
            UriBuilder uriBuilder = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
            return Path.GetFullPath(Uri.UnescapeDataString(uriBuilder.Path));
        }

        private static IEnumerable<string> GetServiceNames(string path)
        {
            // Lines whose first non-blank character is /, :, # or ' are skipped. Each other line
            // keeps its trimmed text up to the first whitespace, so "  Spooler  # print" yields
            // "Spooler", and blank lines are dropped.
            return File.ReadLines(path)
                .Where(s => !Regex.IsMatch(s, @"^\s*[/:#']"))
                .Select(s => Regex.Replace(s.Trim(), @"\s.*", ""))
                .Where(s => !string.IsNullOrEmpty(s));
        }
    }
}
