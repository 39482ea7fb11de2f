/*
 * Builds a panel-information download message with an empty payload of its own that carries an
 * installer-code download and a panel-information download for one panel.
 */
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
    internal sealed class FullPanelInformationDownloadMessage : HlxLinkedMessage
    {
        /// <summary>
        /// FullPanelInformationDownloadMessage constructor
        /// </summary>
        /// <param name="netid">netid</param>
        /// <param name="authcode">authcode</param>
        /// <param name="pnl">panel info</param>
         public FullPanelInformationDownloadMessage(int netid, byte[] authcode, AbstractHlxPanelInfo pnl) 
            : base(netid, authcode)
        {
            Command = eHlxCommands.PanelInformationDownload;
            Data = new byte[0];
            // Both child messages take the panel's own ID and a new array copied from its auth
            // code, not the netid and authcode given to this constructor; the installer-code
            // message is added first.
            AddMessage(new InstallerCodeDownloadMessage(pnl.ID, pnl.AuthCode.ToArray(), pnl));
            AddMessage(new PanelInformationDownloadMessage(pnl.ID, pnl.AuthCode.ToArray(), pnl));
        }


    }
}
