/*
 * Stand-in for the CoreOSC library's message types (NuGet does not serve it): an OSC address, a
 * message with its arguments, the OSC true and false values, and the OSC 1.0 binary form of a
 * message. Arguments encode as int 'i', float 'f', string 's', blob 'b' (byte[]), long 'h',
 * double 'd', true 'T' and false 'F'; strings and blobs are padded to four bytes, numbers are
 * big-endian.
 */
using System.Buffers.Binary;
using System.Text;

namespace CoreOSC
{
    public class Address
    {
        public Address(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }

    public class OscTrue
    {
        public static readonly OscTrue True = new OscTrue();

        private OscTrue() { }
    }

    public class OscFalse
    {
        public static readonly OscFalse False = new OscFalse();

        private OscFalse() { }
    }

    public class OscMessage
    {
        public OscMessage(Address address, IEnumerable<object> arguments)
        {
            Address = address;
            Arguments = arguments.ToList();
        }

        public Address Address { get; }

        public IEnumerable<object> Arguments { get; }

        public byte[] ToBytes()
        {
            var tags = new StringBuilder(",");
            var data = new List<byte>();
            foreach (object arg in Arguments)
            {
                switch (arg)
                {
                    case int i: tags.Append('i'); data.AddRange(BigEndian(i)); break;
                    case float f: tags.Append('f'); data.AddRange(BigEndian(BitConverter.SingleToInt32Bits(f))); break;
                    case string s: tags.Append('s'); data.AddRange(PaddedString(s)); break;
                    case byte[] b: tags.Append('b'); data.AddRange(BigEndian(b.Length)); data.AddRange(b); data.AddRange(new byte[Pad(b.Length)]); break;
                    case long l: tags.Append('h'); data.AddRange(BigEndian(l)); break;
                    case double d: tags.Append('d'); data.AddRange(BigEndian(BitConverter.DoubleToInt64Bits(d))); break;
                    case OscTrue: tags.Append('T'); break;
                    case OscFalse: tags.Append('F'); break;
                    default: throw new ArgumentException("Unsupported OSC argument type: " + (arg?.GetType().Name ?? "null"));
                }
            }
            return PaddedString(Address.Value).Concat(PaddedString(tags.ToString())).Concat(data).ToArray();
        }

        public static OscMessage Parse(byte[] bytes)
        {
            int pos = 0;
            string address = ReadString(bytes, ref pos);
            var args = new List<object>();
            if (pos < bytes.Length)
            {
                string tags = ReadString(bytes, ref pos);
                if (!tags.StartsWith(','))
                {
                    throw new FormatException("OSC type tag string missing");
                }
                foreach (char tag in tags.Substring(1))
                {
                    switch (tag)
                    {
                        case 'i': args.Add(BinaryPrimitives.ReadInt32BigEndian(bytes.AsSpan(pos))); pos += 4; break;
                        case 'f': args.Add(BitConverter.Int32BitsToSingle(BinaryPrimitives.ReadInt32BigEndian(bytes.AsSpan(pos)))); pos += 4; break;
                        case 's': args.Add(ReadString(bytes, ref pos)); break;
                        case 'b':
                            int length = BinaryPrimitives.ReadInt32BigEndian(bytes.AsSpan(pos));
                            args.Add(bytes.AsSpan(pos + 4, length).ToArray());
                            pos += 4 + length + Pad(length);
                            break;
                        case 'h': args.Add(BinaryPrimitives.ReadInt64BigEndian(bytes.AsSpan(pos))); pos += 8; break;
                        case 'd': args.Add(BitConverter.Int64BitsToDouble(BinaryPrimitives.ReadInt64BigEndian(bytes.AsSpan(pos)))); pos += 8; break;
                        case 'T': args.Add(OscTrue.True); break;
                        case 'F': args.Add(OscFalse.False); break;
                        default: throw new FormatException("Unsupported OSC type tag: " + tag);
                    }
                }
            }
            return new OscMessage(new Address(address), args);
        }

        private static int Pad(int length) => (4 - length % 4) % 4;

        private static byte[] BigEndian(int value)
        {
            byte[] b = new byte[4];
            BinaryPrimitives.WriteInt32BigEndian(b, value);
            return b;
        }

        private static byte[] BigEndian(long value)
        {
            byte[] b = new byte[8];
            BinaryPrimitives.WriteInt64BigEndian(b, value);
            return b;
        }

        // A string ends with at least one zero byte and is padded to a multiple of four.
        private static byte[] PaddedString(string s)
        {
            byte[] text = Encoding.UTF8.GetBytes(s);
            byte[] b = new byte[text.Length + 1 + Pad(text.Length + 1)];
            text.CopyTo(b, 0);
            return b;
        }

        private static string ReadString(byte[] bytes, ref int pos)
        {
            int end = Array.IndexOf(bytes, (byte)0, pos);
            if (end < 0)
            {
                throw new FormatException("Unterminated OSC string");
            }
            string s = Encoding.UTF8.GetString(bytes, pos, end - pos);
            pos = end + 1 + Pad(end - pos + 1);
            return s;
        }
    }
}
