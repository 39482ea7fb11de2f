// Stand-in for the Brarenix AC-215 / AC-825 / HLX panels (devices that cannot be had here): the framing shared by the
// three panel kinds (FF FF FF 55 start, SUM8 or CRC-16 check as BaseProtocolMessage computes them) and the log.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brarenix.Musketeer.Server.Messages.Protocol;

namespace Brarenix.Musketeer.Stubs.PanelStandIn
{
    /// <summary>One panel kind: where a request frame ends and what the panel answers to it.</summary>
    internal abstract class StandIn
    {
        private static readonly byte[] Start = { 0xFF, 0xFF, 0xFF, 0x55 };

        /// <summary>
        /// Bytes covered by the check (from the byte after FF FF FF 55 to the last one before the check bytes) of the
        /// frame at the start of <paramref name="buf"/>, or -1 while its length is not known yet.
        /// </summary>
        protected abstract int CheckedLength(List<byte> buf);

        /// <summary>The answer to one request frame, to be written in one write; null for none.</summary>
        public abstract byte[] Answer(byte[] frame, bool crc);

        /// <summary>Takes the next whole request frame off <paramref name="buf"/>; <paramref name="crc"/> tells its check.</summary>
        public byte[] Cut(List<byte> buf, out bool crc)
        {
            crc = false;
            while (true)
            {
                int s = Frames.IndexOf(buf, Start);
                if (s < 0)
                {
                    if (buf.Count > 3) buf.RemoveRange(0, buf.Count - 3);
                    return null;
                }
                buf.RemoveRange(0, s);
                int n = CheckedLength(buf);
                if (n < 0 || buf.Count < n + 5) return null;
                byte[] a = buf.ToArray();
                if (a.Length >= n + 6 && Frames.Crc(a, 4, n) == (a[n + 4] << 8 | a[n + 5]))
                {
                    crc = true;
                    return Frames.Take(buf, n + 6);
                }
                if (Frames.Sum(a, 4, n) == a[n + 4]) return Frames.Take(buf, n + 5);
                if (a.Length < n + 6) return null;
                Log.Line("-- bad check, skipped " + Frames.Hex(a, 0, n + 6));
                buf.RemoveRange(0, 1);
            }
        }
    }

    internal static class Frames
    {
        public static ushort Crc(byte[] a, int start, int count) => BaseProtocolMessage.GetCRC(a, start, count);

        public static byte Sum(byte[] a, int start, int count)
        {
            int sum = 0;
            for (int i = start; i < start + count; i++) sum += a[i];
            return (byte)sum;
        }

        /// <summary>Appends the check of bytes 4..end: CRC-16 big-endian or SUM8.</summary>
        public static byte[] Seal(List<byte> f, bool crc)
        {
            byte[] a = f.ToArray();
            if (crc)
            {
                ushort c = Crc(a, 4, a.Length - 4);
                f.Add((byte)(c >> 8));
                f.Add((byte)c);
            }
            else f.Add(Sum(a, 4, a.Length - 4));
            return f.ToArray();
        }

        /// <summary>An AC-215 / HLX frame: FF FF FF 55 destSys destId srcSys srcId ver len cmd data check.</summary>
        public static byte[] Build(byte destSys, byte destId, byte srcSys, byte srcId, byte ver, byte cmd, byte[] data, bool crc)
        {
            var f = new List<byte> { 0xFF, 0xFF, 0xFF, 0x55, destSys, destId, srcSys, srcId, ver, (byte)(data.Length + 1), cmd };
            f.AddRange(data);
            return Seal(f, crc);
        }

        public static int IndexOf(List<byte> buf, byte[] sub)
        {
            for (int i = 0; i + sub.Length <= buf.Count; i++)
            {
                if (sub.Select((b, j) => buf[i + j] == b).All(x => x)) return i;
            }
            return -1;
        }

        public static byte[] Take(List<byte> buf, int n)
        {
            byte[] a = buf.GetRange(0, n).ToArray();
            buf.RemoveRange(0, n);
            return a;
        }

        public static byte[] Slice(byte[] a, int start, int count) => a.Skip(start).Take(Math.Max(0, count)).ToArray();

        public static int Be16(byte[] a, int i) => a.Length > i + 1 ? a[i] << 8 | a[i + 1] : 0;

        public static void PutBe(byte[] a, int i, int value, int bytes)
        {
            for (int k = bytes - 1; k >= 0; k--, value >>= 8) a[i + k] = (byte)value;
        }

        public static void PutAscii(byte[] a, int i, string s) => System.Text.Encoding.ASCII.GetBytes(s).CopyTo(a, i);

        public static string Hex(byte[] a, int start = 0, int count = -1) =>
            string.Join(" ", a.Skip(start).Take(count < 0 ? a.Length : count).Select(b => b.ToString("X2")));
    }

    /// <summary>One line per request and answer on stdout, so that a test can see what reached the panel.</summary>
    internal static class Log
    {
        private static readonly TextWriter Out = TextWriter.Synchronized(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });

        public static void Line(string text) => Out.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + text);
    }
}
