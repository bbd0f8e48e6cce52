/*
 * Declares the WCF contract the scheduler service exposes: listing, saving, deleting and running
 * tasks, reading task history, reading and saving settings, and testing e-mail settings. Most
 * operations answer in strings, so results, XML and error messages all travel as text.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace Pegasus.Scheduler
{
    /// <summary>
    /// The scheduler service's endpoint, called by the Task Schedule Editor and the command line
    /// over net.tcp. Answers starting with '*' are error messages.
    /// </summary>
    [ServiceContract]
    public interface ISchedulerMessage
    {
        /// <summary>
        /// Answers true whenever the call reaches the service, so callers can use it to check
        /// connectivity.
        /// </summary>
        [OperationContract]
        bool TestConnection();

        [OperationContract]
        bool IsConfigured();

        [OperationContract]
        string RunTaskNow(string taskName);

        [OperationContract]
        string GetTaskList(string filter);

        [OperationContract]
        string SaveTask(string taskXml);

        [OperationContract]
        string DeleteTask(int taskId);

        [OperationContract]
        string GetTaskHistory(int taskId, bool justLastOnly);

        [OperationContract]
        string TaskIsRunning(int taskId);

        [OperationContract]
        string TestEmailSettings(string senderAddress, string senderDisplay, string subject, string recipient, string body, string serverName, int serverPort, string serverUserName, string serverPassword, bool serverSSL);

        /// <summary>
        /// Takes the transport's settings as name/value pairs, so a transport that needs other
        /// credentials needs no new signature.
        /// </summary>
        [OperationContract]
        string TestEmailSettings2(string senderAddress, string senderDisplay, string subject, string recipient, string body, Dictionary<string, string> settings);

        [OperationContract]
        string GetSetting(string group, string name);

        [OperationContract]
        string SaveSetting(string group, string name, string value);
    }
}
