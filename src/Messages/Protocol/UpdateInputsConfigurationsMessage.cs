/*
 * Builds the input configuration payload with eight bytes per input, placed at offset
 * (IdInOut-1)*8 in a 96-byte buffer that has room for twelve inputs. Byte 0 holds the input
 * function and bytes 2–4 a fixed pattern chosen by that function. Byte 5 is 0xFF, and bytes 6–7
 * hold the delay's minute and second.
 */
using Brarenix.Musketeer.Shared.ACEntities;
using System.Linq;

namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    internal sealed class UpdateInputsConfigurationsMessage : BaseAcProtocolMessage
    {
        public UpdateInputsConfigurationsMessage(int id, int netid, int pnlid, InOutInfo[] infos, BasePanelInfo pnl)
            : base(id, netid, pnlid)
        {
            Command = AC215Commands.C86_AC_INPUT_TYPE_COMMAND;
            ExpectedResponse = AC215Commands.C80_AC_ACK_COMMAND;
            Priority = 130;
            Infos = infos.Cast<BaseEntityInfo>().ToArray();
            Data = new byte[6 * 16];

            for (int i = 0; i < infos.Length; i++)
            {
                // For example, input 3 occupies bytes 16–23.
                int ind = (infos[i].IdInOut - 1) << 3;
                Data[ind] = (byte)infos[i].eType;
                // Functions not listed here leave bytes 2–4 at zero, and byte 1 is never written.
                switch (infos[i].eType)
                {
                    case eInputFunction.SingleDoorRelay:
                        Data[ind + 2] = 0x7f;
                        Data[ind + 3] = 0xff;
                        Data[ind + 4] = 0xff;
                        break;
                    case eInputFunction.DualDoorRelay:
                        Data[ind + 2] = 0x7f;
                        Data[ind + 3] = 0xff;
                        Data[ind + 4] = 0xff;
                        break;
                    case eInputFunction.Sound:
                        Data[ind + 2] = 0x64;
                        Data[ind + 3] = 0xe2;
                        Data[ind + 4] = 0xff;
                        break;
                    case eInputFunction.AlarmInput:
                        Data[ind + 2] = 0x3f;
                        // The alarm input pattern is the only one that depends on the panel; it
                        // uses a different middle byte for a double panel.
                        Data[ind + 3] = (byte)(pnl.bDoublePanel ? 0x8c : 0xbd);
                        Data[ind + 4] = 0xff;
                        break;
                    case eInputFunction.ArmDisarm:
                    case eInputFunction.ArmDisarmLatch:
                        Data[ind + 2] = 0x3f;
                        Data[ind + 3] = 0xa7;
                        Data[ind + 4] = 0xe7;
                        break;

                }
                Data[ind + 5] = 0xff;
                // Only the minute and second of dtDelay are sent, so its hour is dropped.
                Data[ind + 6] = (byte)infos[i].dtDelay.Minute;
                Data[ind + 7] = (byte)infos[i].dtDelay.Second;
            }
        }
    }
}
