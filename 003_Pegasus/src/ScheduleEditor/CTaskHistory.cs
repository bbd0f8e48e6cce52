/*
 * Holds one task history entry, either blank or read from a History node's when, results and
 * report attributes. The when value goes through DateTime.Parse, so a missing attribute or a bad
 * date throws from the constructor.
 */
using System;
using System.Xml;

namespace Pegasus.ScheduleEditor {
	public class CTaskHistory {
		public DateTime? HistWhen { get; set; }
		public string Results { get; set; }
		public string Report { get; set; }

		public CTaskHistory() {
			ClearProperties();
		}

		public CTaskHistory(XmlNode historyNode) {
			FillPropertiesFromNode(historyNode);
		}

		private void ClearProperties() {
			HistWhen = null;
			Results = string.Empty;
			Report = string.Empty;
		}

		private void FillPropertiesFromNode(XmlNode historyNode) {
			this.HistWhen = DateTime.Parse(historyNode.Attributes["when"].InnerText);
			this.Results = historyNode.Attributes["results"].InnerText;
			this.Report = historyNode.Attributes["report"].InnerText;
		}
	}
}
