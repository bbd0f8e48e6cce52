using System;
using System.Windows.Forms;

namespace Pegasus.ScheduleEditor {
	static class Program {
		/// <summary>
		/// The variant whose tasks are edited: VFP, SQL, VFP3, SQL3 or Scheduler.
		/// </summary>
		internal static string ActiveVariant { get; set; }

		/// <summary>
		/// ScheduleEditor [VARIANT]; Scheduler when none is given.
		/// </summary>
		[STAThread]
		static void Main(string[] args) {
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);

			ActiveVariant = args.Length > 0 ? args[0] : "Scheduler";
			string family = CTasks.GetFamilyForVariant(ActiveVariant);
			if (family == string.Empty) {
				MessageBox.Show("Unknown variant " + ActiveVariant + ".", "Task Schedule Editor", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			Pegasus.Scheduler.Connection cnx = new Pegasus.Scheduler.Connection();
			if (!cnx.TestConnection()) {
				MessageBox.Show("The Scheduler server cannot be reached. Check the Client Target setting of this machine.", "Task Schedule Editor", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			if (!cnx.ServerConfigured()) {
				MessageBox.Show("The Scheduler server has not been configured yet.", "Task Schedule Editor", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			// The ERP variants read their systems and companies through the ERP's component.
			if (family == "Opera" && !CGoApps.InitGoApps(COpera.GetOperaSystemFolder(ActiveVariant))) {
				return;
			}

			Application.Run(new MainForm());
		}
	}
}
