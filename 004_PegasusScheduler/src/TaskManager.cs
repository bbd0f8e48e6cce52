/*
 * Translates between the task tables and XML. GetTaskList and GetTaskHistory build XML answers
 * from the database, SaveTask writes a task element back, DeleteTask removes a task, and
 * RunTaskNow and Queue add entries to the run queue. Each call opens its own context and disposes
 * it before returning, so nothing is kept between calls. Error answers follow the service's
 * convention of a leading '*'.
 */
using Pegasus.Scheduler.EF;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Pegasus.Scheduler
{
    /// <summary>
    /// The tasks in the database, in the XML shape the Task Schedule Editor reads and writes:
    /// &lt;Tasks&gt;&lt;Task id name description owner&gt;&lt;Type/&gt;&lt;Schedule mode days time enabled/&gt;&lt;Params&gt;&lt;Param name&gt;value&lt;/Param&gt;&lt;/Params&gt;&lt;/Task&gt;&lt;/Tasks&gt;
    /// </summary>
    static class TaskManager
    {
        /// <summary>
        /// "Name=X" gives the task named X, "Version=V" the tasks whose param Version is V.
        /// </summary>
        internal static string GetTaskList(string filter)
        {
            // Splits into at most two pieces, so the value may itself hold '=': "Name=a=b" filters
            // on "a=b".
            string[] parts = filter.Split(new[] { '=' }, 2);
            string value = parts.Length > 1 ? parts[1] : string.Empty;
            using (Context context = ContextWrapper.NewContext())
            {
                IQueryable<Task> tasks = context.Tasks.Include("TaskParams");
                // Any other key, including a filter with no '=', applies no filter and lists every
                // task.
                switch (parts[0])
                {
                    case "Name":
                        tasks = tasks.Where(t => t.Name == value);
                        break;
                    case "Version":
                        tasks = tasks.Where(t => t.TaskParams.Any(p => p.Name == "Version" && p.Value == value));
                        break;
                }
                // ToList runs the query first, so the XML is built in memory, with tasks in name
                // order. XAttribute rejects a null value, so nullable columns are written as empty
                // strings.
                return new XElement("Tasks", tasks.OrderBy(t => t.Name).ToList().Select(t =>
                    new XElement("Task",
                        new XAttribute("id", t.TaskId),
                        new XAttribute("name", t.Name),
                        new XAttribute("description", t.Description ?? string.Empty),
                        new XAttribute("owner", t.Owner ?? string.Empty),
                        new XElement("Type", t.Type),
                        new XElement("Schedule",
                            new XAttribute("mode", t.ScheduleMode ?? string.Empty),
                            new XAttribute("days", t.ScheduleDays ?? string.Empty),
                            new XAttribute("time", t.ScheduleTime ?? string.Empty),
                            new XAttribute("enabled", t.Enabled.ToXML())),
                        new XElement("Params", t.TaskParams.Select(p => new XElement("Param", new XAttribute("name", p.Name), p.Value)))))).ToString();
            }
        }

        /// <summary>
        /// Id "?" creates the task; any other id updates it, its params replaced.
        /// </summary>
        internal static bool SaveTask(string taskXml)
        {
            // The input is a root element that wraps a Task, in the shape GetTaskList returns, and
            // only the first Task child is read.
            XElement node = XElement.Parse(taskXml).Element("Task");
            using (Context context = ContextWrapper.NewContext())
            {
                Task task;
                string id = (string)node.Attribute("id");
                if (id == "?")
                {
                    task = new Task { TaskParams = new List<TaskParam>() };
                    context.Tasks.Add(task);
                }
                else
                {
                    // Any id other than "?" must be numeric; int.Parse throws otherwise.
                    int taskId = int.Parse(id);
                    task = context.Tasks.Include("TaskParams").FirstOrDefault(t => t.TaskId == taskId);
                    if (task == null)
                    {
                        return false;
                    }
                    // The old params are removed so that the ones in the XML replace them rather
                    // than add to them.
                    context.TaskParams.RemoveRange(task.TaskParams.ToList());
                }

                XElement schedule = node.Element("Schedule");
                task.Name = (string)node.Attribute("name");
                task.Description = (string)node.Attribute("description");
                task.Owner = (string)node.Attribute("owner");
                task.Type = (string)node.Element("Type");
                task.ScheduleMode = (string)schedule.Attribute("mode");
                task.ScheduleDays = (string)schedule.Attribute("days");
                task.ScheduleTime = (string)schedule.Attribute("time");
                // Only "1" enables the task; a missing or different value disables it.
                task.Enabled = (string)schedule.Attribute("enabled") == "1";
                foreach (XElement param in node.Element("Params").Elements("Param"))
                {
                    task.TaskParams.Add(new TaskParam { Name = (string)param.Attribute("name"), Value = param.Value });
                }
                // On validation failure the method returns false and saves nothing, because
                // SaveChanges is never reached.
                if (context.GetValidationErrors().Any())
                {
                    return false;
                }
                context.SaveChanges();
                return true;
            }
        }

        /// <summary>
        /// The task goes with its params, history, queue and plan entries.
        /// </summary>
        internal static bool DeleteTask(int taskId)
        {
            using (Context context = ContextWrapper.NewContext())
            {
                Task task = context.Tasks.Find(taskId);
                if (task == null)
                {
                    // An unknown id answers false and changes nothing.
                    return false;
                }
                context.Tasks.Remove(task);
                context.SaveChanges();
                return true;
            }
        }

        /// <summary>
        /// The task's runs, newest first.
        /// </summary>
        internal static string GetTaskHistory(int taskId, bool justLastOnly)
        {
            using (Context context = ContextWrapper.NewContext())
            {
                // Newest first. Runs with the same time are ordered by higher event id first, so
                // the latest recorded run wins ties.
                IQueryable<TaskEvent> events = context.TaskEvents.Where(e => e.Task.TaskId == taskId).OrderByDescending(e => e.When).ThenByDescending(e => e.TaskEventId);
                if (justLastOnly)
                {
                    events = events.Take(1);
                }
                // Times use the sortable "s" form, yyyy-MM-ddTHH:mm:ss. The answer has the same
                // Tasks/Task wrapper as the task list, with one History element per run.
                return new XElement("Tasks", new XElement("Task", events.ToList().Select(e =>
                    new XElement("History",
                        new XAttribute("when", e.When.ToString("s")),
                        new XAttribute("results", e.Results ?? string.Empty),
                        new XAttribute("report", e.Report ?? string.Empty))))).ToString();
            }
        }

        /// <summary>
        /// Queue the named task for the runner, after what is queued already.
        /// </summary>
        internal static string RunTaskNow(string taskName)
        {
            using (Context context = ContextWrapper.NewContext())
            {
                Task task = context.Tasks.FirstOrDefault(t => t.Name == taskName);
                if (task == null)
                {
                    return "*There is no task named " + taskName;
                }
                // Queued in band "Now". The runner takes entries by Sequence alone, so this one
                // waits behind anything already queued.
                Queue(context, task, "Now");
                context.SaveChanges();
                // "1" signals success, as elsewhere in the service.
                return "1";
            }
        }

        internal static void Queue(Context context, Task task, string band)
        {
            // The next Sequence is one past the highest in the queue, or 1 when the queue is
            // empty: with sequences 3 and 7 queued, the new entry gets 8. Nothing is saved here;
            // the caller's SaveChanges writes the entry.
            int last = context.QueuedTasks.Select(q => (int?)q.Sequence).Max() ?? 0;
            context.QueuedTasks.Add(new QueuedTask { Task = task, Band = band, Sequence = last + 1, Enabled = true });
        }
    }
}
