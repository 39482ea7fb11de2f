// Stand-in for the Brarenix AC-215 / AC-825 / HLX panels (devices that cannot be had here): what one stand-in panel
// remembers (clock, outputs, readers, sounder, password, its own events) and the status blocks built from it.
using System;
using System.Linq;
using System.Text;

namespace Brarenix.Musketeer.Stubs.PanelStandIn
{
    internal sealed class PanelState
    {
        public const int OUTPUTS = 32, READERS = 8, EVENTS = 3;
        /// <summary>Event types of the stand-in's own events, in the range MainEngine handles (17..207): event 1 access granted, the others local open.</summary>
        public const byte ACCESS_TYPE = 0x11, EVENT_TYPE = 0x20;

        public readonly object Lock = new object();
        public TimeSpan ClockOffset;
        public readonly bool[] OutputOn = new bool[OUTPUTS], OutputManual = new bool[OUTPUTS];
        public readonly DateTime[] OutputUntil = new DateTime[OUTPUTS];
        public readonly byte[] ReaderMode = new byte[READERS];
        public readonly bool[] ReaderManual = new bool[READERS];
        public byte Sounder;
        public bool SounderManual;
        public string Password = "";
        /// <summary>The panel's own events; event number k is Events[k - 1].</summary>
        public readonly DateTime[] Events = new DateTime[EVENTS];
        /// <summary>Number of the last event the server has taken.</summary>
        public int Delivered;

        public PanelState()
        {
            DateTime now = DateTime.Now;
            for (int k = 0; k < EVENTS; k++) Events[k] = now.AddMinutes(k - EVENTS);
            for (int i = 0; i < READERS; i++) ReaderMode[i] = 1;
        }

        public DateTime Clock => DateTime.Now + ClockOffset;

        /// <summary>16-byte event record: date, time, type, sub-type, source (reader), [8..11] code, user and card slot.</summary>
        public byte[] EventRecord(int num)
        {
            DateTime t = Events[num - 1];
            int y = t.Year - 2000;
            var e = new byte[16];
            e[0] = (byte)(t.Day | (y & 0x70) << 1);
            e[1] = (byte)(t.Month << 4 | y & 0x0F);
            e[2] = (byte)t.Second;
            e[3] = (byte)t.Minute;
            e[4] = (byte)t.Hour;
            e[5] = num == 1 ? ACCESS_TYPE : EVENT_TYPE;
            e[6] = (byte)(num == 1 ? 1 : 0); // access granted: entry
            e[7] = 0; // source: reader 1 (the server reads the low nibble as the reader's number less one)
            Frames.PutBe(e, 12, num, 2);
            Frames.PutBe(e, 14, num, 2);
            return e;
        }

        /// <summary>[yy-2000, mm, dow, dd, hh, mi, ss] of the panel clock.</summary>
        public byte[] ClockBytes()
        {
            DateTime c = Clock;
            return new[] { (byte)(c.Year - 2000), (byte)c.Month, (byte)c.DayOfWeek, (byte)c.Day, (byte)c.Hour, (byte)c.Minute, (byte)c.Second };
        }

        /// <summary>Sets the clock from [yy-2000, mm, dow, dd, hh, mi, ss] (UpdateTimeDateMessage).</summary>
        public void SetClock(byte[] d)
        {
            try { ClockOffset = new DateTime(2000 + d[0], d[1], d[3], d[4], d[5], d[6]) - DateTime.Now; }
            catch (Exception) { Log.Line("-- invalid date " + Frames.Hex(d)); }
        }

        /// <summary>OutputManualMessage: 4 bytes per output, [op, 0, minutes, seconds]; op 1 closes, 2 opens for the time, 3 opens.</summary>
        public void SetOutputs(byte[] d)
        {
            for (int i = 0; i < OUTPUTS && i * 4 + 3 < d.Length; i++)
            {
                byte op = d[i * 4];
                if (op == 0) continue;
                OutputOn[i] = OutputManual[i] = op >= 2;
                TimeSpan t = new TimeSpan(0, d[i * 4 + 2], d[i * 4 + 3]);
                OutputUntil[i] = op == 2 && t > TimeSpan.Zero ? DateTime.Now + t : DateTime.MaxValue;
            }
        }

