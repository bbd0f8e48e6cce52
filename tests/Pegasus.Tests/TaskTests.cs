/*
 * Tests storing, running, chaining and scheduling tasks, and the failure email, through the shared
 * "Service" fixture. Save writes a task as XML through SaveTask and looks up its id by name.
 * RunTaskNow or the command-line entry point then starts it, and WaitForHistory polls the task
 * history until the run is recorded and the task has stopped. Program builds RunProgram tasks in
 * "chainable" mode, which the schedule test shows never falls due by time, so those tasks run only
 * when asked. FallsDue and PlanDueTasks are also called directly, to check the schedule rules
 * without waiting on the clock.
 */
extern alias cli;
using System;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Pegasus.Scheduler;
using Pegasus.Scheduler.EF;
using Xunit;

namespace Pegasus.Tests
{
    [Collection("Service")]
    public class TaskTests
    {
        readonly ServiceFixture service;

        public TaskTests(ServiceFixture service)
        {
            this.service = service;
        }

        /// <summary>Saves a task through the endpoint as the editor does, and gives its id.</summary>
        int Save(string name, string type, string mode, string days, string time, params (string Name, string Value)[] parameters)
        {
            // The id "?" makes SaveTask create a new task. The schedule is always enabled, and
            // each parameter becomes a Param element whose text is its value.
            var xml = new XElement("Tasks", new XElement("Task", new XAttribute("id", "?"), new XAttribute("name", name), new XAttribute("description", "Test " + name), new XAttribute("owner", "tests"),
                new XElement("Type", type),
                new XElement("Schedule", new XAttribute("mode", mode), new XAttribute("days", days), new XAttribute("time", time), new XAttribute("enabled", "1")),
                new XElement("Params", parameters.Select(p => new XElement("Param", new XAttribute("name", p.Name), p.Value)))));
            // SaveTask answers with the string "True" or "False", not a boolean.
            Assert.Equal("True", service.Send(p => p.SaveTask(xml.ToString())));
            var list = XElement.Parse((string)service.Send(p => p.GetTaskList("Name=" + name)));
            // Takes the first task the name filter returns, so task names must differ between
            // tests.
            return (int)list.Element("Task").Attribute("id");
        }

        XElement[] History(int taskId) => XElement.Parse((string)service.Send(p => p.GetTaskHistory(taskId, false))).Descendants("History").ToArray();

        XElement[] WaitForHistory(int taskId, int runs = 1)
        {
            // Polls every 100 ms for up to 600 tries, about a minute. A run counts only once there
            // are enough history entries and TaskIsRunning answers "False", so the task has also
            // stopped.
            for (var tries = 0; tries < 600; tries++)
            {
                var history = History(taskId);
                if (history.Length >= runs && service.Send(p => p.TaskIsRunning(taskId)).Equals("False"))
                    return history;
                Thread.Sleep(100);
            }
            throw new TimeoutException("Task " + taskId + " did not run");
        }

        /// <summary>
        /// Commands are looked up under /bin/; days and time stay empty because chainable tasks
        /// don't run on a schedule.
        /// </summary>
        int Program(string name, string command, string arguments) => Save(name, "RunProgram", "chainable", string.Empty, string.Empty, ("Path", "/bin/"), ("Command", command), ("Arguments", arguments));

