/*
 * Signature for checking a checksum over a byte range of a frame.
 */
using System;

namespace Brarenix.Musketeer.Server
{
    public delegate Boolean VerifyChecksumDelegate(byte[] pdu, int startByte, int endByte);
}
