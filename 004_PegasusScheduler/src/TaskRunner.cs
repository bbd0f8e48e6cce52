/*
 * Drives scheduled work on one background thread. Once a second it queues the tasks whose schedule
 * matches the current minute, then drains the queue, running each entry in turn. A run loads the
 * task, dispatches on its type, writes a TaskEvent with its result and report, and on failure may
 * queue a notification e-mail as a message batch. Chains run their steps through the same RunTask,
 * so each step gets its own event and its own failure e-mail. The running set is the only state
 * shared with service calls, and every access to it takes its lock.
 */
using Pegasus.Scheduler.EF;
using Pegasus.Scheduler.Messaging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;

namespace Pegasus.Scheduler
{
    /// <summary>
    /// Queues the scheduled tasks when they fall due, and runs the queued tasks one at a time in
    /// their Sequence order, recording each run as a TaskEvent.
    /// </summary>
    static class TaskRunner
    {
        /// <summary>
        /// Ids of tasks in the middle of a run. IsRunning reads it from service threads, so every
        /// access locks it.
        /// </summary>
        private static readonly HashSet<int> running = new HashSet<int>();

        internal static void Start()
        {
            new Thread(() =>
            {
                while (!ConfigurationManager.ServiceStopping)
                {
                    try
                    {
                        // Planning comes before running, so a task that falls due this minute is
                        // queued and run in the same pass.
                        PlanDueTasks(DateTime.Now);
                        RunQueuedTasks();
                    }
                    catch (Exception ex)
                    {
                        // A failure is logged and the loop carries on after the pause, so one bad
                        // pass does not stop the thread.
                        Program.WriteToEventLogError(Utilities.FormatException(ex));
                    }
                    // With one-second passes each minute is checked about sixty times;
                    // PlanDueTasks keeps a task from being queued more than once.
                    Thread.Sleep(1000);
                }
            }) { IsBackground = true, Name = "Task runner" }.Start();
        }

        internal static bool IsRunning(int taskId)
        {
            lock (running)
            {
                return running.Contains(taskId);
            }
        }

