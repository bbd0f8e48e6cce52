/*
 * Represents one scheduled task: its attributes, its schedule and a list of name/value parameters,
 * either built empty or read from a Task XML node. Saving rebuilds a Tasks/Task document and sends
 * it over a Scheduler connection. History lookups and the running check also go over a Scheduler
 * connection. Before each save, the NotificationScope parameter is recomputed from the task type's
 * lockout rule. That rule either compresses the company list or merges the scopes of a chain's
 * steps. Equals compares two tasks while ignoring the notification parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Policy;
using System.Xml;

namespace Pegasus.ScheduleEditor {
	public class CTask {
		public int? TaskID { get; set; }

		public string TaskName { get; set; }

		public string TaskDescription { get; set; }

		public string TaskType { get; set; }

		public string TaskOwner { get; set; }

		public TaskSchedModes TaskSchedMode { get; set; }

		public bool TaskEnabled { get; set; }

		public string TaskSchedDays { get; set; }

		public string TaskSchedTime { get; set; }

		public TaskStatuses TaskStatus { get; private set; }

		public CTaskHistory TaskLastResults { get; set; }

		public bool TaskIsPartDefined { get; private set; }

		public bool TaskIsEditable { get; private set; }

		/// <summary>
		/// MakeXMLAttribute and MakeXMLNode create nodes from this document, so it must be assigned
		/// before they are called; PhysicalSaveTask does that first.
		/// </summary>
		private XmlDocument taskDoc;
		/// <summary>
		/// Names are not kept unique: GetParamValue sees the first entry with a name, while
		/// DeleteParam removes every entry with it.
		/// </summary>
		private List<TaskParam> taskParams = new List<TaskParam>();

		public struct TaskParam {
			public string ParamName { get; set; }
			public string ParamValue { get; set; }

			public TaskParam(string newName, string newValue) {
				ParamName = newName;
				ParamValue = newValue;
			}

			public override string ToString() {
				return ParamName + "=" + ParamValue;
			}
		}

		public enum TaskSchedModes {
			UNDEFINED, WEEKDAYS, MONTHDAYS, SINGLE, CHAINABLE, UNPLANNED, IMMEDIATE, ASAP
		}

		public enum TaskStatuses {
			UNDEFINED, NEW, LOADED, SAVED, PARTDEFINED, UNEDITABLE
		}

		/// <summary>
		/// A new task has no ID and an empty history, and TaskIsEditable stays false.
		/// </summary>
		public CTask() {
			TaskStatus = TaskStatuses.NEW;
			TaskLastResults = new CTaskHistory();
		}

		/// <summary>
		/// Any missing attribute or node, or a bad id, jumps to the message box and leaves the task
		/// part-filled. If that happens before LOADED is set, TaskStatus stays UNDEFINED.
		/// </summary>
		public CTask(XmlNode taskNode) {
			try {
				TaskIsEditable = true;

				TaskID = int.Parse(taskNode.Attributes["id"].Value);
				TaskName = taskNode.Attributes["name"].Value;
				TaskDescription = taskNode.Attributes["description"].InnerText;
				TaskOwner = taskNode.Attributes["owner"].InnerText;
				TaskType = taskNode.SelectSingleNode("descendant::Type").InnerText;

				XmlNode schedNode = taskNode.SelectSingleNode("descendant::Schedule");
				string schedMode = schedNode.Attributes["mode"].InnerText;
				TaskEnabled = schedNode.Attributes["enabled"].InnerText == "1";

				bool bPopulateDaysAndTimes = false;

				// Matching is case-sensitive; "weekdays" and "days" both give WEEKDAYS. An
				// unlisted mode leaves TaskSchedMode UNDEFINED. Immediate, ASAP and Unplanned
				// tasks are marked not editable.
				switch (schedMode) {
					case "weekdays":
					case "days":
						TaskSchedMode = TaskSchedModes.WEEKDAYS;
						bPopulateDaysAndTimes = true;
						break;

					case "monthdays":
						TaskSchedMode = TaskSchedModes.MONTHDAYS;
						bPopulateDaysAndTimes = true;
						break;

					case "single":
						TaskSchedMode = TaskSchedModes.SINGLE;
						bPopulateDaysAndTimes = true;
						break;

					case "chainable":
						TaskSchedMode = TaskSchedModes.CHAINABLE;
						break;

					case "Immediate":
						TaskSchedMode = TaskSchedModes.IMMEDIATE;
						TaskIsEditable = false;
						break;

					case "ASAP":
						TaskSchedMode = TaskSchedModes.ASAP;
						TaskIsEditable = false;
						break;

					case "Unplanned":
						TaskSchedMode = TaskSchedModes.UNPLANNED;
						TaskIsEditable = false;
						break;
				}

				// Only calendar-based modes read days and time. For the other modes both stay
				// null.
				if (bPopulateDaysAndTimes) {
					TaskSchedDays = schedNode.Attributes["days"].InnerText;
					TaskSchedTime = schedNode.Attributes["time"].InnerText;
				}

				XmlNodeList paramsNodes = taskNode.SelectSingleNode("descendant::Params").ChildNodes;

				foreach (XmlNode paramNode in paramsNodes) {
					// Param text is unescaped here for the five entities of the escaping done on save,
					// &amp; last.
					AddParam(paramNode.Attributes["name"].Value, paramNode.InnerText.Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"").Replace("&apos;", "'").Replace("&amp;", "&"));
				}

				// Each loaded task makes its own server call for only its latest history entry. An
				// empty reply gives a blank CTaskHistory.
				List<CTaskHistory> taskHist = GetHistory(true);
				TaskLastResults = taskHist.Count == 0 ? new CTaskHistory() : taskHist[0];

				TaskStatus = TaskStatuses.LOADED;

				// A type starting with "*" that has no AppUser value counts as part-defined.
				if (TaskType.StartsWith("*")) {
					if (GetParamValue("AppUser") == string.Empty) {
						TaskStatus = TaskStatuses.PARTDEFINED;
						TaskIsPartDefined = true;
					}
				}

				// UNEDITABLE overrides PARTDEFINED in TaskStatus, but TaskIsPartDefined stays
				// true.
				if (!TaskIsEditable) {
					TaskStatus = TaskStatuses.UNEDITABLE;
				}
			} catch (Exception exc) {
				System.Windows.Forms.MessageBox.Show(CUtilities.FormatException(exc), "Task Schedule Editor");
			}
		}

		/// <summary>
		/// Null days are shown as seven dashes. The company count assumes three-character codes
		/// joined by commas. For example, "01A,02B" has length 7 and (7+1)/4 = 2 companies. A list
		/// shorter than 3 characters adds no company line.
		/// </summary>
		public string TaskSummary {
			get {
				string sum = string.Empty;
				sum += ScheduleDaysFull(TaskSchedDays == null ? "-------" : TaskSchedDays);
				sum = sum + " at " + TaskSchedTime + "\n";
				if (GetParamValue("Companies").Length >= 3)
				sum = sum + "For " + (GetParamValue("Companies").Length + 1) / 4 + ((GetParamValue("Companies").Length + 1) / 4 == 1 ? " company" : " companies") + " \n";
				sum += "Edit task for more details";
				return sum;
			}
		}



		public void AddParam(string name, string value) {
			taskParams.Add(new TaskParam(name, value));
		}

		public void DeleteParam(string name) {
			taskParams.RemoveAll(x => x.ParamName == name);
		}

		public void ClearParams() {
			taskParams.Clear();
		}

		/// <summary>
		/// When no entry matches, Find returns a default struct whose value is null. So a missing
		/// parameter and a null value both come back as an empty string.
		/// </summary>
		public string GetParamValue(string name) {
			TaskParam param = taskParams.Find(p => p.ParamName == name);

			return param.ParamValue == null ? string.Empty : param.ParamValue;
		}

		public string GetParamsSummary() {
			string sum = string.Empty;

			foreach (TaskParam p in taskParams)
				sum = sum + p.ParamName + "=" + p.ParamValue + "\n";

			return sum;
		}

		/// <summary>
		/// Requires TaskID; reading .Value on a null ID throws. Each /Tasks/Task/History node in
		/// the XML reply becomes one entry, in reply order.
		/// </summary>
		public List<CTaskHistory> GetHistory(bool justLastOnly) {
			List<CTaskHistory> results = new List<CTaskHistory>();

			Pegasus.Scheduler.Connection cnx = new Pegasus.Scheduler.Connection();
			Func<object> proxyRequest = () => cnx.Proxy.GetTaskHistory(this.TaskID.Value, justLastOnly);

			object resp = cnx.SendCommand(proxyRequest);

			XmlDocument doc = new XmlDocument();
			doc.LoadXml(resp.ToString());

			foreach (XmlNode histNode in doc.SelectNodes("/Tasks/Task/History"))
				results.Add(new CTaskHistory(histNode));

			return results;
		}

		/// <summary>
		/// Any failure, including a null TaskID or a reply that is not "True"/"False", is reported
		/// as not running.
		/// </summary>
		public bool IsRunning() {
			try {
				Pegasus.Scheduler.Connection cnx = new Pegasus.Scheduler.Connection();
				Func<object> proxyRequest = () => cnx.Proxy.TaskIsRunning(this.TaskID.Value);

				return bool.Parse((string)cnx.SendCommand(proxyRequest));
			} catch {
				return false;
			}
		}

		internal bool SaveTask() {
			return PhysicalSaveTask();
		}

		/// <summary>
		/// NotificationScope must be refreshed before serializing so the new value is written.
		/// taskDoc is replaced on every save. A task without an ID is sent with id "?".
		/// </summary>
		private bool PhysicalSaveTask() {
			RefreshNotificationScopeParam();

			taskDoc = new XmlDocument();
			taskDoc.AppendChild(MakeXMLNode("Tasks", string.Empty));
			XmlNode taskNode = taskDoc.CreateElement("Task");

			if (this.TaskID != null) {
				taskNode.Attributes.Append(MakeXMLAttribute("id", TaskID.ToString()));
			} else {
				taskNode.Attributes.Append(MakeXMLAttribute("id", "?"));
			}
			taskNode.Attributes.Append(MakeXMLAttribute("name", TaskName));
			taskNode.Attributes.Append(MakeXMLAttribute("description", TaskDescription));
			taskNode.Attributes.Append(MakeXMLAttribute("owner", TaskOwner));

			XmlNode taskTypeNode = MakeXMLNode("Type", TaskType);
			taskNode.AppendChild(taskTypeNode);

			XmlNode schedNode = MakeXMLNode("Schedule", string.Empty);
			// The mode is written as the lowercase enum name, for example WEEKDAYS becomes
			// "weekdays". The constructor's switch reads that form back.
			schedNode.Attributes.Append(MakeXMLAttribute("mode", TaskSchedMode.ToString().ToLower()));
			schedNode.Attributes.Append(MakeXMLAttribute("days", TaskSchedDays));
			schedNode.Attributes.Append(MakeXMLAttribute("time", TaskSchedTime));
			schedNode.Attributes.Append(MakeXMLAttribute("enabled", TaskEnabled ? "1" : "0"));
			taskNode.AppendChild(schedNode);

			XmlNode paramsNode = MakeXMLNode("Params", string.Empty);

			foreach (TaskParam p in taskParams) {
				XmlNode paramNode;

				// These two values are escaped with SecurityElement.Escape and then escaped again
				// by InnerText, so "<" is stored as "&amp;lt;". On reading, InnerText gives "&lt;"
				// and the constructor's Replace chain turns it back into "<".
				if (p.ParamName == "ExtendedDescription" || p.ParamName == "INI") {
					paramNode = MakeXMLNode("Param", System.Security.SecurityElement.Escape(p.ParamValue));
				} else {
					paramNode = MakeXMLNode("Param", p.ParamValue);
				}

				paramNode.Attributes.Append(MakeXMLAttribute("name", p.ParamName));
				paramsNode.AppendChild(paramNode);
			}

			taskNode.AppendChild(paramsNode);
			taskDoc.SelectSingleNode("/Tasks").AppendChild(taskNode);

			Pegasus.Scheduler.Connection cnx = new Pegasus.Scheduler.Connection();
			Func<object> proxyRequest = () => cnx.Proxy.SaveTask(taskDoc.InnerXml);

			// The reply must parse as a boolean; bool.Parse throws otherwise, and the exception is
			// not caught here.
			return bool.Parse((string)cnx.SendCommand(proxyRequest));
		}

		/// <summary>
		/// For WEEKDAYS the mask is seven characters, Monday first, with '-' meaning off. "MTWTFSS"
		/// gives "Every day", and "M-W----" gives "Monday,Wednesday". MONTHDAYS and SINGLE only
		/// wrap the mask text. Any other mode gives an empty string.
		/// </summary>
		private string ScheduleDaysFull(string daysMask) {
			string res = string.Empty;

			if (TaskSchedMode == TaskSchedModes.WEEKDAYS) {
				string[] days = { "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday", "Sunday" };

				switch (daysMask) {
					case "MTWTFSS":
						res = "Every day";
						break;
					case "MTWTF--":
						res = "Monday to Friday";
						break;
					default:
						for (int index = 0; index < 7; index++) {
							if (daysMask.Substring(index, 1) != "-")
								res = res + (res != string.Empty ? "," : string.Empty) + days[index];
						}
						break;
				}
			}

			if (TaskSchedMode == TaskSchedModes.MONTHDAYS)
				res = daysMask + " of every month";

			if (TaskSchedMode == TaskSchedModes.SINGLE)
				res = "Once on " + daysMask;

			return res;
		}

		private XmlAttribute MakeXMLAttribute(string name, string value) {
			XmlAttribute attr = taskDoc.CreateAttribute(name);
			attr.Value = value;
			return attr;
		}

		private XmlNode MakeXMLNode(string name, string content) {
			// Empty content adds no text, so Tasks, Schedule and Params start empty and an empty
			// parameter value writes an empty element.
			XmlNode node = taskDoc.CreateNode(XmlNodeType.Element, name, string.Empty);

			if (content != string.Empty)
				node.InnerText = content;

			return node;
		}

		/// <summary>
		/// Compares name, description, type, mode, days and time, with an empty time treated as
		/// "00:00". ID, owner and enabled are not compared. Parameters other than NotificationScope
		/// and NotificationIDs must match in count and be found by name in other with equal values.
		/// other must not be null.
		/// </summary>
		public bool Equals(CTask other) {
			bool res = true;
			res = res && this.TaskName == other.TaskName && this.TaskDescription == other.TaskDescription &&
					this.TaskType == other.TaskType && this.TaskSchedMode == other.TaskSchedMode &&
					this.TaskSchedDays == other.TaskSchedDays && (this.TaskSchedTime == string.Empty ? "00:00" : this.TaskSchedTime) == (other.TaskSchedTime == string.Empty ? "00:00" : other.TaskSchedTime);

			List<TaskParam> cleanedThisParams = this.taskParams.FindAll(x => x.ParamName != "NotificationScope" && x.ParamName != "NotificationIDs");
			List<TaskParam> cleanedOtherParams = other.taskParams.FindAll(x => x.ParamName != "NotificationScope" && x.ParamName != "NotificationIDs");

			if (res && cleanedThisParams.Count == cleanedOtherParams.Count) {
				int loop = 0;
				while (loop < cleanedThisParams.Count && res) {
					res = res && cleanedOtherParams.Exists(x => x.ParamName == cleanedThisParams[loop].ParamName) &&
								cleanedThisParams[loop].ParamValue == cleanedOtherParams.Find(x => x.ParamName == cleanedThisParams[loop].ParamName).ParamValue;
					loop++;
				}
			} else {
				res = false;
			}

			return res;
		}

		/// <summary>
		/// For these four modes, TextToSchedMode turns this text back into the same mode.
		/// </summary>
		internal static string SchedModeToText(TaskSchedModes mode) {
			switch (mode) {
				case TaskSchedModes.WEEKDAYS:
					return "Specific days of the week";

				case TaskSchedModes.MONTHDAYS:
					return "Specific days of the month";

				case TaskSchedModes.SINGLE:
					return "Once on a specific date";

				case TaskSchedModes.CHAINABLE:
					return "Can be included in chains";

				default:
					return string.Empty;
			}
		}

		internal static TaskSchedModes TextToSchedMode(string text) {
			switch (text) {
				case "Specific days of the week":
					return TaskSchedModes.WEEKDAYS;

				case "Specific days of the month":
					return TaskSchedModes.MONTHDAYS;

				case "Once on a specific date":
					return TaskSchedModes.SINGLE;
			}

			// Any other text containing "chain", in any case, is taken as CHAINABLE.
			if (text.ToLower().Contains("chain"))
				return TaskSchedModes.CHAINABLE;

			return TaskSchedModes.UNDEFINED;
		}

		/// <summary>
		/// Matching is case-sensitive; for example "weekdays" gives UNDEFINED.
		/// </summary>
		internal static TaskSchedModes CodeToSchedMode(string text) {
			switch (text) {
				case "WeekDays":
					return TaskSchedModes.WEEKDAYS;

				case "MonthDays":
					return TaskSchedModes.MONTHDAYS;

				case "Single":
					return TaskSchedModes.SINGLE;

				case "Chainable":
					return TaskSchedModes.CHAINABLE;

				default:
					return TaskSchedModes.UNDEFINED;
			}
		}

		internal static string SchedModeToCode(TaskSchedModes mode) {
			switch (mode) {
				case TaskSchedModes.WEEKDAYS:
					return "WeekDays";

				case TaskSchedModes.MONTHDAYS:
					return "MonthDays";

				case TaskSchedModes.SINGLE:
					return "Single";

				case TaskSchedModes.CHAINABLE:
					return "Chainable";

				default:
					return string.Empty;
			}
		}


		/// <summary>
		/// Types starting with "*" keep their stored scope. Other types always get a fresh
		/// NotificationScope, which is empty when the lockout rule matches no case. A type missing
		/// from the definitions yields a default TaskDef with a null Tlockout, which also ends up
		/// empty.
		/// </summary>
		private void RefreshNotificationScopeParam() {
			if (!TaskType.StartsWith("*"))
			{
				DeleteParam("NotificationScope");
				string lockout = string.Empty;
				string lockoutLogic = CTaskParamsReader.GetAllTaskTypes().Find(x => x.Tname == TaskType).Tlockout;

				switch (lockoutLogic) {
					case "CompanyLevel":
						lockout = CompressLockoutCompanies(GetParamValue("Companies"));
						break;

					case "FromChildren":
						string steps = GetParamValue("Steps");
						lockout = MakeLockoutScopeFromSteps(steps);
						break;

					case "SystemLevelExpand0":
						lockout = CompressLockoutSystems(GetParamValue("Companies"), true);
						break;
				}

				AddParam("NotificationScope", lockout);
			}
		}

		/// <summary>
		/// Each Steps entry ends in a three-character suffix, so "Backup|01" becomes "Backup". All
		/// tasks are loaded from the server to read each step's saved scope. Every step name must
		/// match a loaded task.
		/// </summary>
		private string MakeLockoutScopeFromSteps(string steps) {
			string res = string.Empty;
			string[] stepsBlocks = steps.Split(new char[] { ',' });

			CTasks allTasks = new CTasks();
			allTasks.LoadAllTasks();

			foreach (string block in stepsBlocks) {
				string stepOnly = block.Substring(0, block.Length - 3); // remove |0y from end
				string scope = allTasks.Tasks().Find(x => x.TaskName == stepOnly).GetParamValue("NotificationScope");
				res = res + (res == string.Empty ? string.Empty : ",") + scope;
			}

			return CleanLockoutScope(res);
		}

		/// <summary>
		/// If any scope contains "00+", the whole result becomes "00+" followed by the other
		/// systems. Otherwise duplicates are dropped, and a system marked "nn*" absorbs that
		/// system's other entries. For example, "01AB,01*,02C,02C" becomes "01*,02C". The loop
		/// bound is the highest two-digit prefix found by string comparison.
		/// </summary>
		private string CleanLockoutScope(string scope) {
			if (scope.Contains("00+"))
				return "00+" + GetAdditionalSystems();

			List<string> scopes = new List<string>(scope.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
			scopes = scopes.Distinct().ToList();

			if (scopes.Count > 0) {
				int loop = 0;
				while (loop <= int.Parse(scopes.Max().Substring(0, 2))) {
					if (scopes.Exists(x => x == string.Format("{0:00}*", loop))) {
						scopes.RemoveAll(x => x.StartsWith(string.Format("{0:00}", loop)) && !x.EndsWith("*"));
					}
					loop++;
				}
			}

			scopes.Sort();

			return string.Join(",", scopes);
		}

		/// <summary>
		/// Merges adjacent codes of the same two-character system into one entry, so "01A,01B,02C"
		/// gives "01AB,02C". Each code needs at least three characters. Only consecutive codes of
		/// the same system merge.
		/// </summary>
		private string CompressLockoutCompanies(string companiesList) {
			string res = string.Empty;
			string[] cos = companiesList.Split(new char[] { ',' });

			string lastSystem = string.Empty;
			foreach (string co in cos) {
				if (co.Substring(0, 2) != lastSystem) {
					lastSystem = co.Substring(0, 2);
					res = res + (res == string.Empty ? string.Empty : ",") + co;
				} else {
					res = res + co.Substring(2, 1);
				}
			}

			return res;
		}

		/// <summary>
		/// Emits "nn*" once for each change of system prefix. With expand0, reaching system "00"
		/// appends "+" plus the other systems and stops. For example, "01A,00B" with three systems
		/// gives "01*,00+,01,02".
		/// </summary>
		private string CompressLockoutSystems(string companiesList, bool expand0) {
			string res = string.Empty;
			string[] cos = companiesList.Split(new char[] { ',' });

			string lastSystem = string.Empty;
			foreach (string co in cos) {
				if (co.Substring(0, 2) != lastSystem) {
					lastSystem = co.Substring(0, 2);

					res = res + (res == string.Empty ? string.Empty : ",") + lastSystem;
					if (expand0 && lastSystem == "00") {
						res = res + "+" + GetAdditionalSystems();
						break;
					} else {
						res = res + "*";
					}
				}
			}

			return res;
		}

		/// <summary>
		/// Lists systems 1 up to one below the count, each prefixed by a comma. A count of 3 gives
		/// ",01,02", and a count of 1 or less gives an empty string.
		/// </summary>
		private string GetAdditionalSystems() {
			int systemsCount = CGoApps.GetSystemsCount();

			string res = string.Empty;
			for (int system = 1; system < systemsCount; system++) {
				res = res + string.Format(",{0:00}", system);
			}

			return res;
		}
	}
}
