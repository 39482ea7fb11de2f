/*
 * Packs users into 34-byte blocks for the update-user-properties command, each block at index
 * times 34. A block holds the user number, PIN, start and expiry dates and times, output group,
 * flags, timezones, counter, parking and card-and-card groups, duress PIN and antipassback
 * immunity. An erased user keeps only its number, with the rest set to 0xff. Priority is 139
 * unless any user is erased, which lowers the whole message to 130. The single-user constructor
 * wraps its user in a list.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol825
{
    internal sealed class UpdateUserPropertiesMessage : BaseAc825ProtocolMessage
    {
        public UpdateUserPropertiesMessage(int id, int netid, List<UserInfo> usrs)
            : base(id, netid)
        {
            Command = AC215Commands.ACC_UPDATEUSERPROPERTIES;
            ExpectedResponse = AC215Commands._RESPONSE;
            Priority = 139;
            // Lists longer than eight are cut to their first four users before the payload size
            // and Infos are computed.
            if (usrs.Count > 8)
            {
                usrs = new List<UserInfo>(usrs.Take(4));
            }
            Data = new byte[usrs.Count() * 34];
            // Infos holds only users whose Info is not null, so it can be shorter than the user
            // list.
            Infos = usrs.Where(u => u.Info != null).Select(u => u.Info).Cast<BaseEntityInfo>().ToArray();
            for (int i = 0; i < usrs.Count(); i++)
            {
                int nOffset = i * 34;
                if (i < usrs.Count())
                {
                    
                    var usrNum = BitConverter.GetBytes(usrs[i].UserNum);
                    if (BitConverter.IsLittleEndian)
                    {
                        Array.Reverse(usrNum); //need to convert to big-endian
                    }
                    Array.ConstrainedCopy(usrNum, 0, Data, nOffset, 2);
                    
                    
                    if (!usrs[i].Erase)
                    {
                    	string str;
                        if (usrs[i].Pin != 0)
                        {
                            // The PIN is written in hex and padded to its length, each 0 digit
                            // becomes A, and the string is right-padded to eight characters. Pin
                            // 0x1205 with length 6 gives 001205, then AA12A5, then AA12A500, sent
                            // as four character pairs.
                            str = (usrs[i].Pin).ToString("X").PadLeft(usrs[i].PinLength, '0').Replace("0", "A");
                            str = str.PadRight(8, '0');

                            for (int j = 0; j < 4; j++)
                            {
                                try
                                {
                                    Data[2 + j + nOffset] = ConvertToBCD(str[j << 1], str[(j << 1) + 1]);
                                }
                                catch
                                {
                                    Data[2 + j + nOffset] = 0;
                                }
                            }
                        }
                        else
                        {
                            // A zero PIN is sent as four bytes copied from FF.
                            Array.ConstrainedCopy(FF, 0, Data, 2 + nOffset, 4);
                        }
                        var startDate = usrs[i].StartDate.Year % 100;
                        // Each date packs into two bytes. The first byte holds the day in its low
                        // five bits and shifted year bits above it. The second byte holds the
                        // month in its high four bits and the year's low four bits. 15 March 2024
                        // gives year 24 (0x18), so 0x40 | 15 = 0x4F and 0x30 | 0x08 = 0x38.
                        Data[6 + nOffset] = (byte)(((startDate & 0x70) << 2) | usrs[i].StartDate.Day);
                        Data[7 + nOffset] = (byte)((usrs[i].StartDate.Month << 4) | (startDate & 0x0f));
                        Data[22 + nOffset] = (byte)usrs[i].StartDate.Hour;
                        Data[23 + nOffset] = (byte)usrs[i].StartDate.Minute;
                        if (usrs[i].ValidDate)
                        {
                            int nDate = usrs[i].ExpirationDate.Year % 100;
                            Data[8 + nOffset] = (byte)(((nDate & 0x70) << 2) | usrs[i].ExpirationDate.Day);
                            Data[9 + nOffset] = (byte)((usrs[i].ExpirationDate.Month << 4) | (nDate & 0x0f));
                            Data[24 + nOffset] = (byte)usrs[i].ExpirationDate.Hour;
                            Data[25 + nOffset] = (byte)usrs[i].ExpirationDate.Minute;
                        }
                        else
                        {
                            // Without a valid expiry, the expiry date bytes and time bytes are
                            // 0xff.
                            Array.ConstrainedCopy(FF, 0, Data, 8 + nOffset, 2);
                            Array.ConstrainedCopy(FF, 0, Data, 24 + nOffset, 2);
                        }
                        Data[10 + nOffset] = usrs[i].OutGroup;
                        Data[11 + nOffset] = usrs[i].Flags;
                        // At most eight timezones are copied, and any missing ones stay 0.
                        for (int j = 0; j < 8 && j < usrs[i].Timezones.Length; j++)
                        {
                            Data[12 + j + nOffset] = usrs[i].Timezones[j];
                        }

                        usrNum = BitConverter.GetBytes(usrs[i].Counter);
                        if (BitConverter.IsLittleEndian)
                        {
                            Array.Reverse(usrNum); //need to convert to big-endian
                        }

                        // The top bit of the counter's first big-endian byte carries NewCounter,
                        // so the counter value keeps only 15 bits.
                        if (usrs[i].NewCounter)
                            usrNum[0] |= 0x80;
                        else
                            usrNum[0] &= 0x7f;

                        Array.ConstrainedCopy(usrNum, 0, Data, 20 + nOffset, 2);
                        Data[26 + nOffset] = usrs[i].ParkingSubGroup;
                        Data[27 + nOffset] = usrs[i].GroupCardAndCard;

                        if (usrs[i].DuressPinCode != 0)
                        {
                            // The duress PIN uses the same hex encoding as the PIN, in bytes 28 to
                            // 31.
                            str = (usrs[i].DuressPinCode).ToString("X").PadLeft(usrs[i].DuressLength, '0').Replace("0", "A");
                            str = str.PadRight(8, '0');

                            for (int j = 0; j < 4; j++)
                            {
                                try
                                {
                                    Data[28 + j + nOffset] = ConvertToBCD(str[j << 1], str[(j << 1) + 1]);
                                }
                                catch
                                {
                                    Data[28 + j + nOffset] = 0;
                                }
                            }
                        }
                        else
                        {
                            Array.ConstrainedCopy(FF, 0, Data, 28 + nOffset, 4);
                        }
                        Data[32 + nOffset] = usrs[i].AntipImmunity;
                    }
                    else //erase
                    {
                        // Erase keeps bytes 0 and 1, the user number, and fills bytes 2 to 33 with
                        // 0xff. The priority change applies to the whole message.
                        Priority = 130;
                        for(int j = 2; j < 34; j++)
                        {
                            Data[(i*34)+j] = 0xFF;
                        }
                    }
                }
            }
        }

        public UpdateUserPropertiesMessage(int id, int netid, UserInfo usr)
            : this(id, netid, new List<UserInfo>(new UserInfo[] {usr}))
        {
        }
    }
}