        [Fact]
        public void CommandLineRunsTheNamedTaskAndItsHistoryShowsIt()
        {
            var id = Program("Echo", "echo", "hello");

            // The client's command-line entry point runs the task named by its argument.
            cli::Pegasus.Scheduler.CMain.Main(new[] { "Echo" });

            var run = WaitForHistory(id).Single();
            Assert.Equal("Success", (string)run.Attribute("results"));
            // The report names the command and its arguments, and the run time must fall within
            // the last minute.
            Assert.Equal("Ran echo hello", (string)run.Attribute("report"));
            Assert.True((DateTime.Now - DateTime.Parse((string)run.Attribute("when"))).TotalMinutes < 1);
            // An unknown task name is answered with a '*'-prefixed reason.
            Assert.StartsWith("*", (string)service.Send(p => p.RunTaskNow("No such task")));

            Assert.Equal("True", service.Send(p => p.DeleteTask(id)));
            // A second delete of the same id answers "False".
            Assert.Equal("False", service.Send(p => p.DeleteTask(id)));
            Assert.Empty(XElement.Parse((string)service.Send(p => p.GetTaskList("Name=Echo"))).Elements());
            // A task with an empty name is refused and never stored.
            var unnamed = "<Tasks><Task id=\"?\" name=\"\"><Type>RunProgram</Type><Schedule mode=\"chainable\" /><Params /></Task></Tasks>";
            Assert.Equal("False", service.Send(p => p.SaveTask(unnamed)));
            using (var context = new Context())
            {
                // Deleting the task also removed its history events.
                Assert.False(context.TaskEvents.Any(e => e.Task.TaskId == id));
                Assert.False(context.Tasks.Any(t => t.Name == ""));
            }
        }

        [Fact]
        public void ChainStopsAfterAFailedStepUnlessItSaysContinue()
        {
            // sh writes "broken" to standard error, and that text becomes the failed run's report.
            var fail = Program("Fails", "sh", "-c \"echo broken >&2\"");
            var pass = Program("Passes", "true", string.Empty);
            // Steps are comma-separated "task|flag" pairs. After Fails, the flag AC lets the chain
            // go on to Passes, while SE stops it there.
            var goesOn = Save("ChainGoesOn", "ChainedTasks", "chainable", string.Empty, string.Empty, ("Steps", "Fails|AC,Passes|SE"));
            var stops = Save("ChainStops", "ChainedTasks", "chainable", string.Empty, string.Empty, ("Steps", "Fails|SE,Passes|SE"));

            service.Send(p => p.RunTaskNow("ChainGoesOn"));
            var goesOnRun = WaitForHistory(goesOn).Single();
            // The chain still reports Failed, because one step failed even though the chain went
            // on.
            Assert.Equal("Failed", (string)goesOnRun.Attribute("results"));
            Assert.Single(History(pass));
            Assert.Equal("broken", (string)History(fail).Single().Attribute("report"));

            service.Send(p => p.RunTaskNow("ChainStops"));
            var stopsRun = WaitForHistory(stops).Single();
            Assert.Equal("Failed", (string)stopsRun.Attribute("results"));
            Assert.Contains("Chain stopped.", (string)stopsRun.Attribute("report"));
            // Fails has now run twice, once per chain, but Passes still only once, from the first
            // chain.
            Assert.Equal(2, History(fail).Length);
            Assert.Single(History(pass));
        }

        [Fact]
        public void FailedRunQueuesTheFailedTaskEmail()
        {
            // These settings turn the failure email on, address it, and ask for the log attached
            // and high priority; only Enabled is reset afterwards.
            SettingsManager.SaveSetting("FailedTaskEmail", "Enabled", "1");
            SettingsManager.SaveSetting("FailedTaskEmail", "FromEmailAddress", "scheduler@pegasus.test");
            SettingsManager.SaveSetting("FailedTaskEmail", "ToEmailAddress", "ops@pegasus.test");
            SettingsManager.SaveSetting("FailedTaskEmail", "AttachLogFile", "1");
            SettingsManager.SaveSetting("FailedTaskEmail", "AttachmentMaxMB", "0");
            SettingsManager.SaveSetting("FailedTaskEmail", "HighPriority", "1");
            try
            {
                // A program that doesn't exist makes the run fail.
                var id = Program("Missing", "no-such-program", string.Empty);
                service.Send(p => p.RunTaskNow("Missing"));
                WaitForHistory(id);

                // The email is sent through the message queue, so the test polls the sink for up
                // to about 30 seconds.
                for (var tries = 0; tries < 300 && !service.Smtp.Received.Any(m => m.Subject == "Scheduled task Missing failed"); tries++)
                    Thread.Sleep(100);
                var mail = service.Smtp.Received.Single(m => m.Subject == "Scheduled task Missing failed");
                Assert.Equal("ops@pegasus.test", mail.To.Mailboxes.Single().Address);
                Assert.Equal(MimeKit.XMessagePriority.Highest, mail.XPriority);
                // The task log is attached under the task name plus ".log", with AttachmentMaxMB
                // at "0" as set above.
                Assert.Equal("Missing.log", mail.Attachments.Single().ContentDisposition.FileName);
            }
            finally
            {
                SettingsManager.SaveSetting("FailedTaskEmail", "Enabled", "0");
            }
        }

