/*
 * Builds and keeps a client channel to a scheduler service over net.tcp, using an address read
 * from the local machine registry. The constructor reads that address and, only if one is set,
 * configures a channel factory and creates a channel from it. Every public call then goes through
 * SendCommand, which rebuilds the channel when it is faulted, closed or missing, and then runs the
 * caller's delegate against Proxy. A Faulted handler also aborts and rebuilds the channel by
 * itself. The three fields are the shared state, and proxyCreated alone decides whether a command
 * may run.
 */
using System;
using System.ServiceModel;
using System.Windows.Forms;
using System.ServiceModel.Channels;
using Microsoft.Win32;

namespace Pegasus.Scheduler
{
    internal class Connection
    {
        /// <summary>
        /// Stays null when no registry target is set, so any later rebuild attempt throws inside
        /// MakeActualProxy and is caught there.
        /// </summary>
        ChannelFactory<ISchedulerMessage> tcpFactory;
        ISchedulerMessage tcpProxy;
        /// <summary>
        /// Set only by MakeActualProxy; a false value makes SendCommand throw instead of running
        /// the delegate.
        /// </summary>
        bool proxyCreated;

        public ISchedulerMessage Proxy
        {
            // Returns whatever channel is current, so delegates that read Proxy at call time use a
            // channel rebuilt just before them.
            get { return tcpProxy; }
        }

        public Connection()
        {
            // get the location of the server from the registry, so we can check that it is set up
            if (GetEndpoint() != string.Empty)
            {
                // With an empty target, no factory or channel is made, and every later command
                // fails with InvalidOperationException.
                MakeProxy();
            }
        }
        /// <summary>
        /// Creates a WCF proxy based on TCP, secured with the user's Windows credentials. It creates
        /// the proxy without caring if the endpoint can actually be connected to.
        /// </summary>
        private void MakeProxy()
        {
            NetTcpBinding tcpBinding = new NetTcpBinding();
            // Raising all size limits to Int32.MaxValue lets large replies and arrays through
            // without quota errors.
            tcpBinding.MaxReceivedMessageSize = Int32.MaxValue;
            tcpBinding.MaxBufferPoolSize = Int32.MaxValue;
            tcpBinding.MaxBufferSize = Int32.MaxValue;
            tcpBinding.ReaderQuotas.MaxArrayLength = Int32.MaxValue;
            tcpBinding.ReaderQuotas.MaxStringContentLength = Int32.MaxValue;
            // Transport security with Windows credentials, so the server's binding must use the
            // same settings or calls will fail.
            tcpBinding.Security.Mode = SecurityMode.Transport;
            tcpBinding.Security.Transport.ClientCredentialType = TcpClientCredentialType.Windows;
            EndpointAddress tcpEndpoint = new EndpointAddress(new Uri(GetEndpoint()), new SpnEndpointIdentity(""));
            tcpFactory = new ChannelFactory<ISchedulerMessage>(tcpBinding, tcpEndpoint);

            // create a proxy, but don't touch it yet
            MakeActualProxy();
        }

        /// <summary>
        /// Aborting the faulted channel before replacing it releases it at once; the new channel
        /// gets its own Faulted handler.
        /// </summary>
        private void ProxyFaulted(object sender, EventArgs e)
        {
            (tcpProxy as ICommunicationObject).Abort();
            // re-make the proxy
            MakeActualProxy();
        }
        /// <summary>
        /// Retrieves the target this client will connect to from the registry.
        /// </summary>
        /// <returns></returns>
        private string GetEndpoint()
        {
            string target = string.Empty;
            try
            {
                // GetValue returns null when the key is missing, so ToString throws and the catch
                // turns that into an empty target.
                target = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Pegasus\Scheduler", "Client Target", string.Empty).ToString();
            }
            catch
            {
                target = string.Empty;
            }
            return target;
        }

        /// <summary>
        /// Opens the WCF proxy. We decouple this from the proxy creating method so the client can
        /// take its time and do other stuff while the proxy is connecting.
        /// 
        /// While the proxy is still opening, we wait in short steps for about a second
        /// before hooking up the fault handler.
        /// </summary>
        private void MakeActualProxy()
        {
            int testcount = 0;
            try
            {
                tcpProxy = tcpFactory.CreateChannel();

                // Up to 11 checks pass (testcount 0 to 10), so this waits at most about 1.1
                // seconds while the channel is Opening.
                while ((tcpProxy as ICommunicationObject).State == CommunicationState.Opening && testcount++ <= 10)
                {
                    System.Threading.Thread.Sleep(100);
                }

                (tcpProxy as ICommunicationObject).Faulted += new EventHandler(ProxyFaulted);
                proxyCreated = true;
            }
            catch
            {
                // Reached, for example, when tcpFactory is null, so callers see a refused command
                // rather than a null reference.
                proxyCreated = false;
            }
        }

        /// <summary>
        /// Sends the command to the already connected proxy. It checks to see if the
        /// proxy is ready to send data - this implies the endpoint is connectable,
        /// although the actual credentials that were used to create the proxy,
        /// the endpoint address and the server's binding must match, otherwise
        /// a proxy will be created, but any messages will fail.
        /// </summary>
        /// <param name="lambdaFunc"></param>
        /// <returns></returns>
        public object SendCommand(Func<object> lambdaFunc)
        {
            object returnvalue;

            // check if the channel needs restarting
            ICommunicationObject channel = tcpProxy as ICommunicationObject;
            // A missing channel counts as Closed, so it goes through the same rebuild path as a
            // faulted one.
            CommunicationState state = channel == null ? CommunicationState.Closed : channel.State;

            if (state == CommunicationState.Faulted || state == CommunicationState.Closed)
            {
                // A failed rebuild leaves proxyCreated false, which the check below turns into an
                // exception.
                MakeActualProxy();

            }

            // create a temporary function that points the lambda function to exec
            // proxy function. The compiler will check the typing at compile time.
            if (proxyCreated)
            {
                returnvalue = lambdaFunc();
            }
            else
            {
                // Any failed rebuild is reported with this message, not just a missing registry
                // target.
                throw new InvalidOperationException("No defined target server to connect to");
            }
            return returnvalue;
        }

        /// <summary>
        /// Calls the test connection function on the server. This is used mainly
        /// by us, so we can tell if the server has been correctly configured and is 
        /// correctly sending data (we don't trust the registry very much).
        /// </summary>
        /// <returns></returns>
        internal bool TestConnection()
        {
            bool returnvalue = false;
            try
            {
                Func<object> f = delegate()
                {
                    return Proxy.TestConnection();
                };

                // Any exception, from the channel or from the cast, is caught below, and the
                // method returns false.
                returnvalue = (bool)SendCommand(f);
            }
            catch(Exception e)
            {
                // Shows the error to the user, where ServerConfigured stays silent.
                System.Windows.Forms.MessageBox.Show(e.Message);
            }
            return returnvalue;
        }

        /// <summary>
        /// This calls the IsConfigured function by calling the Lambda function on the SendCommand
        /// method. If there is no proxy or the call fails, false is returned.
        /// </summary>
        /// <returns></returns>
        internal bool ServerConfigured()
        {
            bool returnvalue = false;
            try
            {
                Func<object> f = delegate()
                {
                    return Proxy.IsConfigured();
                };
         
                returnvalue = (bool)SendCommand(f);

            }
            catch
            {
            }
            // Stays false when the call throws or when the server reports it is not configured.
            return returnvalue;
        }

    }
}
