// Stand-in for the HASP (Sentinel) dongle library that the server reads its licence limits from.
// No dongle can be had here: no dongle is ever found, so the server's own defaults apply (HaspObject: 64 panels,
// no cameras). It makes no key and reads no memory.
namespace Brarenix.Musketeer.Server.HaspLibrary
{
    public class cHaspLibrary
    {
        /// <summary>Logs in to the dongle: there is none.</summary>
        public bool HaspLoginChecking()
        {
            return false;
        }

        /// <summary>Reads the dongle's memory: there is none to read.</summary>
        public bool ReadFromHaspMemory(ref byte[] data)
        {
            return false;
        }
    }
}
