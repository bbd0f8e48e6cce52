/*
 * Loads the scheduler's messaging, email-transport and failed-task-email settings from
 * CSchedulerSettings into the form's controls, lets the user edit them, and writes them back when
 * OK is clicked. The constructor must run InitializeComponent before LoadSettings, because
 * LoadSettings fills controls that InitializeComponent creates. The text of cboTech decides three
 * things: which of the two same-sized panels (pnlSMTP or pnlGraph) is visible, which transport
 * group OK saves, and which proxy call the test button makes. The test button sends a message
 * using the values currently typed in the controls, not the saved ones. Both OK and Cancel hide
 * the form rather than close it.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Linq;
using System.Collections.Generic;
using Pegasus.Scheduler;

namespace Pegasus.ScheduleEditor
{
	/// <summary>
	/// Form for editing messaging, email server and failed task email settings
	/// </summary>
	public class OptionsForm : Form
	{
		/// <summary>Constructor</summary>
		public OptionsForm()
		{
			//Initialize controls
			InitializeComponent();

			//Set window icon
			Icon = CUtilities.ApplicationIcon();

			//Set help image
			picHelp.Image = CUtilities.GetTransparentImage("imgHelpUp.BMP");

			//Load the current settings
			LoadSettings();

			//Set the initial focus
			txtNotifUsers.Focus();
		}


		/// <summary>Load the controls with the current settings</summary>
		private void LoadSettings()
		{
			// Recipient lists are stored as comma-joined strings, already cleaned by
			// CleanupRecipients when they were saved.
			txtNotifUsers.Text	= CSchedulerSettings.GetSetting(SettingsGroupNotify, "NotifyUsers");
			txtNotifGroups.Text = CSchedulerSettings.GetSetting(SettingsGroupNotify, "NotifyGroups");

			// cboDuration is a DropDownList with no designer items, so these seven strings are the
			// only values the user can pick and therefore the only values FormActionOK stores.
			cboDuration.Items.Clear();
			cboDuration.Items.Add("4 Hours");
			cboDuration.Items.Add("8 Hours");
			cboDuration.Items.Add("12 Hours");
			cboDuration.Items.Add("1 Day");
			cboDuration.Items.Add("2 Days");
			cboDuration.Items.Add("3 Days");
			cboDuration.Items.Add("1 Week");

			string duration = CSchedulerSettings.GetSetting(SettingsGroupNotify, "NotifyDuration");

			if (duration == string.Empty)
			{
				//Default to 1 day
				cboDuration.Text = "1 Day";
			}
			else
			{
				// The stored text is assigned as-is and selects the list entry that matches it.
				cboDuration.Text = duration;
			}

            //Load technology type
            cboTech.Items.Clear();
            // The designer already adds these same two strings; Clear first so the list does not
            // hold them twice.
            cboTech.Items.Add(SettingsGroupSMTP);
            cboTech.Items.Add(UIForGraph);

            // ServerType stores the settings group name ("SMTP" or "MSGraph"), while the combo
            // shows "Graph API" for Graph. An empty value is treated as SMTP.
            string serverType = CSchedulerSettings.GetSetting("Email", "ServerType");
            if (string.IsNullOrEmpty(serverType))
            {
                serverType = SettingsGroupSMTP;
            }

            // Maps the stored group name to its display text. Any other stored value matches no
            // case and leaves nothing selected. Selecting an item raises SelectedIndexChanged, so
            // EmailTech_Changed shows the matching panel.
            switch (serverType)
            {
                case SettingsGroupSMTP:
                    cboTech.Text = SettingsGroupSMTP;
                    break;
                case SettingsGroupGraph:
                    cboTech.Text = UIForGraph;
                    break;
            }

            //Load SMTP connection details
            txtSMTPServer.Text = CSchedulerSettings.GetSetting(SettingsGroupSMTP, "ServerName");

			// Port is stored as decimal text such as "25". An empty or missing value keeps the
			// default of 25.
			string smtpPort = CSchedulerSettings.GetSetting(SettingsGroupSMTP, "Port");
			int portValue = 25;	//Default
			if (!string.IsNullOrEmpty(smtpPort))
			{
				portValue = int.Parse(smtpPort);
			}
			// The designer limits numSMTPPort to 0–65535, so the loaded value must fall in that
			// range.
			numSMTPPort.Value = portValue;

			txtSMTPUser.Text = CSchedulerSettings.GetSetting(SettingsGroupSMTP, "UserName");
			txtSMTPPassword.Text = CSchedulerSettings.GetSetting(SettingsGroupSMTP, "Password");
			// Flags are stored as "1" or "0". Anything other than "1", including empty, loads as
			// unchecked.
			chkSMTPSSL.Checked = (CSchedulerSettings.GetSetting(SettingsGroupSMTP, "SSL") == "1");

            //Load MS Graph connection details
            txtGraphTenant.Text = CSchedulerSettings.GetSetting(SettingsGroupGraph, "TenantId");
            // Both transports' fields are loaded whichever one is selected, so switching cboTech
            // shows the previously stored values for the other transport.
            txtGraphApp.Text = CSchedulerSettings.GetSetting(SettingsGroupGraph, "AppId");
            txtGraphClientSecret.Text = CSchedulerSettings.GetSetting(SettingsGroupGraph, "ClientSecret");


            //Load failed task email settings
            chkFTEEnable.Checked = (CSchedulerSettings.GetSetting(SettingsGroupFTE, "Enabled") == "1");
			txtFTEFromName.Text = CSchedulerSettings.GetSetting(SettingsGroupFTE, "FromEmailName");
			txtFTEFromAddress.Text = CSchedulerSettings.GetSetting(SettingsGroupFTE, "FromEmailAddress");
			txtFTEToAddress.Text = CSchedulerSettings.GetSetting(SettingsGroupFTE, "ToEmailAddress");
			chkFTEAttach.Checked = (CSchedulerSettings.GetSetting(SettingsGroupFTE, "AttachLogFile") == "1");

			// Maximum attachment size in MB. It defaults to 10 when empty; the control allows
			// 0–500, and its label says 0 means unlimited.
			string attachMaxMB = CSchedulerSettings.GetSetting(SettingsGroupFTE, "AttachmentMaxMB");
			int maxValue = 10;	//Default
			if (!string.IsNullOrEmpty(attachMaxMB))
			{
				maxValue = int.Parse(attachMaxMB);
			}

			numFTEAttachLimit.Value = maxValue;
			chkFTEHighPriority.Checked = (CSchedulerSettings.GetSetting(SettingsGroupFTE, "HighPriority") == "1");

			//Enable/disable controls as appropriate
			EnabledDisableFTEControls();
		}


		/// <summary>Intercept the keyboard commands</summary>
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			// Returning false for every key, F1 included, lets each key continue to normal
			// processing after the help file is opened.
			bool pass = false;
			//
			if (keyData == Keys.F1)
			{
				//Open chm at Set Options page
				Help.ShowHelp(this, "Scheduler.chm", HelpNavigator.Topic, "Set_Options.htm");
			}
			//
			return pass;
		}


		/// <summary>Intercept the help command</summary>
		private void HelpMouseDown(object sender, MouseEventArgs e)
		{
			//Mouse button was pressed
			picHelp.Image = CUtilities.GetTransparentImage("imgHelpDown.BMP");
		}


		/// <summary>Intercept the help command</summary>
		private void HelpMouseUp(object sender, MouseEventArgs e)
		{
			//Mouse button was released
			picHelp.Image = CUtilities.GetTransparentImage("imgHelpUp.BMP");
		}


		/// <summary>Intercept the help command</summary>
		private void HelpClick(object sender, EventArgs e)
		{
			//Open chm file at Set Options topic
			Help.ShowHelp(this, "Scheduler.chm", HelpNavigator.Topic, "Set_Options.htm");
		}


		/// <summary>Save the settings</summary>
		private void FormActionOK(object sender, EventArgs e)
		{
			//Indicate if settings are now valid
			bool validNotify = ((CleanupRecipients(txtNotifUsers.Text) != string.Empty)
							 || (CleanupRecipients(txtNotifGroups.Text) != string.Empty));

			//Update database
			CSchedulerSettings.SetSetting(SettingsGroupNotify, "NotifyUsers", CleanupRecipients(txtNotifUsers.Text));
			// The cleaned form of each list is what gets stored. For example, " A1, ,A1 " is saved
			// as "A1".
			CSchedulerSettings.SetSetting(SettingsGroupNotify, "NotifyGroups", CleanupRecipients(txtNotifGroups.Text));
			// ValidNotify is "1" when at least one of the user or group lists is non-empty after
			// cleanup. Input such as ", ," cleans to empty and counts as no recipients.
			CSchedulerSettings.SetSetting(SettingsGroupNotify, "ValidNotify", validNotify ? "1" : "0");
			CSchedulerSettings.SetSetting(SettingsGroupNotify, "NotifyDuration", cboDuration.Text);

            // Only the selected transport's group is written; the other group's stored values stay
            // as they were. ServerType is saved as the group name, which LoadSettings maps back to
            // display text.
            switch (cboTech.Text)
            {
                case SettingsGroupSMTP:
                    CSchedulerSettings.SetSetting(SettingsGroupSMTP, "ServerName", txtSMTPServer.Text);
                    // decimal.ToString writes whole numbers such as "587", which LoadSettings
                    // reads back with int.Parse.
                    CSchedulerSettings.SetSetting(SettingsGroupSMTP, "Port", numSMTPPort.Value.ToString());
                    CSchedulerSettings.SetSetting(SettingsGroupSMTP, "UserName", txtSMTPUser.Text);
                    CSchedulerSettings.SetSetting(SettingsGroupSMTP, "Password", txtSMTPPassword.Text);
                    CSchedulerSettings.SetSetting(SettingsGroupSMTP, "SSL", (chkSMTPSSL.Checked == true ? "1" : "0"));

                    CSchedulerSettings.SetSetting("Email", "ServerType", SettingsGroupSMTP);
                    break;

                case UIForGraph:
                    // Graph values are trimmed before storing, whereas the SMTP fields above are
                    // saved exactly as typed.
                    CSchedulerSettings.SetSetting(SettingsGroupGraph, "TenantId", txtGraphTenant.Text.Trim());
                    CSchedulerSettings.SetSetting(SettingsGroupGraph, "AppId", txtGraphApp.Text.Trim());
                    CSchedulerSettings.SetSetting(SettingsGroupGraph, "ClientSecret", txtGraphClientSecret.Text.Trim());

                    CSchedulerSettings.SetSetting("Email", "ServerType", SettingsGroupGraph);
                    break;
            }


            //Failed task email settings
            CSchedulerSettings.SetSetting(SettingsGroupFTE, "Enabled", (chkFTEEnable.Checked == true ? "1" : "0"));
			CSchedulerSettings.SetSetting(SettingsGroupFTE, "FromEmailName", txtFTEFromName.Text);
			CSchedulerSettings.SetSetting(SettingsGroupFTE, "FromEmailAddress", txtFTEFromAddress.Text);
			CSchedulerSettings.SetSetting(SettingsGroupFTE, "ToEmailAddress", txtFTEToAddress.Text);
			CSchedulerSettings.SetSetting(SettingsGroupFTE, "AttachLogFile", (chkFTEAttach.Checked == true ? "1" : "0"));
			// The attachment limit and the other failed-task values are saved even when their
			// controls are disabled, so they survive unticking Enable.
			CSchedulerSettings.SetSetting(SettingsGroupFTE, "AttachmentMaxMB", numFTEAttachLimit.Value.ToString());
			CSchedulerSettings.SetSetting(SettingsGroupFTE, "HighPriority", (chkFTEHighPriority.Checked == true ? "1" : "0"));

			//Hide modeless dialog
			Hide();
		}

		//
		//	U S E R   S E T T I N G S
		//

		/// <summary>Settings group name</summary>
		private const string	SettingsGroupNotify	= "Notify";

		//
		//	S M T P   S E T T I N G S
		//

		/// <summary>Settings group name</summary>
		private const string	SettingsGroupSMTP	= "SMTP";

        /// <summary>Settings group name</summary>
        private const string SettingsGroupGraph = "MSGraph";

        /// <summary>Display text for the Graph email technology</summary>
        private const string UIForGraph = "Graph API";

        //	Graph control container
        private Panel pnlGraph;
        /// <summary>
        /// Controls hosted on pnlGraph, which sits at the same position as pnlSMTP;
        /// EmailTech_Changed shows only one of the two panels at a time.
        /// </summary>
        private TextBox txtGraphClientSecret;
        private Label label4;
        private TextBox txtGraphApp;
        private Label label5;
        private TextBox txtGraphTenant;
        private Label label6;

        //	T E S T   S M T P   C O N N E C T I O N

        /// <summary>Test SMTP connection button clicked</summary>
        private void FormActionSMTPTest(object sender, EventArgs e)
        {
            //Create the test message
            var message = new
            {
                senderAddress = txtTestSMTPFrom.Text,
                senderDisplay = string.Empty,
                subject = "Test email from Pegasus Schedule Editor",
                recipient = txtTestSMTPTo.Text,
                body = "Test email from Pegasus Schedule Editor",
                serverName = txtSMTPServer.Text,
                serverPort = (int)numSMTPPort.Value,
                serverUsername = txtSMTPUser.Text,
                serverPassword = txtSMTPPassword.Text,
                serverSSL = chkSMTPSSL.Checked
            };

            //Disable buttons while sending...
            cmdCancel.Enabled = false;
            cmdOK.Enabled = false;
            // Disabling a group box disables all of its child controls, so no setting can be
            // edited while the blocking server call below runs on the UI thread.
            grpEmailSettings.Enabled = false;
            grpEmailTest.Enabled = false;
            grpNotification.Enabled = false;

            //Send the message
            try
            {
                // The lambdas below are only built here; each one calls cnx.Proxy when it runs,
                // and it runs only when SendCommand invokes it.
                var cnx = new Connection();

                // This fallback is used when cboTech holds neither display text. Its leading '*'
                // follows the error-text convention that is stripped below.
                Func<object> f = () => "*Unknown tech";

                switch (cboTech.Text)
                {
                    case SettingsGroupSMTP:
                        // SMTP test passes the unsaved SMTP field values positionally, in the
                        // order they appear in the anonymous message object.
                        f = () => cnx.Proxy.TestEmailSettings(message.senderAddress,
                                                                message.senderDisplay,
                                                                message.subject,
                                                                message.recipient,
                                                                message.body,
                                                                message.serverName,
                                                                message.serverPort,
                                                                message.serverUsername,
                                                                message.serverPassword,
                                                                message.serverSSL);
                        break;

                    case UIForGraph:
                        // Graph credentials travel as a key/value dictionary. "Transport" carries
                        // the group name "MSGraph", and the values are trimmed just as
                        // FormActionOK trims them when saving.
                        var settings = new Dictionary<string, string>()
                        {
                            {"Transport", SettingsGroupGraph},
                            {"TenantId", txtGraphTenant.Text.Trim()},
                            {"AppId", txtGraphApp.Text.Trim()},
                            {"ClientSecret", txtGraphClientSecret.Text.Trim()}
                        };

                        // Same sender, recipient, subject and body as the SMTP call; only the
                        // transport details differ.
                        f = () => cnx.Proxy.TestEmailSettings2(message.senderAddress,
                                                                message.senderDisplay,
                                                                message.subject,
                                                                message.recipient,
                                                                message.body,
                                                                settings);
                        break;
                };
                //
                string result = (string)cnx.SendCommand(f);
                //
                if (result == "1")
                {
                    // Only the exact string "1" counts as success; any other returned text is
                    // shown as the error detail.
                    MessageBox.Show("Test email sent successfully.", "Task Schedule Editor",
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    // A leading '*' is removed before display. For example, "*Unknown tech" is
                    // shown as "Unknown tech".
                    if (result.StartsWith("*"))
                    {
                        result = result.Substring(1);
                    }
                    //
                    MessageBox.Show(string.Format("Problems while sending test email.\n\n{0}", result),
                        "Task Schedule Editor",MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                // Exceptions raised while connecting, calling the proxy or casting the result are
                // reported here, after which execution falls through to re-enable the controls.
                MessageBox.Show(string.Format("Problems while communicating with Scheduler server.\n\n{0}", ex.Message),
                    "Task Schedule Editor",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            //Enable buttons
            cmdCancel.Enabled = true;
            // Reached after both the success path and the caught-exception path, so the form
            // becomes usable again after a failed test.
            cmdOK.Enabled = true;
            grpEmailSettings.Enabled = true;
            grpEmailTest.Enabled = true;
            grpNotification.Enabled = true;
        }


		//
		//	F A I L E D   T A S K   E M A I L   S E T T I N G S
		//

		/// <summary>Settings group name</summary>
		private const string	SettingsGroupFTE	= "FailedTaskEmail";

		/// <summary>Failed Task Email Enabled changed</summary>
		private void FTEEnabled_Checked(object sender, EventArgs e)
		{
			// Re-applies the enable rules whenever the Enable box is ticked or unticked.
			EnabledDisableFTEControls();
		}


		/// <summary>Enable/disable the FTE group controls</summary>
		private void EnabledDisableFTEControls()
		{
			// Enable gates every failed-task field. The attachment limit additionally needs Attach
			// ticked, and the same rule is repeated in FTEAttach_Checked.
			bool enable = chkFTEEnable.Checked;

			txtFTEFromName.Enabled = enable;
			txtFTEFromAddress.Enabled = enable;
			txtFTEToAddress.Enabled = enable;
			chkFTEAttach.Enabled = enable;
			// Example: Enable ticked and Attach unticked leaves the limit disabled, while the
			// Attach checkbox itself stays enabled.
			numFTEAttachLimit.Enabled = (enable && chkFTEAttach.Checked);
			chkFTEHighPriority.Enabled = enable;
		}


		/// <summary>Attach Log File clicked</summary>
		private void FTEAttach_Checked(object sender, EventArgs e)
		{
			//If FTE is enabled and they clicked Attach, update the controls
			numFTEAttachLimit.Enabled = chkFTEEnable.Checked && chkFTEAttach.Checked;
		}


        // S M T P / M S   G R A P H   C O N T R O L S

        /// <summary>User has selected an alternative Email Tech</summary>
        private void EmailTech_Changed(object sender, EventArgs e)
        {
            // Both panels occupy the same location inside grpEmailSettings, so exactly one is
            // shown for each recognised choice. Any other text leaves visibility unchanged.
            switch (cboTech.Text)
            {
                case SettingsGroupSMTP:
                    pnlGraph.Visible = false;
                    pnlSMTP.Visible = true;
                    break;

                case UIForGraph:
                    pnlGraph.Visible = true;
                    pnlSMTP.Visible = false;
                    break;
            }
        }

        //
        // C L E A N U P   A N D   V A L I D A T E
        //

        /// <summary>Validate the recipient list entered in a text control</summary>
        private void ValidateRecipients(object sender, CancelEventArgs e)
        {
            //User has tabbed out of text control
            TextBox control = (TextBox)sender;
            //
            string errors = string.Empty;
            //Validate recipient names
            List<string> nameList = control.Text.Split(Convert.ToChar(",")).Select(x => x.Trim()).ToList();
            // Entries come from splitting on commas and trimming, so an empty entry (for example
            // from a trailing comma) has length 0 and passes every check.
            foreach (string user in nameList)
            {
                // Entries longer than eight characters are rejected. For example, "ABCDEFGHI"
                // (nine characters) is reported as too long.
                if (user.Length > 8)
                {
                    errors = errors + "'" + user + "' is too long\n";
                }

                // The control's Tag selects the rule set. Only txtNotifUsers and txtNotifGroups
                // have Validating wired to this handler; "User ID(s)" gets the letters-and-digits
                // check and "Group ID(s)" gets the no-spaces check.
                if (control.Tag.ToString() == "User ID(s)")
                {
                    //Check for valid characters
                    for (int i = 0; i < user.Length; i++)
                    {
                        string symbol = user.Substring(i, 1);
                        // Matching ignores case, although CharacterCasing.Upper already uppercases
                        // typed text. The first bad character reports the entry once, and the
                        // break stops further scanning of it.
                        if ("0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ".IndexOf(symbol, 0, StringComparison.OrdinalIgnoreCase) < 0)
                        {
                            errors = errors + "'" + user + "' contains invalid characters\n";
                            break; //Out of for
                        }
                    }
                }
                else
                {
                    //Check for spaces
                    for (int i = 0; i < user.Length; i++)
                    {
                        string symbol = user.Substring(i, 1);
                        // Trimming has already removed outer spaces, so only inner spaces such as
                        // "AB CD" are caught here.
                        if (symbol == " ")
                        {
                            errors = errors + "'" + user + "' must not contain spaces\n";
                            break; //Out of for
                        }
                    }
                }
            }
            //Error or accept the entry
            if (errors != string.Empty)
            {
                // All problems are listed in one message, and the control's Tag text is used as
                // the dialog caption.
                MessageBox.Show("The following values are not valid:\n\n"
                    + errors, control.Tag.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                // Cancelling the Validating event keeps focus in the text box until the entry
                // passes.
                e.Cancel = true;
            }
        }


        /// <summary>Trim the recipient list, drop empty entries and duplicates and standardize the commas</summary>
        private string CleanupRecipients(string original)
        {
            //Separate recipients and remove all duplicates
            List<string> recipients = original.Split(Convert.ToChar(",")).Select(x => x.Trim()).ToList();
            // Blank entries from doubled or trailing commas are dropped before duplicates are
            // removed.
            recipients.RemoveAll(delegate(string x) { return x.Length == 0; }); //Removes all empty strings
            // Distinct compares case-sensitively, so "BOB" and "bob" both survive. Example: " BOB,
            // ,ALICE,BOB " becomes "BOB,ALICE".
            recipients = recipients.Distinct().ToList();

            //Regenerate with commas but no spaces
            return string.Join(",", recipients);
        }


        /// <summary>Close button clicked</summary>
        private void FormActionCancel(object sender, EventArgs e)
        {
            //Cancel changes - hide modeless dialog
            Hide();
        }


        //
        // Designer generated code
        //

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing ) {
            // components is disposed only on explicit disposal, and only when it has been created.
            if( disposing ) {
                if (components != null) {
                    components.Dispose();
                }
            }
            // The base Form disposal releases the child controls added in InitializeComponent.
            base.Dispose( disposing );
        }
        
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.picHelp = new System.Windows.Forms.PictureBox();
            this.cmdCancel = new System.Windows.Forms.Button();
            this.cmdOK = new System.Windows.Forms.Button();
            this.picBackground = new System.Windows.Forms.PictureBox();
            this.panelBlock = new System.Windows.Forms.Panel();
            this.pnlGraph = new System.Windows.Forms.Panel();
            this.txtGraphClientSecret = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.txtGraphApp = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.txtGraphTenant = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.pnlSMTP = new System.Windows.Forms.Panel();
            this.chkSMTPSSL = new System.Windows.Forms.CheckBox();
            this.lblSMTPSSL = new System.Windows.Forms.Label();
            this.txtSMTPPassword = new System.Windows.Forms.TextBox();
            this.lblSMTPPassword = new System.Windows.Forms.Label();
            this.txtSMTPUser = new System.Windows.Forms.TextBox();
            this.lblSMTPUser = new System.Windows.Forms.Label();
            this.txtSMTPServer = new System.Windows.Forms.TextBox();
            this.numSMTPPort = new System.Windows.Forms.NumericUpDown();
            this.lblSMTPServer = new System.Windows.Forms.Label();
            this.lblSMTPPort = new System.Windows.Forms.Label();
            this.grpFailedTaskEmails = new System.Windows.Forms.GroupBox();
            this.lblFTEAttachLimit2 = new System.Windows.Forms.Label();
            this.numFTEAttachLimit = new System.Windows.Forms.NumericUpDown();
            this.lblFTEAttachLimit = new System.Windows.Forms.Label();
            this.lblFTEHighPriority = new System.Windows.Forms.Label();
            this.chkFTEHighPriority = new System.Windows.Forms.CheckBox();
            this.lblFTEAttach = new System.Windows.Forms.Label();
            this.chkFTEAttach = new System.Windows.Forms.CheckBox();
            this.txtFTEFromName = new System.Windows.Forms.TextBox();
            this.lblFTEFromName = new System.Windows.Forms.Label();
            this.txtFTEToAddress = new System.Windows.Forms.TextBox();
            this.lblFTEToAddress = new System.Windows.Forms.Label();
            this.txtFTEFromAddress = new System.Windows.Forms.TextBox();
            this.lblFTEFromAddress = new System.Windows.Forms.Label();
            this.lblFTEEnable = new System.Windows.Forms.Label();
            this.chkFTEEnable = new System.Windows.Forms.CheckBox();
            this.grpEmailTest = new System.Windows.Forms.GroupBox();
            this.cmdTestSMTP = new System.Windows.Forms.Button();
            this.txtTestSMTPTo = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.txtTestSMTPFrom = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.grpEmailSettings = new System.Windows.Forms.GroupBox();
            this.cboTech = new System.Windows.Forms.ComboBox();
            this.grpNotification = new System.Windows.Forms.GroupBox();
            this.cboDuration = new System.Windows.Forms.ComboBox();
            this.lblDuration = new System.Windows.Forms.Label();
            this.txtNotifGroups = new System.Windows.Forms.TextBox();
            this.lblNotifGroups = new System.Windows.Forms.Label();
            this.txtNotifUsers = new System.Windows.Forms.TextBox();
            this.lblNotifUsers = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.picHelp)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picBackground)).BeginInit();
            this.panelBlock.SuspendLayout();
            this.pnlGraph.SuspendLayout();
            this.pnlSMTP.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numSMTPPort)).BeginInit();
            this.grpFailedTaskEmails.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numFTEAttachLimit)).BeginInit();
            this.grpEmailTest.SuspendLayout();
            this.grpEmailSettings.SuspendLayout();
            this.grpNotification.SuspendLayout();
            this.SuspendLayout();
            // 
            // picHelp
            // 
            this.picHelp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.picHelp.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.picHelp.Location = new System.Drawing.Point(12, 592);
            this.picHelp.Name = "picHelp";
            this.picHelp.Size = new System.Drawing.Size(29, 28);
            this.picHelp.TabIndex = 7;
            this.picHelp.TabStop = false;
            this.picHelp.Click += new System.EventHandler(this.HelpClick);
            this.picHelp.MouseDown += new System.Windows.Forms.MouseEventHandler(this.HelpMouseDown);
            this.picHelp.MouseUp += new System.Windows.Forms.MouseEventHandler(this.HelpMouseUp);
            // 
            // cmdCancel
            // 
            this.cmdCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cmdCancel.Location = new System.Drawing.Point(335, 592);
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.Size = new System.Drawing.Size(83, 27);
            this.cmdCancel.TabIndex = 1;
            this.cmdCancel.Text = "&Cancel";
            this.cmdCancel.UseVisualStyleBackColor = true;
            this.cmdCancel.Click += new System.EventHandler(this.FormActionCancel);
            // 
            // cmdOK
            // 
            this.cmdOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cmdOK.Location = new System.Drawing.Point(246, 592);
            this.cmdOK.Name = "cmdOK";
            this.cmdOK.Size = new System.Drawing.Size(83, 27);
            this.cmdOK.TabIndex = 0;
            this.cmdOK.Text = "&OK";
            this.cmdOK.UseVisualStyleBackColor = true;
            this.cmdOK.Click += new System.EventHandler(this.FormActionOK);
            // 
            // picBackground
            // 
            this.picBackground.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.picBackground.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(212)))), ((int)(((byte)(229)))), ((int)(((byte)(239)))));
            this.picBackground.BackgroundImage = global::Pegasus.ScheduleEditor.Properties.Resources.Background;
            this.picBackground.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.picBackground.Location = new System.Drawing.Point(0, 0);
            this.picBackground.Name = "picBackground";
            this.picBackground.Size = new System.Drawing.Size(431, 632);
            this.picBackground.TabIndex = 9;
            this.picBackground.TabStop = false;
            // 
            // panelBlock
            // 
            this.panelBlock.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panelBlock.BackColor = System.Drawing.Color.White;
            this.panelBlock.Controls.Add(this.grpFailedTaskEmails);
            this.panelBlock.Controls.Add(this.grpEmailTest);
            this.panelBlock.Controls.Add(this.grpEmailSettings);
            this.panelBlock.Controls.Add(this.grpNotification);
            this.panelBlock.Location = new System.Drawing.Point(12, 12);
            this.panelBlock.Name = "panelBlock";
            this.panelBlock.Padding = new System.Windows.Forms.Padding(3);
            this.panelBlock.Size = new System.Drawing.Size(406, 574);
            this.panelBlock.TabIndex = 10;
            // 
            // pnlGraph
            // 
            this.pnlGraph.Controls.Add(this.txtGraphClientSecret);
            this.pnlGraph.Controls.Add(this.label4);
            this.pnlGraph.Controls.Add(this.txtGraphApp);
            this.pnlGraph.Controls.Add(this.label5);
            this.pnlGraph.Controls.Add(this.txtGraphTenant);
            this.pnlGraph.Controls.Add(this.label6);
            this.pnlGraph.Location = new System.Drawing.Point(8, 22);
            this.pnlGraph.Name = "pnlGraph";
            this.pnlGraph.Size = new System.Drawing.Size(371, 122);
            this.pnlGraph.TabIndex = 33;
            this.pnlGraph.Visible = false;
            // 
            // txtGraphClientSecret
            // 
            this.txtGraphClientSecret.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtGraphClientSecret.Location = new System.Drawing.Point(116, 78);
            this.txtGraphClientSecret.MaxLength = 128;
            this.txtGraphClientSecret.Name = "txtGraphClientSecret";
            this.txtGraphClientSecret.PasswordChar = '*';
            this.txtGraphClientSecret.Size = new System.Drawing.Size(252, 20);
            this.txtGraphClientSecret.TabIndex = 26;
            this.txtGraphClientSecret.Tag = "User ID(s)";
            this.txtGraphClientSecret.UseSystemPasswordChar = true;
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(-1, 79);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(110, 17);
            this.label4.TabIndex = 31;
            this.label4.Text = "Client Secret:";
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txtGraphApp
            // 
            this.txtGraphApp.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtGraphApp.Location = new System.Drawing.Point(116, 45);
            this.txtGraphApp.MaxLength = 128;
            this.txtGraphApp.Name = "txtGraphApp";
            this.txtGraphApp.Size = new System.Drawing.Size(252, 20);
            this.txtGraphApp.TabIndex = 25;
            this.txtGraphApp.Tag = "User ID(s)";
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(-1, 46);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(110, 17);
            this.label5.TabIndex = 30;
            this.label5.Text = "AppID";
            this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txtGraphTenant
            // 
            this.txtGraphTenant.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtGraphTenant.Location = new System.Drawing.Point(117, 13);
            this.txtGraphTenant.MaxLength = 128;
            this.txtGraphTenant.Name = "txtGraphTenant";
            this.txtGraphTenant.Size = new System.Drawing.Size(252, 20);
            this.txtGraphTenant.TabIndex = 23;
            this.txtGraphTenant.Tag = "User ID(s)";
            // 
            // label6
            // 
            this.label6.Location = new System.Drawing.Point(0, 14);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(110, 17);
            this.label6.TabIndex = 28;
            this.label6.Text = "Tenant ID:";
            this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // pnlSMTP
            // 
            this.pnlSMTP.Controls.Add(this.chkSMTPSSL);
            this.pnlSMTP.Controls.Add(this.lblSMTPSSL);
            this.pnlSMTP.Controls.Add(this.txtSMTPPassword);
            this.pnlSMTP.Controls.Add(this.lblSMTPPassword);
            this.pnlSMTP.Controls.Add(this.txtSMTPUser);
            this.pnlSMTP.Controls.Add(this.lblSMTPUser);
            this.pnlSMTP.Controls.Add(this.txtSMTPServer);
            this.pnlSMTP.Controls.Add(this.numSMTPPort);
            this.pnlSMTP.Controls.Add(this.lblSMTPServer);
            this.pnlSMTP.Controls.Add(this.lblSMTPPort);
            this.pnlSMTP.Location = new System.Drawing.Point(8, 22);
            this.pnlSMTP.Name = "pnlSMTP";
            this.pnlSMTP.Size = new System.Drawing.Size(371, 122);
            this.pnlSMTP.TabIndex = 22;
            // 
            // chkSMTPSSL
            // 
            this.chkSMTPSSL.AutoSize = true;
            this.chkSMTPSSL.Location = new System.Drawing.Point(116, 104);
            this.chkSMTPSSL.Name = "chkSMTPSSL";
            this.chkSMTPSSL.Size = new System.Drawing.Size(158, 17);
            this.chkSMTPSSL.TabIndex = 27;
            this.chkSMTPSSL.Text = "Tick to use SSL connection";
            this.chkSMTPSSL.UseVisualStyleBackColor = true;
            // 
            // lblSMTPSSL
            // 
            this.lblSMTPSSL.Location = new System.Drawing.Point(-1, 103);
            this.lblSMTPSSL.Name = "lblSMTPSSL";
            this.lblSMTPSSL.Size = new System.Drawing.Size(110, 17);
            this.lblSMTPSSL.TabIndex = 32;
            this.lblSMTPSSL.Text = "Use SSL:";
            this.lblSMTPSSL.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txtSMTPPassword
            // 
            this.txtSMTPPassword.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtSMTPPassword.Location = new System.Drawing.Point(116, 78);
            this.txtSMTPPassword.MaxLength = 128;
            this.txtSMTPPassword.Name = "txtSMTPPassword";
            this.txtSMTPPassword.Size = new System.Drawing.Size(252, 20);
            this.txtSMTPPassword.TabIndex = 26;
            this.txtSMTPPassword.Tag = "User ID(s)";
            this.txtSMTPPassword.UseSystemPasswordChar = true;
            // 
            // lblSMTPPassword
            // 
            this.lblSMTPPassword.Location = new System.Drawing.Point(-1, 79);
            this.lblSMTPPassword.Name = "lblSMTPPassword";
            this.lblSMTPPassword.Size = new System.Drawing.Size(110, 17);
            this.lblSMTPPassword.TabIndex = 31;
            this.lblSMTPPassword.Text = "Password:";
            this.lblSMTPPassword.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txtSMTPUser
            // 
            this.txtSMTPUser.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtSMTPUser.Location = new System.Drawing.Point(116, 52);
            this.txtSMTPUser.MaxLength = 128;
            this.txtSMTPUser.Name = "txtSMTPUser";
            this.txtSMTPUser.Size = new System.Drawing.Size(252, 20);
            this.txtSMTPUser.TabIndex = 25;
            this.txtSMTPUser.Tag = "User ID(s)";
            // 
            // lblSMTPUser
            // 
            this.lblSMTPUser.Location = new System.Drawing.Point(-1, 53);
            this.lblSMTPUser.Name = "lblSMTPUser";
            this.lblSMTPUser.Size = new System.Drawing.Size(110, 17);
            this.lblSMTPUser.TabIndex = 30;
            this.lblSMTPUser.Text = "User Name:";
            this.lblSMTPUser.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txtSMTPServer
            // 
            this.txtSMTPServer.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtSMTPServer.Location = new System.Drawing.Point(116, 0);
            this.txtSMTPServer.MaxLength = 128;
            this.txtSMTPServer.Name = "txtSMTPServer";
            this.txtSMTPServer.Size = new System.Drawing.Size(252, 20);
            this.txtSMTPServer.TabIndex = 23;
            this.txtSMTPServer.Tag = "User ID(s)";
            // 
            // numSMTPPort
            // 
            this.numSMTPPort.Location = new System.Drawing.Point(116, 26);
            this.numSMTPPort.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.numSMTPPort.Name = "numSMTPPort";
            this.numSMTPPort.Size = new System.Drawing.Size(69, 20);
            this.numSMTPPort.TabIndex = 24;
            this.numSMTPPort.Value = new decimal(new int[] {
            25,
            0,
            0,
            0});
            // 
            // lblSMTPServer
            // 
            this.lblSMTPServer.Location = new System.Drawing.Point(-1, 1);
            this.lblSMTPServer.Name = "lblSMTPServer";
            this.lblSMTPServer.Size = new System.Drawing.Size(110, 17);
            this.lblSMTPServer.TabIndex = 28;
            this.lblSMTPServer.Text = "SMTP Server Name:";
            this.lblSMTPServer.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblSMTPPort
            // 
            this.lblSMTPPort.Location = new System.Drawing.Point(-1, 28);
            this.lblSMTPPort.Name = "lblSMTPPort";
            this.lblSMTPPort.Size = new System.Drawing.Size(90, 13);
            this.lblSMTPPort.TabIndex = 29;
            this.lblSMTPPort.Text = "Port Number:";
            this.lblSMTPPort.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // grpFailedTaskEmails
            // 
            this.grpFailedTaskEmails.Controls.Add(this.lblFTEAttachLimit2);
            this.grpFailedTaskEmails.Controls.Add(this.numFTEAttachLimit);
            this.grpFailedTaskEmails.Controls.Add(this.lblFTEAttachLimit);
            this.grpFailedTaskEmails.Controls.Add(this.lblFTEHighPriority);
            this.grpFailedTaskEmails.Controls.Add(this.chkFTEHighPriority);
            this.grpFailedTaskEmails.Controls.Add(this.lblFTEAttach);
            this.grpFailedTaskEmails.Controls.Add(this.chkFTEAttach);
            this.grpFailedTaskEmails.Controls.Add(this.txtFTEFromName);
            this.grpFailedTaskEmails.Controls.Add(this.lblFTEFromName);
            this.grpFailedTaskEmails.Controls.Add(this.txtFTEToAddress);
            this.grpFailedTaskEmails.Controls.Add(this.lblFTEToAddress);
            this.grpFailedTaskEmails.Controls.Add(this.txtFTEFromAddress);
            this.grpFailedTaskEmails.Controls.Add(this.lblFTEFromAddress);
            this.grpFailedTaskEmails.Controls.Add(this.lblFTEEnable);
            this.grpFailedTaskEmails.Controls.Add(this.chkFTEEnable);
            this.grpFailedTaskEmails.Location = new System.Drawing.Point(7, 378);
            this.grpFailedTaskEmails.Name = "grpFailedTaskEmails";
            this.grpFailedTaskEmails.Size = new System.Drawing.Size(391, 190);
            this.grpFailedTaskEmails.TabIndex = 21;
            this.grpFailedTaskEmails.TabStop = false;
            this.grpFailedTaskEmails.Text = "Send Email If Task Fails";
            // 
            // lblFTEAttachLimit2
            // 
            this.lblFTEAttachLimit2.Location = new System.Drawing.Point(197, 143);
            this.lblFTEAttachLimit2.Name = "lblFTEAttachLimit2";
            this.lblFTEAttachLimit2.Size = new System.Drawing.Size(111, 13);
            this.lblFTEAttachLimit2.TabIndex = 36;
            this.lblFTEAttachLimit2.Text = "Enter 0 for unlimited";
            this.lblFTEAttachLimit2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // numFTEAttachLimit
            // 
            this.numFTEAttachLimit.Location = new System.Drawing.Point(122, 141);
            this.numFTEAttachLimit.Maximum = new decimal(new int[] {
            500,
            0,
            0,
            0});
            this.numFTEAttachLimit.Name = "numFTEAttachLimit";
            this.numFTEAttachLimit.Size = new System.Drawing.Size(69, 20);
            this.numFTEAttachLimit.TabIndex = 5;
            this.numFTEAttachLimit.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
            // 
            // lblFTEAttachLimit
            // 
            this.lblFTEAttachLimit.Location = new System.Drawing.Point(5, 143);
            this.lblFTEAttachLimit.Name = "lblFTEAttachLimit";
            this.lblFTEAttachLimit.Size = new System.Drawing.Size(111, 13);
            this.lblFTEAttachLimit.TabIndex = 24;
            this.lblFTEAttachLimit.Text = "Max. Log Size (MB):";
            this.lblFTEAttachLimit.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblFTEHighPriority
            // 
            this.lblFTEHighPriority.Location = new System.Drawing.Point(5, 164);
            this.lblFTEHighPriority.Name = "lblFTEHighPriority";
            this.lblFTEHighPriority.Size = new System.Drawing.Size(110, 17);
            this.lblFTEHighPriority.TabIndex = 35;
            this.lblFTEHighPriority.Text = "Mark as High Priority:";
            this.lblFTEHighPriority.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // chkFTEHighPriority
            // 
            this.chkFTEHighPriority.AutoSize = true;
            this.chkFTEHighPriority.Location = new System.Drawing.Point(122, 167);
            this.chkFTEHighPriority.Name = "chkFTEHighPriority";
            this.chkFTEHighPriority.Size = new System.Drawing.Size(15, 14);
            this.chkFTEHighPriority.TabIndex = 6;
            this.chkFTEHighPriority.UseVisualStyleBackColor = true;
            // 
            // lblFTEAttach
            // 
            this.lblFTEAttach.Location = new System.Drawing.Point(6, 118);
            this.lblFTEAttach.Name = "lblFTEAttach";
            this.lblFTEAttach.Size = new System.Drawing.Size(110, 17);
            this.lblFTEAttach.TabIndex = 33;
            this.lblFTEAttach.Text = "Attach Log to Email:";
            this.lblFTEAttach.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // chkFTEAttach
            // 
            this.chkFTEAttach.AutoSize = true;
            this.chkFTEAttach.Location = new System.Drawing.Point(123, 121);
            this.chkFTEAttach.Name = "chkFTEAttach";
            this.chkFTEAttach.Size = new System.Drawing.Size(15, 14);
            this.chkFTEAttach.TabIndex = 4;
            this.chkFTEAttach.UseVisualStyleBackColor = true;
            this.chkFTEAttach.CheckedChanged += new System.EventHandler(this.FTEAttach_Checked);
            // 
            // txtFTEFromName
            // 
            this.txtFTEFromName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtFTEFromName.Location = new System.Drawing.Point(123, 39);
            this.txtFTEFromName.MaxLength = 128;
            this.txtFTEFromName.Name = "txtFTEFromName";
            this.txtFTEFromName.Size = new System.Drawing.Size(262, 20);
            this.txtFTEFromName.TabIndex = 1;
            this.txtFTEFromName.Tag = "User ID(s)";
            // 
            // lblFTEFromName
            // 
            this.lblFTEFromName.Location = new System.Drawing.Point(6, 40);
            this.lblFTEFromName.Name = "lblFTEFromName";
            this.lblFTEFromName.Size = new System.Drawing.Size(110, 17);
            this.lblFTEFromName.TabIndex = 31;
            this.lblFTEFromName.Text = "From Name:";
            this.lblFTEFromName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txtFTEToAddress
            // 
            this.txtFTEToAddress.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtFTEToAddress.Location = new System.Drawing.Point(122, 91);
            this.txtFTEToAddress.MaxLength = 128;
            this.txtFTEToAddress.Name = "txtFTEToAddress";
            this.txtFTEToAddress.Size = new System.Drawing.Size(262, 20);
            this.txtFTEToAddress.TabIndex = 3;
            this.txtFTEToAddress.Tag = "User ID(s)";
            // 
            // lblFTEToAddress
            // 
            this.lblFTEToAddress.Location = new System.Drawing.Point(5, 92);
            this.lblFTEToAddress.Name = "lblFTEToAddress";
            this.lblFTEToAddress.Size = new System.Drawing.Size(110, 17);
            this.lblFTEToAddress.TabIndex = 29;
            this.lblFTEToAddress.Text = "To Email Address:";
            this.lblFTEToAddress.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txtFTEFromAddress
            // 
            this.txtFTEFromAddress.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtFTEFromAddress.Location = new System.Drawing.Point(122, 65);
            this.txtFTEFromAddress.MaxLength = 128;
            this.txtFTEFromAddress.Name = "txtFTEFromAddress";
            this.txtFTEFromAddress.Size = new System.Drawing.Size(262, 20);
            this.txtFTEFromAddress.TabIndex = 2;
            this.txtFTEFromAddress.Tag = "User ID(s)";
            // 
            // lblFTEFromAddress
            // 
            this.lblFTEFromAddress.Location = new System.Drawing.Point(5, 66);
            this.lblFTEFromAddress.Name = "lblFTEFromAddress";
            this.lblFTEFromAddress.Size = new System.Drawing.Size(110, 17);
            this.lblFTEFromAddress.TabIndex = 27;
            this.lblFTEFromAddress.Text = "From Email Address:";
            this.lblFTEFromAddress.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblFTEEnable
            // 
            this.lblFTEEnable.Location = new System.Drawing.Point(6, 16);
            this.lblFTEEnable.Name = "lblFTEEnable";
            this.lblFTEEnable.Size = new System.Drawing.Size(110, 17);
            this.lblFTEEnable.TabIndex = 25;
            this.lblFTEEnable.Text = "Enable:";
            this.lblFTEEnable.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // chkFTEEnable
            // 
            this.chkFTEEnable.AutoSize = true;
            this.chkFTEEnable.Location = new System.Drawing.Point(123, 19);
            this.chkFTEEnable.Name = "chkFTEEnable";
            this.chkFTEEnable.Size = new System.Drawing.Size(15, 14);
            this.chkFTEEnable.TabIndex = 0;
            this.chkFTEEnable.UseVisualStyleBackColor = true;
            this.chkFTEEnable.CheckedChanged += new System.EventHandler(this.FTEEnabled_Checked);
            // 
            // grpEmailTest
            // 
            this.grpEmailTest.Controls.Add(this.cmdTestSMTP);
            this.grpEmailTest.Controls.Add(this.txtTestSMTPTo);
            this.grpEmailTest.Controls.Add(this.label2);
            this.grpEmailTest.Controls.Add(this.txtTestSMTPFrom);
            this.grpEmailTest.Controls.Add(this.label1);
            this.grpEmailTest.Location = new System.Drawing.Point(7, 266);
            this.grpEmailTest.Name = "grpEmailTest";
            this.grpEmailTest.Size = new System.Drawing.Size(391, 106);
            this.grpEmailTest.TabIndex = 20;
            this.grpEmailTest.TabStop = false;
            this.grpEmailTest.Text = "Test Email Server Settings";
            // 
            // cmdTestSMTP
            // 
            this.cmdTestSMTP.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cmdTestSMTP.Location = new System.Drawing.Point(122, 71);
            this.cmdTestSMTP.Name = "cmdTestSMTP";
            this.cmdTestSMTP.Size = new System.Drawing.Size(118, 27);
            this.cmdTestSMTP.TabIndex = 2;
            this.cmdTestSMTP.Text = "&Send test email";
            this.cmdTestSMTP.UseVisualStyleBackColor = true;
            this.cmdTestSMTP.Click += new System.EventHandler(this.FormActionSMTPTest);
            // 
            // txtTestSMTPTo
            // 
            this.txtTestSMTPTo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtTestSMTPTo.Location = new System.Drawing.Point(123, 45);
            this.txtTestSMTPTo.MaxLength = 128;
            this.txtTestSMTPTo.Name = "txtTestSMTPTo";
            this.txtTestSMTPTo.Size = new System.Drawing.Size(262, 20);
            this.txtTestSMTPTo.TabIndex = 1;
            this.txtTestSMTPTo.Tag = "User ID(s)";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(6, 46);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(110, 17);
            this.label2.TabIndex = 18;
            this.label2.Text = "To Email Address:";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txtTestSMTPFrom
            // 
            this.txtTestSMTPFrom.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtTestSMTPFrom.Location = new System.Drawing.Point(123, 19);
            this.txtTestSMTPFrom.MaxLength = 128;
            this.txtTestSMTPFrom.Name = "txtTestSMTPFrom";
            this.txtTestSMTPFrom.Size = new System.Drawing.Size(262, 20);
            this.txtTestSMTPFrom.TabIndex = 0;
            this.txtTestSMTPFrom.Tag = "User ID(s)";
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(6, 20);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(110, 17);
            this.label1.TabIndex = 16;
            this.label1.Text = "From Email Address:";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // grpEmailSettings
            // 
            this.grpEmailSettings.Controls.Add(this.pnlGraph);
            this.grpEmailSettings.Controls.Add(this.cboTech);
            this.grpEmailSettings.Controls.Add(this.pnlSMTP);
            this.grpEmailSettings.Location = new System.Drawing.Point(7, 116);
            this.grpEmailSettings.Name = "grpEmailSettings";
            this.grpEmailSettings.Size = new System.Drawing.Size(391, 146);
            this.grpEmailSettings.TabIndex = 19;
            this.grpEmailSettings.TabStop = false;
            this.grpEmailSettings.Text = "Email Server Settings";
            // 
            // cboTech
            // 
            this.cboTech.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboTech.FormattingEnabled = true;
            this.cboTech.Items.AddRange(new object[] {
            "SMTP",
            "Graph API"});
            this.cboTech.Location = new System.Drawing.Point(303, 0);
            this.cboTech.Name = "cboTech";
            this.cboTech.Size = new System.Drawing.Size(81, 21);
            this.cboTech.TabIndex = 23;
            this.cboTech.SelectedIndexChanged += new System.EventHandler(this.EmailTech_Changed);
            // 
            // grpNotification
            // 
            this.grpNotification.Controls.Add(this.cboDuration);
            this.grpNotification.Controls.Add(this.lblDuration);
            this.grpNotification.Controls.Add(this.txtNotifGroups);
            this.grpNotification.Controls.Add(this.lblNotifGroups);
            this.grpNotification.Controls.Add(this.txtNotifUsers);
            this.grpNotification.Controls.Add(this.lblNotifUsers);
            this.grpNotification.Location = new System.Drawing.Point(7, 6);
            this.grpNotification.Name = "grpNotification";
            this.grpNotification.Size = new System.Drawing.Size(391, 104);
            this.grpNotification.TabIndex = 2;
            this.grpNotification.TabStop = false;
            this.grpNotification.Text = "Messaging Settings";
            // 
            // cboDuration
            // 
            this.cboDuration.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cboDuration.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboDuration.FormattingEnabled = true;
            this.cboDuration.Location = new System.Drawing.Point(122, 72);
            this.cboDuration.Name = "cboDuration";
            this.cboDuration.Size = new System.Drawing.Size(263, 21);
            this.cboDuration.TabIndex = 2;
            // 
            // lblDuration
            // 
            this.lblDuration.Location = new System.Drawing.Point(6, 72);
            this.lblDuration.Name = "lblDuration";
            this.lblDuration.Size = new System.Drawing.Size(102, 18);
            this.lblDuration.TabIndex = 18;
            this.lblDuration.Text = "Message Duration:";
            this.lblDuration.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txtNotifGroups
            // 
            this.txtNotifGroups.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtNotifGroups.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.txtNotifGroups.Location = new System.Drawing.Point(122, 45);
            this.txtNotifGroups.MaxLength = 128;
            this.txtNotifGroups.Name = "txtNotifGroups";
            this.txtNotifGroups.Size = new System.Drawing.Size(263, 20);
            this.txtNotifGroups.TabIndex = 1;
            this.txtNotifGroups.Tag = "Group ID(s)";
            this.txtNotifGroups.Validating += new System.ComponentModel.CancelEventHandler(this.ValidateRecipients);
            // 
            // lblNotifGroups
            // 
            this.lblNotifGroups.Location = new System.Drawing.Point(6, 48);
            this.lblNotifGroups.Name = "lblNotifGroups";
            this.lblNotifGroups.Size = new System.Drawing.Size(90, 13);
            this.lblNotifGroups.TabIndex = 16;
            this.lblNotifGroups.Text = "Group ID(s):";
            this.lblNotifGroups.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txtNotifUsers
            // 
            this.txtNotifUsers.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtNotifUsers.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.txtNotifUsers.Location = new System.Drawing.Point(122, 19);
            this.txtNotifUsers.MaxLength = 128;
            this.txtNotifUsers.Name = "txtNotifUsers";
            this.txtNotifUsers.Size = new System.Drawing.Size(263, 20);
            this.txtNotifUsers.TabIndex = 0;
            this.txtNotifUsers.Tag = "User ID(s)";
            this.txtNotifUsers.Validating += new System.ComponentModel.CancelEventHandler(this.ValidateRecipients);
            // 
            // lblNotifUsers
            // 
            this.lblNotifUsers.Location = new System.Drawing.Point(6, 22);
            this.lblNotifUsers.Name = "lblNotifUsers";
            this.lblNotifUsers.Size = new System.Drawing.Size(90, 13);
            this.lblNotifUsers.TabIndex = 14;
            this.lblNotifUsers.Text = "User ID(s):";
            this.lblNotifUsers.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // OptionsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(212)))), ((int)(((byte)(229)))), ((int)(((byte)(239)))));
            this.ClientSize = new System.Drawing.Size(428, 629);
            this.Controls.Add(this.cmdCancel);
            this.Controls.Add(this.cmdOK);
            this.Controls.Add(this.picHelp);
            this.Controls.Add(this.panelBlock);
            this.Controls.Add(this.picBackground);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "OptionsForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Set Options";
            ((System.ComponentModel.ISupportInitialize)(this.picHelp)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picBackground)).EndInit();
            this.panelBlock.ResumeLayout(false);
            this.pnlGraph.ResumeLayout(false);
            this.pnlGraph.PerformLayout();
            this.pnlSMTP.ResumeLayout(false);
            this.pnlSMTP.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numSMTPPort)).EndInit();
            this.grpFailedTaskEmails.ResumeLayout(false);
            this.grpFailedTaskEmails.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numFTEAttachLimit)).EndInit();
            this.grpEmailTest.ResumeLayout(false);
            this.grpEmailTest.PerformLayout();
            this.grpEmailSettings.ResumeLayout(false);
            this.grpNotification.ResumeLayout(false);
            this.grpNotification.PerformLayout();
            this.ResumeLayout(false);
        }
        /// <summary>
        /// The fields below are created and laid out by InitializeComponent; LoadSettings and the
        /// event handlers read and write them directly.
        /// </summary>
        private System.ComponentModel.IContainer components;
		private System.Windows.Forms.PictureBox picHelp;
		private System.Windows.Forms.Button cmdCancel;
		private System.Windows.Forms.Button cmdOK;
		private System.Windows.Forms.PictureBox picBackground;
		private System.Windows.Forms.Panel panelBlock;
		private System.Windows.Forms.GroupBox grpNotification;
		private System.Windows.Forms.TextBox txtNotifGroups;
		private System.Windows.Forms.Label lblNotifGroups;
		private System.Windows.Forms.TextBox txtNotifUsers;
		private System.Windows.Forms.Label lblNotifUsers;
		private System.Windows.Forms.ComboBox cboDuration;
		private System.Windows.Forms.Label lblDuration;
		private System.Windows.Forms.GroupBox grpEmailSettings;
		private System.Windows.Forms.GroupBox grpEmailTest;
		private System.Windows.Forms.Button cmdTestSMTP;
		private System.Windows.Forms.TextBox txtTestSMTPTo;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox txtTestSMTPFrom;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.GroupBox grpFailedTaskEmails;
		/// <summary>
		/// Accepts 0–500 with a designer default of 10. LoadSettings overwrites that default from
		/// the stored AttachmentMaxMB.
		/// </summary>
		private System.Windows.Forms.NumericUpDown numFTEAttachLimit;
		private System.Windows.Forms.Label lblFTEAttachLimit;
		private System.Windows.Forms.Label lblFTEHighPriority;
		private System.Windows.Forms.CheckBox chkFTEHighPriority;
		private System.Windows.Forms.Label lblFTEAttach;
		private System.Windows.Forms.CheckBox chkFTEAttach;
		private System.Windows.Forms.TextBox txtFTEFromName;
		private System.Windows.Forms.Label lblFTEFromName;
		private System.Windows.Forms.TextBox txtFTEToAddress;
		private System.Windows.Forms.Label lblFTEToAddress;
		private System.Windows.Forms.TextBox txtFTEFromAddress;
		private System.Windows.Forms.Label lblFTEFromAddress;
		private System.Windows.Forms.Label lblFTEEnable;
		private System.Windows.Forms.CheckBox chkFTEEnable;
		private System.Windows.Forms.Label lblFTEAttachLimit2;
        /// <summary>
        /// This combo is a DropDownList, so its Text is always one of the two item strings or
        /// empty. Three handlers switch on that text.
        /// </summary>
        private System.Windows.Forms.ComboBox cboTech;
        private System.Windows.Forms.Panel pnlSMTP;
        private System.Windows.Forms.CheckBox chkSMTPSSL;
        private System.Windows.Forms.Label lblSMTPSSL;
        private System.Windows.Forms.TextBox txtSMTPPassword;
        private System.Windows.Forms.Label lblSMTPPassword;
        private System.Windows.Forms.TextBox txtSMTPUser;
        private System.Windows.Forms.Label lblSMTPUser;
        private System.Windows.Forms.TextBox txtSMTPServer;
        /// <summary>
        /// Limited to 0–65535 by the designer, with 25 as the initial value before LoadSettings
        /// runs.
        /// </summary>
        private System.Windows.Forms.NumericUpDown numSMTPPort;
        private System.Windows.Forms.Label lblSMTPServer;
        private System.Windows.Forms.Label lblSMTPPort;
    }
}
