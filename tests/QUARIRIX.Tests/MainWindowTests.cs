/*
 * Drives the main window against the trainer the test host runs. It checks the connection and
 * title at startup, the refusal of a second process, live readings, and brake level changes by
 * button, key, text box and handlebar keys, plus the service flag. Most checks wait for a log line
 * with WaitLog or a control value with WaitUntil, because changes travel over the trainer link and
 * the UI thread before they show. Brake changes are also checked on disk in CONFIGURA.INI under
 * FRENO, Livello.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace QUARIRIX.Tests
{
    /// <summary>Start, live readings, brake by hand, service, against the stand-in trainer.</summary>
    public class MainWindowTests
    {
        App app { get { return Host.App; } }

        string Text(string control) { return app.Do(() => ((Control)app.Get(control)).Text); }
        /// <summary>
        /// A new ManagementINI is created on every call, so each read sees the file as the
        /// application last wrote it.
        /// </summary>
        string Livello() { return new ManagementINI(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CONFIGURA.INI")).ReadKey("FRENO", "Livello"); }

        [Fact]
        public void A_Start_ConnectsOverWiFiAndShowsTheUnit()
        {
            if (Host.Remote()) return;
            Assert.True(app.WaitLog("0x20"), "no InfoVer request");
            // The title gains the firmware version only after the trainer replies, hence the wait;
            // the software version is checked at once once that is there.
            Assert.True(app.WaitUntil(() => app.F.Text.Contains("Firmware ver.04.00.R31")), app.F.Text);
            Assert.Contains("Software ver: 6.0.15", app.F.Text);
            Assert.True(app.WaitUntil(() => ((ToolStripStatusLabel)app.Get("toolStripStatusLabel3")).Text == "MD-TEST01"), ((ToolStripStatusLabel)app.Get("toolStripStatusLabel3")).Text);
            // typeCONN is a byte; the expected value is cast to byte because a boxed int 3 would
            // not equal the boxed byte.
            Assert.Equal((byte)3, app.Get("typeCONN"));
            Assert.Equal("127.0.0.1", App.Era("IP_STAmode"));
            // first screen, before any resize: the caption Nm stands in the torque row (label28)
            var nm = app.Ctl<Label>("label55");
            Assert.True(app.WaitUntil(() => nm.Visible));
            // Adds label28's Top to its group box's Top to place the torque row in the group box's
            // parent; label55's Top must fall from that row to 90 pixels below it.
            int row = app.Do(() => app.Ctl<GroupBox>("groupBox3").Top + app.Ctl<Label>("label28").Top);
            Assert.InRange(app.Do(() => nm.Top), row, row + 90);
        }

        [Fact]
        public void A_Start_SecondInstanceIsRefused()
        {
            if (Host.Remote()) return;
            // Starts the built Debug net48 executable under mono, with its own folder as the
            // working directory.
            string exe = Path.Combine(App.Root, "002_QUARIRIX/bin/Debug/net48/QUARIRIX.exe");
            Func<Process> start = () => Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\"") { UseShellExecute = false, WorkingDirectory = Path.GetDirectoryName(exe) });
            Process first = start();
            // The first instance gets 6 s to start before the second one is launched.
            Thread.Sleep(6000);
            Process second = start();
            try
            {
                Thread.Sleep(6000);
                Assert.False(first.HasExited);
                Assert.False(second.HasExited);
                // Lists windows whose title is exactly one space; the assertion message treats
                // such a window as the second start's "already running" box, and empty output
                // fails the test.
                var search = Process.Start(new ProcessStartInfo("xdotool", "search --name \"^ $\"") { UseShellExecute = false, RedirectStandardOutput = true });
                string ids = search.StandardOutput.ReadToEnd();
                search.WaitForExit();
                Assert.False(string.IsNullOrWhiteSpace(ids), "the second start shows no 'already running' box");
            }
            finally { try { second.Kill(); } catch { } try { first.Kill(); } catch { } }
        }

        [Fact]
        public void B_LiveReadings_FollowTheTrainer()
        {
            if (Host.Remote()) return;
            app.Rider("rpm 90");
            app.Rider("speed 30");
            app.Rider("hr 120");
            Assert.True(app.WaitUntil(() => ((Label)app.Get("label2")).Text == "90"), "cadence");
            Assert.True(app.WaitUntil(() => int.Parse(((Label)app.Get("label1")).Text) > 0), "power");
            Assert.True(app.WaitUntil(() => ((string)app.Get("label3Velocita")).StartsWith("30")), "speed");
            Assert.True(app.WaitUntil(() => ((Label)app.Get("label28")).Text != "0"), "torque");
            Assert.True(app.WaitUntil(() => ((Label)app.Get("label3")).Text != "" && ((Label)app.Get("label3")).Text != "00:00:00"), "time");
            // Distance may use a decimal comma, so the comma is replaced and the text parsed with
            // the invariant culture; it can take up to 20 s to rise above 0.
            Assert.True(app.WaitUntil(() => double.Parse(((Label)app.Get("label4")).Text.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture) > 0, 20000), "distance");
            // Speed and cadence go back to 0 so later tests start from an idle trainer.
            app.Rider("speed 0");
            app.Rider("rpm 0");
        }

        [Fact]
        public void C_Brake_ButtonsKeysBoxAndHandlebar()
        {
            if (Host.Remote()) return;
            app.Do(() => { app.F.fSTART = false; });
            // The level read here is the base for the one-up, one-down checks that follow.
            short level = app.Do(() => app.F.StatoFreno);
            app.ClearLog();
            app.Do(() => ((Button)app.Get("button3")).PerformClick());
            // The log must show the raised level; the minus check below adds a trailing space so
            // that, for example, "StatoFreno=1" cannot match a line with "StatoFreno=12".
            Assert.True(app.WaitLog("StatoFreno=" + (level + 1)), "+ button");
            Assert.True(app.WaitUntil(() => Livello() == (level + 1).ToString()), "CONFIGURA.INI");
            app.Do(() => ((Button)app.Get("button4")).PerformClick());
            Assert.True(app.WaitLog("StatoFreno=" + level + " "), "- button");
            // The key handler is called directly with Up and Down, which must move the level by
            // one each way.
            app.Call("Form1_KeyDown", app.F, new KeyEventArgs(Keys.Up));
            Assert.True(app.WaitUntil(() => app.F.StatoFreno == level + 1), "Up key");
            app.Call("Form1_KeyDown", app.F, new KeyEventArgs(Keys.Down));
            Assert.True(app.WaitUntil(() => app.F.StatoFreno == level), "Down key");

            app.ClearLog();
            app.Do(() => { ((TextBox)app.Get("textBox1")).Text = "9"; });
            // (char)Keys.Enter is '\r', the character a text box reports for Enter, which applies
            // the typed level 9 and writes it to the INI.
            app.Call("textBox1_KeyPress", app.F, new KeyPressEventArgs((char)Keys.Enter));
            Assert.True(app.WaitLog("StatoFreno=9 "), "typed level");
            Assert.True(app.WaitUntil(() => Livello() == "9"));

            app.ClearLog();
            // Handlebar plus takes the level from 9 to 10 and minus brings it back to 9; the 0x91
            // line is what the assertion message calls the key reset.
            app.Rider("key +");
            Assert.True(app.WaitLog("StatoFreno=10 "), "handlebar +");
            Assert.True(app.WaitLog("0x91"), "key reset");
            app.Rider("key -");
            Assert.True(app.WaitLog("StatoFreno=9 "), "handlebar -");

            app.ClearLog();
            // The bike is kept moving for 2 s before button14 is pressed, which must log brake
            // mode 1, and pressing it again must log brake mode 0.
            app.Rider("rpm 80");
            app.Rider("speed 25");
            Thread.Sleep(2000);
            app.Do(() => ((Button)app.Get("button14")).PerformClick());
            Assert.True(app.WaitLog("brake mode 1"), "hold watts on");
            Thread.Sleep(2000);
            app.Do(() => ((Button)app.Get("button14")).PerformClick());
            Assert.True(app.WaitLog("brake mode 0"), "hold watts off");
            app.Rider("speed 0");
            app.Rider("rpm 0");
        }

        [Fact]
        public void D_Service_FlagReachesTheTrainerAndCountersReset()
        {
            if (Host.Remote()) return;
            app.ClearLog();
            // The info click must send fService=2 to the trainer, which appears in the log.
            app.Call("Tss_info_Click", null, EventArgs.Empty);
            Assert.True(app.WaitLog("fService=2"), "service flag");
            // app.Get returns cntAdbg boxed as int, so the check compares with an int 0 after the
            // double-click handler resets it.
            app.Set("cntAdbg", 5);
            app.Call("toolStripStatusLabel8_DoubleClick", null, EventArgs.Empty);
            Assert.Equal(0, app.Get("cntAdbg"));
        }
    }
}
