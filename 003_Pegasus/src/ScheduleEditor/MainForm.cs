/*
 * Builds a two-pane editor. The left pane lists the variant's tasks. The right pane holds fields
 * for one task plus either a panel of type-specific parameter boxes or a chain-step editor.
 * Selecting a row, or pressing New, goes through ShowTask, which fills the fields and then calls
 * ShowParams to rebuild the parameter area for the chosen type. SaveTask copies the fields and
 * boxes back into a CTask, saves it, reloads the list and reselects the task by name. The field
 * current holds the task being edited and is null for a new one.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Pegasus.ScheduleEditor {
	/// <summary>
	/// The variant's tasks, and the selected or a new task's details.
	/// </summary>
	public class MainForm : Form {
		/// <summary>
		/// Each row's Tag holds its CTask, which the selection handler reads back.
		/// </summary>
		internal ListView lsvTasks = new ListView { Dock = DockStyle.Left, Width = 460, View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false };
		internal TextBox txtName = new TextBox();
		internal TextBox txtDescription = new TextBox();
		internal ComboBox cboType = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
		internal ComboBox cboMode = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
		internal TextBox txtDays = new TextBox();
		internal TextBox txtTime = new TextBox();
		internal CheckBox chkEnabled = new CheckBox { Text = "Enabled" };
		internal Panel pnlParams = new Panel { AutoScroll = true };
		internal ChainDetails chainDetails = new ChainDetails { Visible = false };
		internal Button cmdNew = new Button { Text = "New" };
		internal Button cmdSave = new Button { Text = "Save" };
		internal Button cmdDelete = new Button { Text = "Delete" };
		internal Button cmdOptions = new Button { Text = "Set Options" };

		private readonly CTasks tasks = new CTasks();
		/// <summary>
		/// Computed once from the active variant; it decides which task types are offered and is
		/// handed to the chain editor.
		/// </summary>
		private readonly string family = CTasks.GetFamilyForVariant(Program.ActiveVariant);
		private CTask current;

		public MainForm() {
			Text = "Task Schedule Editor - " + (Program.ActiveVariant == "Scheduler" ? "Scheduler" : COpera.GetVariantDescription(Program.ActiveVariant));
			Icon = CUtilities.ApplicationIcon();
			ClientSize = new Size(1080, 560);

			lsvTasks.Columns.Add("Name", 110);
			lsvTasks.Columns.Add("Description", 120);
			lsvTasks.Columns.Add("Schedule", 140);
			lsvTasks.Columns.Add("Last result", 80);
			// With nothing selected, the form switches to a blank new task.
			lsvTasks.SelectedIndexChanged += (s, e) => ShowTask(lsvTasks.SelectedItems.Count > 0 ? (CTask)lsvTasks.SelectedItems[0].Tag : null);

			Panel details = new Panel { Dock = DockStyle.Fill };
			int y = 10;
			// Rows are 28 pixels apart starting at 10, so after the seven rows y is 206, where the
			// parameter area begins.
			foreach (var row in new (string, Control)[] { ("Name:", txtName), ("Description:", txtDescription), ("Type:", cboType), ("Schedule:", cboMode), ("Days:", txtDays), ("Time (HH:mm):", txtTime), (string.Empty, chkEnabled) }) {
				details.Controls.Add(new Label { Text = row.Item1, Location = new Point(10, y + 3), AutoSize = true });
				row.Item2.Location = new Point(110, y);
				row.Item2.Width = 300;
				details.Controls.Add(row.Item2);
				y += 28;
			}
			pnlParams.SetBounds(10, y, 590, 120);
			// The parameter panel and the chain editor share the same spot; ShowParams makes only
			// one of them visible.
			chainDetails.Location = new Point(10, y);
			details.Controls.Add(pnlParams);
			details.Controls.Add(chainDetails);
			int x = 10;
			foreach (Button button in new[] { cmdNew, cmdSave, cmdDelete, cmdOptions }) {
				// Buttons sit 190 pixels below the parameter area, at x 10, 120, 230 and 340.
				button.SetBounds(x, y + 190, 100, 26);
				details.Controls.Add(button);
				x += 110;
			}
			Controls.Add(details);
			Controls.Add(lsvTasks);
			AutoScaleDimensions = new SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;

			foreach (CTaskParamsReader.TaskDef def in CTaskParamsReader.GetAllTaskTypes(family, Program.ActiveVariant))
				cboType.Items.Add(def.Tname);
			foreach (CTask.TaskSchedModes mode in new[] { CTask.TaskSchedModes.WEEKDAYS, CTask.TaskSchedModes.MONTHDAYS, CTask.TaskSchedModes.SINGLE, CTask.TaskSchedModes.CHAINABLE })
				cboMode.Items.Add(CTask.SchedModeToText(mode));
			cboType.SelectedIndexChanged += (s, e) => ShowParams();
			cboMode.SelectedIndexChanged += (s, e) => chainDetails.TaskScheduleMode = CTask.TextToSchedMode(cboMode.Text);
			// Keeps Save in step with the chain editor while steps are edited; ShowParams sets it
			// as well when the type changes.
			chainDetails.ChainStepsChange += (s, e) => cmdSave.Enabled = chainDetails.IsValid();
			cmdNew.Click += (s, e) => { lsvTasks.SelectedItems.Clear(); ShowTask(null); };
			cmdSave.Click += (s, e) => SaveTask();
			cmdDelete.Click += (s, e) => DeleteTask();
			cmdOptions.Click += (s, e) => new OptionsForm().Show(this);

			LoadTasks();
			ShowTask(null);
		}

		internal void LoadTasks() {
			lsvTasks.Items.Clear();
			tasks.LoadAllTasks();
			foreach (CTask task in tasks.Tasks()) {
				// Newlines in the summary become spaces so it fits in one list cell.
				ListViewItem item = new ListViewItem(new[] { task.TaskName, task.TaskDescription, task.TaskSummary.Replace("\n", " "), task.TaskLastResults.Results });
				item.Tag = task;
				lsvTasks.Items.Add(item);
			}
		}

		private void ShowTask(CTask task) {
			current = task;
			txtName.Text = task?.TaskName ?? string.Empty;
			// An existing task's name is read-only; the duplicate-name check in SaveTask runs only
			// for new tasks.
			txtName.ReadOnly = task != null;
			txtDescription.Text = task?.TaskDescription ?? string.Empty;
			// A type that is not in the list leaves no selection, so the first type is chosen
			// instead when there is one.
			cboType.SelectedItem = task?.TaskType;
			if (cboType.SelectedIndex < 0 && cboType.Items.Count > 0)
				cboType.SelectedIndex = 0;
			cboMode.Text = CTask.SchedModeToText(task?.TaskSchedMode ?? CTask.TaskSchedModes.WEEKDAYS);
			// A new task defaults to the weekdays mode with Monday to Friday on, at 09:00,
			// enabled.
			txtDays.Text = task?.TaskSchedDays ?? "MTWTF--";
			txtTime.Text = task?.TaskSchedTime ?? "09:00";
			chkEnabled.Checked = task?.TaskEnabled ?? true;
			cmdDelete.Enabled = task != null;
			ShowParams();
		}

		/// <summary>
		/// The type's params, and the chain's steps for a ChainedTasks task.
		/// </summary>
		private void ShowParams() {
			pnlParams.Controls.Clear();
			CTaskParamsReader reader = new CTaskParamsReader();
			bool isChain = (string)cboType.SelectedItem == "ChainedTasks";
			if (cboType.SelectedItem != null && reader.ReadParams((string)cboType.SelectedItem)) {
				for (int index = 0; index < reader.GetTaskParamDefsCount(); index++) {
					CTaskParamsReader.TaskParamDef def = reader.GetTaskParamDef(index);
					// Skipped here, because a chain's steps come from the chain editor instead.
					if (def.TPDselect == "chain")
						continue;
					pnlParams.Controls.Add(new Label { Text = def.TPDdesc + ":", Location = new Point(0, index * 28 + 3), Width = 250 });
					// Each box is named after its param so that SaveTask can read the name back.
					// The value comes from the edited task, or is blank for a new one.
					pnlParams.Controls.Add(new TextBox { Name = def.TPDname, Text = current?.GetParamValue(def.TPDname) ?? string.Empty, Location = new Point(260, index * 28), Width = 300 });
				}
			}
			pnlParams.Visible = !isChain;
			chainDetails.Visible = isChain;
			// The chain editor is refreshed on every type change with the current name, family,
			// variant and schedule mode.
			chainDetails.TaskName = txtName.Text;
			chainDetails.TaskFamily = family;
			chainDetails.TaskVariant = Program.ActiveVariant;
			chainDetails.TaskScheduleMode = CTask.TextToSchedMode(cboMode.Text);
			if (isChain)
				chainDetails.ParamSteps = current?.GetParamValue("Steps") ?? string.Empty;
			cmdSave.Enabled = !isChain || chainDetails.IsValid();
		}

		internal void SaveTask() {
			CTask task = current ?? new CTask();
			// Only a new task is checked for a clashing name; an existing one is updated in place.
			if (current == null && tasks.TaskExists(txtName.Text)) {
				MessageBox.Show("There is a task named " + txtName.Text + " already.", "Task Schedule Editor", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			task.TaskName = txtName.Text;
			task.TaskDescription = txtDescription.Text;
			// An existing task keeps its owner; a new one is owned by the current Windows user.
			task.TaskOwner = current?.TaskOwner ?? Environment.UserName;
			task.TaskType = (string)cboType.SelectedItem;
			task.TaskSchedMode = CTask.TextToSchedMode(cboMode.Text);
			task.TaskSchedDays = txtDays.Text;
			task.TaskSchedTime = txtTime.Text;
			task.TaskEnabled = chkEnabled.Checked;
			// Params are rebuilt from the parameter boxes plus Steps and Version, so any other
			// param the task had is dropped.
			task.ClearParams();
			foreach (TextBox param in pnlParams.Controls.OfType<TextBox>())
				task.AddParam(param.Name, param.Text);
			if (task.TaskType == "ChainedTasks")
				task.AddParam("Steps", chainDetails.ParamSteps);
			task.AddParam("Version", Program.ActiveVariant);

			if (!task.SaveTask())
				MessageBox.Show("The task could not be saved.", "Task Schedule Editor", MessageBoxButtons.OK, MessageBoxIcon.Error);
			// The list is reloaded even when saving failed. In that case a new task is not found
			// by name, and the form falls back to a blank task.
			LoadTasks();
			ShowTask(tasks.Tasks().Find(t => t.TaskName == task.TaskName));
		}

		private void DeleteTask() {
			List<string> chains = tasks.ChainsTaskIsPartOf(current.TaskName);
			// The confirmation lists every chain that uses the task as a step, comma-separated, so
			// the user sees which chains are affected.
			string question = "Delete the task " + current.TaskName + "?" + (chains.Count > 0 ? "\n\nIt is a step of: " + string.Join(", ", chains) : string.Empty);
			if (MessageBox.Show(question, "Task Schedule Editor", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes) {
				tasks.DeleteTask(current.TaskID.Value);
				LoadTasks();
				ShowTask(null);
			}
		}
	}
}
