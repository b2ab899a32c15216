/*
 * Opens the gear control window from the main window and checks its live values, its gear setup
 * and the files that keep that setup. Open clicks the main window's button and waits for the
 * window. Setup fills in and accepts the setup dialog. Gears reads the labels of the visible
 * chainring and sprocket buttons. zData.bin, zCor.bin and zPi.bin beside the program carry the
 * setup from one opening to the next, so DeleteFiles runs first where a test needs a blank setup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace QUARIRIX.Tests
{
    /// <summary>The Zwift control window, opened from the main window: live values and the gear setup.</summary>
    public class ZwiftTests
    {
        App app { get { return Host.App; } }
        static T Field<T>(object o, string name) { return RalvaLioTests.Field<T>(o, name); }

        Zwift_Control_2 Open()
        {
            app.Do(() => app.Ctl<Button>("buttonZwift").PerformClick());
            return WebTests.FindForm<Zwift_Control_2>(app);
        }

        static void DeleteFiles()
        {
            foreach (string f in new[] { "zData.bin", "zCor.bin", "zPi.bin" }) File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, f));
        }

        // btn_setup's dialog with the given chainrings and sprockets, OK pressed
        Form_Zwift_Setup_2 Setup(Zwift_Control_2 z, string corone, string pignoni)
        {
            // Uses BeginInvoke because the button opens the setup dialog, and the test thread must
            // stay free to reach it.
            app.F.BeginInvoke(new Action(() => Field<Button>(z, "btn_setup").PerformClick()));
            var s = WebTests.FindForm<Form_Zwift_Setup_2>(app);
            // The weight is always 68 here, so test B can check that it was stored.
            app.Do(() => { s.textCorone.Text = corone; s.textPignoni.Text = pignoni; s.textPesoAtleta.Text = "68"; s.buttonOK.PerformClick(); });
            return s;
        }

        string[] Gears(Zwift_Control_2 z)
        {
            // Lists chainrings first, then sprockets; buttons with no gear are hidden and left
            // out.
            return app.Do(() => z.lista_bottoni_corone.Concat(z.lista_bottoni_pignoni).Where(b => b.Visible).Select(b => b.Text).ToArray());
        }

        [Fact]
        public void A_Open_FollowsTheRide()
        {
            if (Host.Remote()) return;
            app.Rider("rpm 90");
            app.Rider("speed 30");
            Zwift_Control_2 z = Open();
            // lb_watt must show the same text as the main window's label1.
            Assert.True(app.WaitUntil(() => Field<Label>(z, "lb_rpm").Text == "90" && Field<Label>(z, "lb_watt").Text == app.Ctl<Label>("label1").Text), "no live values " + app.Do(() => Field<Label>(z, "lb_rpm").Text + " " + Field<Label>(z, "lb_watt").Text + " " + app.Ctl<Label>("label1").Text));
            app.Rider("rpm 60");
            Assert.True(app.WaitUntil(() => Field<Label>(z, "lb_rpm").Text == "60"), "cadence not followed");
        }

        [Fact]
        public void B_Setup_ShowsTheGearsMovesTheActiveOneAndKeepsThemOnReopen()
        {
            if (Host.Remote()) return;
            DeleteFiles();
            Zwift_Control_2 z = Open();
            Assert.Empty(Gears(z));
            var s = Setup(z, "50 34", "11 12 13 14 15 17 19 21 23 25 28");
            // drawn once its dialog has returned
            Assert.True(app.WaitUntil(() => Gears(z).Length == 13), "gears: " + string.Join(" ", Gears(z)));
            string[] gears = Gears(z);
            Assert.Equal(68u, z.user_data.peso_at);
            foreach (string f in new[] { "zData.bin", "zCor.bin", "zPi.bin" }) Assert.True(File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, f)), f);

            // +/- move the active gear within the lists
            Action<string, int> click = (b, n) => app.Do(() => { for (int i = 0; i < n; i++) Field<Button>(z, b).PerformClick(); });
            // speed of the active gear at 90 rpm, wheel 2095 mm: 50x11, then 50x12
            app.Rider("rpm 90");
            Func<string> speed = () => app.Do(() => Field<Label>(z, "lb_speed").Text);
            // 90 rpm × 50/11 × 2.095 m = 857 m/min, and × 60 / 1000 = 51.4 km/h. With 12 teeth it
            // is 785.6 m/min, which gives 47.1.
            Assert.True(app.WaitUntil(() => speed() == "51.4"), "speed " + speed());
            click("button_PIU_pignone", 1);
            Assert.True(app.WaitUntil(() => speed() == "47.1"), "speed " + speed());
            // Indexes stop at the list ends: 1 + 14 clicks leave the sprocket at 10, the last of
            // 11. The chainring stays at 0 going down and stops at 1 going up.
            click("button_PIU_pignone", 14);
            Assert.Equal(10, app.Do(() => Field<int>(z, "index_pignone_attivo")));
            click("button_MENO_corona", 1);
            Assert.Equal(0, app.Do(() => Field<int>(z, "index_corona_attiva")));
            click("button_PIU_corona", 3);
            Assert.Equal(1, app.Do(() => Field<int>(z, "index_corona_attiva")));
            // 10 − 4 = 6.
            click("button_MENO_pignone", 4);
            Assert.Equal(6, app.Do(() => Field<int>(z, "index_pignone_attivo")));

            app.Do(() => z.Close());
            // The reopened window reads the saved files, so gears and weight must match what was
            // set.
            z = Open();
            Assert.Equal(gears, Gears(z));
            Assert.Equal(68u, z.user_data.peso_at);
        }

        [Fact]
        public void C_Setup_RefusedLeavesTheWindowAsItWas()
        {
            if (Host.Remote()) return;
            DeleteFiles();
            Zwift_Control_2 z = Open();
            // Four chainrings and a non-number must both be refused.
            foreach (string corone in new[] { "50 39 34 30", "50 x" })
            {
                int boxes = app.Boxes.Count;
                var s = Setup(z, corone, "11 12");
                Assert.True(app.WaitUntil(() => app.Boxes.Count > boxes), "not refused: " + corone);
                // A refused setup must keep its dialog open; Cancel then closes it.
                Assert.True(app.Do(() => s.Visible), "refused setup closes");
                app.Do(() => s.buttonCancel.PerformClick());
                Assert.True(app.WaitUntil(() => !s.Visible));
            }
            Assert.Empty(Gears(z));
            Assert.Empty(z.lista_corone);
            // Nothing was applied: no gears, no chainrings, and the weight is still 70.
            Assert.Equal(70u, z.user_data.peso_at);
        }
    }
}
