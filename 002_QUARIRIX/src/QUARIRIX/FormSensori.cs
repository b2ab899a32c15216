using System.IO;
using System.Windows.Forms;

namespace QUARIRIX
{
    /// <summary>
    /// Sensors dialog opened by button13: the power source (tipoW 0 QUARIRIX, 1 SRM), the heart-rate
    /// source (typeHR 0 ANT+ strap on the PC, 1 the rate the trainer reports, 2 Bluetooth belt) and
    /// the power averaging (nMedieG 1, 2, 4, 8). OK sets them in Form1 and keeps tipoW and typeHR in
    /// CONFIGURA.INI ([WATT] Tipo, [FASCIA CARDIO] Tipo), where Form1 reads them at start; nMedieG
    /// is forced to 4 there. Closing it otherwise changes nothing.
    /// </summary>
    public class FormSensori : Form
    {
        readonly Form1 frm;
        public readonly ComboBox comboWatt = new ComboBox(), comboHR = new ComboBox(), comboMedie = new ComboBox();
        public readonly Button buttonOK = new Button();
        static readonly short[] medie = { 1, 2, 4, 8 };

        public FormSensori(Form1 f)
        {
            frm = f;
            Text = "Sensori";
            Name = "FormSensori";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new System.Drawing.Size(300, 170);
            Label labelWatt = new Label(), labelHR = new Label(), labelMedie = new Label();
            labelWatt.SetBounds(20, 18, 110, 20); labelWatt.Text = "Potenza";
            labelHR.SetBounds(20, 53, 110, 20); labelHR.Text = "Fascia cardio";
            labelMedie.SetBounds(20, 88, 110, 20); labelMedie.Text = "Medie";
            comboWatt.SetBounds(140, 15, 140, 25); comboHR.SetBounds(140, 50, 140, 25); comboMedie.SetBounds(140, 85, 140, 25);
            comboWatt.DropDownStyle = comboHR.DropDownStyle = comboMedie.DropDownStyle = ComboBoxStyle.DropDownList;
            comboWatt.Items.AddRange(new object[] { "QUARIRIX", "SRM" });
            comboHR.Items.AddRange(new object[] { "ANT+ (PC)", "ANT+ (MD)", "BT" });
            comboMedie.Items.AddRange(new object[] { "No", "Min", "Med", "Max" });
            if (frm.tipoW >= 0 && frm.tipoW < comboWatt.Items.Count) comboWatt.SelectedIndex = frm.tipoW;
            if (frm.typeHR >= 0 && frm.typeHR < comboHR.Items.Count) comboHR.SelectedIndex = frm.typeHR;
            comboMedie.SelectedIndex = System.Array.IndexOf(medie, frm.nMedieG);
            buttonOK.SetBounds(160, 125, 120, 30); buttonOK.Text = "OK";
            buttonOK.Click += (s, e) => Salva();
            Controls.AddRange(new Control[] { labelWatt, comboWatt, labelHR, comboHR, labelMedie, comboMedie, buttonOK });
        }

        /// <summary>Sets the choices in Form1 and CONFIGURA.INI; a list left empty keeps its value.</summary>
        void Salva()
        {
            ManagementINI setupI = new ManagementINI(Path.GetDirectoryName(Application.ExecutablePath) + "\\CONFIGURA.INI");
            if (comboWatt.SelectedIndex >= 0)
            {
                frm.tipoW = (short)comboWatt.SelectedIndex;
                setupI.WriteFile("WATT", "Tipo", frm.tipoW.ToString());
            }
            if (comboHR.SelectedIndex >= 0)
            {
                frm.typeHR = (short)comboHR.SelectedIndex;
                setupI.WriteFile("FASCIA CARDIO", "Tipo", frm.typeHR.ToString());
            }
            if (comboMedie.SelectedIndex >= 0) frm.nMedieG = medie[comboMedie.SelectedIndex];
            DialogResult = DialogResult.OK;
        }
    }
}
