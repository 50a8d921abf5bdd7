/*
 * Stand-in for Melanchall.DryWetMidi.Common: the 7-bit and 4-bit numbers that MIDI data bytes and
 * channels are made of. Converting a byte that does not fit throws; both convert back to byte freely.
 */
using System;

namespace Melanchall.DryWetMidi.Common
{
    public readonly struct SevenBitNumber : IEquatable<SevenBitNumber>
    {
        private readonly byte value;

        public SevenBitNumber(byte value)
        {
            if (value > 127)
            {
                throw new ArgumentOutOfRangeException(nameof(value), value, "Value is out of range for a seven-bit number (0-127).");
            }
            this.value = value;
        }

        public static explicit operator SevenBitNumber(byte value) => new SevenBitNumber(value);
        public static implicit operator byte(SevenBitNumber number) => number.value;

        public bool Equals(SevenBitNumber other) => value == other.value;
        public override bool Equals(object obj) => obj is SevenBitNumber other && Equals(other);
        public override int GetHashCode() => value;
        public override string ToString() => value.ToString();
    }

    public readonly struct FourBitNumber : IEquatable<FourBitNumber>
    {
        private readonly byte value;

        public FourBitNumber(byte value)
        {
            if (value > 15)
            {
                throw new ArgumentOutOfRangeException(nameof(value), value, "Value is out of range for a four-bit number (0-15).");
            }
            this.value = value;
        }

        public static explicit operator FourBitNumber(byte value) => new FourBitNumber(value);
        public static implicit operator byte(FourBitNumber number) => number.value;

        public bool Equals(FourBitNumber other) => value == other.value;
        public override bool Equals(object obj) => obj is FourBitNumber other && Equals(other);
        public override int GetHashCode() => value;
        public override string ToString() => value.ToString();
    }
}
