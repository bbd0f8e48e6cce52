/*
 * Provides a WinForms control for editing a chain as an ordered list of task steps, each with a
 * stop-on-error action. The steps are read and written as a text string of "name|code" pairs
 * joined by commas, through ParamSteps. Add and Action share one popup menu, and popupMode tells
 * PopupItemClicked which button opened it. The list view's selection is mirrored in selectedItem,
 * and RepaintButtons enables each button from that selection after every change. Adding or
 * deleting a step raises ChainStepsChange.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;

namespace Pegasus.ScheduleEditor
{
	public class ChainDetails : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.Label lblSteps;
		private System.Windows.Forms.ListView lsvSteps;
		private System.Windows.Forms.Button cmdUp;
		private System.Windows.Forms.Button cmdDown;
		private System.Windows.Forms.Button cmdErrorAction;
		private System.Windows.Forms.Button cmdDelete;
		private System.Windows.Forms.Button cmdAdd;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.ErrorProvider errProvider;
		private System.Windows.Forms.ContextMenuStrip mnuPopup;
		private System.Windows.Forms.Label lblStop;
		private System.Windows.Forms.ImageList IconsForTasks; 
		/// <summary>
		/// Mirrors the single selected row; StepSelected keeps it current, and it is null when
		/// nothing is selected.
		/// </summary>
		private ListViewItem selectedItem = null;
		/// <summary>
		/// Task type definitions for the current family and variant. They are loaded in
		/// ClickedAddButton before IsScheduleCompatible reads them.
		/// </summary>
		private List<CTaskParamsReader.TaskDef> allDefs;
		private const string PopupModeAdd = "A";
		private const string PopupModeError = "E";
		/// <summary>
		/// Holds PopupModeAdd or PopupModeError for whichever button last showed mnuPopup;
		/// PopupItemClicked switches on it.
		/// </summary>
		private string popupMode;

		private System.ComponentModel.IContainer components;

		public ChainDetails()
		{
			InitializeComponent();
			// Sets the starting button states and shows the "steps required" error for the empty
			// list.
			RepaintButtons();
		}

		#region Properties
		public string TaskName { get; set; }

		public string TaskFamily { get; set; }

		public string TaskVariant { get; set; }

		public CTask.TaskSchedModes TaskScheduleMode { get; set; }

		/// <summary>
		/// Reading rebuilds the string from the rows each time, e.g. "Backup|SE,Purge|AC"; writing
		/// replaces the rows.
		/// </summary>
		public string ParamSteps
		{
			get { return MakeSteps(); }
			set { SetSteps(value); }
		}

		public bool IsValid()
		{
			// A chain is valid only when it holds at least one step.
			return lsvSteps.Items.Count > 0;
		}
		#endregion


		#region Private methods

		/// <summary>
		/// Parses "name|code" pairs separated by commas. Each step must contain a '|' followed by a
		/// code, because index [1] is read. An empty string leaves the current rows in place.
		/// </summary>
		private void SetSteps(string stepsFromXML)
		{
			if (stepsFromXML.Length > 0)
			{
				// Loads every task so each step can be matched by name, to show its description
				// and enabled state.
				CTasks allTasks = new CTasks();
				allTasks.LoadAllTasks();

				List<string> listSteps = stepsFromXML.Split(new char[] { ',' }).ToList();
				lsvSteps.Items.Clear();
				foreach (string step in listSteps)
				{
					string stepName = step.Split(new char[] { '|' })[0];
					ListViewItem stepItem = new ListViewItem(stepName);
					// The second column holds the long action text; unknown codes show as
					// "Errors".
					stepItem.SubItems.Add(ToErrorText(step.Split(new char[] { '|' })[1]));
					if (allTasks.TaskExists(stepName))
					{
						CTask thisTask = allTasks.Tasks().Find(x => { return x.TaskName == stepName; });
						// The row text becomes "name (description)"; MakeSteps later cuts it back
						// at the first '('.
						stepItem.Text = string.Format("{0} ({1})", stepName, thisTask.TaskDescription);

						// greyed out disabled tasks
						if (!thisTask.TaskEnabled)
						{
							// Image 1 in IconsForTasks marks a disabled task; the Add menu uses
							// the same image.
							stepItem.ImageIndex = 1;
						}
					}
					else
					{
						// A step naming no existing task is shown in red.
						stepItem.ForeColor = Color.Red;
					}

					lsvSteps.Items.Add(stepItem);
				}

			}
			RepaintButtons();
		}

		private string MakeSteps()
		{
			string retVal = string.Empty;
			foreach (ListViewItem stepItem in lsvSteps.Items)
			{
				// Takes the text before the first '(' and trims the trailing space, so "Backup
				// (Nightly copy)" gives "Backup".
				string stepName = stepItem.SubItems[0].Text.Split('(')[0].TrimEnd();
				// No comma goes before the first row. For example, rows Backup/"Errors or
				// Warnings" and Purge/"Continue" give "Backup|SW,Purge|AC".
				retVal += ((stepItem.Index == 0) ? string.Empty : ",") + stepName + "|" + FromErrorText(stepItem.SubItems[1].Text);
			}
			return retVal;
		}

		#endregion

		#region Event handling
		private void StepSelected(object sender, ListViewItemSelectionChangedEventArgs e)
		{
			if (lsvSteps.SelectedItems.Count > 0)
			{
				selectedItem = lsvSteps.SelectedItems[0];
			}
			else
			{
				selectedItem = null;
			}
			RepaintButtons();
		}

		private void ClickedUpButton(object sender, EventArgs e)
		{
			MoveListViewItem(ref lsvSteps, true);
			RepaintButtons();
		}

		private void ClickedDownButton(object sender, EventArgs e)
		{
			MoveListViewItem(ref lsvSteps, false);
			RepaintButtons();
		}

		private void ClickedActionButton(object sender, EventArgs e)
		{
			// Rebuilds the shared popup with the three actions. Each Tag is the long text that
			// PopupItemClicked writes into the second column.
			mnuPopup.ShowImageMargin = false;
			mnuPopup.AutoSize = true;
			mnuPopup.Items.Clear();

			mnuPopup.Items.Add("Stop chain if this step has errors");
			mnuPopup.Items[0].Tag = "Errors";

			mnuPopup.Items.Add("Stop chain if this step has errors or warnings");
			mnuPopup.Items[1].Tag = "Errors or Warnings";

			mnuPopup.Items.Add("Always continue to next step");
			mnuPopup.Items[2].Tag = "Continue";
											
			popupMode = PopupModeError;
			mnuPopup.Show(cmdErrorAction, cmdErrorAction.Width, 0);
		}

		private void ClickedAddButton(object sender, EventArgs e)
		{
			// Get list of possible steps
			CTasks allTasks = new CTasks();
			allTasks.LoadAllTasks();
			// Must run before the compatibility filter below, which looks up types in allDefs.
			allDefs = CTaskParamsReader.GetAllTaskTypes(this.TaskFamily, this.TaskVariant);

			// Only tasks whose schedule mode is CHAINABLE can become steps.
			List<CTask> possibleSteps = allTasks.Tasks().FindAll(x => { return x.TaskSchedMode == CTask.TaskSchedModes.CHAINABLE; });
			
			// remove any tasks that are of the wrong variant
			possibleSteps = possibleSteps.FindAll(x => { return x.GetParamValue("Version") == this.TaskVariant; });

			// remove any tasks that are of the wrong mode (ie. attended/unattended)
			possibleSteps = possibleSteps.FindAll(x => { return IsScheduleCompatible(TaskScheduleMode, x); });

			// remove any tasks from the list that are already selected
			possibleSteps = possibleSteps.FindAll(x => {return !("," + MakeSteps()).Contains("," + x.TaskName + "|"); }).OrderBy(x => x.TaskName).ToList();

			// Show popup
			if (possibleSteps.Count == 0)
			{
				MessageBox.Show("There are no remaining 'Can be included in chains' tasks that can be included in this chain. This is either because:\n" +
								"- all tasks are already selected for this chain\n" +
								"- some tasks have not been selected but they are not compatible with the frequency on this chain.",
								"Task Schedule Editor", MessageBoxButtons.OK, MessageBoxIcon.None);
			}
			else
			{
				mnuPopup.ShowImageMargin = true;
				mnuPopup.AutoSize = true;
				mnuPopup.Items.Clear();

				foreach (CTask task in possibleSteps)
				{
					ToolStripItem mnuItem;
					if (!task.TaskEnabled)
					{
						mnuItem = new ToolStripMenuItem(string.Format("{0} ({1})", task.TaskName, task.TaskDescription), IconsForTasks.Images[1]);
					}
					else
					{
						mnuItem = new ToolStripMenuItem(string.Format("{0} ({1})", task.TaskName, task.TaskDescription));
					}
					// The Tag is "name (description)|1" for enabled tasks and "|0" for disabled
					// ones. PopupItemClicked splits it on '|'.
					mnuItem.Tag = string.Format("{0} ({1})|{2}", task.TaskName, task.TaskDescription, (task.TaskEnabled) ? "1" : "0");
					mnuItem.AutoSize = true;
					mnuPopup.Items.Add(mnuItem);
				}
									
				popupMode = PopupModeAdd;
				mnuPopup.Show(cmdAdd, cmdAdd.Width, 0);
			}

		}


		private void ClickedDeleteButton(object sender, EventArgs e)
		{
			if (MessageBox.Show("Are you sure you want to remove this step from the chain?", "Task Schedule Editor", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
			{
				// Runs only after Yes. The Delete button is enabled only while selectedItem is
				// set.
				lsvSteps.Items.Remove(selectedItem);
				selectedItem = null;
				// Raises ChainStepsChange so listeners can react to the new set of steps.
				RestrictScheduleModes();
				RepaintButtons();
			}
			RepaintButtons();
		}

		#endregion

		#region Helpers

		private void RepaintButtons()
		{
			cmdUp.Enabled = (selectedItem != null) && (selectedItem.Index != 0);
			// Down is disabled on the last row and Up on the first, which keeps MoveListViewItem
			// inside the list.
			cmdDown.Enabled = (selectedItem != null) && (selectedItem.Index != lsvSteps.Items.Count - 1);
			cmdDelete.Enabled = selectedItem != null;
			// The action is not editable on the last step, because there is no following step to
			// stop.
			cmdErrorAction.Enabled = (selectedItem != null) && (selectedItem.Index != lsvSteps.Items.Count - 1);

			errProvider.SetError(lsvSteps, (lsvSteps.Items.Count == 0) ? "One or more Steps must be specified" : string.Empty);
		}

		private bool IsScheduleCompatible(CTask.TaskSchedModes thisMode, CTask task)
		{
			bool retVal = true;
			string thisTaskType = task.TaskType;

			// Built-in task types are checked against their allowed-modes text,
			// case-insensitively, by substring. Types not in allDefs fall back to the task's own
			// "ModeRestrict" parameter.
			if (allDefs.Exists(x => x.Tname == thisTaskType))
			{
				retVal = allDefs.Find(x => x.Tname == thisTaskType).TallowModes.ToLower().Contains(CTask.SchedModeToCode(thisMode).ToLower());
			}
			else
			{
				// check custom tasks
				retVal = IsCustomTaskScheduleCompatible(thisMode, task);
			}

			return retVal;
		}

		private bool IsCustomTaskScheduleCompatible(CTask.TaskSchedModes thisMode, CTask thisTask)
		{
			return thisTask.GetParamValue("ModeRestrict").ToLower().Contains(CTask.SchedModeToCode(thisMode).ToLower());
		}



		private void MoveListViewItem(ref ListView listViewToChange, bool moveUp)
		{
			string tempString;
			int tempImgnum;

			// Reads the first selected row; the Up and Down buttons are enabled only when a row is
			// selected.
			int selectedItemIndex = listViewToChange.SelectedItems[0].Index;
			int swapItemIndex = selectedItemIndex + ((moveUp) ? -1 : 1);
			if (swapItemIndex != -1 && swapItemIndex != listViewToChange.Items.Count)
			{
				// Only texts, icons and text colours are swapped; the ListViewItem objects stay at
				// their positions.
				for (int subItemIndex = 0; subItemIndex < listViewToChange.Items[selectedItemIndex].SubItems.Count; subItemIndex++)
				{
					tempString = listViewToChange.Items[swapItemIndex].SubItems[subItemIndex].Text;
					listViewToChange.Items[swapItemIndex].SubItems[subItemIndex].Text = listViewToChange.Items[selectedItemIndex].SubItems[subItemIndex].Text;
					listViewToChange.Items[selectedItemIndex].SubItems[subItemIndex].Text = tempString;
				}
				tempImgnum = listViewToChange.Items[swapItemIndex].ImageIndex;
				listViewToChange.Items[swapItemIndex].ImageIndex = listViewToChange.Items[selectedItemIndex].ImageIndex;
				listViewToChange.Items[selectedItemIndex].ImageIndex = tempImgnum;
				Color tempColor = listViewToChange.Items[swapItemIndex].ForeColor;
				listViewToChange.Items[swapItemIndex].ForeColor = listViewToChange.Items[selectedItemIndex].ForeColor;
				listViewToChange.Items[selectedItemIndex].ForeColor = tempColor;

				// MultiSelect is false, so selecting the swapped row clears the old one.
				// ItemSelectionChanged then moves selectedItem to it.
				listViewToChange.Items[swapItemIndex].Selected = true;


				listViewToChange.Refresh();
			}
		}

		private string ToErrorText(string shortText)
		{
			// Maps stored codes to the text shown in the second column; any unrecognised code
			// shows as "Errors".
			switch (shortText)
			{
				case "SE":
					return "Errors";

				case "SW":
					return "Errors or Warnings";

				case "AC":
					return "Continue";

				default:
					return "Errors";
			}
		}

		private string FromErrorText(string longText)
		{
			// Maps the column text back to the stored code for MakeSteps.
			switch (longText)
			{
				case "Errors":
					return "SE";

				case "Errors or Warnings":
					return "SW";

				case "Continue":
					return "AC";

				default:
					return "Errors";
			}
		}


		public delegate void ChainStepsChangeHandler(object sender, EventArgs data);
		public event ChainStepsChangeHandler ChainStepsChange;
		/// <summary>
		/// Raises ChainStepsChange with this control as sender, and only when a handler is
		/// attached.
		/// </summary>
		protected void OnChainStepsChange(object sender, EventArgs data)
		{
			if (ChainStepsChange != null) ChainStepsChange(this, data);
		}

		private void RestrictScheduleModes()
		{
			OnChainStepsChange(this, new EventArgs());
		}

		#endregion

		#region Popup events

		private void PopupItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
			switch (popupMode)
			{
				case PopupModeAdd:
					// The Tag holds "name (description)|enabledFlag". A flag of "0" gives the new
					// row the disabled image.
					string[] taskDetails = e.ClickedItem.Tag.ToString().Split('|');
					ListViewItem newItem = new ListViewItem(taskDetails[0]);
					// A new step starts with the "Errors" action.
					newItem.SubItems.Add("Errors");
					if (taskDetails[1] == "0")
					{
						newItem.ImageIndex = 1;
					}
					lsvSteps.Items.Add(newItem);
					// Selecting the new last row fires StepSelected, which updates selectedItem
					// and the buttons.
					lsvSteps.Items[lsvSteps.Items.Count - 1].Selected = true;
					RestrictScheduleModes();
					break;

				case PopupModeError:
					// Applies to the row that was selected when the Action button opened the menu.
					selectedItem.SubItems[1].Text = e.ClickedItem.Tag.ToString();
					break;

				default:
					break;

			}
		}

		private void PopupOpening(object sender, CancelEventArgs e)
		{
			// set width of popup
			ToolStripItem biggestItem = null;

			Graphics g = mnuPopup.CreateGraphics();
			float biggestMenuWidth = 0;
			SizeF textSize;
			// Measures the text of each item in turn and keeps the largest width.
			for (int itemNum = 0; itemNum < mnuPopup.Items.Count; itemNum++)
			{
				biggestItem = mnuPopup.Items[itemNum];
				textSize = g.MeasureString(biggestItem.Text, biggestItem.Font);
				if (textSize.Width > biggestMenuWidth) biggestMenuWidth = textSize.Width;
			}
			g.Dispose();
			// AutoSize is turned off so the width set next is kept.
			mnuPopup.AutoSize = false;
			// Adds 20 pixels of padding, plus 25 when the image margin is shown. For example, a
			// widest text of 180.6 gives 180 + 20 + 25 = 225.
			mnuPopup.Width = (int)biggestMenuWidth + 20 + ((mnuPopup.ShowImageMargin) ? 25 : 0);

		}

		#endregion

		#region Component Designer generated code

		/// <summary>
		/// Disposes the designer container, which owns the image list, error provider and popup
		/// menu.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout. It also wires selection changes to StepSelected, the button clicks to
		/// their handlers, and the popup's Opening and ItemClicked events.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChainDetails));
			this.lblSteps = new System.Windows.Forms.Label();
			this.lsvSteps = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.IconsForTasks = new System.Windows.Forms.ImageList(this.components);
			this.cmdUp = new System.Windows.Forms.Button();
			this.cmdDown = new System.Windows.Forms.Button();
			this.cmdErrorAction = new System.Windows.Forms.Button();
			this.cmdDelete = new System.Windows.Forms.Button();
			this.cmdAdd = new System.Windows.Forms.Button();
			this.errProvider = new System.Windows.Forms.ErrorProvider(this.components);
			this.mnuPopup = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.lblStop = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.errProvider)).BeginInit();
			this.SuspendLayout();
			// 
			// lblSteps
			// 
			this.lblSteps.AutoSize = true;
			this.lblSteps.Location = new System.Drawing.Point(3, 21);
			this.lblSteps.Name = "lblSteps";
			this.lblSteps.Size = new System.Drawing.Size(64, 13);
			this.lblSteps.TabIndex = 0;
			this.lblSteps.Text = "Task Steps:";
			// 
			// lsvSteps
			// 
			this.lsvSteps.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left)));
			this.lsvSteps.CausesValidation = false;
			this.lsvSteps.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.columnHeader1,
			this.columnHeader2});
			this.lsvSteps.FullRowSelect = true;
			this.lsvSteps.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.lsvSteps.HideSelection = false;
			this.errProvider.SetIconAlignment(this.lsvSteps, System.Windows.Forms.ErrorIconAlignment.BottomRight);
			this.errProvider.SetIconPadding(this.lsvSteps, 2);
			this.lsvSteps.Location = new System.Drawing.Point(102, 16);
			this.lsvSteps.MultiSelect = false;
			this.lsvSteps.Name = "lsvSteps";
			this.lsvSteps.Size = new System.Drawing.Size(394, 161);
			this.lsvSteps.SmallImageList = this.IconsForTasks;
			this.lsvSteps.TabIndex = 1;
			this.lsvSteps.UseCompatibleStateImageBehavior = false;
			this.lsvSteps.View = System.Windows.Forms.View.Details;
			this.lsvSteps.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.StepSelected);
			// 
			// columnHeader1
			// 
			this.columnHeader1.Width = 270;
			// 
			// columnHeader2
			// 
			this.columnHeader2.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.columnHeader2.Width = 100;
			// 
			// IconsForTasks
			// 
			this.IconsForTasks.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("IconsForTasks.ImageStream")));
			this.IconsForTasks.TransparentColor = System.Drawing.Color.Transparent;
			this.IconsForTasks.Images.SetKeyName(0, "Annotate_Warning.ico");
			this.IconsForTasks.Images.SetKeyName(1, "Annotate_Blocked_small.ico");
			this.IconsForTasks.Images.SetKeyName(2, "Annotate_Error.ico");
			this.IconsForTasks.Images.SetKeyName(3, "112_RightArrowShort_Green.ico");
			this.IconsForTasks.Images.SetKeyName(4, "New.ico");
			// 
			// cmdUp
			// 
			this.cmdUp.Enabled = false;
			this.cmdUp.Font = new System.Drawing.Font("Wingdings", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(2)));
			this.cmdUp.Location = new System.Drawing.Point(502, 16);
			this.cmdUp.Name = "cmdUp";
			this.cmdUp.Size = new System.Drawing.Size(86, 23);
			this.cmdUp.TabIndex = 3;
			this.cmdUp.Text = "é";
			this.cmdUp.UseVisualStyleBackColor = true;
			this.cmdUp.Click += new System.EventHandler(this.ClickedUpButton);
			// 
			// cmdDown
			// 
			this.cmdDown.Enabled = false;
			this.cmdDown.Font = new System.Drawing.Font("Wingdings", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(2)));
			this.cmdDown.Location = new System.Drawing.Point(502, 45);
			this.cmdDown.Name = "cmdDown";
			this.cmdDown.Size = new System.Drawing.Size(86, 23);
			this.cmdDown.TabIndex = 4;
			this.cmdDown.Text = "ê";
			this.cmdDown.UseVisualStyleBackColor = true;
			this.cmdDown.Click += new System.EventHandler(this.ClickedDownButton);
			// 
			// cmdErrorAction
			// 
			this.cmdErrorAction.Enabled = false;
			this.cmdErrorAction.Location = new System.Drawing.Point(502, 74);
			this.cmdErrorAction.Name = "cmdErrorAction";
			this.cmdErrorAction.Size = new System.Drawing.Size(86, 23);
			this.cmdErrorAction.TabIndex = 5;
			this.cmdErrorAction.Text = "Action";
			this.cmdErrorAction.UseVisualStyleBackColor = true;
			this.cmdErrorAction.Click += new System.EventHandler(this.ClickedActionButton);
			// 
			// cmdDelete
			// 
			this.cmdDelete.Enabled = false;
			this.cmdDelete.Location = new System.Drawing.Point(502, 103);
			this.cmdDelete.Name = "cmdDelete";
			this.cmdDelete.Size = new System.Drawing.Size(86, 23);
			this.cmdDelete.TabIndex = 6;
			this.cmdDelete.Text = "Delete";
			this.cmdDelete.UseVisualStyleBackColor = true;
			this.cmdDelete.Click += new System.EventHandler(this.ClickedDeleteButton);
			// 
			// cmdAdd
			// 
			this.cmdAdd.Location = new System.Drawing.Point(502, 132);
			this.cmdAdd.Name = "cmdAdd";
			this.cmdAdd.Size = new System.Drawing.Size(86, 23);
			this.cmdAdd.TabIndex = 7;
			this.cmdAdd.Text = "Add";
			this.cmdAdd.UseVisualStyleBackColor = true;
			this.cmdAdd.Click += new System.EventHandler(this.ClickedAddButton);
			// 
			// errProvider
			// 
			this.errProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
			this.errProvider.ContainerControl = this;
			// 
			// mnuPopup
			// 
			this.mnuPopup.Name = "mnuPopup";
			this.mnuPopup.ShowImageMargin = false;
			this.mnuPopup.ShowItemToolTips = false;
			this.mnuPopup.Size = new System.Drawing.Size(36, 4);
			this.mnuPopup.Opening += new System.ComponentModel.CancelEventHandler(this.PopupOpening);
			this.mnuPopup.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.PopupItemClicked);
			// 
			// lblStop
			// 
			this.lblStop.AutoSize = true;
			this.lblStop.Location = new System.Drawing.Point(348, 0);
			this.lblStop.Name = "lblStop";
			this.lblStop.Size = new System.Drawing.Size(140, 13);
			this.lblStop.TabIndex = 8;
			this.lblStop.Text = "Stop chain if this step has ...";
			this.lblStop.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// ChainDetails
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.Controls.Add(this.lblStop);
			this.Controls.Add(this.lsvSteps);
			this.Controls.Add(this.cmdDelete);
			this.Controls.Add(this.cmdAdd);
			this.Controls.Add(this.cmdErrorAction);
			this.Controls.Add(this.cmdDown);
			this.Controls.Add(this.cmdUp);
			this.Controls.Add(this.lblSteps);
			this.Name = "ChainDetails";
			this.Size = new System.Drawing.Size(600, 180);
			((System.ComponentModel.ISupportInitialize)(this.errProvider)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}

}
