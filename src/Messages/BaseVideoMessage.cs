/*
 * Wraps an event from a video server, with its sender and arguments, into a BaseMessage whose
 * Priority the constructor sets from the VideoOperation. Motion and record-status events get 10
 * and server connect, disconnect and failure events get 100. Any other operation keeps the
 * Priority it already holds.
 */
using System;

namespace Brarenix.Musketeer.Server.Messages
{
    internal sealed class BaseVideoMessage : BaseMessage
    {
        private readonly object objSender;
        private readonly EventArgs eeaArgs;
        private readonly VideoOperation oprOperation;

        public object Sender { get { return objSender; } }
        public EventArgs Args { get { return eeaArgs; } }
        public VideoOperation Operation { get { return oprOperation; } }

        public BaseVideoMessage(object sender, EventArgs args, VideoOperation opr)
        {
            objSender = sender;
            eeaArgs = args;
            oprOperation = opr;

            // Switches on the parameter rather than the field; both hold the same value by this
            // point.
            switch (opr)
            {
                case VideoOperation.VitraxMotionStatus:
                case VideoOperation.VitraxRecordStatus:
                case VideoOperation.HikVisionMotionStart:
                case VideoOperation.HikVisionMotionStop:
                case VideoOperation.HikVisionRecordStatusChanged:
                case VideoOperation.DahuaMotionStart:
                case VideoOperation.DahuaMotionStop:
                case VideoOperation.DahuaRecordStatusChanged: Priority = 10; break;
                case VideoOperation.VitraxServerConnected:
                case VideoOperation.VitraxServerDisconnected:
                case VideoOperation.VitraxConnectionFailed:
                case VideoOperation.HikVisionServerConnected:
                case VideoOperation.HikVisionServerDisconnected:
                case VideoOperation.DahuaServerConnected:
                case VideoOperation.DahuaServerDisconnected: Priority = 100; break;
            }
        }

        /// <summary>
        /// Returns the type name followed by the operation's enum member name.
        /// </summary>
        public override string ToString()
        {
            return GetType().Name + " " + Operation;
        }
    }
}
