/*
 * Queues one EnrollingDownloadMessage per enrollment group for a panel, all built from the same
 * enrollmentInfo and the panel's own ID and auth code. HLX20 panels get Accessories, Customization
 * and Keyfob in that order; other panels get the same three followed by RemoteSensors, which
 * covers detectors 21 to 40.
 */
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
    internal sealed class FullEnrollingDownloadMessage : HlxLinkedMessage
    {
        public FullEnrollingDownloadMessage(int netid, byte[] authcode, AbstractHlxPanelInfo pnl)
            : base(netid, authcode)
        {
            Command = eHlxCommands.Enrolling_D;
            Data = new byte[0];
            // Any panel that is not an HLX20PanelInfo is cast to HLX40PanelInfo, so a panel of
            // another type throws an InvalidCastException.
            if (pnl is HLX20PanelInfo)
            {
                AddMessage(new EnrollingDownloadMessage(pnl.ID, pnl.AuthCode.ToArray(), ((HLX20PanelInfo) pnl).enrollmentInfo,EnrollmentType.Accessories));
                AddMessage(new EnrollingDownloadMessage(pnl.ID, pnl.AuthCode.ToArray(), ((HLX20PanelInfo) pnl).enrollmentInfo, EnrollmentType.Customization));
                AddMessage(new EnrollingDownloadMessage(pnl.ID, pnl.AuthCode.ToArray(), ((HLX20PanelInfo)pnl).enrollmentInfo, EnrollmentType.Keyfob));
            }
            else
            {
                AddMessage(new EnrollingDownloadMessage(pnl.ID, pnl.AuthCode.ToArray(), ((HLX40PanelInfo)pnl).enrollmentInfo, EnrollmentType.Accessories));
                AddMessage(new EnrollingDownloadMessage(pnl.ID, pnl.AuthCode.ToArray(), ((HLX40PanelInfo)pnl).enrollmentInfo, EnrollmentType.Customization));
                AddMessage(new EnrollingDownloadMessage(pnl.ID, pnl.AuthCode.ToArray(), ((HLX40PanelInfo)pnl).enrollmentInfo, EnrollmentType.Keyfob));
                AddMessage(new EnrollingDownloadMessage(pnl.ID, pnl.AuthCode.ToArray(), ((HLX40PanelInfo)pnl).enrollmentInfo, EnrollmentType.RemoteSensors));
            }
        }
    }
}
