/*
 * Reads task-type definitions from the embedded XML resource
 * "Pegasus.ScheduleEditor.Misc.TaskParams". The static methods list enabled types, optionally
 * filtered by family and variant. An instance uses ReadParams to load the parameter definitions of
 * one named type, then serves them by index or by name. ReadParams must succeed before those
 * getters return anything useful.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Pegasus.ScheduleEditor {
	class CTaskParamsReader {
		public struct TaskParamDef {
			public string TPDname;
			public string TPDdesc;
			public string TPDselect;
			public string TPDitems;

			public TaskParamDef(string newName, string newDesc, string newSelect, string newItems) {
				TPDname = newName;
				// An empty description falls back to the parameter name.
				TPDdesc = newDesc != string.Empty ? newDesc : newName;
				TPDselect = newSelect;
				TPDitems = newItems;
			}
		}

		public struct TaskDef {
			public string Tname;
			public string Tdesc;
			public string TwhenMode;
			public string TallowModes;
			public string Tlockout;

			public TaskDef(string newName, string newDesc, string newWhenMode, string newAllowModes, string newLockout) {
				Tname = newName;
				Tdesc = newDesc;
				TwhenMode = newWhenMode;
				TallowModes = newAllowModes;
				Tlockout = newLockout;
			}
		}

		internal static List<TaskDef> GetAllTaskTypes() {
			List<TaskDef> types = new System.Collections.Generic.List<TaskDef>();

			XmlDocument paramsDoc = CUtilities.GetXmlResource("Pegasus.ScheduleEditor.Misc.TaskParams");
			foreach (XmlNode typeNode in paramsDoc.SelectNodes("/Types/Type")) {
				if (typeNode.Attributes["enabled"].Value == "1") {
					types.Add(new TaskDef(typeNode.Attributes["name"].Value, typeNode.Attributes["desc"].Value, typeNode.Attributes["whenmode"].Value, typeNode.Attributes["allowmodes"].Value, typeNode.Attributes["lockout"].Value));
				}
			}

			return types;
		}

		internal static List<TaskDef> GetAllTaskTypes(string family, string variant) {
			List<TaskDef> types = new System.Collections.Generic.List<TaskDef>();

			XmlDocument paramsDoc = CUtilities.GetXmlResource("Pegasus.ScheduleEditor.Misc.TaskParams");
			foreach (XmlNode typeNode in paramsDoc.SelectNodes("/Types/Type")) {
				if (typeNode.Attributes["enabled"].Value == "1" && typeNode.Attributes["family"].Value == family) {
					// A limit of "*" admits every variant. Otherwise the limit is a comma list
					// matched by whole item: ",VFP,SQL3," contains ",SQL3," but not ",SQL,".
					if(typeNode.Attributes["limit"].Value == "*" || ("," + typeNode.Attributes["limit"].Value + ",").Contains("," + variant + ","))
						types.Add(new TaskDef(typeNode.Attributes["name"].Value, typeNode.Attributes["desc"].Value, typeNode.Attributes["whenmode"].Value, typeNode.Attributes["allowmodes"].Value, typeNode.Attributes["lockout"].Value));
				}
			}

			return types;
		}

		List<TaskParamDef> taskParamDefs = new List<TaskParamDef>();

		/// <summary>
		/// Loads the first enabled type with this exact name and returns true. If none matches, it
		/// returns false and keeps the definitions loaded earlier. The non-short-circuit &amp;
		/// reads the enabled attribute of every node.
		/// </summary>
		internal bool ReadParams(string name) {
			bool bRes = false;

			XmlDocument paramsDoc = CUtilities.GetXmlResource("Pegasus.ScheduleEditor.Misc.TaskParams");
			foreach (XmlNode typeNode in paramsDoc.SelectNodes("/Types/Type")) {
				if (name == typeNode.Attributes["name"].Value & typeNode.Attributes["enabled"].Value == "1") {
					bRes = true;
					taskParamDefs.Clear();

					foreach (XmlNode paramNode in typeNode.SelectNodes("Params/Param")) {
						string newName = paramNode.Attributes["name"].Value;
						string newDesc = paramNode.Attributes["desc"].Value;
						string newSelect = paramNode.Attributes["select"].Value;
						string newItems = paramNode.Attributes["items"].Value;

						taskParamDefs.Add(new TaskParamDef(newName, newDesc, newSelect, newItems));
					}

					break;
				}
			}

			return bRes;
		}

		internal TaskParamDef GetTaskParamDef(int index) {
			return taskParamDefs[index];
		}

		/// <summary>
		/// An unknown name yields a default struct whose fields are all null.
		/// </summary>
		internal TaskParamDef GetTaskParamDef(string name) {
			return taskParamDefs.Find(x => x.TPDname == name);
		}

		internal int GetTaskParamDefsCount() {
			return taskParamDefs.Count;
		}
	}
}
