/*
 * Holds the tasks of the active variant as fetched from the Scheduler connection, and offers
 * single-task load, delete and chain lookups. The list is null until LoadAllTasks runs, so Tasks,
 * TaskExists and ChainsTaskIsPartOf depend on it being called first.
 */
namespace Pegasus.ScheduleEditor {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Xml;

	class CTasks {
		private List<CTask> tasks;

		public List<CTask> Tasks() {
			return tasks;
		}

		public CTask LoadTask(string taskName) {
			Pegasus.Scheduler.Connection cnx = new Pegasus.Scheduler.Connection();
			Func<object> proxyRequest = () => cnx.Proxy.GetTaskList("Name=" + taskName);
			object resp = cnx.SendCommand(proxyRequest);

			XmlDocument doc = new XmlDocument();
			doc.LoadXml(resp.ToString());

			// With no matching node the result is a blank new task; with several matches the last
			// one wins.
			CTask t = new CTask();
			foreach (XmlNode taskNode in doc.SelectNodes("/Tasks/Task"))
				t = new CTask(taskNode);

			return t;
		}

		public bool DeleteTask(int taskID) {
			Pegasus.Scheduler.Connection cnx = new Pegasus.Scheduler.Connection();
			Func<object> proxyRequest = () => cnx.Proxy.DeleteTask(taskID);

			return bool.Parse((string)cnx.SendCommand(proxyRequest));
		}

		public bool LoadAllTasks() {
			// Reusing the list keeps the same instance for anyone already holding it from Tasks().
			if (tasks != null) {
				tasks.Clear();
			} else {
				tasks = new List<CTask>();
			}

			XmlDocument doc = new XmlDocument();

			try {
				Pegasus.Scheduler.Connection cnx = new Pegasus.Scheduler.Connection();
				Func<object> proxyRequest = () => cnx.Proxy.GetTaskList("Version=" + Program.ActiveVariant);

				object resp = cnx.SendCommand(proxyRequest);

				doc.LoadXml(resp.ToString());

				foreach (XmlNode taskNode in doc.SelectNodes("/Tasks/Task"))
					tasks.Add(new CTask(taskNode));
			} catch (Exception exc) {
				CUtilities.ShowError("Error while loading tasks.\n\nDiagnostic details follow:", exc);
				return false;
			}

			return true;
		}

		public bool TaskExists(string taskName) {
			return tasks.Exists(t => t.TaskName.ToUpper() == taskName.ToUpper());
		}

		/// <summary>
		/// Steps is a comma list of "name|..." entries. The leading comma and trailing "|" force a
		/// whole-name match, so "AB" does not match the step "XAB|01".
		/// </summary>
		public List<string> ChainsTaskIsPartOf(string taskName) {
			List<string> res = (from task in tasks.FindAll(x => x.TaskType == "ChainedTasks" && ("," + x.GetParamValue("Steps")).Contains("," + taskName + "|"))
						  select task.TaskName).ToList();

			res.Sort();

			return res;
		}

		/// <summary>
		/// All four Opera variant codes share the family "Opera", and an unknown variant gets an
		/// empty family.
		/// </summary>
		internal static string GetFamilyForVariant(string variant) {
			switch (variant) {
				case "VFP":
				case "SQL":
				case "VFP3":
				case "SQL3":
					return "Opera";

				case "Scheduler":
					return "Scheduler";

				default:
					return string.Empty;
			}
		}
	}
}
