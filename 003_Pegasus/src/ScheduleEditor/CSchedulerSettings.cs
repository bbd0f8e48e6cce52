namespace Pegasus.ScheduleEditor {
	/// <summary>
	/// The service's settings, through its endpoint.
	/// </summary>
	static class CSchedulerSettings {
		// One connection for all the settings: each one opened holds a session at the service.
		private static readonly Pegasus.Scheduler.Connection cnx = new Pegasus.Scheduler.Connection();

		internal static string GetSetting(string group, string name) {
			return (string)cnx.SendCommand(() => cnx.Proxy.GetSetting(group, name));
		}

		internal static void SetSetting(string group, string name, string value) {
			cnx.SendCommand(() => cnx.Proxy.SaveSetting(group, name, value));
		}
	}
}
