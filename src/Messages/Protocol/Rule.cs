using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    /// <summary>
    /// One field of a Wiegand reader format. The format's rules (ReaderFormatInfo.Formats) spell the card's bits from the
    /// most significant one, one character a bit: 'F' facility (site code), 'C' card code, 'B' card code in BCD,
    /// anything else (parity 'P', 'E', 'O', fixed '0'/'1') is no field. A field is the bits of its characters.
    /// </summary>
    internal sealed class Rule
    {
        internal const string DATA_CHARS = "CB";
        internal const string FACILITY_CHARS = "F";

        /// <summary>Number of bits of the field.</summary>
        internal int Length { get; private set; }

        /// <summary>Position of the field's lowest bit, counted from the least significant bit of the card.</summary>
        internal int Shift { get; private set; }

        /// <summary>Mask of the field's value before it is shifted.</summary>
        internal ulong Mask { get; private set; }

        /// <summary>Character of the field's first bit ('B' for BCD), or 0 when the format has no such field.</summary>
        internal char CharType { get; private set; }

        internal Rule(ReaderFormatInfo format, string chars)
        {
            string bits = format == null || format.Formats == null
                ? ""
                : string.Concat(format.Formats.Select(f => f.tDesc ?? ""));
            int first = bits.IndexOfAny(chars.ToCharArray());
            if (first < 0)
            {
                return;
            }
            int last = bits.LastIndexOfAny(chars.ToCharArray());
            Length = bits.Count(c => chars.IndexOf(c) >= 0);
            Shift = bits.Length - 1 - last;
            Mask = Length >= 64 ? ulong.MaxValue : (1UL << Length) - 1;
            CharType = bits[first];
        }
    }
}
