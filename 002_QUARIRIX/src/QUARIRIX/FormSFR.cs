/*
 * Edits a list of (km, slope) steps for one entry of the owner form's trnData, stored in its
 * vett_prog[2] as "km#slope" pairs joined by "@". The grid is filled from that string at
 * construction, edited with the add and remove buttons, then validated and written back by
 * savedati. Saving happens both on Salva and on any close; a failed validation shows the error and
 * keeps the form open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace QUARIRIX
{
    public partial class FormSFR : Form
    {
        /// <summary>
        /// Index into frm1.trnData of the entry being edited.
        /// </summary>
        int row_index;
        Form1 frm1;
        public FormSFR(Form1 f1, int index)
        {
            InitializeComponent();
            // Both fields must be set before loaddati, which reads them.
            row_index = index;

            frm1 = f1;
            //carico se ho già dati inseriti

            loaddati(datagrid_steps);


        }
        private void Button_aggiungi_step_Click(object sender, EventArgs e)
        {
            datagrid_steps.Rows.Add(1);
            // Labels the new row with its 1-based position, e.g. the third row shows "3".
            datagrid_steps.Rows[datagrid_steps.Rows.Count - 1].HeaderCell.Value =
                       datagrid_steps.Rows.Count.ToString(); //numero riga
        }

        private void Button_rimuovi_step_Click(object sender, EventArgs e)
        {
            // Makes removing from an empty grid a no-op.
            if (datagrid_steps.Rows.Count < 1) return;

            datagrid_steps.Rows.RemoveAt(datagrid_steps.Rows.Count - 1);
        }

        private void Button3_Click(object sender, EventArgs e)
        {

            try
            {
                // The next line's Close still raises FormClosing, which validates and writes the
                // same values a second time.
                string str = savedati(datagrid_steps);
                frm1.trnData[row_index].vett_prog[0] = "Slope";  //code
                frm1.trnData[row_index].vett_prog[1] = "Slope";  //descrizione
                frm1.trnData[row_index].vett_prog[2] = str;

                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);

            }
        }

        /// <summary>
        /// Throws on the first bad row with its 1-based number. Each row needs parsable values with
        /// no comma, 0 &lt; km &lt; 1000 and |slope| &lt; 100. For example, rows (1.5, 2) and (3,
        /// -1) give "1.5#2@3#-1". An empty grid gives an empty string.
        /// </summary>
        private string savedati(DataGridView grid)
        {
            List<string> vv = new List<string>();

            foreach (DataGridViewRow r in grid.Rows)
            {
                var cellkm = r.Cells["km"];
                var cellpendenza = r.Cells["pendenza"];
                int ii = r.Index + 1;
                float ret;
                if (cellkm.Value == null || !float.TryParse(cellkm.Value.ToString(), out ret))
                    throw new Exception(string.Format("Errore inserimento Km in riga #{0}", ii));

                if (cellpendenza.Value == null || !float.TryParse(cellpendenza.Value.ToString(), out ret))
                    throw new Exception(string.Format("Errore inserimento Pendenza in riga #{0}", ii));

                if (cellpendenza.Value.ToString().Contains(',') || cellkm.Value.ToString().Contains(','))
                    throw new Exception(string.Format("Errore inserimento dati in riga #{0}, usare il PUNTO come separatore", ii));

                float kmval = float.Parse(cellkm.Value.ToString());
                float pendenzaval = float.Parse(cellpendenza.Value.ToString());

                if (kmval <= 0)
                    throw new Exception(string.Format("Errore inserimento, valore Km non corretto in riga #{0}", ii));
                if (kmval >= 1000)
                    throw new Exception(string.Format("Errore inserimento, distanza troppo elevata in riga #{0}", ii));
                if (Math.Abs(pendenzaval) >= 100)
                    throw new Exception(string.Format("Errore inserimento, Pendenza troppo elevata in riga #{0}", ii));


                vv.Add(string.Join("#", kmval, pendenzaval));
            }

            //riunisco con @ : 123#244@123#244@123#244
            return (string.Join("@", vv));
        }


        /// <summary>
        /// Leaves the grid empty unless the entry is marked "Slope" and holds at least one '#'.
        /// Splitting "1.5#2@3#-1" adds the rows ("1.5","2") and ("3","-1") as strings.
        /// </summary>
        private void loaddati(DataGridView grid)
        {
            //verifico che sia dati progressiva sia slope
            if (frm1.trnData[row_index].vett_prog[1] != "Slope" || !frm1.trnData[row_index].vett_prog[2].Contains('#')) return;

            //separo per @
            string[] array0 = frm1.trnData[row_index].vett_prog[2].Split(new char[] { '@' });
            foreach (string str in array0)
            {
                string[] array1 = str.Split(new char[] { '#' });
                grid.Rows.Add(array1[0], array1[1]);
            }
        }

        private void Datagrid_steps_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {

        }

        private void FormSFR_FormClosing(object sender, FormClosingEventArgs e)
        {
            //2018.04.05 controllo dati
            try
            {
                string str = savedati(datagrid_steps);
                frm1.trnData[row_index].vett_prog[0] = "Slope";  //code
                frm1.trnData[row_index].vett_prog[1] = "Slope";  //descrizione
                frm1.trnData[row_index].vett_prog[2] = str;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Cancelling keeps the form open so the user can correct the reported row.
                e.Cancel = true;
            }
        }
    }
}
