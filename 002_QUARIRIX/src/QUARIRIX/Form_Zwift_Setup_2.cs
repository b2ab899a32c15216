// Form_Zwift_Setup_2: the setup dialog of Zwift_Control_2 (btn_setup_Click), written from what
// that window reads after it closes: the chainrings and sprockets as tooth counts, bound by
// position to the window's gear buttons (as get_gear_list binds them), and the athlete's data
// (user_data: athlete's weight, bike's weight, wheel circumference in mm). OK stores them;
// a list longer than its buttons or a value that is not a number is refused and the dialog stays
// open. Annulla changes nothing.

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace QUARIRIX
{
    public class Form_Zwift_Setup_2 : Form
    {
        readonly Zwift_Control_2 zc;
        public TextBox textCorone, textPignoni, textPesoAtleta, textPesoBici, textSviluppo;
        public Button buttonOK, buttonCancel;

        public Form_Zwift_Setup_2(Zwift_Control_2 zc)
        {
            this.zc = zc;
            Text = "Setup";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(420, 230);

            int y = 12;
            textCorone = Row("Corone (denti)", string.Join(" ", zc.lista_corone.Select(g => g.value)), ref y);
            textPignoni = Row("Pignoni (denti)", string.Join(" ", zc.lista_pignoni.Select(g => g.value)), ref y);
            textPesoAtleta = Row("Peso atleta (kg)", zc.user_data.peso_at.ToString(), ref y);
            textPesoBici = Row("Peso bici (kg)", zc.user_data.peso_bi.ToString(), ref y);
            textSviluppo = Row("Sviluppo ruota (mm)", zc.user_data.sviluppo.ToString(), ref y);
            buttonOK = new Button { Text = "OK", Location = new Point(12, y), Size = new Size(96, 30) };
            buttonCancel = new Button { Text = "Annulla", Location = new Point(312, y), Size = new Size(96, 30), DialogResult = DialogResult.Cancel };
            buttonOK.Click += buttonOK_Click;
            Controls.AddRange(new Control[] { buttonOK, buttonCancel });
            AcceptButton = buttonOK;
            CancelButton = buttonCancel;
        }

        TextBox Row(string label, string value, ref int y)
        {
            Controls.Add(new Label { Text = label, Location = new Point(12, y + 3), AutoSize = true });
            var t = new TextBox { Location = new Point(150, y), Width = 258, Text = value };
            Controls.Add(t);
            y += 32;
            return t;
        }

        // the tooth counts of text bound by position to buttons; null if one is not a number or
        // there are more than buttons
        static List<Zwift_Control_2.gear> Marce(string text, List<Button> buttons)
        {
            string[] denti = text.Split(new[] { ' ', ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
            var marce = new List<Zwift_Control_2.gear>();
            int n;
            if (denti.Length > buttons.Count) return null;
            for (int i = 0; i < denti.Length; i++)
            {
                if (!int.TryParse(denti[i], out n)) return null;
                marce.Add(new Zwift_Control_2.gear(n.ToString(), n, buttons[i]));
            }
            return marce;
        }

        void buttonOK_Click(object sender, EventArgs e)
        {
            List<Zwift_Control_2.gear> corone = Marce(textCorone.Text, zc.lista_bottoni_corone);
            List<Zwift_Control_2.gear> pignoni = Marce(textPignoni.Text, zc.lista_bottoni_pignoni);
            uint pesoAtleta, pesoBici, sviluppo;
            if (corone == null || pignoni == null || !uint.TryParse(textPesoAtleta.Text, out pesoAtleta)
                || !uint.TryParse(textPesoBici.Text, out pesoBici) || !uint.TryParse(textSviluppo.Text, out sviluppo))
            {
                MessageBox.Show("Valori non validi: al massimo " + zc.lista_bottoni_corone.Count + " corone e "
                    + zc.lista_bottoni_pignoni.Count + " pignoni, solo numeri interi.", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            zc.lista_corone = corone;
            zc.lista_pignoni = pignoni;
            zc.user_data = new Zwift_Control_2.dati_utente(pesoAtleta, pesoBici, sviluppo);
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
