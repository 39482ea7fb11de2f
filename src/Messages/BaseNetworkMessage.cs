/*
 * Wraps an event from network communication with panels, with its sender and arguments, into a
 * BaseMessage whose Priority is fixed in the constructor from the NetworkOperation. All three
 * values are readonly behind internal getters.
 */
using System;

namespace Brarenix.Musketeer.Server.Messages
{
    /// <summary>
    /// Holds data for events of Network communication
    /// </summary>
    internal sealed class BaseNetworkMessage : BaseMessage
    {
        private readonly object objSender;
        private readonly EventArgs eeaArgs;
        private readonly NetworkOperation oprOperation;

        internal object Sender { get { return objSender; } }
        internal EventArgs Args { get { return eeaArgs; } }
        internal NetworkOperation Operation { get { return oprOperation; } }

        internal BaseNetworkMessage(object sender, EventArgs args, NetworkOperation opr)
        {
            objSender = sender;
            eeaArgs = args;
            oprOperation = opr;

            // Failure and manual-operation notices get 10. Panel and network status and panel-list
            // updates get 50, and download status gets 60. Firmware, timeout, transport and modem
            // events get 100. Panel answers, event-number, password and full-upload notices get
            // 200. AnswerAck80, PanelDetected and LinkedMessageFinished get 500. Unlisted
            // operations leave Priority as it already was.
            switch (oprOperation)
            {
                case NetworkOperation.PanelFailed:
                case NetworkOperation.PanelFailCanceled:
                case NetworkOperation.NetworkFailed:
                case NetworkOperation.ManualOperationState: Priority = 10; break;
                case NetworkOperation.PanelStatusChanged:
                case NetworkOperation.NetworkStatusChanged:
                case NetworkOperation.PanelsUpdated: Priority = 50; break;
                case NetworkOperation.DownloadStatusChanged: Priority = 60; break;
                case NetworkOperation.FirmwareProgrammingStatus:
                case NetworkOperation.TimeOutNow:
                case NetworkOperation.TransportState:
                case NetworkOperation.ModemCommandEvent: Priority = 100; break;
                case NetworkOperation.AnswerFirmVer:
                case NetworkOperation.AnswerUsersStatus:
                case NetworkOperation.AnswerTime:
                case NetworkOperation.AnswerFirmware:
                case NetworkOperation.AnswerEvents:
                case NetworkOperation.EventNumChanged:
                case NetworkOperation.PanelPassword:
                case NetworkOperation.FullUploadStatus: Priority = 200; break;
                case NetworkOperation.AnswerAck80:
                case NetworkOperation.PanelDetected:
			    case NetworkOperation.LinkedMessageFinished: Priority = 500; break;
            }
        }

        /// <summary>
        /// Gives the type name and operation, for example "BaseNetworkMessage PanelDetected"; the
        /// enum member name is used, or its number if it has none.
        /// </summary>
        public override string ToString()
        {
            return GetType().Name + " " + Operation;
        }
    }
}