        /// <summary>
        /// An enabled weekdays ("MTWTFSS", '-' for a day off), monthdays (day numbers) or single
        /// (a date) task falls due in the minute of its time (HH:mm) on its days.
        /// </summary>
        internal static bool FallsDue(Task task, DateTime at)
        {
            // The time must equal the minute exactly in HH:mm form, so "9:00" never matches 09:00.
            if (!task.Enabled || task.ScheduleTime != at.ToString("HH:mm", CultureInfo.InvariantCulture) || task.ScheduleDays == null)
            {
                return false;
            }
            switch (task.ScheduleMode)
            {
                case "weekdays":
                case "days":
                    // Shifts DayOfWeek so Monday is 0 and Sunday 6, matching "MTWTFSS". A
                    // Wednesday gives (3+6)%7 = 2, the third character.
                    int day = ((int)at.DayOfWeek + 6) % 7;
                    // A days string of any other length never falls due.
                    return task.ScheduleDays.Length == 7 && task.ScheduleDays[day] != '-';
                case "monthdays":
                    // Day numbers are compared as text after trimming, so "1, 15" matches the 1st
                    // and 15th but "01" matches nothing.
                    return task.ScheduleDays.Split(',').Any(d => d.Trim() == at.Day.ToString(CultureInfo.InvariantCulture));
                case "single":
                    DateTime date;
                    // The date is parsed in the current culture's format, and only its date part
                    // is compared.
                    return DateTime.TryParse(task.ScheduleDays, out date) && date.Date == at.Date;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Queue each task that falls due now, once: the PlannedTask of that minute says it was.
        /// </summary>
        internal static void PlanDueTasks(DateTime now)
        {
            // Every pass within the same minute builds the same key, which is what makes planning
            // run only once per minute.
            string schedule = now.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
            using (Context context = ContextWrapper.NewContext())
            {
                // Enabled tasks are loaded first, and FallsDue then runs in memory because a C#
                // method cannot be translated into the database query.
                foreach (Task task in context.Tasks.Where(t => t.Enabled).ToList().Where(t => FallsDue(t, now)))
                {
                    if (!context.PlannedTasks.Any(p => p.Task.TaskId == task.TaskId && p.Schedule == schedule))
                    {
                        context.PlannedTasks.Add(new PlannedTask { Task = task, Band = "Planner", Schedule = schedule, Enabled = true });
                        TaskManager.Queue(context, task, "Planner");
                        // Saved for each task, so the PlannedTask and its queue entry are stored
                        // together, and the next task's Max query sees this entry's Sequence.
                        context.SaveChanges();
                    }
                }
            }
        }

        internal static void RunQueuedTasks()
        {
            while (!ConfigurationManager.ServiceStopping)
            {
                int taskId;
                using (Context context = ContextWrapper.NewContext())
                {
                    // Disabled entries are skipped and stay in the queue.
                    QueuedTask next = context.QueuedTasks.Include("Task").Where(q => q.Enabled).OrderBy(q => q.Sequence).FirstOrDefault();
                    if (next == null)
                    {
                        return;
                    }
                    taskId = next.Task.TaskId;
                    // The entry is removed and saved before the run starts, so a run that throws
                    // is not repeated.
                    context.QueuedTasks.Remove(next);
                    context.SaveChanges();
                }
                string report;
                // Runs on this thread, so queued tasks never overlap. The report is not needed
                // here because RunTask records it.
                RunTask(taskId, out report);
            }
        }

        /// <summary>
        /// Run the task by its type and record the run. True when it succeeded.
        /// </summary>
        internal static bool RunTask(int taskId, out string report)
        {
            DateTime started = DateTime.Now;
            Task task;
            using (Context context = ContextWrapper.NewContext())
            {
                // Loaded with its params in a short-lived context, which is disposed before the
                // possibly long run.
                task = context.Tasks.Include("TaskParams").First(t => t.TaskId == taskId);
            }
            lock (running)
            {
                running.Add(taskId);
            }
            bool passed;
            try
            {
                // A missing param reads as an empty string.
                Func<string, string> param = name => task.TaskParams.Where(p => p.Name == name).Select(p => p.Value).FirstOrDefault() ?? string.Empty;
                switch (task.Type)
                {
                    case "RunProgram":
                        passed = Utilities.RunCommandWithArgs(param("Path"), param("Command"), param("Arguments"));
                        // On failure, the report is whatever Utilities.GetLastError holds after
                        // the command.
                        report = passed ? "Ran " + param("Command") + " " + param("Arguments") : Utilities.GetLastError();
                        break;
                    case "ChainedTasks":
                        passed = RunChain(param("Steps"), out report);
                        break;
                    default:
                        passed = false;
                        report = "Tasks of type " + task.Type + " cannot be run by this service.";
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any exception during the run counts as a failure, and its message becomes the
                // report.
                passed = false;
                report = ex.Message;
            }
            finally
            {
                lock (running)
                {
                    running.Remove(taskId);
                }
            }

            using (Context context = ContextWrapper.NewContext())
            {
                // The event is stamped with the run's start time, not its end.
                context.TaskEvents.Add(new TaskEvent { Task = context.Tasks.Find(taskId), When = started, Results = passed ? "Success" : "Failed", Report = report });
                context.SaveChanges();
            }
            if (!passed)
            {
                QueueFailedTaskEmail(task.Name, report);
            }
            return passed;
        }

        /// <summary>
        /// Steps "name|SE,name2|AC": after a failed step, SE and SW stop the chain and AC goes on.
        /// The chain fails when a step failed.
        /// </summary>
        private static bool RunChain(string steps, out string report)
        {
            bool passed = true;
            StringBuilder lines = new StringBuilder();
            // Empty entries are dropped, so a trailing comma is harmless.
            foreach (string step in steps.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = step.Split('|');
                string stepName = parts[0];
                int? stepId;
                using (Context context = ContextWrapper.NewContext())
                {
                    stepId = context.Tasks.Where(t => t.Name == stepName).Select(t => (int?)t.TaskId).FirstOrDefault();
                }
                string stepReport = "There is no task named " + stepName;
                // A step name with no matching task fails the step with the preset report, because
                // RunTask is then never called to overwrite it.
                bool stepPassed = stepId != null && RunTask(stepId.Value, out stepReport);
                lines.AppendLine(stepName + ": " + (stepPassed ? "Success" : "Failed - " + stepReport));
                if (!stepPassed)
                {
                    passed = false;
                    // A step with no '|' part, or with any code other than AC, stops the chain. In
                    // "A|AC,B|SE,C", a failing A lets B run, and a failing B leaves C unrun; the
                    // chain fails either way.
                    if (parts.Length < 2 || parts[1] != "AC")
                    {
                        lines.AppendLine("Chain stopped.");
                        break;
                    }
                }
            }
            report = lines.ToString();
            return passed;
        }

        /// <summary>
        /// With the FailedTaskEmail settings enabled, queue one message for the messenger, the
        /// run's report attached as a log file when asked and within AttachmentMaxMB (0 = no limit).
        /// </summary>
        private static void QueueFailedTaskEmail(string taskName, string report)
        {
            const string group = "FailedTaskEmail";
            // Only the exact value "1" turns the notices on.
            if (SettingsManager.GetSetting(group, "Enabled") != "1")
            {
                return;
            }
            // Status "R" counts as ready in the batch totals, and HoldUntil is the creation time.
            MessageItem item = new MessageItem
            {
                RecipientsTo = SettingsManager.GetSetting(group, "ToEmailAddress"),
                Subject = "Scheduled task " + taskName + " failed",
                Status = "R",
                HoldUntil = DateTime.Now,
                MessageContents = new List<MessageContent>
                {
                    new MessageContent { Usage = "B", Content = Encoding.UTF8.GetBytes("<p>The scheduled task <b>" + taskName.ToXML() + "</b> failed at " + DateTime.Now.ToString("g") + ".</p>") }
                }
            };
            byte[] log = Encoding.UTF8.GetBytes(report ?? string.Empty);
            decimal maxMB;
            // An empty or unreadable AttachmentMaxMB leaves maxMB at 0, which means no limit.
            decimal.TryParse(SettingsManager.GetSetting(group, "AttachmentMaxMB"), NumberStyles.Number, CultureInfo.InvariantCulture, out maxMB);
            // The limit is in mebibytes: a setting of 2 allows a UTF-8 report of up to 2,097,152
            // bytes.
            if (SettingsManager.GetSetting(group, "AttachLogFile") == "1" && (maxMB == 0 || log.Length <= maxMB * 1024 * 1024))
            {
                item.MessageContents.Add(new MessageContent { Usage = "A", Name = taskName + ".log", Content = log });
            }
            int batchId;
            using (Context context = ContextWrapper.NewContext())
            {
                // The batch expires seven days after it is created; HighPriority "1" marks it "H",
                // and anything else "N".
                MessageBatch batch = new MessageBatch
                {
                    Origin = "Scheduler",
                    SenderAddress = SettingsManager.GetSetting(group, "FromEmailAddress"),
                    SenderDisplay = SettingsManager.GetSetting(group, "FromEmailName"),
                    Priority = SettingsManager.GetSetting(group, "HighPriority") == "1" ? "H" : "N",
                    CreatedDate = DateTime.Now,
                    ExpiryDate = DateTime.Now.AddDays(7),
                    MessageItems = new List<MessageItem> { item }
                };
                context.MessageBatches.Add(batch);
                context.SaveChanges();
                batchId = batch.MessageBatchId;
            }
            // The recount runs after saving, so the batch's counters include the new item, here
            // one ready message.
            MessagesManager.RecalcMessageBatch(batchId);
        }
    }
}
