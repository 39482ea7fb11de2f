/*
 * Builds a user-status request for up to eight users. Each user number is packed as a two-byte
 * big-endian value into a fixed sixteen-byte payload, so extra users are ignored and unused slots
 * stay zero.
 */
using System;

namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    internal sealed class RequestUsersStatusMessage : BaseAcProtocolMessage
    {
        /// <summary>
        /// This flag is only carried with the message; the constructor does not use it to build the
        /// payload.
        /// </summary>
        public bool SaveToDB { get; private set; }

        public RequestUsersStatusMessage(int id, int netid, int pnlid, int[] usrs, bool savetodb)
            : base(id, netid, pnlid)
        {
            Command = AC215Commands.C70_AC_CHANGE_USER_STATUS_COMMAND;
            ExpectedResponse = AC215Commands.C70_AC_USER_STATUS_RESPONSE;
            Priority = 70;
            Data = new byte[16];
            
            SaveToDB = savetodb;

            if (usrs != null)
            {
                for (int i = 0; i < 8 && i < usrs.Length; i++)
                {
                    // The cast keeps only the low 16 bits, so user 300 (0x012C) becomes bytes
                    // 0x01, 0x2C at offset 2i.
                    byte[] idx = BitConverter.GetBytes((short)usrs[i]);
                    if (BitConverter.IsLittleEndian)
                    {
                        Array.Reverse(idx);
                    }
                    Array.ConstrainedCopy(idx, 0, Data, i << 1, 2);
                }
            }
        }
    }
}
