/*
 * Builds a Windows-authenticated, transport-secured TCP channel to the scheduler endpoint read
 * from the registry, and funnels every call through SendCommand. The constructor builds the
 * factory and first proxy only when a target is configured. SendCommand rebuilds the proxy when it
 * is faulted or closed, and a Faulted handler also rebuilds it. The proxyCreated flag, shared by
 * these paths, decides whether a call is attempted. Failures come back as text starting with '*'
 * rather than as exceptions.
 */
using System;
using Microsoft.Win32;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.Threading;
using System.ServiceModel.Channels;


namespace Pegasus.Scheduler
{
	internal class Connection
	{
		#region Private Data
		private ChannelFactory<ISchedulerMessage> tcpFactory;
		private ISchedulerMessage tcpProxy;
		private bool proxyCreated = false;
		#endregion

		#region Public properties and access
		public ISchedulerMessage Proxy { get { return tcpProxy; } }
		#endregion
		public Connection()
		{
			if (GetEndpoint() != string.Empty)
				MakeProxy();
		}

		
		/// <summary>
		/// The actual creation of the TCP connection
		/// </summary>
		private void MakeProxy()
		{
			NetTcpBinding tcpBinding = new NetTcpBinding();
			// All size limits are raised to Int32.MaxValue so large replies are not rejected by
			// the binding quotas.
			tcpBinding.MaxReceivedMessageSize = Int32.MaxValue;
			tcpBinding.MaxBufferPoolSize = Int32.MaxValue;
			tcpBinding.MaxBufferSize = Int32.MaxValue;
			tcpBinding.ReaderQuotas.MaxArrayLength = Int32.MaxValue;
			tcpBinding.ReaderQuotas.MaxStringContentLength = Int32.MaxValue;
			tcpBinding.Security.Mode = SecurityMode.Transport;
			tcpBinding.Security.Transport.ClientCredentialType = TcpClientCredentialType.Windows;
			
			
			EndpointAddress endpoint = new EndpointAddress(
								new Uri(GetEndpoint()),
									EndpointIdentity.CreateSpnIdentity(""));
			tcpFactory = new ChannelFactory<ISchedulerMessage>(tcpBinding, endpoint);
			MakeActualProxy();
		}

		void ProxyFaulted(object sender, EventArgs e)
		{
			((ICommunicationObject)tcpProxy).Abort();
			MakeActualProxy();
		}

		private string GetEndpoint()
		{
			string endpoint = string.Empty;

			//Get the value from registry
			try
			{
				endpoint = Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Pegasus\\Scheduler", "Client Target", string.Empty).ToString();
			}
			catch
			{
				// A missing key makes GetValue return null, and ToString then throws; this catch
				// turns that into no target.
				endpoint = string.Empty;
			}

			return endpoint;
		}

		private void MakeActualProxy()
		{
			int waitForOpen = 0;

			try
			{
				// The creation of a proxy that last forever
				tcpProxy = tcpFactory.CreateChannel();
				// Polls at most 11 times at 100 ms each, about 1.1 s, while the channel is still
				// opening.
				while (((ICommunicationObject)tcpProxy).State == CommunicationState.Opening &&
					   waitForOpen++ <= 10)
				{
					// sleep for 100 * 10
					Thread.Sleep(100);
				}
				((ICommunicationObject)tcpProxy).Faulted += new EventHandler(ProxyFaulted);
				proxyCreated = true;
			}
			catch
			{
				// Also reached when no factory was built, so SendCommand then reports that there
				// is no target server.
				proxyCreated = false;
			}
		}
		/// <summary>
		/// This is the main tunnel that allows the sending of commands to the server
		/// </summary>
		/// <param name="lambdaFunc"></param>
		/// <returns></returns>
		public Object SendCommand(Func<Object> lambdaFunc)
		{
			Object result;

			//Check to see if our connection is good
			CommunicationState state = tcpProxy == null ? CommunicationState.Closed : ((ICommunicationObject)tcpProxy).State;
			if (state == CommunicationState.Faulted ||
			    state == CommunicationState.Closed)
			{
				MakeActualProxy();
			}

			try
			{
				if (proxyCreated == true)
				{
					result = lambdaFunc();
				}
				else
				{
					result = "*No defined target server to connect to.";
				}
			}
			catch (Exception ex)
			{
				result = "*Error while sending command: " + ex.Message;
			}
			

			return result;
		}
	}
}
