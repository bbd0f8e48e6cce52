/*
 * Tests the schedule editor against the running service shared through the "Service" collection
 * fixture, covering its task model, main window, chain details control and options form. Field and
 * Invoke use reflection to reach private controls and handlers, and CloseMessageBox dismisses the
 * modal boxes those handlers show. Tasks are saved through SaveModelTask or the forms and then
 * read back through fresh CTasks and Connection objects, so every check goes through the service
 * rather than through objects already in memory. The fixture also gives direct access to settings
 * through Send and to captured mail through Smtp.
 */
extern alias editor;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using editor::Pegasus.ScheduleEditor;
using Xunit;

namespace Pegasus.Tests
{
    /// <summary>The Task Schedule Editor against the running service (under Xvfb).</summary>
    [Collection("Service")]
    public class EditorTests
    {
        /// <summary>
        /// The collection fixture: Send calls the service proxy directly to seed or read settings,
        /// and Smtp gives the port and the messages the service sent.
        /// </summary>
        readonly ServiceFixture service;

        public EditorTests(ServiceFixture service)
        {
            this.service = service;
            // xUnit builds a new instance for each test, so this runs before every test. The chain
            // test expects this same value as the saved Version param.
            editor::Pegasus.ScheduleEditor.Program.ActiveVariant = "Scheduler";
        }

        /// <summary>
        /// GetField with NonPublic and Instance finds only fields declared on the runtime type
        /// itself. If the name is missing it returns null, and the GetValue call then throws
        /// NullReferenceException.
        /// </summary>
        static T Field<T>(object owner, string name) => (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);

        /// <summary>
        /// Any exception thrown by the invoked method reaches the test wrapped in a
        /// TargetInvocationException.
        /// </summary>
        static void Invoke(object owner, string name, params object[] args) => owner.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(owner, args);

        /// <summary>Runs the action, closing the message box it shows; gives that box's caption.</summary>
        static string CloseMessageBox(Action action)
        {
            // Stays null if the action shows no box, which is how the valid-input case tells that
            // no message appeared. If several boxes appear, the last caption wins.
            string caption = null;
            // This is the Windows Forms timer, so Tick fires only while a message loop runs on
            // this thread. That happens inside the modal loop of the box that the action shows.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // Boxes are recognised by the type name MessageBoxForm among the open forms.
                // ToList copies the matches first because Close changes the OpenForms collection.
                foreach (var box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                {
                    caption = box.Text;
                    box.Close();
                }
            };
            timer.Start();
            action();
            timer.Stop();
            return caption;
        }

        static CTask SaveModelTask(string name)
        {
            // The Arguments and INI values hold <, & and quotes, so the read-back equality checks
            // that these characters survive saving and loading.
            var task = new CTask { TaskName = name, TaskDescription = "Made by the model", TaskOwner = "tests", TaskType = "RunProgram",
                TaskSchedMode = CTask.TaskSchedModes.WEEKDAYS, TaskSchedDays = "M-W-F--", TaskSchedTime = "07:15", TaskEnabled = true };
            task.AddParam("Path", "/bin/");
            task.AddParam("Command", "echo");
            task.AddParam("Arguments", "a < b & c");
            task.AddParam("INI", "Title=\"Tom & Jerry's\"");
            task.AddParam("Version", "Scheduler");
            Assert.True(task.SaveTask());
            return task;
        }

        [Fact]
        public void TaskMadeWithTheModelIsSavedListedAndReadBackEqual()
        {
            var task = SaveModelTask("Model");

            var tasks = new CTasks();
            Assert.True(tasks.LoadAllTasks());
            // The same saved task is read back two ways, through LoadAllTasks and through
            // LoadTask, and both copies must equal it.
            Assert.True(tasks.Tasks().Single(t => t.TaskName == "Model").Equals(task));
            var loaded = tasks.LoadTask("Model");
            Assert.True(loaded.Equals(task));
            Assert.Equal(CTask.TaskStatuses.LOADED, loaded.TaskStatus);

            // A type starting with '*' that has no AppUser param is part-defined.
            task.TaskName = "ModelStar";
            task.TaskType = "*Model";
            Assert.True(task.SaveTask());
            Assert.Equal(CTask.TaskStatuses.PARTDEFINED, tasks.LoadTask("ModelStar").TaskStatus);
        }

        [Fact]
        public void MainWindowListsTheTasksAndSavesAChainOfThem()
        {
            SaveModelTask("Step");
            using (var form = new MainForm())
            {
                Assert.Contains("Step", form.lsvTasks.Items.Cast<ListViewItem>().Select(i => i.Text));

                // cmdNew resets the form for a new task before the name, type and steps are filled
                // in.
                form.cmdNew.PerformClick();
                form.txtName.Text = "EditorChain";
                form.cboType.SelectedItem = "ChainedTasks";
                // The steps format is name|code, with commas between steps.
                form.chainDetails.ParamSteps = "Step|AC";
                form.SaveTask();

                // A fresh CTasks reads the task from the service, not from the form's own state.
                var chain = new CTasks().LoadTask("EditorChain");
                Assert.Equal("Step|AC", chain.GetParamValue("Steps"));
                Assert.Equal("Scheduler", chain.GetParamValue("Version"));
                Assert.Contains("EditorChain", form.lsvTasks.Items.Cast<ListViewItem>().Select(i => i.Text));

                form.cmdNew.PerformClick();
                form.txtName.Text = "EditorProgram";
                form.cboType.SelectedItem = "RunProgram";
                // pnlParams holds one control per param, named after that param.
                form.pnlParams.Controls["Command"].Text = "date";
                form.SaveTask();
                var program = new CTasks().LoadTask("EditorProgram");
                Assert.Equal("date", program.GetParamValue("Command"));
                // No schedule control is touched, so this checks the mode the form saves when left
                // as cmdNew set it.
                Assert.Equal(CTask.TaskSchedModes.WEEKDAYS, program.TaskSchedMode);
            }
        }

