/*
 * Part of the SQL Server stand-in: reads the typed values that SqlClient sends (RPC parameters)
 * and writes the tokens of a TDS reply (COLMETADATA, ROW, RETURNVALUE, ENVCHANGE, ERROR, DONE).
 * Strings go out as nvarchar(max), the other values as the nullable fixed-size TDS types.
 */
using System;
using System.Globalization;
using System.IO;
using System.Numerics;
using System.Text;

namespace SqlServerStub
{
    /// <summary>
    /// One value read from the client with the TDS type byte that carried it.
    /// </summary>
    public class TdsValue
    {
        public byte Type;
        public object Value;
    }

    /// <summary>
    /// Reads little-endian fields from one whole client message.
    /// </summary>
    public class TdsReader
    {
        private readonly byte[] data;
        public int Position;

        public TdsReader(byte[] data)
        {
            this.data = data;
        }

        public bool AtEnd
        {
            get { return Position >= data.Length; }
        }

        public int Remaining
        {
            get { return data.Length - Position; }
        }

        public byte Peek()
        {
            return data[Position];
        }

        public byte Byte()
        {
            return data[Position++];
        }

        public ushort UInt16()
        {
            ushort value = BitConverter.ToUInt16(data, Position);
            Position += 2;
            return value;
        }

        public int Int32()
        {
            int value = BitConverter.ToInt32(data, Position);
            Position += 4;
            return value;
        }

        public byte[] Bytes(int count)
        {
            byte[] value = new byte[count];
            Array.Copy(data, Position, value, 0, count);
            Position += count;
            return value;
        }

        public string Unicode(int chars)
        {
            return Encoding.Unicode.GetString(Bytes(chars * 2));
        }

        public void SkipAllHeaders()
        {
            Position += BitConverter.ToInt32(data, Position);
        }

        /// <summary>
        /// Reads a TYPE_INFO and the value that follows it, as an RPC parameter carries them.
        /// </summary>
        public TdsValue TypedValue()
        {
            TdsValue result = new TdsValue();
            byte type = Byte();
            result.Type = type;
            switch (type)
            {
                case 0x26:
                case 0x68:
                case 0x6D:
                case 0x6E:
                case 0x6F:
                case 0x24:
                    Byte();
                    result.Value = FixedValue(type, Bytes(Byte()));
                    break;
                case 0x6A:
                case 0x6C:
                    {
                        Byte();
                        Byte();
                        int scale = Byte();
                        int length = Byte();
                        result.Value = length == 0 ? null : (object)DecimalValue(Bytes(length), scale);
                        break;
                    }
                case 0xA7:
                case 0xAF:
                case 0xE7:
                case 0xEF:
                case 0xA5:
                case 0xAD:
                    {
                        ushort maxLength = UInt16();
                        if (type != 0xA5 && type != 0xAD)
                        {
                            Bytes(5);
                        }
                        byte[] raw = maxLength == 0xFFFF ? Plp() : ShortLengthBytes();
                        result.Value = raw == null ? null : Decode(type, raw);
                        break;
                    }
                case 0x23:
                case 0x63:
                case 0x22:
                    {
                        Int32();
                        if (type != 0x22)
                        {
                            Bytes(5);
                        }
                        int length = Int32();
                        result.Value = length < 0 ? null : Decode(type, Bytes(length));
                        break;
                    }
                default:
                    // Only the TYPE_INFO bytes listed above are read; any other type, such as
                    // date, time, datetime2 or xml, throws here, whereas SQL Server accepts
                    // parameters of those types.
                    throw new NotSupportedException("TDS type 0x" + type.ToString("X2") + " is not supported by the stand-in");
            }
            return result;
        }

        private byte[] ShortLengthBytes()
        {
            ushort length = UInt16();
            return length == 0xFFFF ? null : Bytes(length);
        }

