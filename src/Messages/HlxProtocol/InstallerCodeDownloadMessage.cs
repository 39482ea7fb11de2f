using Brarenix.Musketeer.Shared.ACEntities;
using System;

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
    /// <summary>
    /// Installer Code Download Message
    /// </summary>
    public sealed class InstallerCodeDownloadMessage : BaseHlxMessage
    {
        /// <summary>
        /// Will send a message that sets the installer code
        /// </summary>
        /// <param name="netid">NET ID</param>
        /// <param name="authcode">auth code of the panel</param>
        /// <param name="info">info that will be sent</param>
        public InstallerCodeDownloadMessage(Int32 netid, Byte[] authcode, AbstractHlxPanelInfo info)
            : base(netid, authcode)
        {
            Command = eHlxCommands.INSTALLER_CODE_DOWNLOAD;
            ExpectedResponse = eHlxCommands.ACK;
            Byte[] oldPass = new Byte[0x02];
            Byte[] newPass = new Byte[0x02];
            // Each four-digit code is packed as BCD with the earlier digit in the low nibble, e.g.
            // "1234" gives 0x21, 0x43. Codes that are shorter than four characters or contain
            // non-digits make Substring or Parse throw.
            oldPass[0] = (Byte)(Int32.Parse(info.tInstallerCodeOld.Substring(0, 1)) + (Int32.Parse(info.tInstallerCodeOld.Substring(1, 1)) << 4));
            oldPass[1] = (Byte)(Int32.Parse(info.tInstallerCodeOld.Substring(2, 1)) + (Int32.Parse(info.tInstallerCodeOld.Substring(3, 1)) << 4));
            newPass[0] = (Byte)(Int32.Parse(info.tInstallerCode.Substring(0, 1)) + (Int32.Parse(info.tInstallerCode.Substring(1, 1)) << 4));
            newPass[1] = (Byte)(Int32.Parse(info.tInstallerCode.Substring(2, 1)) + (Int32.Parse(info.tInstallerCode.Substring(3, 1)) << 4));
            // The layout is two auth code bytes, then the old code, then the new code.
            Data = new Byte[0x06];
            Data[0] = AuthCode[0];
            Data[1] = AuthCode[1];
            Data[0x02] = oldPass[0];
            Data[0x03] = oldPass[1];
            Data[0x04] = newPass[0];
            Data[0x05] = newPass[1];
        }
    }
}