        [Fact]
        public void ManyCallsEachOnANewConnectionAreAllAnswered()
        {
            // As CTask does: a new Connection for each call, its session left open.
            var calls = System.Threading.Tasks.Task.Run(() => Enumerable.Range(0, 40).Count(i =>
            {
                var cnx = new editor::Pegasus.Scheduler.Connection();
                return (bool)cnx.SendCommand(() => cnx.Proxy.TestConnection());
            }));
            Assert.True(calls.Wait(TimeSpan.FromSeconds(60)), "a call was not answered");
            Assert.Equal(40, calls.Result);
        }

        [Fact]
        public void ChainDetailsKeepsTheStepsAndShowsAMissingOneRed()
        {
            SaveModelTask("Known");
            using (var chain = new ChainDetails())
            {
                // Ghost is never saved, so it is the missing step. IsValid still returns true with
                // a missing step.
                chain.ParamSteps = "Known|AC,Ghost|SW";

                Assert.Equal("Known|AC,Ghost|SW", chain.ParamSteps);
                Assert.True(chain.IsValid());
                var items = Field<ListView>(chain, "lsvSteps").Items;
                // Each known step is shown as its name followed by its description in brackets.
                Assert.Equal("Known (Made by the model)", items[0].Text);
                Assert.Equal(Color.Red, items[1].ForeColor);
                Assert.NotEqual(Color.Red, items[0].ForeColor);
            }
        }

        [Fact]
        public void OptionsLoadFromTheServiceAndOkSavesThemBack()
        {
            // Settings are seeded before the form is built because the form reads them when it is
            // constructed.
            service.Send(p => p.SaveSetting("Notify", "NotifyUsers", "AB1"));
            service.Send(p => p.SaveSetting("MSGraph", "TenantId", "old-tenant"));
            using (var form = new OptionsForm())
            {
                Assert.Equal("AB1", Field<TextBox>(form, "txtNotifUsers").Text);
                Assert.Equal("127.0.0.1", Field<TextBox>(form, "txtSMTPServer").Text);
                Assert.Equal(service.Smtp.Port, (int)Field<NumericUpDown>(form, "numSMTPPort").Value);

                // This input has padding, an empty entry and a duplicate. The saved value must be
                // AB1,CD2: entries trimmed, empties dropped, duplicates removed and order kept.
                Field<TextBox>(form, "txtNotifUsers").Text = " AB1, ,CD2,AB1 ";
                Field<TextBox>(form, "txtNotifGroups").Text = " , ";
                Field<TextBox>(form, "txtGraphTenant").Text = " new-tenant ";
                // Calls the OK handler directly, with the form as sender.
                Invoke(form, "FormActionOK", form, EventArgs.Empty);
            }
            Assert.Equal("AB1,CD2", service.Send(p => p.GetSetting("Notify", "NotifyUsers")));
            Assert.Equal(string.Empty, service.Send(p => p.GetSetting("Notify", "NotifyGroups")));
            Assert.Equal("1", service.Send(p => p.GetSetting("Notify", "ValidNotify")));
            Assert.Equal("SMTP", service.Send(p => p.GetSetting("Email", "ServerType")));
            // The tenant typed into the Graph field is not saved: the stored value stays
            // old-tenant while the server type is SMTP.
            Assert.Equal("old-tenant", service.Send(p => p.GetSetting("MSGraph", "TenantId")));
            Assert.Equal(service.Smtp.Port.ToString(), service.Send(p => p.GetSetting("SMTP", "Port")));
        }

        [Fact]
        public void ValidateRecipientsRefusesTooLongOrInvalidIds()
        {
            using (var form = new OptionsForm())
            {
                var users = Field<TextBox>(form, "txtNotifUsers");
                // Returns the Cancel flag the validator set together with the caption of any box
                // it showed.
                Func<string, (bool, string)> validate = text =>
                {
                    users.Text = text;
                    var e = new CancelEventArgs();
                    var caption = CloseMessageBox(() => Invoke(form, "ValidateRecipients", users, e));
                    return (e.Cancel, caption);
                };

                Assert.Equal((false, (string)null), validate("AB1,CD2"));
                // Both an ID that is too long and one with a character not allowed are refused,
                // and each shows a box captioned User ID(s).
                Assert.Equal((true, "User ID(s)"), validate("AB1,TOOLONGID"));
                Assert.Equal((true, "User ID(s)"), validate("A-B"));
            }
        }

        [Fact]
        public void SetOptionsSendsATestEmail()
        {
            using (var form = new OptionsForm())
            {
                Field<TextBox>(form, "txtTestSMTPFrom").Text = "scheduler@pegasus.test";
                Field<TextBox>(form, "txtTestSMTPTo").Text = "editor@pegasus.test";
                // A successful send shows a box with the editor's caption, and the mail must then
                // reach the fixture's SMTP server with the test subject and the given recipient.
                Assert.Equal("Task Schedule Editor", CloseMessageBox(() => Invoke(form, "FormActionSMTPTest", form, EventArgs.Empty)));
            }
            Assert.Contains(service.Smtp.Received, m => m.Subject == "Test email from Pegasus Schedule Editor" && m.To.Mailboxes.Single().Address == "editor@pegasus.test");
        }
    }
}
