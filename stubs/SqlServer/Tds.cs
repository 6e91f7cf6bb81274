// SQL Server stand-in: the TDS 7.4 encoding of tokens, types and values (MS-TDS), as far as the
// project's SqlClient calls need it. Not SQL Server; see TdsServer.cs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>Reads a TDS message body.</summary>
    public class TdsReader
    {
        readonly byte[] _data;
        public int Position;

        public TdsReader(byte[] data) { _data = data; }

        public bool AtEnd { get { return Position >= _data.Length; } }
        public int Remaining { get { return _data.Length - Position; } }
        public byte Byte() { return _data[Position++]; }
        public ushort UShort() { var v = BitConverter.ToUInt16(_data, Position); Position += 2; return v; }
        public int Int() { var v = BitConverter.ToInt32(_data, Position); Position += 4; return v; }
        public uint UInt() { var v = BitConverter.ToUInt32(_data, Position); Position += 4; return v; }
        public long Long() { var v = BitConverter.ToInt64(_data, Position); Position += 8; return v; }
        public ulong ULong() { var v = BitConverter.ToUInt64(_data, Position); Position += 8; return v; }
        public byte[] Bytes(int n) { var b = new byte[n]; Buffer.BlockCopy(_data, Position, b, 0, n); Position += n; return b; }
        public string Unicode(int chars) { var s = Encoding.Unicode.GetString(_data, Position, chars * 2); Position += chars * 2; return s; }
        public string BVarChar() { return Unicode(Byte()); }
        public string UsVarChar() { return Unicode(UShort()); }

        /// <summary>
        /// Skips ALL_HEADERS. Its transaction descriptor is not needed: a session's commands run on
        /// its one SQLite connection, inside its open transaction if it has one.
        /// </summary>
        public void SkipAllHeaders()
        {
            int start = Position;
            Position = start + Int();
        }

        public byte[] Plp()
        {
            ulong total = ULong();
            if (total == ulong.MaxValue) return null;
            var buffer = new MemoryStream();
            for (uint chunk = UInt(); chunk != 0; chunk = UInt())
                buffer.Write(Bytes((int)chunk), 0, (int)chunk);
            return buffer.ToArray();
        }
    }

    /// <summary>Builds a TDS token stream.</summary>
    public class TdsWriter
    {
        public readonly MemoryStream Stream = new MemoryStream();

        public void Byte(int v) { Stream.WriteByte((byte)v); }
        public void Bytes(byte[] b) { Stream.Write(b, 0, b.Length); }
        public void UShort(int v) { Bytes(BitConverter.GetBytes((ushort)v)); }
        public void Int(int v) { Bytes(BitConverter.GetBytes(v)); }
        public void UInt(uint v) { Bytes(BitConverter.GetBytes(v)); }
        public void Long(long v) { Bytes(BitConverter.GetBytes(v)); }
        public void Unicode(string s) { Bytes(Encoding.Unicode.GetBytes(s)); }
        public void BVarChar(string s) { Byte(s.Length); Unicode(s); }
        public void UsVarChar(string s) { UShort(s.Length); Unicode(s); }

        public void Plp(byte[] data)
        {
            if (data == null) { Long(-1); return; }
            Long(data.Length);
            if (data.Length > 0) { Int(data.Length); Bytes(data); }
            Int(0);
        }

        public void Done(int token, int status, int curCmd, long count)
        {
            Byte(token); UShort(status); UShort(curCmd); Long(count);
        }

        public void Error(int number, string message, string server, string procedure)
        {
            var body = new TdsWriter();
            // Every error is sent with severity class 16, state 1 and line number 1, whatever
            // failed. SQL Server sends the error's own severity, state and line within the batch.
            body.Int(number); body.Byte(1); body.Byte(16);
            body.UsVarChar(message); body.BVarChar(server); body.BVarChar(procedure ?? ""); body.Int(1);
            Byte(0xAA); UShort((int)body.Stream.Length); Bytes(body.Stream.ToArray());
        }

        public void EnvChange(int type, byte[] newValue, byte[] oldValue)
        {
            Byte(0xE3); UShort(1 + newValue.Length + oldValue.Length); Byte(type); Bytes(newValue); Bytes(oldValue);
        }

        public static byte[] BVarCharBytes(string s)
        {
            var w = new TdsWriter(); w.BVarChar(s); return w.Stream.ToArray();
        }

        public static byte[] BVarByte(byte[] b)
        {
            var w = new TdsWriter(); w.Byte(b.Length); w.Bytes(b); return w.Stream.ToArray();
        }

        public void ColMetadata(IList<Column> columns)
        {
            Byte(0x81); UShort(columns.Count);
            foreach (var c in columns)
            {
                // Each column goes out with user type 0 and the nullable flag set, even when it
                // was declared NOT NULL. SQL Server clears that flag for such columns.
                Int(0); UShort(0x0001 | 0x0008);
                c.Type.Write(this);
                BVarChar(c.Name);
            }
        }

        public void Row(IList<Column> columns, object[] values)
        {
            Byte(0xD1);
            for (int i = 0; i < columns.Count; i++) columns[i].Type.WriteValue(this, values[i]);
        }
    }

    public class Column
    {
        public string Name;
        public TdsType Type;
        public Column(string name, TdsType type) { Name = name; Type = type; }
    }

    /// <summary>A TYPE_INFO and the value encoding that goes with it.</summary>
    public class TdsType
    {
        // SQL_Latin1_General_CP1_CI_AS
        public static readonly byte[] DefaultCollation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        static readonly DateTime Epoch1900 = new DateTime(1900, 1, 1);
        static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

        public byte Code;
        public int Length;          // the TYPE_INFO length: bytes of a fixed or N type, max length of a variable one
        public byte Precision, Scale;
        public byte[] Collation;

        public TdsType(byte code, int length = 0, byte precision = 0, byte scale = 0)
        {
            Code = code; Length = length; Precision = precision; Scale = scale;
            if (IsCharacter) Collation = DefaultCollation;
        }

        bool IsCharacter { get { return Code == 0xA7 || Code == 0xAF || Code == 0xE7 || Code == 0xEF || Code == 0x23 || Code == 0x63; } }
        bool IsUnicode { get { return Code == 0xE7 || Code == 0xEF || Code == 0x63; } }
        bool IsPlp { get { return (Code == 0xA5 || Code == 0xA7 || Code == 0xE7) && Length == 0xFFFF || Code == 0xF1; } }

        public static TdsType NVarCharMax() { return new TdsType(0xE7, 0xFFFF); }

        /// <summary>The type that a SQLite column's declared type stands for.</summary>
        public static TdsType FromDeclared(string declared)
        {
            string d = (declared ?? "").Trim().ToLowerInvariant();
            string name = d.Split('(')[0].Trim();
            switch (name)
            {
                case "int": case "integer": return new TdsType(0x26, 4);
                case "bigint": return new TdsType(0x26, 8);
                case "smallint": return new TdsType(0x26, 2);
                case "tinyint": return new TdsType(0x26, 1);
                case "bit": return new TdsType(0x68, 1);
                case "real": return new TdsType(0x6D, 4);
                case "float": case "double": return new TdsType(0x6D, 8);
                case "money": return new TdsType(0x6E, 8);
                case "smallmoney": return new TdsType(0x6E, 4);
                case "decimal": case "numeric":
                    byte p = 18, s = 0;
                    if (d.Contains("("))
                    {
                        var parts = d.Substring(d.IndexOf('(') + 1).TrimEnd(')').Split(',');
                        p = byte.Parse(parts[0].Trim());
                        if (parts.Length > 1) s = byte.Parse(parts[1].Trim());
                    }
                    return new TdsType(0x6A, 17, p, s);
                case "datetime": case "smalldatetime": return new TdsType(0x6F, 8);
                case "datetime2": return new TdsType(0x2A, 0, 0, 7);
                case "date": return new TdsType(0x28);
                case "time": return new TdsType(0x29, 0, 0, 7);
                case "datetimeoffset": return new TdsType(0x2B, 0, 0, 7);
                case "uniqueidentifier": return new TdsType(0x24, 16);
                case "varbinary": case "binary": case "image": case "blob": return new TdsType(0xA5, 0xFFFF);
                default: return name.Length == 0 ? null : NVarCharMax();
            }
        }

        /// <summary>The type of an expression column, from the values it holds.</summary>
        public static TdsType FromValues(IEnumerable<object> values)
        {
            bool anyLong = false;
            foreach (var v in values)
            {
                if (v is string) return NVarCharMax();
                if (v is double || v is float) return new TdsType(0x6D, 8);
                if (v is byte[]) return new TdsType(0xA5, 0xFFFF);
                if (v is long && ((long)v > int.MaxValue || (long)v < int.MinValue)) anyLong = true;
            }
            return new TdsType(0x26, anyLong ? 8 : 4);
        }

        public static TdsType Read(TdsReader r)
        {
            byte code = r.Byte();
            var t = new TdsType(code);
            switch (code)
            {
                case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x24: t.Length = r.Byte(); break;
                case 0x6A: case 0x6C: t.Length = r.Byte(); t.Precision = r.Byte(); t.Scale = r.Byte(); break;
                case 0x29: case 0x2A: case 0x2B: t.Scale = r.Byte(); break;
                case 0x28: break;
                case 0xA5: case 0xAD: t.Length = r.UShort(); break;
                case 0xA7: case 0xAF: case 0xE7: case 0xEF: t.Length = r.UShort(); t.Collation = r.Bytes(5); break;
                case 0x23: case 0x63: t.Length = r.Int(); t.Collation = r.Bytes(5); break;
                case 0x22: t.Length = r.Int(); break;
                // An xml parameter's schema collection names are read and then discarded.
                case 0xF1: if (r.Byte() != 0) { r.BVarChar(); r.BVarChar(); r.UsVarChar(); } break;
                case 0x30: t.Length = 1; break;
                case 0x32: t.Length = 1; break;
                case 0x34: t.Length = 2; break;
                case 0x38: t.Length = 4; break;
                case 0x7F: t.Length = 8; break;
                case 0x3B: t.Length = 4; break;
                case 0x3E: t.Length = 8; break;
                case 0x3D: t.Length = 8; break;
                case 0x3A: t.Length = 4; break;
                case 0x3C: t.Length = 8; break;
                case 0x7A: t.Length = 4; break;
                // Any type outside this list is refused, such as sql_variant, a user-defined type
                // or a table-valued parameter. SQL Server accepts those as RPC parameters.
                default: throw new NotSupportedException("TDS type 0x" + code.ToString("X2") + " is not served by the stand-in");
            }
            return t;
        }

        public void Write(TdsWriter w)
        {
            w.Byte(Code);
            switch (Code)
            {
                case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x24: w.Byte(Length); break;
                case 0x6A: case 0x6C: w.Byte(Length); w.Byte(Precision); w.Byte(Scale); break;
                case 0x29: case 0x2A: case 0x2B: w.Byte(Scale); break;
                case 0xA5: case 0xAD: w.UShort(Length); break;
                case 0xA7: case 0xAF: case 0xE7: case 0xEF: w.UShort(Length); w.Bytes(Collation); break;
                // An xml column is described as having no schema. text, ntext and image columns
                // get only their type code, while SQL Server's TYPE_INFO also gives their length,
                // collation and table name. FromDeclared and FromValues never give those three
                // types.
                case 0xF1: w.Byte(0); break;
            }
        }

        bool IsFixed { get { return Code >= 0x30 && Code <= 0x3E || Code == 0x7F || Code == 0x7A; } }

        static int TimeLength(byte scale) { return scale <= 2 ? 3 : scale <= 4 ? 4 : 5; }

        static long ReadUnsigned(byte[] b, int offset, int count)
        {
            long v = 0;
            for (int i = count - 1; i >= 0; i--) v = (v << 8) | b[offset + i];
            return v;
        }

        static void WriteUnsigned(TdsWriter w, long v, int count)
        {
            for (int i = 0; i < count; i++) { w.Byte((int)(v & 0xFF)); v >>= 8; }
        }

        /// <summary>Reads one value of this type; null for SQL NULL.</summary>
        public object ReadValue(TdsReader r)
        {
            byte[] b;
            if (IsPlp) b = r.Plp();
            else if (Code == 0xA5 || Code == 0xAD || Code == 0xA7 || Code == 0xAF || Code == 0xE7 || Code == 0xEF)
            {
                int n = r.UShort();
                b = n == 0xFFFF ? null : r.Bytes(n);
            }
            else if (Code == 0x23 || Code == 0x63 || Code == 0x22)
            {
                int n = r.Int();
                b = n == -1 ? null : r.Bytes(n);
            }
            else if (IsFixed) b = r.Bytes(Length);
            else
            {
                int n = r.Byte();
                b = n == 0 ? null : r.Bytes(n);
            }
            if (b == null) return null;

            switch (Code)
            {
                case 0x26: case 0x30: case 0x34: case 0x38: case 0x7F:
                    return b.Length == 1 ? b[0] : b.Length == 2 ? BitConverter.ToInt16(b, 0) : b.Length == 4 ? BitConverter.ToInt32(b, 0) : (object)BitConverter.ToInt64(b, 0);
                case 0x68: case 0x32: return b[0] != 0;
                case 0x6D: case 0x3B: case 0x3E: return b.Length == 4 ? BitConverter.ToSingle(b, 0) : BitConverter.ToDouble(b, 0);
                case 0x6E: case 0x3C: case 0x7A:
                    long money = b.Length == 4 ? BitConverter.ToInt32(b, 0) : ((long)BitConverter.ToInt32(b, 0) << 32) | BitConverter.ToUInt32(b, 4);
                    return money / 10000m;
                case 0x6A: case 0x6C:
                    var bits = new int[4];
                    for (int i = 0; i < 3 && 1 + i * 4 < b.Length; i++) bits[i] = BitConverter.ToInt32(b, 1 + i * 4);
                    return new decimal(bits[0], bits[1], bits[2], b[0] == 0, Scale);
                case 0x6F: case 0x3D: case 0x3A:
                    if (b.Length == 4) return Epoch1900.AddDays(BitConverter.ToUInt16(b, 0)).AddMinutes(BitConverter.ToUInt16(b, 2));
                    return Epoch1900.AddDays(BitConverter.ToInt32(b, 0)).AddTicks((long)Math.Round(BitConverter.ToUInt32(b, 4) * (TimeSpan.TicksPerSecond / 300.0)));
                case 0x24: return new Guid(b);
                case 0x28: return DateTime.MinValue.AddDays(ReadUnsigned(b, 0, 3));
                case 0x29: return new TimeSpan(ReadUnsigned(b, 0, b.Length) * (long)Math.Pow(10, 7 - Scale));
                case 0x2A: case 0x2B:
                    int tl = TimeLength(Scale);
                    var utc = DateTime.MinValue.AddDays(ReadUnsigned(b, tl, 3)).AddTicks(ReadUnsigned(b, 0, tl) * (long)Math.Pow(10, 7 - Scale));
                    if (Code == 0x2A) return utc;
                    var offset = TimeSpan.FromMinutes(BitConverter.ToInt16(b, tl + 3));
                    return new DateTimeOffset(utc.Add(offset).Ticks, offset);
                case 0xA7: case 0xAF: case 0x23: return Latin1.GetString(b);
                case 0xE7: case 0xEF: case 0x63: case 0xF1: return Encoding.Unicode.GetString(b);
                default: return b;
            }
        }

        /// <summary>Writes a value (a .NET or SQLite value, converted to this type); null or DBNull for SQL NULL.</summary>
        public void WriteValue(TdsWriter w, object v)
        {
            if (v == DBNull.Value) v = null;
            if (IsPlp || Code == 0xA5 || Code == 0xA7 || Code == 0xE7 || Code == 0xAD || Code == 0xAF || Code == 0xEF)
            {
                byte[] b = v == null ? null : v is byte[] ? (byte[])v : (IsUnicode || Code == 0xF1 ? Encoding.Unicode : Latin1).GetBytes(Text(v));
                if (IsPlp) w.Plp(b);
                else if (b == null) w.UShort(0xFFFF);
                else { w.UShort(b.Length); w.Bytes(b); }
                return;
            }
            if (v == null) { w.Byte(0); return; }
            CultureInfo ci = CultureInfo.InvariantCulture;
            switch (Code)
            {
                case 0x26:
                    w.Byte(Length); WriteUnsigned(w, Convert.ToInt64(v, ci), Length); break;
                case 0x68:
                    // Any text other than "0" or a case-insensitive "false" becomes true. SQL
                    // Server raises a conversion error for text such as 'abc' sent to a bit.
                    bool bit = v is string ? (string)v != "0" && !((string)v).Equals("false", StringComparison.OrdinalIgnoreCase) : Convert.ToBoolean(v, ci);
                    w.Byte(1); w.Byte(bit ? 1 : 0); break;
                case 0x6D:
                    w.Byte(Length);
                    if (Length == 4) w.Bytes(BitConverter.GetBytes(Convert.ToSingle(v, ci))); else w.Bytes(BitConverter.GetBytes(Convert.ToDouble(v, ci)));
                    break;
                case 0x6E:
                    long money = (long)Math.Round(Convert.ToDecimal(v, ci) * 10000m);
                    w.Byte(Length);
                    if (Length == 4) w.Int((int)money); else { w.Int((int)(money >> 32)); w.UInt((uint)money); }
                    break;
                case 0x6A: case 0x6C:
                    decimal d = Math.Round(Convert.ToDecimal(v, ci), Scale);
                    decimal scaled = decimal.Truncate(Math.Abs(d) * (decimal)Math.Pow(10, Scale));
                    int[] bits = decimal.GetBits(scaled);
                    // Every decimal value is sent in 17 bytes, whatever its precision. SQL Server
                    // uses 5, 9, 13 or 17 bytes by precision, and the length byte lets a client
                    // read either form.
                    w.Byte(17); w.Byte(d < 0 ? 0 : 1); w.Int(bits[0]); w.Int(bits[1]); w.Int(bits[2]); w.Int(0);
                    break;
                case 0x6F:
                    DateTime dt = ToDateTime(v);
                    w.Byte(8); w.Int((dt.Date - Epoch1900).Days);
                    w.UInt((uint)Math.Round(dt.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond));
                    break;
                case 0x24:
                    w.Byte(16); w.Bytes((v is Guid ? (Guid)v : v is byte[] ? new Guid((byte[])v) : new Guid(Text(v))).ToByteArray()); break;
                case 0x28:
                    w.Byte(3); WriteUnsigned(w, (ToDateTime(v).Date - DateTime.MinValue).Days, 3); break;
                case 0x29:
                    TimeSpan ts = v is TimeSpan ? (TimeSpan)v : TimeSpan.Parse(Text(v), ci);
                    w.Byte(TimeLength(Scale)); WriteUnsigned(w, ts.Ticks / (long)Math.Pow(10, 7 - Scale), TimeLength(Scale)); break;
                case 0x2A: case 0x2B:
                    DateTimeOffset dto = v is DateTimeOffset ? (DateTimeOffset)v
                        : v is DateTime ? new DateTimeOffset((DateTime)v, TimeSpan.Zero)
                        : Code == 0x2A ? new DateTimeOffset(ToDateTime(v), TimeSpan.Zero)
                        : DateTimeOffset.Parse(Text(v), ci, DateTimeStyles.AssumeUniversal);
                    DateTime u = Code == 0x2A ? dto.DateTime : dto.UtcDateTime;
                    int tl = TimeLength(Scale);
                    w.Byte(tl + 3 + (Code == 0x2B ? 2 : 0));
                    WriteUnsigned(w, u.TimeOfDay.Ticks / (long)Math.Pow(10, 7 - Scale), tl);
                    WriteUnsigned(w, (u.Date - DateTime.MinValue).Days, 3);
                    if (Code == 0x2B) w.UShort((short)dto.Offset.TotalMinutes);
                    break;
                default: throw new NotSupportedException("TDS type 0x" + Code.ToString("X2") + " is not written by the stand-in");
            }
        }

        static DateTime ToDateTime(object v)
        {
            if (v is DateTime) return (DateTime)v;
            if (v is DateTimeOffset) return ((DateTimeOffset)v).DateTime;
            return DateTime.Parse(Text(v), CultureInfo.InvariantCulture);
        }

        /// <summary>The text a value is stored as in SQLite, and sent as in a character column.</summary>
        public static string Text(object v)
        {
            if (v is DateTime) return ((DateTime)v).ToString("yyyy-MM-dd HH:mm:ss.fffffff", CultureInfo.InvariantCulture);
            if (v is DateTimeOffset) return ((DateTimeOffset)v).ToString("yyyy-MM-dd HH:mm:ss.fffffffzzz", CultureInfo.InvariantCulture);
            if (v is Guid) return ((Guid)v).ToString("D").ToUpperInvariant();
            return Convert.ToString(v, CultureInfo.InvariantCulture);
        }
    }
}