        /// <summary>ReaderManualMessage: 2 bytes per reader, [op, mode]; op 1 returns to the default, 4 and 5 set the mode.</summary>
        public void SetReaders(byte[] d)
        {
            for (int i = 0; i < READERS && i * 2 + 1 < d.Length; i++)
            {
                if (d[i * 2] == 1) { ReaderMode[i] = 1; ReaderManual[i] = false; }
                else if (d[i * 2] >= 4) { ReaderMode[i] = (byte)(d[i * 2 + 1] & 7); ReaderManual[i] = true; }
            }
        }

        /// <summary>SounderManualMessage: [op, 0, minutes, seconds]; op 1 shuts off, 2 sounds.</summary>
        public void SetSounder(byte[] d)
        {
            if (d.Length > 0 && d[0] != 0) Sounder = (byte)((SounderManual = d[0] >= 2) ? 1 : 0);
        }

        /// <summary>UpdateNetworkModemMessage: [0..7] password, padded with FF.</summary>
        public void SetPassword(byte[] d) => Password = Encoding.ASCII.GetString(d.Take(8).TakeWhile(b => b != 0xFF).ToArray());

        public byte[] PasswordBytes() => Encoding.ASCII.GetBytes(Password.PadRight(8, '?').Substring(0, 8));

        /// <summary>USERS_STATUS: for each of the 8 asked slots [slot BE16][counter BE16], FFFF meaning no counter.</summary>
        public static byte[] UsersStatus(byte[] request)
        {
            var d = new byte[32];
            for (int i = 0; i < 8; i++)
            {
                Frames.PutBe(d, i * 4, Frames.Be16(request, i * 2), 2);
                d[i * 4 + 2] = d[i * 4 + 3] = 0xFF;
            }
            return d;
        }

        private bool On(int i) => OutputOn[i] && DateTime.Now < OutputUntil[i];

        /// <summary>
        /// AC-215 status block (18 bytes, as MainEngine.SavePanel*Status reads it): [0] outputs 1-8, [2] their manual bits,
        /// [5..7] inputs (closed), [12..15] reader modes a nibble each, [16] reader manual bits, [17] sounder | 0x80 manual.
        /// </summary>
        public byte[] Status215()
        {
            var s = new byte[18];
            for (int i = 0; i < 8; i++)
            {
                if (On(i)) s[0] |= (byte)(1 << i);
                if (OutputManual[i]) s[2] |= (byte)(1 << i);
                s[12 + i / 2] |= (byte)(ReaderMode[i] << (i % 2 * 4));
                if (ReaderManual[i]) s[16] |= (byte)(1 << i);
            }
            s[17] = (byte)(Sounder | (SounderManual ? 0x80 : 0));
            return s;
        }

        /// <summary>
        /// AC-825 status block (32 bytes): [0..3] outputs, [4..7] their manual bits, [8] power and tamper, [9..16] inputs,
        /// [17..24] armed and manual inputs, [25..28] reader modes a nibble each, [29] reader manual bits, [30] sounder.
        /// </summary>
        public byte[] Status825()
        {
            var s = new byte[32];
            for (int i = 0; i < OUTPUTS; i++)
            {
                if (On(i)) s[i >> 3] |= (byte)(1 << (i & 7));
                if (OutputManual[i]) s[4 + (i >> 3)] |= (byte)(1 << (i & 7));
            }
            for (int i = 0; i < READERS; i++)
            {
                s[25 + (i >> 1)] |= (byte)(ReaderMode[i] << ((i & 1) << 2));
                if (ReaderManual[i]) s[29] |= (byte)(1 << i);
            }
            s[30] = (byte)(Sounder | (SounderManual ? 0x80 : 0));
            return s;
        }
    }
}
