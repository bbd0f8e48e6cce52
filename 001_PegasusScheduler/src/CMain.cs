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
			
				var blah = new Func<Object>(() => {
					return cnx.Proxy.RunTaskNow(taskName);
				});
				cnx.SendCommand(blah);
			}
		}
	}
}
