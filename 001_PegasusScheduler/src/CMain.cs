/*
 * Asks the scheduler server to run each task named on the command line, reporting failures on
 * standard error.
 */
using System;


namespace Pegasus.Scheduler
{
	public class CMain
	{
		public static void Main(string[] args)
		{
			Connection cnx = new Connection();

			foreach (string taskName in args)
			{
				// The server and SendCommand answer a failure with text that starts with '*'.
				string result = cnx.SendCommand(() => cnx.Proxy.RunTaskNow(taskName)).ToString();
				if (result.StartsWith("*"))
				{
					Console.Error.WriteLine(taskName + ": " + result.Substring(1));
					// Stays 1 once any task fails; later tasks still run.
					Environment.ExitCode = 1;
				}
			}
		}
	}
}
