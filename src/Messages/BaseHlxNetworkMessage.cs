/*
 * Wraps an event from HLX panel communication, with its sender and arguments, into a BaseMessage
 * whose Priority is chosen once in the constructor from the HlxNetworkOperation. Sender, Args and
 * Operation are readonly and read only through internal getters, so the message stays as built.
 * ToString returns the type name followed by the operation name.
 */
using System;
using Brarenix.Musketeer.Server.Messages;

namespace Brarenix.Musketeer.Server.Messages
{
    /// <summary>
    /// Holds data for events of HLX communication
    /// </summary>
    internal sealed class BaseHlxNetworkMessage : BaseMessage
    {
        /// <summary>
        /// Whatever sender the caller passes, null included, is kept as is, because the constructor
        /// validates nothing.
        /// </summary>
        private readonly object objSender;
        private readonly EventArgs eeaArgs;
        private readonly HlxNetworkOperation oprOperation;

        internal object Sender { get { return objSender; } }
        internal EventArgs Args { get { return eeaArgs; } }
        internal HlxNetworkOperation Operation { get { return oprOperation; } }

        internal BaseHlxNetworkMessage(object sender, EventArgs args, HlxNetworkOperation opr)
        {
            objSender = sender;
            eeaArgs = args;
            oprOperation = opr;

            // WrongTypeDetected gets 10, the acknowledge, received-data and
            // linked-message-finished notices get 100, and search-status, status, download-status
            // and timeout changes get 300. Operations without a case are not assigned here and
            // keep the Priority they already hold.
            switch (oprOperation)
            {
                case HlxNetworkOperation.WrongTypeDetected: Priority = 10; break;
                case HlxNetworkOperation.AcknowledgeReceived:
                case HlxNetworkOperation.AutomationConfigurationReceived:
                case HlxNetworkOperation.AutomationKeyOptionReceived:
                case HlxNetworkOperation.EnrollingReceived:
                case HlxNetworkOperation.EraseEndedReceived:
                case HlxNetworkOperation.GlobalCommunicationSettingsReceived:
                case HlxNetworkOperation.GPRSSettingsReceived:
                case HlxNetworkOperation.InstallerCodeReceived:
                case HlxNetworkOperation.MessagesConfigurationReceived:
                case HlxNetworkOperation.PanelInformationReceived:
                case HlxNetworkOperation.RSSIReceived:
                case HlxNetworkOperation.SystemStatusReceived:
                case HlxNetworkOperation.WrongBlockReceived:
                case HlxNetworkOperation.WrongDateReceived:
                case HlxNetworkOperation.ZoneInformationReceived:
                case HlxNetworkOperation.CommunicationNumbersAndCodesReceived:
                case HlxNetworkOperation.SecurityConfigurationReceived:
                case HlxNetworkOperation.LinkedMessageFinished:
                case HlxNetworkOperation.EventsReceived:
                case HlxNetworkOperation.KeepAliveStatusReceived:
                case HlxNetworkOperation.SystemBypassStatusReceived:
				    Priority = 100; break;
                case HlxNetworkOperation.SearchStatusChanged:
				case HlxNetworkOperation.StatusChanged:
				case HlxNetworkOperation.TimeoutNow:
				case HlxNetworkOperation.DownloadStatusChanged: Priority = 300; break;
            }
        }

        /// <summary>
        /// Returns for example "BaseHlxNetworkMessage EventsReceived"; nothing from Args is
        /// included.
        /// </summary>
        public override string ToString()
        {
            return GetType().Name + " " + Operation;
        }
    }
}
