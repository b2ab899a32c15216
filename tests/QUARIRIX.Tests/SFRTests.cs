/*
 * Drives the slope editor of one plan-grid row through the running App. Open raises the grid's
 * double-click handler and waits for the FormSFR it shows. Add appends a step row to that editor
 * and types its two cells. The fact saves, reopens and saves again, checking the joined string
 * kept in the row's vett_prog each time.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace QUARIRIX.Tests
{
    /// <summary>The SFR slope editor of a step of the plan grid.</summary>
    public class SFRTests
    {
        App app { get { return Host.App; } }

        // a double click on row of the plan grid: its editor
        FormSFR Open(int row)
        {
            var grid = app.Ctl<DataGridView>("dataGridView1");
            // OnCellDoubleClick is protected on DataGridView, so it is reached by reflection with
            // the non-public instance flags; the event names column 1 of the row.
            MethodInfo dbl = typeof(DataGridView).GetMethod("OnCellDoubleClick", BindingFlags.Instance | BindingFlags.NonPublic);
            // The handler is posted with BeginInvoke rather than run through Do, so the test
            // thread is free to look for the editor while the handler is still running.
            app.F.BeginInvoke(new Action(() => dbl.Invoke(grid, new object[] { new DataGridViewCellEventArgs(1, row) })));
            return WebTests.FindForm<FormSFR>(app);
        }

        static DataGridView Steps(FormSFR f) { return RalvaLioTests.Field<DataGridView>(f, "datagrid_steps"); }

        void Add(FormSFR f, string km, string pendenza)
        {
            app.Do(() =>
            {
                RalvaLioTests.Field<Button>(f, "button_aggiungi_step").PerformClick();
                // The row to fill is taken as the last one, so this relies on the add button
                // appending its row at the end of datagrid_steps.
                var r = Steps(f).Rows[Steps(f).Rows.Count - 1];
                r.Cells["km"].Value = km;
                r.Cells["pendenza"].Value = pendenza;
            });
        }

        [Fact]
        public void A_DoubleClickOnAPlanRow_EditsAndKeepsItsSlopes()
        {
            if (Host.Remote()) return;
            // two steps typed into the plan grid
            app.Do(() => app.Ctl<DataGridView>("dataGridView1").Rows.Add(2));
            FormSFR f = Open(1);
            Add(f, "2.5", "4");
            Add(f, "1", "-3");
            app.Do(() => RalvaLioTests.Field<Button>(f, "button3").PerformClick());
            Assert.True(app.WaitUntil(() => !f.Visible), "Salva does not close");
            var steps = (tData[])app.Get("trnData");
            // Worked example: the rows 2.5/4 and 1/-3 are stored as "2.5#4@1#-3", with km and
            // slope joined by '#' and rows by '@'; slots 0 and 1 both read "Slope".
            Assert.Equal(new[] { "Slope", "Slope", "2.5#4@1#-3" }, steps[1].vett_prog.Take(3).ToArray());
            // Row 0 was never edited, so its slot stays null: only the double-clicked row receives
            // the string.
            Assert.Null(steps[0].vett_prog[2]);

            // reopened: both rows; a comma is refused and the editor stays open
            f = Open(1);
            // Reopening must rebuild both rows from the stored string, read back in row order as
            // km then slope.
            Assert.Equal(new[] { "2.5", "4", "1", "-3" }, app.Do(() => Steps(f).Rows.Cast<DataGridViewRow>().SelectMany(r => new[] { r.Cells[0].Value.ToString(), r.Cells[1].Value.ToString() }).ToArray()));
            Add(f, "2,5", "1");
            app.Do(() => RalvaLioTests.Field<Button>(f, "button3").PerformClick());
            // A comma in the km cell raises a box titled "Errore"; the editor stays open and the
            // stored string keeps its earlier value.
            Assert.True(app.WaitUntil(() => app.Boxes.Contains("Errore")), "comma not refused");
            Assert.True(app.Do(() => f.Visible), "editor closed on a comma");
            Assert.Equal("2.5#4@1#-3", steps[1].vett_prog[2]);
        }
    }
}
