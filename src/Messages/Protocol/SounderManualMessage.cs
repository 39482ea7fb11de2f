/*
 * Builds a manual sounder operation with a four-byte payload: the operation code in byte 0, byte 1
 * left zero, then the timer's minutes and seconds. One constructor takes the operation and span
 * directly. The other derives both from a manual-operation entity and keeps that entity in Infos.
 * Either way, the chosen values stay readable through OperationType and TimerSpan.
 */
using Brarenix.Musketeer.Shared.ACEntities;
using System;

namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    internal sealed class SounderManualMessage : BaseAcProtocolMessage
    {
        readonly SoundOperationType sotOpType;
        readonly TimeSpan tspTimerSpan;

        public SoundOperationType OperationType
        {
            get
            {
                return sotOpType;
            }
        }

        public TimeSpan TimerSpan
        {
            get
            {
                return tspTimerSpan;
            }
        }

        public SounderManualMessage(int id, int netid, int pnlid, SoundOperationType op, TimeSpan tmr)
            : base(id, netid, pnlid)
        {
            Command = AC215Commands.C37_AC_MANUAL_OPERATIONS_COMMAND;
            ExpectedResponse = AC215Commands.C80_AC_ACK_COMMAND;
            Priority = 60;

            sotOpType = op;
            tspTimerSpan = tmr;
            Data = new byte[4];
            Data[0] = (byte)op;
            // Only the Minutes and Seconds components are sent, so the span's hours and days are
            // dropped; 1:02:05 sends 2 and 5.
            Data[2] = (byte)tmr.Minutes;
            Data[3] = (byte)tmr.Seconds;
        }

        public SounderManualMessage(int id, int netid, int pnlid, ManualOperaionInfo info)
            : base(id, netid, pnlid)
        {
            Command = AC215Commands.C37_AC_MANUAL_OPERATIONS_COMMAND;
            ExpectedResponse = AC215Commands.C80_AC_ACK_COMMAND;
            Priority = 60;
            Infos = new BaseEntityInfo[1] { info };

            sotOpType = (SoundOperationType)info.iType;
            // The hour of dtTime is discarded here, so the stored span never exceeds 59:59.
            tspTimerSpan = new TimeSpan(0, info.dtTime.Minute, info.dtTime.Second);
            Data = new byte[4];
            Data[0] = (byte)sotOpType;
            Data[2] = (byte)tspTimerSpan.Minutes;
            Data[3] = (byte)tspTimerSpan.Seconds;
        }
    }
}
