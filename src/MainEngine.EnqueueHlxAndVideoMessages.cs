/*
 * Turns alarm-panel and video-device callbacks into message objects and hands each one to Push,
 * the single outlet shared by every handler here. Each method takes the object that raised the
 * event and its event arguments, and builds one message from them plus a fixed operation code that
 * names what happened. HLX callbacks become BaseHlxNetworkMessage instances tagged with an
 * HlxNetworkOperation value. Camera and plate-reader callbacks become BaseVideoMessage instances
 * tagged with a VideoOperation value. No handler inspects the arguments, so any exception from
 * building or pushing a message is logged and swallowed rather than thrown back to the code that
 * raised the event.
 */
using System;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Server.Messages;
using Brarenix.Musketeer.Shared.RILShared;

namespace Brarenix.Musketeer.Server
{
    internal sealed partial class MainEngine 
    {
        #region HLX Events

        /// <summary>
        /// Eight handlers in this region take the same HLXDeviceEventArgs type, so the operation
        /// code given here is the only thing that tells a consumer this is a zone report rather
        /// than, say, an RSSI or wrong-date report.
        /// </summary>
        private void AddZoneInformationReceived(object sender, HLXDeviceEventArgs args)
        {
            // Without this guard, a failure in the message constructor or in Push would propagate
            // into whatever raised the event. With it, the event is dropped after logging.
            try
            {
                Push(new BaseHlxNetworkMessage(sender, args, HlxNetworkOperation.ZoneInformationReceived));
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e);
            }
        }