        private byte[] Plp()
        {
            ulong total = BitConverter.ToUInt64(Bytes(8), 0);
            if (total == ulong.MaxValue)
            {
                return null;
            }
            MemoryStream buffer = new MemoryStream();
            int chunk;
            while ((chunk = Int32()) != 0)
            {
                buffer.Write(Bytes(chunk), 0, chunk);
            }
            return buffer.ToArray();
        }

        private static object Decode(byte type, byte[] raw)
        {
            switch (type)
            {
                case 0xE7:
                case 0xEF:
                case 0x63:
                    return Encoding.Unicode.GetString(raw);
                case 0xA5:
                case 0xAD:
                case 0x22:
                    return raw;
                default:
                    // varchar and char parameters are always decoded as code page 1252, and the
                    // five collation bytes skipped above are ignored, whereas SQL Server decodes
                    // such values by the collation they carry.
                    return Encoding.GetEncoding(1252).GetString(raw);
            }
        }

        private static object FixedValue(byte type, byte[] raw)
        {
            if (raw.Length == 0)
            {
                return null;
            }
            switch (type)
            {
                case 0x26:
                    switch (raw.Length)
                    {
                        case 1: return (int)raw[0];
                        case 2: return (int)BitConverter.ToInt16(raw, 0);
                        case 4: return BitConverter.ToInt32(raw, 0);
                        default: return BitConverter.ToInt64(raw, 0);
                    }
                case 0x68:
                    return raw[0] != 0;
                case 0x6D:
                    return raw.Length == 4 ? BitConverter.ToSingle(raw, 0) : BitConverter.ToDouble(raw, 0);
                case 0x6E:
                    if (raw.Length == 4)
                    {
                        return BitConverter.ToInt32(raw, 0) / 10000m;
                    }
                    return (((long)BitConverter.ToInt32(raw, 0) << 32) | BitConverter.ToUInt32(raw, 4)) / 10000m;
                case 0x6F:
                    if (raw.Length == 4)
                    {
                        return new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(raw, 0)).AddMinutes(BitConverter.ToUInt16(raw, 2));
                    }
                    return DateTimeValue(raw);
                default:
                    return new Guid(raw);
            }
        }

