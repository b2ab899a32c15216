/*
 * Tests the three heart-rate sources chosen by typeHR and the sensors dialog that switches between
 * them, reading results off the main form. label4 holds the rate, label22 the strap serial and
 * label24 the source name; pictureBox7 is shown while a source is live and pictureBox4 when it is
 * not. ANT_HR and ANT_HR_SERIAL set what the ANT layer reports, and app.Rider sends readings from
 * the trainer side. Every control read goes through app.Do, so it runs on the form's thread.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace QUARIRIX.Tests
{
    /// <summary>The heart-rate sources (typeHR 0 ANT+ strap on the PC, 1 the trainer, 2 Bluetooth belt) and the sensors dialog.</summary>
    public class HeartRateTests
    {
        App app { get { return Host.App; } }

        /// <summary>
        /// app.Get looks the control up by field name; the cast to Control lets labels and picture
        /// boxes share these two helpers.
        /// </summary>
        string Text(string control) { return app.Do(() => ((Control)app.Get(control)).Text); }
        bool Shown(string control) { return app.Do(() => ((Control)app.Get(control)).Visible); }
        /// <summary>
        /// Opens CONFIGURA.INI afresh on every call, so it returns what the sensors dialog last
        /// wrote to disk.
        /// </summary>
        static string Ini(string section) { return new ManagementINI(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CONFIGURA.INI")).ReadKey(section, "Tipo"); }

        /// <summary>Answers the "Connect Heart Rate Belt ?" question with Yes (pictureBox4).</summary>
        void Connect() { app.Answer = "Yes"; app.Call("pictureBox4_Click", null, EventArgs.Empty); }

        /// <summary>Opens the sensors dialog (button13), picks the heart-rate source and presses OK.</summary>
        void Sensori(int typeHR, string expected)
        {
            // The click is queued rather than called, so this thread can wait for the dialog that
            // button13 opens.
            app.F.BeginInvoke(new Action(() => app.Call("button13_Click", null, EventArgs.Empty)));
            FormSensori s = null;
            Assert.True(app.WaitUntil(() => (s = Application.OpenForms.OfType<FormSensori>().FirstOrDefault()) != null), "sensors dialog");
            // The dialog must start on the current source; typeHR is a short, so it is unboxed as
            // short and then widened, because unboxing straight to int would throw
            // InvalidCastException.
            Assert.Equal((int)(short)app.Get("typeHR"), app.Do(() => s.comboHR.SelectedIndex));
            app.Do(() => { s.comboHR.SelectedIndex = typeHR; s.buttonOK.PerformClick(); });
            // The source is applied once label24 shows the expected name; on timeout the message
            // reports the label's actual text.
            Assert.True(app.WaitUntil(() => Text("label24") == expected), Text("label24"));
        }

        [Fact]
        public void A_AntStrap_RateAndSerialShown_ThenStopped()
        {
            if (Host.Remote()) return;
            Environment.SetEnvironmentVariable("ANT_HR", "150");
            Environment.SetEnvironmentVariable("ANT_HR_SERIAL", "4321");
            app.Set("typeHR", (short)0);
            // Two rounds show that the strap connects again after it has been stopped.
            for (int i = 0; i < 2; i++)
            {
                Connect();
                Assert.True(app.WaitUntil(() => Text("label4") == "150"), "strap rate: " + Text("label4"));
                Assert.True(Shown("pictureBox7"));
                // The serial can take up to 30 s to arrive after the rate is shown.
                Assert.True(app.WaitUntil(() => Text("label22") == "4321", 30000), "strap serial: " + Text("label22"));
                app.Call("pictureBox7_Click", null, EventArgs.Empty);
                // Stopping must restore all three: rate "0", the connect picture, and "-" as the
                // serial.
                Assert.True(app.WaitUntil(() => Text("label4") == "0" && Shown("pictureBox4") && Text("label22") == "-"), "stopped: " + Text("label4"));
            }
            Assert.Empty(app.Errors);
        }

        [Fact]
        public void B_AntStrap_NoStrap_SearchTimesOut()
        {
            if (Host.Remote()) return;
            // With no ANT_HR no strap answers, so the channel search must time out and close
            // within 20 s.
            Environment.SetEnvironmentVariable("ANT_HR", null);
            app.Set("typeHR", (short)0);
            Connect();
            Assert.True(app.WaitUntil(() => Shown("pictureBox7")), "searching");
            Assert.True(app.WaitUntil(() => Shown("pictureBox4"), 20000), "channel not closed");
            Assert.Equal("RX = Receiver Ch0 Search Timeout", inANTLibrary.HRClass.label_msg);
            Assert.Equal("0", Text("label4"));
            // The only recorded message box is the Heart Rate question that Connect answers.
            Assert.Equal(new[] { "Heart Rate" }, app.Boxes);
        }

        [Fact]
        public void C_Trainer_RateShownWithTypeHR1()
        {
            if (Host.Remote()) return;
            app.Set("typeHR", (short)1);
            // typeHR 1 needs no Connect: a rate from the trainer shows at once, and a rate of 0
            // returns the form to its unconnected state.
            app.Rider("hr 140");
            Assert.True(app.WaitUntil(() => Text("label4") == "140" && Shown("pictureBox7")), Text("label4"));
            app.Rider("hr 0");
            Assert.True(app.WaitUntil(() => Text("label4") == "0" && Shown("pictureBox4")), Text("label4"));
        }

        [Fact]
        public void D_BluetoothBelt_NoRadio_NothingConnects()
        {
            if (Host.Remote()) return;
            // With typeHR 2 and no Bluetooth radio, the question is asked, nothing connects and no
            // error is logged.
            app.Set("typeHR", (short)2);
            Connect();
            Assert.Equal(new[] { "Heart Rate" }, app.Boxes);
            Assert.True(app.WaitUntil(() => Shown("pictureBox4") && Text("label4") == "0"));
            Assert.Empty(app.Errors);
        }

        [Fact]
        public void E_SensorsDialog_ChangesTheSource()
        {
            if (Host.Remote()) return;
            // Strap and trainer report different rates, 130 and 140, so label4 shows which source
            // is live.
            Environment.SetEnvironmentVariable("ANT_HR", "130");
            app.Rider("hr 140");
            // The finally block always writes Tipo back to 1, the trainer source, so later tests
            // start from that setting.
            try
            {
                Sensori(0, "ANT+ (PC)");
                Assert.Equal("0", Ini("FASCIA CARDIO"));
                Assert.Equal((short)0, app.Get("typeHR"));
                Connect();
                Assert.True(app.WaitUntil(() => Text("label4") == "130"), "strap: " + Text("label4"));
                // Switching to the trainer takes effect without another Connect; the rate moves
                // from 130 to 140.
                Sensori(1, "ANT+ (MD)");
                Assert.Equal("1", Ini("FASCIA CARDIO"));
                Assert.True(app.WaitUntil(() => Text("label4") == "140"), "trainer: " + Text("label4"));
            }
            finally { new ManagementINI(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CONFIGURA.INI")).WriteFile("FASCIA CARDIO", "Tipo", "1"); }
        }
    }
}
