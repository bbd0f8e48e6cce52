/*
 * Implements the service contract by passing each call to TaskManager, TaskRunner, SettingsManager
 * or an e-mail transport, and turns boolean results into text. Each call gets a new instance and
 * calls may run at the same time. Shared state therefore lives in static members, such as
 * TaskRunner's running-task set, which is locked.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Pegasus.Scheduler.Messaging;

namespace Pegasus.Scheduler
{
    /// <summary>
    /// The scheduler endpoint: what the editor and the command line ask of the service.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple)]
    class SchedulerMessage : ISchedulerMessage
    {
        public bool TestConnection()
        {
            return true;
        }

        public bool IsConfigured()
        {
            return ConfigurationManager.Configured();
        }

        public string TestEmailSettings(string senderAddress, string senderDisplay, string subject, string recipient, string body, string serverName, int serverPort, string serverUserName, string serverPassword, bool serverSSL)
        {
            // The SMTP transport is disposable and is released after the single test.
            using (Transport_SMTP transport = new Transport_SMTP())
            {
                return transport.Test(senderAddress, senderDisplay, subject, recipient, body, serverName, serverPort, serverUserName, serverPassword, serverSSL);
            }
        }

        public string TestEmailSettings2(string senderAddress, string senderDisplay, string subject, string recipient, string body, Dictionary<string, string> settings)
        {
            string transport;
            // A missing Transport key leaves transport null, and the answer is then "*Unknown
            // transport " with nothing after it.
            settings.TryGetValue("Transport", out transport);
            if (transport == "MSGraph")
            {
                // Only MSGraph is handled here; SMTP goes through TestEmailSettings.
                return new Transport_Graph().Test(senderAddress, senderDisplay, subject, recipient, body, settings["TenantId"], settings["AppId"], settings["ClientSecret"]);
            }
            return "*Unknown transport " + transport;
        }

        public string RunTaskNow(string taskName)
        {
            return TaskManager.RunTaskNow(taskName);
        }

        public string GetTaskList(string filter)
        {
            return TaskManager.GetTaskList(filter);
        }

        public string SaveTask(string taskXml)
        {
            // Answers "True" or "False", from bool.ToString.
            return TaskManager.SaveTask(taskXml).ToString();
        }

        public string DeleteTask(int taskId)
        {
            return TaskManager.DeleteTask(taskId).ToString();
        }

        public string GetTaskHistory(int taskId, bool justLastOnly)
        {
            return TaskManager.GetTaskHistory(taskId, justLastOnly);
        }

        public string TaskIsRunning(int taskId)
        {
            // True while the task's run is in progress on the runner thread.
            return TaskRunner.IsRunning(taskId).ToString();
        }

        public string GetSetting(string group, string name)
        {
            return SettingsManager.GetSetting(group, name);
        }

        public string SaveSetting(string group, string name, string value)
        {
            return SettingsManager.SaveSetting(group, name, value);
        }
    }
}