        [Fact]
        public void SchedulesFallDueOnTheirDaysAtTheirTime()
        {
            // A fixed Monday at 9:30; AddDays(5) and AddDays(6) give the Saturday and Sunday after
            // it.
            var monday = new DateTime(2026, 12, 14, 9, 30, 0);
            Func<string, string, string, bool, DateTime, bool> due = (mode, days, time, enabled, at) =>
                TaskRunner.FallsDue(new Task { ScheduleMode = mode, ScheduleDays = days, ScheduleTime = time, Enabled = enabled }, at);

            // The days string has one letter per day from Monday to Sunday, with '-' for a day
            // off. A task stays due for its whole minute, so 59 seconds later still counts and a
            // minute later doesn't.
            Assert.True(due("weekdays", "MTWTF--", "09:30", true, monday));
            Assert.True(due("weekdays", "MTWTF--", "09:30", true, monday.AddSeconds(59)));
            Assert.False(due("weekdays", "MTWTF--", "09:30", true, monday.AddMinutes(1)));
            Assert.False(due("weekdays", "MTWTF--", "09:30", true, monday.AddDays(5)));
            Assert.True(due("weekdays", "-----SS", "09:30", true, monday.AddDays(6)));
            Assert.False(due("weekdays", "MTWTF--", "09:30", false, monday));
            // Monthdays compare whole numbers: the 14th matches "1,14,28" but not "1,4,28".
            Assert.True(due("monthdays", "1,14,28", "09:30", true, monday));
            Assert.False(due("monthdays", "1,4,28", "09:30", true, monday));
            Assert.True(due("single", "2026-12-14", "09:30", true, monday));
            Assert.False(due("single", "2026-12-15", "09:30", true, monday));
            // Chainable tasks never fall due by time, even with every day set.
            Assert.False(due("chainable", "MTWTFSS", "09:30", true, monday));
        }

        [Fact]
        public void WeekdaysTaskSetForThisMinuteRunsByItselfOnce()
        {
            // After second 50 the test waits until second 1 of the next minute; for example, at
            // second 55 it sleeps 61 − 55 = 6 s. This keeps the save and the scheduler's own run
            // within the minute written as the time.
            if (DateTime.Now.Second > 50)
                Thread.Sleep((61 - DateTime.Now.Second) * 1000);
            var now = DateTime.Now;
            // The task is due every day at the current minute and is never started by hand, so its
            // run can only come from the service's scheduler.
            var id = Save("Planned", "RunProgram", "weekdays", "MTWTFSS", now.ToString("HH:mm"), ("Path", "/bin/"), ("Command", "true"), ("Arguments", string.Empty));

            Assert.Equal("Success", (string)WaitForHistory(id).Single().Attribute("results"));
            // Planning again for the same minute must not add a second plan or leave the task
            // queued.
            TaskRunner.PlanDueTasks(now);
            using (var context = new Context())
            {
                Assert.Equal(1, context.PlannedTasks.Count(p => p.Task.TaskId == id));
                Assert.False(context.QueuedTasks.Any(q => q.Task.TaskId == id));
            }
        }
    }
}