        private static DateTime DateTimeValue(byte[] raw)
        {
            return new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(raw, 0))
                .AddMilliseconds(Math.Round(BitConverter.ToUInt32(raw, 4) * 10 / 3.0));
        }

        private static decimal DecimalValue(byte[] raw, int scale)
        {
            byte[] magnitude = new byte[raw.Length - 1];
            Array.Copy(raw, 1, magnitude, 0, magnitude.Length);
            string digits = new BigInteger(magnitude, true).ToString().PadLeft(scale + 1, '0');
            if (scale > 0)
            {
                digits = digits.Insert(digits.Length - scale, ".");
            }
            decimal value = decimal.Parse(digits, CultureInfo.InvariantCulture);
            return raw[0] == 1 ? value : -value;
        }
    }

    /// <summary>
    /// The TDS type a result column is sent as, chosen from the CLR type Npgsql reads.
    /// </summary>
    public enum ColumnKind
    {
        Int,
        BigInt,
        SmallInt,
        Bit,
        Float,
        Real,
        DateTime,
        Decimal,
        Binary,
        String
    }

    /// <summary>
    /// Builds the tokens of one reply; Session cuts the bytes into packets.
    /// </summary>
    public class TdsWriter
    {
        /// <summary>
        /// Every string column and value is sent with this one fixed collation, whereas SQL Server
        /// sends each column's own collation.
        /// </summary>
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private static readonly DateTime SqlEpoch = new DateTime(1900, 1, 1);

        private readonly MemoryStream buffer = new MemoryStream();

        public byte[] ToArray()
        {
            return buffer.ToArray();
        }

        public void Byte(int value)
        {
            buffer.WriteByte((byte)value);
        }

        public void Raw(byte[] value)
        {
            buffer.Write(value, 0, value.Length);
        }

        public void UInt16(int value)
        {
            Raw(BitConverter.GetBytes((ushort)value));
        }

        public void Int32(int value)
        {
            Raw(BitConverter.GetBytes(value));
        }

        public void Int64(long value)
        {
            Raw(BitConverter.GetBytes(value));
        }

        public void BVarchar(string value)
        {
            Byte(value.Length);
            Raw(Encoding.Unicode.GetBytes(value));
        }

        public void UsVarchar(string value)
        {
            UInt16(value.Length);
            Raw(Encoding.Unicode.GetBytes(value));
        }

        /// <summary>
        /// Writes a token whose body starts with its own 16-bit length.
        /// </summary>
        public void Token(int token, Action<TdsWriter> body)
        {
            TdsWriter inner = new TdsWriter();
            body(inner);
            byte[] bytes = inner.ToArray();
            Byte(token);
            UInt16(bytes.Length);
            Raw(bytes);
        }

        public void EnvChange(int type, byte[] newValue, byte[] oldValue)
        {
            Token(0xE3, w =>
            {
                w.Byte(type);
                w.Byte(newValue.Length);
                w.Raw(newValue);
                w.Byte(oldValue.Length);
                w.Raw(oldValue);
            });
        }

        public void EnvChange(int type, string newValue, string oldValue)
        {
            Token(0xE3, w =>
            {
                w.Byte(type);
                w.BVarchar(newValue);
                w.BVarchar(oldValue);
            });
        }

        public void Message(int token, int number, int severity, string text)
        {
            Token(token, w =>
            {
                w.Int32(number);
                w.Byte(1);
                w.Byte(severity);
                w.UsVarchar(text);
                // The server name is fixed, the procedure name is empty and the line number is
                // always 1, whereas SQL Server reports its own name and the procedure and line
                // that raised the message.
                w.BVarchar("stand-in");
                w.BVarchar("");
                w.Int32(1);
            });
        }

        public void Done(int token, int status, int command, long rows)
        {
            Byte(token);
            UInt16(status);
            UInt16(command);
            Int64(rows);
        }

        public void ColumnMetadata(string[] names, ColumnKind[] kinds, int[] scales)
        {
            Byte(0x81);
            UInt16(names.Length);
            for (int i = 0; i < names.Length; i++)
            {
                Int32(0);
                // Every column goes out with user type 0 and only the nullable flag set, whereas
                // SQL Server sends each column's real flags.
                UInt16(0x0001);
                TypeInfo(kinds[i], scales[i]);
                BVarchar(names[i]);
            }
        }

        public void Row(ColumnKind[] kinds, int[] scales, object[] values)
        {
            Byte(0xD1);
            for (int i = 0; i < values.Length; i++)
            {
                Value(kinds[i], scales[i], values[i]);
            }
        }

        public void ReturnValue(int ordinal, string name, object value)
        {
            ColumnKind kind = KindOf(value == null ? typeof(string) : value.GetType());
            int scale = ScaleOf(value);
            Byte(0xAC);
            UInt16(ordinal);
            BVarchar(name);
            Byte(0x01);
            Int32(0);
            UInt16(0x0001);
            TypeInfo(kind, scale);
            Value(kind, scale, value);
        }

        public static ColumnKind KindOf(Type type)
        {
            if (type == typeof(int)) return ColumnKind.Int;
            if (type == typeof(long)) return ColumnKind.BigInt;
            if (type == typeof(short) || type == typeof(byte)) return ColumnKind.SmallInt;
            if (type == typeof(bool)) return ColumnKind.Bit;
            if (type == typeof(double)) return ColumnKind.Float;
            if (type == typeof(float)) return ColumnKind.Real;
            if (type == typeof(DateTime)) return ColumnKind.DateTime;
            if (type == typeof(decimal)) return ColumnKind.Decimal;
            if (type == typeof(byte[])) return ColumnKind.Binary;
            return ColumnKind.String;
        }

        public static int ScaleOf(object value)
        {
            return value is decimal ? (decimal.GetBits((decimal)value)[3] >> 16) & 0xFF : 0;
        }

        private void TypeInfo(ColumnKind kind, int scale)
        {
            switch (kind)
            {
                case ColumnKind.Int: Byte(0x26); Byte(4); break;
                case ColumnKind.BigInt: Byte(0x26); Byte(8); break;
                case ColumnKind.SmallInt: Byte(0x26); Byte(2); break;
                case ColumnKind.Bit: Byte(0x68); Byte(1); break;
                case ColumnKind.Float: Byte(0x6D); Byte(8); break;
                case ColumnKind.Real: Byte(0x6D); Byte(4); break;
                // Date and time values always go out as the 8-byte datetime type. A date or
                // datetime2 column therefore arrives as datetime, rounded to 1/300 second, not as
                // its own SQL Server type.
                case ColumnKind.DateTime: Byte(0x6F); Byte(8); break;
                // Decimals are always declared with precision 38 and the scale passed in, whereas
                // SQL Server sends the precision the column was declared with.
                case ColumnKind.Decimal: Byte(0x6A); Byte(17); Byte(38); Byte(scale); break;
                case ColumnKind.Binary: Byte(0xA5); UInt16(0xFFFF); break;
                default: Byte(0xE7); UInt16(0xFFFF); Raw(Collation); break;
            }
        }

        private void Value(ColumnKind kind, int scale, object value)
        {
            if (value == null || value is DBNull)
            {
                if (kind == ColumnKind.Binary || kind == ColumnKind.String)
                {
                    Int64(-1);
                }
                else
                {
                    Byte(0);
                }
                return;
            }
            switch (kind)
            {
                case ColumnKind.Int: Byte(4); Int32(Convert.ToInt32(value)); break;
                case ColumnKind.BigInt: Byte(8); Int64(Convert.ToInt64(value)); break;
                case ColumnKind.SmallInt: Byte(2); UInt16(Convert.ToInt16(value)); break;
                case ColumnKind.Bit: Byte(1); Byte((bool)value ? 1 : 0); break;
                case ColumnKind.Float: Byte(8); Raw(BitConverter.GetBytes(Convert.ToDouble(value))); break;
                case ColumnKind.Real: Byte(4); Raw(BitConverter.GetBytes(Convert.ToSingle(value))); break;
                case ColumnKind.DateTime:
                    {
                        DateTime time = (DateTime)value;
                        Byte(8);
                        Int32((time.Date - SqlEpoch).Days);
                        Raw(BitConverter.GetBytes((uint)Math.Round(time.TimeOfDay.TotalMilliseconds * 0.3)));
                        break;
                    }
                case ColumnKind.Decimal:
                    {
                        decimal number = (decimal)value;
                        BigInteger scaled = BigInteger.Parse(Math.Abs(number).ToString("F" + scale, CultureInfo.InvariantCulture).Replace(".", ""));
                        byte[] magnitude = new byte[16];
                        byte[] bytes = scaled.ToByteArray(true);
                        Array.Copy(bytes, magnitude, bytes.Length);
                        Byte(17);
                        Byte(number < 0 ? 0 : 1);
                        Raw(magnitude);
                        break;
                    }
                default:
                    {
                        byte[] bytes = kind == ColumnKind.Binary ? (byte[])value : Encoding.Unicode.GetBytes(Text(value));
                        Int64(bytes.Length);
                        if (bytes.Length > 0)
                        {
                            Int32(bytes.Length);
                            Raw(bytes);
                        }
                        Int32(0);
                        break;
                    }
            }
        }

        private static string Text(object value)
        {
            IFormattable formattable = value as IFormattable;
            return formattable != null ? formattable.ToString(null, CultureInfo.InvariantCulture) : value.ToString();
        }
    }
}
