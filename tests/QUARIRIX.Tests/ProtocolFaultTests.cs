extern alias ralva;
using System;
using System.IO.Pipes;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Xunit;

namespace QUARIRIX.Tests
{
    /// <summary>The trainer protocol: user blocks packed and read back, Wi-Fi replies that fail or come in two frames, the brake bytes, the pipe server.</summary>
    public class ProtocolFaultTests
    {
        App app { get { return Host.App; } }
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        static readonly Type Proto = typeof(Form1).Assembly.GetType("QUARIRIX.TrainerProtocol");
        static readonly Type Era = typeof(Form1).Assembly.GetType("TestEra.eradll");
        static readonly Type RalvaEra = typeof(ralva::RalvaLio.FormGrafico).Assembly.GetType("TestEra.eradll");

        /// <summary>A field of a static struct (user, user2G, user_bu).</summary>
        static object Get(Type t, string s, string f)
        {
            object box = t.GetField(s, All).GetValue(null);
            return box.GetType().GetField(f, All).GetValue(box);
        }
        static void Set(Type t, string s, string f, object v)
        {
            FieldInfo fi = t.GetField(s, All);
            object box = fi.GetValue(null);
            box.GetType().GetField(f, All).SetValue(box, v);
            fi.SetValue(null, box);
        }
        /// <summary>Calls a static method of t taking a byte* (and the given arguments) on buf.</summary>
        static unsafe object Call(Type t, string m, byte[] buf, params object[] args)
        {
            fixed (byte* p = buf)
                return t.GetMethod(m, All).Invoke(null, new object[] { new IntPtr(p) }.Concat(args).ToArray());
        }

        [Fact]
        public void A_UserTarget_KeepsItsHundredthsThroughSaveAndLoad()
        {
            byte[] buf = new byte[1024];

            // Saves the user block of t (struct s) with the target v, clears it and loads it back.
            Func<Type, string, float, float> giro = (t, s, v) =>
            {
                Set(t, s, "metaf", v);
                Call(t, "saveUSER", buf);
                Set(t, s, "metaf", 0f);
                Call(t, "loadUSER", buf);
                return (float)Get(t, s, "metaf");
            };

            // the target goes out in hundredths, as the reader takes it: 123.45 reads back as 123.45, not 1.23
            Assert.Equal(123.45, giro(Proto, "user2G", 123.45f), 2);

            // the same in the main program's user block with feature level 3
            Era.GetField("AppFeatureLevel", All).SetValue(null, 3);
            Assert.Equal(12.5, giro(Era, "user", 12.5f), 2);

            // and in RalvaLio's with AppFeatureLevel 3: 12.5 does not come back as 0.12
            RalvaEra.GetField("AppFeatureLevel", All).SetValue(null, 3);
            Assert.Equal(12.5, giro(RalvaEra, "user", 12.5f), 2);
        }

        [Fact]
        public void B_UserBackup_FitsTheBoardBufferAtBuildLevel30()
        {
            if (Host.Remote()) return;
            app.Do(() =>
            {
                object level = App.Era("AppBuildLevel");
                App.Era("AppBuildLevel", 30);
                try
                {
                    byte[] buf = Enumerable.Repeat((byte)0xEE, 600).ToArray();
                    Set(Proto, "user_bu", "cfd", (byte)0x5A);
                    Call(Proto, "saveUSER_BU", buf);
                    // the block ends within the 512 bytes sent to the board, cfd last at 509 as above level 30
                    Assert.Equal(0x5A, buf[509]);
                    Assert.True(buf.Skip(510).All(b => b == 0xEE), "written past byte 510");
                    // and the reader takes cfd from the same place
                    Set(Proto, "user_bu", "cfd", (byte)0);
                    Call(Proto, "loadUSER_BU", buf);
                    Assert.Equal((byte)0x5A, (byte)Get(Proto, "user_bu", "cfd"));
                }
                finally { App.Era("AppBuildLevel", level); }
            });
        }

        /// <summary>A connection whose far end reads the 256-byte request, then says nothing (close false) or closes its side (close true).</summary>
        static NetworkStream Peer(bool close)
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var c = new TcpClient();
            c.Connect(IPAddress.Loopback, ((IPEndPoint)l.LocalEndpoint).Port);
            Socket s = l.AcceptSocket();
            l.Stop();
            new Thread(() =>
            {
                byte[] q = new byte[256];
                int got = 0, n = 1;
                while (got < 256 && n > 0) got += n = s.Receive(q, got, 256 - got, SocketFlags.None);
                if (close) s.Shutdown(SocketShutdown.Send);
                Thread.Sleep(60000);
                s.Close();
            }) { IsBackground = true }.Start();
            return c.GetStream();
        }

