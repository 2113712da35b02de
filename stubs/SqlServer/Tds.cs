// Stands in for SQL Server: TDS data types and the token stream that answers a request.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace SqlServerStandIn
{
    // A TYPE_INFO: read from RPC parameters, written in COLMETADATA and RETURNVALUE.
    sealed class TdsType
    {
        public static readonly byte[] DefaultCollation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static readonly DateTime Base1900 = new DateTime(1900, 1, 1);

        public byte Code;
        public int Length;
        public byte Precision, Scale;
        public byte[] Collation;

        bool IsVar { get { return Code == 0xE7 || Code == 0xEF || Code == 0xA7 || Code == 0xAF || Code == 0xA5 || Code == 0xAD; } }
        bool IsLong { get { return Code == 0x22 || Code == 0x23 || Code == 0x63; } }
        bool HasCollation { get { return Code == 0xE7 || Code == 0xEF || Code == 0xA7 || Code == 0xAF || Code == 0x23 || Code == 0x63; } }
        bool IsUnicode { get { return Code == 0xE7 || Code == 0xEF || Code == 0x63; } }
        bool IsBinary { get { return Code == 0xA5 || Code == 0xAD || Code == 0x22; } }

        public static TdsType Read(BinaryReader r)
        {
            var t = new TdsType { Code = r.ReadByte() };
            switch (t.Code)
            {
                case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: t.Length = r.ReadByte(); break;
                case 0x6A: case 0x6C: t.Length = r.ReadByte(); t.Precision = r.ReadByte(); t.Scale = r.ReadByte(); break;
                case 0x28: break;
                case 0x2A: t.Scale = r.ReadByte(); break;
                // Codes outside this switch that are neither long nor variable are refused with
                // error 50000. As a result, parameters of types SQL Server accepts, such as
                // uniqueidentifier and xml, fail here.
                default:
                    if (t.IsLong) t.Length = r.ReadInt32();
                    else if (t.IsVar) t.Length = r.ReadUInt16();
                    else throw new SqlError(50000, "Parameter type 0x" + t.Code.ToString("X2") + " is not supported.");
                    break;
            }
            if (t.HasCollation) t.Collation = r.ReadBytes(5);
            return t;
        }

        public void Write(BinaryWriter w)
        {
            w.Write(Code);
            if (Code == 0x6A || Code == 0x6C) { w.Write((byte)Length); w.Write(Precision); w.Write(Scale); }
            else if (Code == 0x2A) w.Write(Scale);
            else if (IsLong) w.Write(Length);
            else if (IsVar) w.Write((ushort)Length);
            else if (Code != 0x28) w.Write((byte)Length);
            if (HasCollation) w.Write(Collation ?? DefaultCollation);
        }

        // A parameter value as SQLite takes it: long, double, text, blob or DBNull.
        public object ReadValue(BinaryReader r)
        {
            if (IsVar || IsLong)
            {
                byte[] b;
                if (IsLong) { int n = r.ReadInt32(); b = n < 0 ? null : r.ReadBytes(n); }
                else if (Length == 0xFFFF) b = ReadPlp(r);
                else { int n = r.ReadUInt16(); b = n == 0xFFFF ? null : r.ReadBytes(n); }
                if (b == null) return DBNull.Value;
                // Non-Unicode text is decoded as Latin-1 whatever collation the client sent, where
                // SQL Server uses that collation's code page.
                return IsBinary ? b : (object)(IsUnicode ? Encoding.Unicode : Encoding.Latin1).GetString(b);
            }
            int length = r.ReadByte();
            if (length == 0) return DBNull.Value;
            switch (Code)
            {
                case 0x26: return length == 1 ? r.ReadByte() : length == 2 ? r.ReadInt16() : length == 4 ? r.ReadInt32() : r.ReadInt64();
                case 0x68: return r.ReadByte() != 0 ? 1L : 0L;
                case 0x6D: return length == 4 ? (double)(decimal)r.ReadSingle() : r.ReadDouble();
                case 0x6E:
                    if (length == 4) return Number(r.ReadInt32() / 10000m);
                    long high = r.ReadInt32();
                    return Number((high << 32 | r.ReadUInt32()) / 10000m);
                case 0x6A: case 0x6C:
                {
                    bool negative = r.ReadByte() == 0;
                    var b = new byte[16];
                    r.ReadBytes(length - 1).CopyTo(b, 0);
                    return Number(new decimal(BitConverter.ToInt32(b, 0), BitConverter.ToInt32(b, 4), BitConverter.ToInt32(b, 8), negative, Scale));
                }
                case 0x6F:
                    if (length == 4) return DateText(Base1900.AddDays(r.ReadUInt16()).AddMinutes(r.ReadUInt16()));
                    return DateText(Base1900.AddDays(r.ReadInt32()).AddTicks(r.ReadUInt32() * TimeSpan.TicksPerSecond / 300));
                case 0x28: return DateTime.MinValue.AddDays(ReadInt(r, 3)).ToString("yyyy-MM-dd", Inv);
                default:
                {
                    long time = ReadInt(r, length - 3);
                    for (int i = Scale; i < 7; i++) time *= 10;
                    return DateText(DateTime.MinValue.AddDays(ReadInt(r, 3)).AddTicks(time));
                }
            }
        }

        public void WriteValue(BinaryWriter w, object v)
        {
            bool isNull = v == null || v is DBNull;
            if (IsVar)
            {
                byte[] b = isNull ? null : v is byte[] ? (byte[])v : (IsUnicode ? Encoding.Unicode : IsBinary ? Encoding.UTF8 : Encoding.Latin1).GetBytes(Text(v));
                if (Length == 0xFFFF)
                {
                    if (b == null) { w.Write(ulong.MaxValue); return; }
                    w.Write((ulong)b.Length);
                    if (b.Length > 0) { w.Write(b.Length); w.Write(b); }
                    w.Write(0);
                }
                else if (b == null) w.Write((ushort)0xFFFF);
                else
                {
                    // Longer values are cut to the declared size.
                    int n = Math.Min(b.Length, Length);
                    w.Write((ushort)n);
                    w.Write(b, 0, n);
                }
                return;
            }
            if (isNull) { w.Write((byte)0); return; }
            switch (Code)
            {
                case 0x26:
                {
                    long l = v is double ? (long)(double)v : Convert.ToInt64(v, Inv);
                    w.Write((byte)Length);
                    if (Length == 1) w.Write(checked((byte)l));
                    else if (Length == 2) w.Write(checked((short)l));
                    else if (Length == 4) w.Write(checked((int)l));
                    else w.Write(l);
                    break;
                }
                case 0x68:
                {
                    string s = v as string;
                    bool on = s != null ? s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase) : Convert.ToDouble(v, Inv) != 0;
                    w.Write((byte)1);
                    w.Write((byte)(on ? 1 : 0));
                    break;
                }
                case 0x6D:
                    w.Write((byte)Length);
                    if (Length == 4) w.Write((float)Convert.ToDouble(v, Inv)); else w.Write(Convert.ToDouble(v, Inv));
                    break;
                case 0x6E:
                {
                    long m = (long)Math.Round(Convert.ToDecimal(v, Inv) * 10000m);
                    w.Write((byte)Length);
                    if (Length == 4) w.Write(checked((int)m)); else { w.Write((int)(m >> 32)); w.Write((uint)m); }
                    break;
                }
                case 0x6A: case 0x6C:
                {
                    decimal d = Convert.ToDecimal(v, Inv), m = decimal.Truncate(Math.Abs(Math.Round(d, Math.Min((int)Scale, 28))) * Pow10(Scale));
                    int[] bits = decimal.GetBits(m);
                    var b = new byte[Length - 1];
                    for (int i = 0; i < 12 && i < b.Length; i++) b[i] = (byte)(bits[i / 4] >> (i % 4 * 8));
                    w.Write((byte)Length);
                    w.Write((byte)(d < 0 ? 0 : 1));
                    w.Write(b);
                    break;
                }
                case 0x6F:
                {
                    DateTime dt = ToDate(v);
                    w.Write((byte)Length);
                    if (Length == 4) { w.Write((ushort)(dt.Date - Base1900).Days); w.Write((ushort)dt.TimeOfDay.TotalMinutes); }
                    else { w.Write((dt.Date - Base1900).Days); w.Write((uint)Math.Round(dt.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond)); }
                    break;
                }
                case 0x28:
                    w.Write((byte)3);
                    WriteInt(w, (ToDate(v).Date - DateTime.MinValue).Days, 3);
                    break;
                default:
                {
                    DateTime dt = ToDate(v);
                    int timeLength = Scale <= 2 ? 3 : Scale <= 4 ? 4 : 5;
                    long time = dt.TimeOfDay.Ticks;
                    for (int i = Scale; i < 7; i++) time /= 10;
                    w.Write((byte)(timeLength + 3));
                    WriteInt(w, time, timeLength);
                    WriteInt(w, (dt.Date - DateTime.MinValue).Days, 3);
                    break;
                }
            }
        }

        // The column type follows the declared type where the values fit it, else the values:
        // integers -> int or bigint, reals -> float, blobs -> varbinary, the rest -> nvarchar.
        public static TdsType ForColumn(string decl, int scale, List<object[]> rows, int column)
        {
            // The type comes partly from the rows. A computed column of whole numbers goes out as
            // int but as float once any row holds a fraction, and an all-NULL column with no
            // declared type goes out as nvarchar. SQL Server types a column from its declaration
            // or expression alone.
            bool any = false, allLong = true, allNumber = true, allBlob = true, allDate = true, fitsInt = true;
            int maxLength = 0, valueScale = 0;
            foreach (object[] row in rows)
            {
                object v = row[column];
                if (v == null || v is DBNull) continue;
                any = true;
                if (v is long) { long l = (long)v; allBlob = allDate = false; fitsInt &= l >= int.MinValue && l <= int.MaxValue; }
                else if (v is double) { allLong = allBlob = allDate = false; valueScale = Math.Max(valueScale, ScaleOf((double)v)); }
                else if (v is byte[]) { allLong = allNumber = allDate = false; maxLength = Math.Max(maxLength, ((byte[])v).Length); }
                else
                {
                    string s = Text(v);
                    DateTime dt;
                    allLong = allNumber = allBlob = false;
                    maxLength = Math.Max(maxLength, s.Length);
                    allDate &= DateTime.TryParse(s, Inv, DateTimeStyles.None, out dt);
                }
            }
            string t = decl ?? "";
            if (t == "BIT" && allLong) return new TdsType { Code = 0x68, Length = 1 };
            // DECIMAL, NUMERIC and MONEY columns all go out as one decimal type of precision 38.
            // SQL Server reports the declared precision and sends money columns as money.
            if ((t == "DECIMAL" || t == "NUMERIC" || t.EndsWith("MONEY")) && allNumber)
                return new TdsType { Code = 0x6A, Length = 17, Precision = 38, Scale = (byte)(scale >= 0 ? scale : valueScale) };
            // Every declaration starting with DATE, including DATE and DATETIME2, goes out as the
            // 8-byte datetime type, where SQL Server sends date and datetime2 as their own types.
            if (t.StartsWith("DATE") || t == "SMALLDATETIME")
                if (allDate) return new TdsType { Code = 0x6F, Length = 8 };
            // REAL goes out as 8 bytes, where SQL Server sends real as a 4-byte float.
            if ((t == "FLOAT" || t == "REAL" || t == "DOUBLE") && allNumber) return new TdsType { Code = 0x6D, Length = 8 };
            // SMALLINT and TINYINT columns go out as int here, where SQL Server keeps their
            // smaller types.
            if (allLong && (any || t.EndsWith("INT") || t == "INTEGER")) return new TdsType { Code = 0x26, Length = fitsInt && t != "BIGINT" ? 4 : 8 };
            if (allNumber && any) return new TdsType { Code = 0x6D, Length = 8 };
            if (allBlob && any) return new TdsType { Code = 0xA5, Length = maxLength > 8000 ? 0xFFFF : 8000 };
            return new TdsType { Code = 0xE7, Length = maxLength > 4000 ? 0xFFFF : 8000, Collation = DefaultCollation };
        }

        static int ScaleOf(double d)
        {
            try { return Math.Min(10, (decimal.GetBits((decimal)d)[3] >> 16) & 0xFF); }
            catch (OverflowException) { return 0; }
        }

        /// <summary>
        /// Whole values in range come back as long and all others as double. A decimal parameter
        /// such as 0.1 is therefore stored inexactly, while SQL Server keeps it exact.
        /// </summary>
        static object Number(decimal d)
        {
            return d == decimal.Truncate(d) && d >= long.MinValue && d <= long.MaxValue ? (object)(long)d : (double)d;
        }

        static decimal Pow10(int n)
        {
            decimal p = 1;
            while (n-- > 0) p *= 10;
            return p;
        }

        /// <summary>
        /// Dates reach SQLite as this text with at most milliseconds, so finer time parts of a
        /// parameter are dropped, where SQL Server keeps them.
        /// </summary>
        public static string DateText(DateTime d)
        {
            return d.ToString("yyyy-MM-dd HH:mm:ss.FFF", Inv);
        }

        static string Text(object v)
        {
            return v is DateTime ? DateText((DateTime)v) : Convert.ToString(v, Inv);
        }

        static DateTime ToDate(object v)
        {
            return v is DateTime ? (DateTime)v : DateTime.Parse(Convert.ToString(v, Inv), Inv);
        }

        static byte[] ReadPlp(BinaryReader r)
        {
            if (r.ReadUInt64() == ulong.MaxValue) return null;
            var ms = new MemoryStream();
            for (int n; (n = r.ReadInt32()) != 0;) ms.Write(r.ReadBytes(n), 0, n);
            return ms.ToArray();
        }

        static long ReadInt(BinaryReader r, int bytes)
        {
            long v = 0;
            for (int i = 0; i < bytes; i++) v |= (long)r.ReadByte() << (8 * i);
            return v;
        }

        static void WriteInt(BinaryWriter w, long v, int bytes)
        {
            for (int i = 0; i < bytes; i++) w.Write((byte)(v >> (8 * i)));
        }
    }

    // The token stream of one answer. A statement's DONE waits until the next token shows
    // whether more follows.
    sealed class Tokens
    {
        readonly MemoryStream ms = new MemoryStream();
        readonly BinaryWriter w;
        int pendingToken = -1, pendingStatus, pendingCommand;
        long pendingCount;

        public Tokens() { w = new BinaryWriter(ms); }

        public byte[] ToArray() { return ms.ToArray(); }

        public static byte[] BVarChar(string s)
        {
            if (s.Length > 255) s = s.Substring(0, 255);
            return Concat(new[] { (byte)s.Length }, Encoding.Unicode.GetBytes(s));
        }

        public static byte[] Concat(params byte[][] parts) { return parts.SelectMany(p => p).ToArray(); }

        public void Raw(params byte[] b) { w.Write(b); }

        public void EnvChange(byte type, byte[] values)
        {
            w.Write((byte)0xE3);
            w.Write((ushort)(values.Length + 1));
            w.Write(type);
            w.Write(values);
        }

        public void LoginAck()
        {
            byte[] name = BVarChar("SQL Server stand-in");
            w.Write((byte)0xAD);
            w.Write((ushort)(1 + 4 + name.Length + 4));
            w.Write(new byte[] { 1, 0x74, 0, 0, 4 });
            w.Write(name);
            w.Write(new byte[] { 16, 0, 0x07, 0xD0 });
        }

        public void Done(int token, int status, int command, long count)
        {
            w.Write((byte)token);
            w.Write((ushort)status);
            w.Write((ushort)command);
            w.Write(count);
        }

        public void FlushMore()
        {
            if (pendingToken >= 0) Done(pendingToken, pendingStatus | 1, pendingCommand, pendingCount);
            pendingToken = -1;
        }

        // The last DONE of a batch.
        public void End()
        {
            if (pendingToken >= 0) Done(pendingToken, pendingStatus, pendingCommand, pendingCount);
            else Done(0xFD, 0, 0, 0);
            pendingToken = -1;
        }

        // A result set (COLMETADATA and ROWs) when the statement gave columns, then its DONE.
        public void Result(StatementResult r, int doneToken)
        {
            FlushMore();
            if (r.Names != null)
            {
                Guarded(() =>
                {
                    int n = r.Names.Length;
                    var types = new TdsType[n];
                    for (int i = 0; i < n; i++) types[i] = TdsType.ForColumn(r.Decl[i], r.Scales[i], r.Rows, i);
                    w.Write((byte)0x81);
                    w.Write((ushort)n);
                    for (int i = 0; i < n; i++)
                    {
                        w.Write(0u);
                        w.Write((ushort)0x09);
                        types[i].Write(w);
                        w.Write(BVarChar(r.Names[i]));
                    }
                    foreach (object[] row in r.Rows)
                    {
                        w.Write((byte)0xD1);
                        for (int i = 0; i < n; i++) types[i].WriteValue(w, row[i]);
                    }
                });
            }
            pendingToken = doneToken;
            pendingStatus = r.Count >= 0 ? 0x10 : 0;
            pendingCount = Math.Max(r.Count, 0);
            pendingCommand = r.Command;
        }

        public void ReturnStatus(int value)
        {
            w.Write((byte)0x79);
            w.Write(value);
        }

        // An OUTPUT parameter's final value, typed as the client declared it.
        public void ReturnValue(int ordinal, string name, TdsType type, object value)
        {
            Guarded(() =>
            {
                w.Write((byte)0xAC);
                w.Write((ushort)ordinal);
                w.Write(BVarChar(name));
                w.Write((byte)1);
                w.Write(0u);
                w.Write((ushort)0x09);
                type.Write(w);
                type.WriteValue(w, value);
            });
        }

        // An ERROR token of severity 16 and a DONE with the error bit; the connection stays usable.
        public void Fail(Exception e, int doneToken)
        {
            FlushMore();
            SqlError se = e as SqlError;
            byte[] message = Encoding.Unicode.GetBytes(e.Message), server = BVarChar("STANDIN");
            w.Write((byte)0xAA);
            w.Write((ushort)(4 + 1 + 1 + 2 + message.Length + server.Length + 1 + 4));
            // Severity is always 16, and state and line are always 1. SQL Server gives syntax
            // errors such as 102 and 156 severity 15 and reports the failing line.
            w.Write(se != null ? se.Number : 50000);
            w.Write((byte)1);
            w.Write((byte)16);
            w.Write((ushort)(message.Length / 2));
            w.Write(message);
            w.Write(server);
            w.Write((byte)0);
            w.Write(1);
            Done(doneToken, 2, 0, 0);
        }

        // Drops a partly written token when writing it fails.
        void Guarded(Action write)
        {
            long start = ms.Length;
            try { write(); }
            catch (Exception) { ms.SetLength(start); ms.Position = start; throw; }
        }
    }
}
