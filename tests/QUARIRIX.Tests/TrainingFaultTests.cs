/*
 * Holds regression facts for the training timer, smart recovery, step-test repeats, leaving power
 * mode, power-peak steps and the JSON POST helper. Plans are started through a StepTypeTests
 * instance, which shares the same Host.App. The power-mode fact rewrites static eradll state by
 * reflection on the UI thread and restores it in a finally block. The POST fact builds a Form1
 * without its constructor and points the request at a loopback listener that never answers.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace QUARIRIX.Tests
{
    /// <summary>The training timer, smart recovery, test repeats, power mode and power-peak tests.</summary>
    public class TrainingFaultTests
    {
        App app { get { return Host.App; } }

        /// <summary>
        /// Static is included, since the eradll fields are static.
        /// </summary>
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>The plan runner of the step-type tests.</summary>
        readonly StepTypeTests tipi = new StepTypeTests();
        void Avvia(Action<Form1> prepara, params string[] steps) { tipi.Avvia(prepara, steps); }
        bool Step(int i, int ms = 30000) { return tipi.Step(i, ms); }
        bool Aperta(string name) { return tipi.Aperta(name); }
        void NessunErrore() { tipi.NessunErrore(); }

        [Fact]
        public void Gara_WattButtonsWithoutBrakeField_TimerKeepsRunning()
        {
            if (Host.Remote()) return;
            // a race with Watt-mode buttons and no sixth field: the tick must still re-arm the timer
            Avvia(null, "600|GARA|0.01#10#1@0.01#12#2@||1|W");
            Thread.Sleep(3000);
            // After several ticks the timer must still be enabled and inTimer1 false, meaning no
            // tick is left halfway.
            Assert.True(app.WaitUntil(() => ((System.Windows.Forms.Timer)app.Get("timer1")).Enabled && !(bool)app.Get("inTimer1"), 5000), "the refresh cycle stopped");
            NessunErrore();
        }

        [Fact]
        public void CadenceRamp_StepBiggerThanTheChange_DoesNotCrashTheTick()
        {
            if (Host.Remote()) return;
            // cadence 80 -> 82 in steps of 5: no whole step fits, and the tick must not divide by zero
            Avvia(null, "5|A|150||||||30|||80|82|||5");
            Assert.True(Step(1, 20000), "ramp step did not end");
            NessunErrore();
        }

        [Fact]
        public void SmartRecovery_AddsItsSegmentOnce()
        {
            if (Host.Remote()) return;
            // a smart-recovery step records its recovery once, not once per tick
            Avvia(f => { f.trnData[1].smart_recover = true; f.trnData[1].freno = 0; }, "3|B", "600|B");
            Assert.True(Step(1), "recovery step not reached");
            Assert.True(app.WaitUntil(() => (app.F.trnData[1].tipo_step ?? "").Contains(";;RECOVERY#")), "no recovery segment");
            // Three more seconds let further ticks run over the same step.
            Thread.Sleep(3000);
            string tipo = app.Do(() => app.F.trnData[1].tipo_step);
            // Splitting on the marker gives 2 parts exactly when it appears once, e.g.
            // "a;;RECOVERY#b" gives 2 parts and a second copy gives 3.
            Assert.True(tipo.Split(new[] { ";;RECOVERY#" }, StringSplitOptions.None).Length == 2, tipo);
            NessunErrore();
        }

        [Fact]
        public void StepTestFile_LaterStepsRunTheirRepeats()
        {
            if (Host.Remote()) return;
            // both steps repeat once: 100, 120, then the second step 150 and its repeat 180
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "repeats.tst");
            // Both rows have a repeat of 1: 100 then 120, then the second row 120 + 30 = 150 and
            // its repeat 180.
            File.WriteAllText(file, "Nr.;Tempo;Ripe;Incre;Watt\n1;2;1;20;100\n2;2;1;30;0\n");
            var dlg = (FileDialog)app.Get("openFileDialog1");
            app.Do(() => dlg.FileName = file);
            // The click is posted without waiting, so the test thread can look for FormConfTestI
            // while the dialogs are open.
            app.F.BeginInvoke((Action)(() => ((Button)app.Get("button11")).PerformClick()));
            Func<Form> conf = () => app.Do(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Name == "FormConfTestI" && f.Visible));
            Assert.True(app.WaitUntil(() => conf() != null), "no FormConfTestI");
            app.Do(() => ((Button)conf().Controls.Find("buttonOK", true)[0]).PerformClick());
            Assert.True(app.WaitUntil(() => conf() == null && app.F.fmode == 1));
            app.Rider("rpm 90");
            app.Rider("speed 30");
            app.ClearLog();
            app.Do(() => ((Button)app.Get("button10")).PerformClick());
            Assert.True(app.WaitLog("StatoFreno=150 ", 20000), "second step");
            Assert.True(app.WaitLog("StatoFreno=180 ", 10000), "repeat of the second step");
        }

        [Fact]
        public void PowerModeOff_MotorPastTheTable_TakesTheTopBrake()
        {
            if (Host.Remote()) return;
            // leaving power mode with the motor beyond every table position picks the top level
            short maxF = (short)app.Get("maxF");
            short freno = app.Do(() =>
            {
                // All the eradll state changed below is saved first and put back in finally, so
                // later tests see the original values.
                Type era = typeof(Form1).Assembly.GetType("TestEra.eradll");
                string[] ver2 = (string[])era.GetField("ver2", All).GetValue(null);
                string vecchia = ver2[0];
                object user = era.GetField("user", All).GetValue(null);
                object vecchioMotore = user.GetType().GetField("motore").GetValue(user);
                object bu = era.GetField("user_bu", All).GetValue(null);
                short[] pos = (short[])bu.GetType().GetField("Freno_Pos").GetValue(bu);
                // The table is cloned, so its values can be copied back into the same array
                // afterwards.
                short[] vecchiePos = (short[])pos.Clone();
                try
                {
                    ver2[0] = "03";
                    // Positions rise by 10 from 100 up to index maxF, and every entry after it is
                    // 0.
                    for (int i = 0; i < pos.Length; i++) pos[i] = (short)(i <= maxF ? 100 + 10 * i : 0);
                    user.GetType().GetField("motore").SetValue(user, (uint)2000);
                    // user is written back after the change, so the new motor value holds even if
                    // user is a value type, whose GetValue returns a boxed copy.
                    era.GetField("user", All).SetValue(null, user);
                    app.F.GetType().GetField("datiMot", All).SetValue(app.F, true);
                    // The brake starts at 5100, and the handler is expected to replace it with
                    // maxF.
                    app.F.StatoFreno = 5100;
                    // The handler is invoked directly by reflection with a null sender.
                    app.F.GetType().GetMethod("button14_Click", All).Invoke(app.F, new object[] { null, EventArgs.Empty });
                    return app.F.StatoFreno;
                }
                finally
                {
                    ver2[0] = vecchia;
                    Array.Copy(vecchiePos, pos, pos.Length);
                    user.GetType().GetField("motore").SetValue(user, vecchioMotore);
                    era.GetField("user", All).SetValue(null, user);
                }
            });
            Assert.Equal(maxF, freno);
            NessunErrore();
        }

        /// <summary>
        /// {0} fills vett_prog[3]; the power-peak tests put either nothing or "0" there.
        /// </summary>
        const string PP = "600|PPTEST|1|{0}|1|false|0|0|||90|||pp||200|B#1#0#0#8||";

        [Fact]
        public void PowerPeak_WithoutOffsets_RunsItsPreTime()
        {
            if (Host.Remote()) return;
            // a power-peak step with no per-repetition offsets sets its pre-time brake without crashing
            app.Set("pre_time", 3);
            Avvia(null, "3|B", string.Format(PP, ""));
            Assert.True(Step(1), "power peak not reached");
            Assert.True(app.WaitUntil(() => Aperta("FormSprintHiit")), "power peak window");
            Thread.Sleep(3000);
            NessunErrore();
            Assert.True(app.WaitUntil(() => ((System.Windows.Forms.Timer)app.Get("timer1")).Enabled), "the refresh cycle stopped");
        }

        [Fact]
        public void PowerPeak_SecondTest_HoldsItsPreTime()
        {
            if (Host.Remote()) return;
            // a second power-peak test waits for the wheel to stand still, as the first one did
            app.Set("pre_time", 3);
            Avvia(null, "3|B", string.Format(PP, "0"), string.Format(PP, "0"));
            Assert.True(Step(1), "first power peak not reached");
            // Speed 0 lets the first pre-time finish.
            app.Rider("speed 0");
            Assert.True(app.WaitUntil(() => (bool)app.Get("pre_time_done"), 20000), "first pre-time did not end");
            app.Rider("speed 30");
            Assert.True(Step(2, 30000), "second power peak not reached");
            Assert.True(app.WaitUntil(() => (bool)app.Get("hiit_sprint_inizializzato")), "second test not set up");
            Thread.Sleep(3000);
            // Three seconds after the second test is set up its pre_time_done must still be false,
            // so the flag was reset between the tests.
            Assert.False((bool)app.Get("pre_time_done"), "the pre-time of the second test was skipped");
            NessunErrore();
        }

        [Fact]
        public void PowerPeak_EndingBeforeTheLastStep_MovesOn()
        {
            if (Host.Remote()) return;
            // a power-peak test followed only by the last step of the plan ends and hands over
            app.Set("pre_time", 1);
            Avvia(null, "3|B", string.Format(PP, "0"));
            Assert.True(Step(1), "power peak not reached");
            app.Rider("speed 0");
            // Reaching row 2, the appended B, shows that the test ended and handed over.
            Assert.True(Step(2, 30000), "power peak did not end");
            Thread.Sleep(1000);
            app.Rider("speed 30");
            NessunErrore();
        }

        [Fact]
        public void PostJson_NoResponse_GivesAnEmptyReply()
        {
            // a POST whose server closes without answering gives an empty reply, not a null reference
            var f = (Form1)FormatterServices.GetUninitializedObject(typeof(Form1));
            GC.SuppressFinalize(f);
            // Port 0 takes a free loopback port; LocalEndpoint then reports which one.
            var server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            var muto = new Thread(() =>
            {
                using (TcpClient c = server.AcceptTcpClient())
                {
                    c.ReceiveTimeout = 1000;
                    // The listener reads until the client closes or its 1 s receive timeout raises
                    // IOException, and never writes a reply.
                    try { var b = new byte[4096]; while (c.GetStream().Read(b, 0, b.Length) > 0) { } } catch (IOException) { }
                }
            });
            muto.Start();
            IWebProxy proxy = WebRequest.DefaultWebProxy;
            // The default proxy is cleared so the request goes straight to the loopback port; it
            // is restored in finally, along with a bounded join and the listener stop.
            WebRequest.DefaultWebProxy = null;
            try
            {
                Assert.Equal("", f.http_POST_json("http://127.0.0.1:" + ((IPEndPoint)server.LocalEndpoint).Port + "/api", "{}"));
            }
            finally { WebRequest.DefaultWebProxy = proxy; muto.Join(5000); server.Stop(); }
        }
    }
}
