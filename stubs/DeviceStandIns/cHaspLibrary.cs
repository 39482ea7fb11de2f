// Stand-in for the HASP (Sentinel) dongle library that the server reads its licence limits from.
// No dongle can be had here: no dongle is found unless a test inserts one (Insert), so the server's own defaults apply
// (HaspObject: 64 panels, no cameras). A dongle a test inserted holds the limits the test gave, in the memory layout
// HaspObject.ReadHASP reads; Remove takes it out again. It makes no key.
namespace Brarenix.Musketeer.Server.HaspLibrary
{
    public class cHaspLibrary
    {
        private static readonly object objLock = new object();
        private static byte[] arrDongle;

        /// <summary>A test inserts a dongle for <paramref name="panels"/> AC panels, with HikVision recorders and channels when they are not 0.</summary>
        public static void Insert(int panels, byte hikvisionDVRs, byte hikvisionChannels)
        {
            var mem = new byte[14];
            for (int i = 0; i < 4; i++) mem[i] = (byte)"AxNG"[i];
            mem[7] = 1; // order number 1
            mem[8] = (byte)(panels >> 8);
            mem[9] = (byte)panels;
            mem[10] = (byte)(hikvisionDVRs > 0 || hikvisionChannels > 0 ? 4 : 0);
            mem[11] = hikvisionDVRs;
            mem[12] = hikvisionChannels;
            lock (objLock) arrDongle = mem;
        }

        /// <summary>A test takes the dongle out.</summary>
        public static void Remove()
        {
            lock (objLock) arrDongle = null;
        }

        /// <summary>Logs in to the dongle: there is none unless a test inserted one.</summary>
        public bool HaspLoginChecking()
        {
            lock (objLock) return arrDongle != null;
        }

        /// <summary>Reads the dongle's memory: nothing to read without a dongle.</summary>
        public bool ReadFromHaspMemory(ref byte[] data)
        {
            lock (objLock)
            {
                if (arrDongle == null) return false;
                if (data == null || data.Length < arrDongle.Length) data = new byte[arrDongle.Length];
                System.Array.Copy(arrDongle, data, arrDongle.Length);
                return true;
            }
        }
    }
}