        /// <summary>Runs f on the UI thread with the Wi-Fi stream swapped for s; false when it does not return within 20 s.</summary>
        bool WithStream<T>(NetworkStream s, Func<T> f, out T result)
        {
            FieldInfo fi = Proto.GetField("clientStream", All);
            object real = null;
            IAsyncResult r = app.F.BeginInvoke((Func<T>)(() =>
            {
                real = fi.GetValue(null);
                fi.SetValue(null, s);
                try { return f(); } finally { fi.SetValue(null, real); }
            }));
            bool done = r.AsyncWaitHandle.WaitOne(20000);
            if (!done) s.Dispose(); // lets a read loop that never ends fail, so the program can close
            result = (T)app.F.EndInvoke(r);
            return done;
        }

        [Fact]
        public void C_WifiFailures_AreReportedAsFailuresAndDoNotHang()
        {
            if (Host.Remote()) return;
            app.Rider("rpm 90");
            Assert.True(app.WaitUntil(() => (uint)Get(Proto, "user", "Cadenza") == 90, 15000), "no cadence");
            byte[] buf = new byte[512];
            bool ok;

            // a brake mode command that gets no reply before the timeout is not reported as sent
            Assert.True(WithStream(Peer(false), () => (bool)Call(Proto, "sendMODOFRENO", buf, (byte)0), out ok));
            Assert.False(ok, "sendMODOFRENO reported success without a reply");

            // a status poll that times out is not taken as trainer data: the cadence stays
            uint cadence = 0;
            Assert.True(WithStream(Peer(false), () => { bool r = (bool)Call(Proto, "recv_userdata", buf); cadence = (uint)Get(Proto, "user", "Cadenza"); return r; }, out ok));
            Assert.False(ok, "recv_userdata accepted a failed poll");
            Assert.Equal(90u, cadence);

            // a trainer that closes the connection before replying ends the poll instead of spinning
            Assert.True(WithStream(Peer(true), () => (bool)Call(Proto, "recv_userdata", buf), out ok), "status poll on a closed connection never returned");
            Assert.False(ok);
        }

        [Fact]
        public void D_WifiCommands_UserBackupAcksAndBrakeBytes()
        {
            if (Host.Remote()) return;
            app.Rider("rpm 90");
            Assert.True(app.WaitUntil(() => (uint)Get(Proto, "user", "Cadenza") == 90, 15000), "no cadence");
            byte[] buf = new byte[512];

            // both frames of the user backup are acknowledged and both acks are read, so the next status reply is read whole
            app.Do(() =>
            {
                Assert.True((bool)Call(Proto, "send_USER_BU", buf), "send_USER_BU");
                Assert.True((bool)Call(Proto, "recv_userdata", buf), "status after the user backup");
            });
            Assert.True(app.WaitLog("set USER_BU part 2"));

            // on firmware 04 saveFRENO writes the brake level itself (big-endian), not two zero bytes
            app.Set("StatoFreno", (short)7);
            byte[] b = app.Do(() =>
            {
                byte[] x = new byte[4];
                unsafe
                {
                    fixed (byte* p = x)
                        typeof(Form1).GetMethod("saveFRENO", All).Invoke(app.F, new object[] { new IntPtr(p) });
                }
                return x;
            });
            Assert.Equal(new byte[] { 0, 7 }, b.Take(2).ToArray());
        }

        [Fact]
        public void E_PipeServer_HandsOnTheMessageAsSent()
        {
            Type ps = typeof(Form1).Assembly.GetType("PipesServer.PipeServer");
            object server = Activator.CreateInstance(ps, true);
            string got = null;
            var ev = new ManualResetEvent(false);
            ps.GetEvent("PipeMessage", All).AddEventHandler(server, (PipesServer.DelegateMessage)(m => { got = m; ev.Set(); }));
            string name = "ProtocolFaultTests" + Guid.NewGuid().ToString("N");
            ps.GetMethod("Listen", All).Invoke(server, new object[] { name });

            // a message shorter than 255 bytes arrives as written, without trailing NULs
            using (var c = new NamedPipeClientStream(".", name, PipeDirection.Out))
            {
                c.Connect(5000);
                byte[] m = Encoding.UTF8.GetBytes("rpm;90");
                c.Write(m, 0, m.Length);
                c.Flush();
            }
            Assert.True(ev.WaitOne(5000), "no message");
            Assert.Equal("rpm;90", got);
        }
    }
}