        /// <summary>
        /// Same argument type as the zone handler, so only the SecurityConfigurationReceived code
        /// separates the two downstream.
        /// </summary>
        private void AddSecurityConfigurationReceived(object sender, HLXDeviceEventArgs args)
        {
            try
            {
                Push(new BaseHlxNetworkMessage(sender, args, HlxNetworkOperation.SecurityConfigurationReceived));
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e);
            }
        }
 
        /// <summary>
        /// The constructor gets the sender unchanged, so consumers can still tell which device
        /// object produced the report.
        /// </summary>
        private void AddCommunicationNumbersAndCodesReceived(object sender, HLXDeviceEventArgs args)
        {
            try
            {
                Push(new BaseHlxNetworkMessage(sender, args, HlxNetworkOperation.CommunicationNumbersAndCodesReceived));
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e);
            }
        }

        /// <summary>
        /// Tags the shared HLXDeviceEventArgs payload as a system status report.
        /// </summary>
        private void AddSystemStatusReceived(object sender, HLXDeviceEventArgs args)
        {
            try
            {
                Push(new BaseHlxNetworkMessage(sender, args, HlxNetworkOperation.SystemStatusReceived));
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e);
            }
        }

        /// <summary>
        /// Signal-strength reports use the same wrap-and-push path and the same argument type as
        /// the other device reports.
        /// </summary>
        private void AddRSSIReceived(object sender, HLXDeviceEventArgs args)
        {
            try
            {
                Push(new BaseHlxNetworkMessage(sender, args, HlxNetworkOperation.RSSIReceived));
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e);
            }
        }

        /// <summary>
        /// Only tags and forwards the report; nothing here checks or corrects any date.
        /// </summary>
        private void AddWrongDateReceived(object sender, HLXDeviceEventArgs args)
        {
            try
            {
                Push(new BaseHlxNetworkMessage(sender, args, HlxNetworkOperation.WrongDateReceived));
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e);
            }
        }

        /// <summary>
        /// Marks the end of an erase as its own operation code so consumers can react to
        /// completion.
        /// </summary>
        private void AddEraseEndedReceived(object sender, HLXDeviceEventArgs args)
        {
            try
            {
                Push(new BaseHlxNetworkMessage(sender, args, HlxNetworkOperation.EraseEndedReceived));
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e);
            }
        }

        /// <summary>
        /// Takes the search-specific argument type but builds the same BaseHlxNetworkMessage, so
        /// search updates reach Push through the same path as device reports.
        /// </summary>
        private void AddSearchStatusChanged(object sender, HlxSearchStatusEventArgs args)
        {
            try
            {
                Push(new BaseHlxNetworkMessage(sender, args, HlxNetworkOperation.SearchStatusChanged));
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e);
            }
        }

        /// <summary>
        /// Status changes carry StatusChangedEventArgs and are tagged StatusChanged.
        /// </summary>
        private void AddHlxStatusChanged(object sender, StatusChangedEventArgs args)
        {
            try
            {
                
                Push(new BaseHlxNetworkMessage(sender, args, HlxNetworkOperation.StatusChanged));
            }
            catch(Exception e)
            {
                RILCommonDebug.ErrorLog(e);
            }
        }

        /// <summary>
        /// A timeout notice is only enqueued here, not acted on, so any response to it happens
        /// where the message is consumed.
        /// </summary>
        private void AddHlxTimeoutNow(object sender, TimeOutNowEventArgs args)
        {
            try
            {
                Push(new BaseHlxNetworkMessage(sender, args, HlxNetworkOperation.TimeoutNow));
            }
            catch(Exception e)
            {
                RILCommonDebug.ErrorLog(e);
            }
        }

        /// <summary>
        /// Completion of a linked message is forwarded with its own argument type under the
        /// LinkedMessageFinished code.
        /// </summary>
        private void AddHlxLinkedMessageFinished(object sender, HlxLinkedMessageFinishedEventArgs args)
        {
            try
            {
                Push(new BaseHlxNetworkMessage(sender, args, HlxNetworkOperation.LinkedMessageFinished));
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e);
            }
        }

        /// <summary>
        /// A batch of received events is wrapped as one message, not split into one message per
        /// event.
        /// </summary>
        private void AddHlxEventsReceived(object sender, HlxEventsReceivedEventArgs args)
        {
            try
            {
                Push(new BaseHlxNetworkMessage(sender, args, HlxNetworkOperation.EventsReceived));
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e);
            }
        }

        /// <summary>
        /// Download progress changes go through the same wrap-and-push path, tagged
        /// DownloadStatusChanged.
        /// </summary>
        private void AddHlxDownloadStatusChanged(object sender, DownloadStatusEventArgs args)
        {
            try
            {
                Push(new BaseHlxNetworkMessage(sender, args, HlxNetworkOperation.DownloadStatusChanged));
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e);
            }
        }

        /// <summary>
        /// The eighth handler that takes HLXDeviceEventArgs, so only the WrongTypeDetected code
        /// tells it apart from the other device reports.
        /// </summary>
        private void AddHlxWrongTypeDetected(object sender, HLXDeviceEventArgs args)
        {
            try
            {
                Push(new BaseHlxNetworkMessage(sender, args, HlxNetworkOperation.WrongTypeDetected));
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e);
            }
        }

        /// <summary>
        /// Keep-alive status reports are forwarded under their own operation code.
        /// </summary>
        private void AddHlxKeepAliveStatusReceived(object sender, HlxKeepAliveStatusReceivedEventArgs args)
        {
            try
            {
                Push(new BaseHlxNetworkMessage(sender, args, HlxNetworkOperation.KeepAliveStatusReceived));
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e);
            }
        }

        /// <summary>
        /// Bypass status reports keep their specific argument type inside the message.
        /// </summary>
        private void AddSystemBypassStatusReceived(object sender, HlxSystemBypassStatusReceivedEventArgs args)
        {
            try
            {
                Push(new BaseHlxNetworkMessage(sender, args, HlxNetworkOperation.SystemBypassStatusReceived));
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e);
            }
        }
        #endregion




        #region VIDEO


        /// <summary>
        /// The video handlers accept plain EventArgs, so any EventArgs-derived payload is accepted
        /// and the VideoOperation code alone says what happened.
        /// </summary>
        private void AddHikVisionConnected(object sender, EventArgs args)
        {
            try
            {
                Push(new BaseVideoMessage(sender, args, VideoOperation.HikVisionServerConnected));
            }
            catch(Exception e)
            {
                RILCommonDebug.ErrorLog(e);
            }
        }
        /// <summary>
        /// Paired with the connected handler. Both take untyped arguments, so connect and
        /// disconnect differ only in their operation code.
        /// </summary>
        private void AddHikVisionDisconnected(object sender, EventArgs args)
        {
            try
            {
                Push(new BaseVideoMessage(sender, args, VideoOperation.HikVisionServerDisconnected));
            }
            catch(Exception e)
            {
                RILCommonDebug.ErrorLog(e);
            }
        }
        /// <summary>
        /// Motion start and motion stop arrive as separate messages, and consumers must rely on the
        /// tag to order them into an active period.
        /// </summary>
        private void AddHikVisionMotionStart(object sender, EventArgs args)
        {
            try
            {
                Push(new BaseVideoMessage(sender, args, VideoOperation.HikVisionMotionStart));
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e);
            }
        }
        /// <summary>
        /// Ends the motion period opened by the HikVisionMotionStart message.
        /// </summary>
        private void AddHikVisionMotionStop(object sender, EventArgs args)
        {
            try
            {
                Push(new BaseVideoMessage(sender, args, VideoOperation.HikVisionMotionStop));
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e);
            }
        }

        /// <summary>
        /// Unlike the connection and motion handlers, this one takes a typed recording-status
        /// argument, though it is wrapped the same way.
        /// </summary>
        private void AddHikVisionRecordStatusChanged(object sender, Shared.HikVisionLib.HikVisionRecordStatusEventArgs args)
		{
			try
			{
				Push(new BaseVideoMessage(sender, args, VideoOperation.HikVisionRecordStatusChanged));
			}
			catch (Exception e)
			{
				RILCommonDebug.ErrorLog(e);
			}
		}

        /// <summary>
        /// Dahua connection events get their own operation codes, so consumers can tell them apart
        /// from HikVision events raised through the same message type.
        /// </summary>
        private void AddDahuaConnected(object sender, EventArgs args)
        {
            try
            {
                Push(new BaseVideoMessage(sender, args, VideoOperation.DahuaServerConnected));
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e);
            }
        }
        /// <summary>
        /// Disconnect counterpart of AddDahuaConnected, with the same untyped arguments.
        /// </summary>
        private void AddDahuaDisconnected(object sender, EventArgs args)
        {
            try
            {
                Push(new BaseVideoMessage(sender, args, VideoOperation.DahuaServerDisconnected));
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e);
            }
        }
        /// <summary>
        /// Same motion start and stop pairing as the HikVision handlers, under Dahua codes.
        /// </summary>
        private void AddDahuaMotionStart(object sender, EventArgs args)
        {
            try
            {
                Push(new BaseVideoMessage(sender, args, VideoOperation.DahuaMotionStart));
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e);
            }
        }
        /// <summary>
        /// Closes the Dahua motion period opened by the DahuaMotionStart message.
        /// </summary>
        private void AddDahuaMotionStop(object sender, EventArgs args)
        {
            try
            {
                Push(new BaseVideoMessage(sender, args, VideoOperation.DahuaMotionStop));
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e);
            }
        }

        /// <summary>
        /// Recording status for Dahua uses its own argument type and operation code.
        /// </summary>
        private void AddDahuaRecordStatusChanged(object sender, Shared.DahuaCamera.DhuaRecordStatusEventArgs args)
		{
			try
			{
				Push(new BaseVideoMessage(sender, args, VideoOperation.DahuaRecordStatusChanged));
			}
			catch (Exception e)
			{
				RILCommonDebug.ErrorLog(e);
			}
		}

        /// <summary>
        /// Whatever the sender, any event routed here is tagged LuxriotPlateDetected, so consumers
        /// treat it as a plate detection.
        /// </summary>
        private void AddLuxLPRCamera(object sender, EventArgs args)
        {
            try
            {
                Push(new BaseVideoMessage(sender, args, VideoOperation.LuxriotPlateDetected));
            }
            catch(Exception e)
            {
                // As in every handler here, the error is only logged and the detection message is
                // lost.
                RILCommonDebug.ErrorLog(e);
            }
        }

        #endregion
    }
}
