// Stands in for SQL Server: listens on 127.0.0.1 and answers System.Data.SqlClient over TDS 7.4
// (pre-login without encryption, SQL login, SQL batches, RPC calls, attention).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStandIn
{
    /// <summary>
    /// Runs the script files once through a single shared SqlEngine, then gives each accepted
    /// socket its own Connection thread. Every connection works through that one engine under its
    /// Sync lock, so all sessions see the same data. Dispose stops the listener, closes the open
    /// sockets and disposes the engine under the same lock.
    /// </summary>
    public sealed class TdsServer : IDisposable
    {
        readonly SqlEngine engine = new SqlEngine();
        readonly TcpListener listener;
        readonly List<Socket> open = new List<Socket>();
        int lastSpid = 50;

        TdsServer(int port, string[] scriptFiles)
        {
            foreach (string file in scriptFiles)
            {
                try { engine.RunBatch(File.ReadAllText(file), SqlEngine.NewVars(), r => { }); }
                catch (Exception e) { engine.Dispose(); throw new InvalidOperationException(file + ": " + e.Message, e); }
            }
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        /// <summary>Loads the scripts in order and serves on 127.0.0.1 (port 0 picks a free port).</summary>
        public static TdsServer Start(int port, params string[] scriptFiles)
        {
            return new TdsServer(port, scriptFiles);
        }

        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        void Accept()
        {
            while (true)
            {
                Socket s;
                try { s = listener.AcceptSocket(); }
                catch (Exception) { return; }
                lock (open) open.Add(s);
                var c = new Connection(s, engine, Interlocked.Increment(ref lastSpid));
                new Thread(() => { c.Serve(); lock (open) open.Remove(s); }) { IsBackground = true }.Start();
            }
        }

        public void Dispose()
        {
            listener.Stop();
            lock (open) { foreach (Socket s in open) s.Close(); open.Clear(); }
            lock (engine.Sync) engine.Dispose();
        }
    }

    // A parameter of an RPC request.
    sealed class RpcParam
    {
        public string Name;
        public byte Status;
        public TdsType Type;
        public object Value;
    }

    // One client connection: reads request messages and writes their answers.
    sealed class Connection
    {
        readonly Socket socket;
        readonly NetworkStream stream;
        readonly SqlEngine engine;
        readonly int spid;
        int packetSize = 4096;
        byte packetId;

        public Connection(Socket socket, SqlEngine engine, int spid)
        {
            this.socket = socket;
            this.engine = engine;
            this.spid = spid;
            stream = new NetworkStream(socket);
        }

        public void Serve()
        {
            try
            {
                byte type, status;
                byte[] data;
                while (Receive(out type, out status, out data))
                {
                    if (type == 0x12) { Send(PreLogin); continue; }
                    var t = new Tokens();
                    // The reset-connection bit asks for a fresh connection state; none is kept here.
                    if ((status & 0x18) != 0) t.EnvChange(18, new byte[] { 0, 0 });
                    if (type == 0x10) Login(data, t);
                    else if (type == 0x01) Batch(data, t);
                    else if (type == 0x03) Rpc(data, t);
                    else if (type == 0x06) t.Done(0xFD, 0x20, 0, 0);
                    else t.Fail(new SqlError(50000, "Request type " + type + " is not supported."), 0xFD);
                    Send(t.ToArray());
                }
            }
            // A dropped or malformed connection ends only this connection.
            catch (Exception) { }
            finally { socket.Close(); }
        }

        // Option table (token, offset, length) and its data: version 16.0, encryption not
        // supported, no instance check, no MARS.
        static readonly byte[] PreLogin =
        {
            0x00, 0, 21, 0, 6, 0x01, 0, 27, 0, 1, 0x02, 0, 28, 0, 1, 0x04, 0, 29, 0, 1, 0xFF,
            16, 0, 0x07, 0xD0, 0, 0, 2, 0, 0
        };

        // Any user and password are accepted; the database name only goes back in ENVCHANGE.
        void Login(byte[] d, Tokens t)
        {
            int size = BitConverter.ToInt32(d, 8);
            int dbAt = BitConverter.ToUInt16(d, 68), dbLength = BitConverter.ToUInt16(d, 70);
            // An empty database name gives master here, whereas SQL Server uses the login's
            // default database.
            string db = dbLength > 0 ? Encoding.Unicode.GetString(d, dbAt, dbLength * 2) : "master";
            size = size < 512 ? 4096 : Math.Min(size, 32767);
            t.EnvChange(1, Tokens.Concat(Tokens.BVarChar(db), Tokens.BVarChar("master")));
            t.EnvChange(7, Tokens.Concat(new byte[] { 5 }, TdsType.DefaultCollation, new byte[] { 0 }));
            t.EnvChange(4, Tokens.Concat(Tokens.BVarChar(size.ToString()), Tokens.BVarChar("4096")));
            t.LoginAck();
            // Feature extensions were requested: acknowledge none of them.
            if ((d[27] & 0x10) != 0) t.Raw(0xAE, 0xFF);
            t.Done(0xFD, 0, 0, 0);
            packetSize = size;
        }

        void Batch(byte[] d, Tokens t)
        {
            int skip = BitConverter.ToInt32(d, 0);
            string sql = Encoding.Unicode.GetString(d, skip, d.Length - skip);
            try
            {
                lock (engine.Sync) engine.RunBatch(sql, SqlEngine.NewVars(), r => t.Result(r, 0xFD));
                t.End();
            }
            catch (Exception e) { t.Fail(e, 0xFD); }
        }

        // sp_executesql (procedure id 10 or by name) or a stored procedure by name.
        void Rpc(byte[] d, Tokens t)
        {
            try
            {
                var r = new BinaryReader(new MemoryStream(d));
                r.BaseStream.Position = BitConverter.ToInt32(d, 0);
                int n = r.ReadUInt16();
                // Procedure ids other than 10 give "?" here, though SQL Server also knows other
                // ids, such as sp_prepexec.
                string name = n == 0xFFFF ? (r.ReadUInt16() == 10 ? "sp_executesql" : "?") : Encoding.Unicode.GetString(r.ReadBytes(n * 2));
                r.ReadUInt16();
                var ps = new List<RpcParam>();
                while (r.BaseStream.Position < d.Length)
                {
                    int length = r.ReadByte();
                    if (length == 0x80 || length == 0xFF) break;
                    var p = new RpcParam { Name = Encoding.Unicode.GetString(r.ReadBytes(length * 2)), Status = r.ReadByte() };
                    p.Type = TdsType.Read(r);
                    p.Value = p.Type.ReadValue(r);
                    ps.Add(p);
                }
                string[] names = ps.Select(p => p.Name).ToArray();
                Dictionary<string, object> vars;
                lock (engine.Sync)
                {
                    if (name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) || name.EndsWith(".sp_executesql", StringComparison.OrdinalIgnoreCase))
                    {
                        vars = SqlEngine.NewVars();
                        // The second parameter, the declaration string, is skipped unread here;
                        // SQL Server parses it and checks each value against its declared type.
                        foreach (RpcParam p in ps.Skip(2)) vars[p.Name] = p.Value;
                        engine.RunBatch(Convert.ToString(ps[0].Value), vars, x => t.Result(x, 0xFF));
                    }
                    else
                    {
                        // A parameter sent as DEFAULT takes the procedure's default.
                        object[] values = ps.Select(p => (p.Status & 2) != 0 ? null : p.Value).ToArray();
                        vars = engine.Call(name, names, values, x => t.Result(x, 0xFF));
                    }
                }
                t.FlushMore();
                // The return status is always 0 here, whereas SQL Server sends the procedure's
                // RETURN value.
                t.ReturnStatus(0);
                for (int i = 0; i < ps.Count; i++)
                {
                    object v;
                    if ((ps[i].Status & 1) != 0) t.ReturnValue(i, ps[i].Name, ps[i].Type, vars.TryGetValue(names[i], out v) ? v : ps[i].Value);
                }
                t.Done(0xFE, 0, 0, 0);
            }
            catch (Exception e) { t.Fail(e, 0xFE); }
        }

        bool Receive(out byte type, out byte status, out byte[] data)
        {
            var body = new MemoryStream();
            var h = new byte[8];
            type = status = 0;
            data = null;
            bool first = true;
            do
            {
                if (!Fill(h)) return false;
                if (first) { type = h[0]; status = h[1]; first = false; }
                var part = new byte[(h[2] << 8 | h[3]) - 8];
                if (!Fill(part)) return false;
                body.Write(part, 0, part.Length);
            } while ((h[1] & 1) == 0);
            data = body.ToArray();
            return true;
        }

        bool Fill(byte[] b)
        {
            for (int n = 0, k; n < b.Length; n += k)
                if ((k = stream.Read(b, n, b.Length - n)) == 0) return false;
            return true;
        }

        // Splits the answer into packets of the negotiated size.
        void Send(byte[] payload)
        {
            var buf = new MemoryStream();
            int off = 0;
            do
            {
                int n = Math.Min(packetSize - 8, payload.Length - off), length = n + 8;
                byte last = (byte)(off + n == payload.Length ? 1 : 0);
                buf.Write(new byte[] { 4, last, (byte)(length >> 8), (byte)length, (byte)(spid >> 8), (byte)spid, ++packetId, 0 }, 0, 8);
                buf.Write(payload, off, n);
                off += n;
            } while (off < payload.Length);
            stream.Write(buf.GetBuffer(), 0, (int)buf.Length);
        }
    }
}
