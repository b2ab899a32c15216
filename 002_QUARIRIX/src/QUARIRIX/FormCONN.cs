using System;
using System.IO.Ports;
using System.Windows.Forms;

namespace QUARIRIX
{
    /// <summary>
    /// Connection dialog shown by the Form1 constructor: USB (typeCONN 1), Bluetooth serial on a
    /// COM port (typeCONN 2, bcom) or Wi-Fi (typeCONN 3). In station mode the Wi-Fi address is the
    /// CONFIGURA.INI [WiFi] IP that Form1 keeps in Server_IP. Closing it leaves typeCONN at 0.
    /// </summary>
    public class FormCONN : Form
    {
        readonly Form1 frm;
        readonly ComboBox comboPorte = new ComboBox();
        public readonly Button buttonUSB = new Button(), buttonBT = new Button(), buttonWiFi = new Button();

        public FormCONN(Form1 f)
        {
            frm = f;
            Text = "Connessione";
            Name = "FormCONN";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new System.Drawing.Size(300, 150);
            buttonUSB.SetBounds(20, 15, 120, 30); buttonUSB.Text = "USB";
            buttonWiFi.SetBounds(160, 15, 120, 30); buttonWiFi.Text = "Wi-Fi";
            comboPorte.SetBounds(20, 65, 120, 30); comboPorte.DropDownStyle = ComboBoxStyle.DropDownList;
            buttonBT.SetBounds(160, 62, 120, 30); buttonBT.Text = "Bluetooth (COM)";
            comboPorte.Items.AddRange(SerialPort.GetPortNames());
            if (comboPorte.Items.Count > 0) comboPorte.SelectedIndex = 0; else buttonBT.Enabled = false;
            buttonUSB.Click += (s, e) => Scegli(1);
            buttonBT.Click += (s, e) => { frm.bcom = comboPorte.Text; Scegli(2); };
            buttonWiFi.Click += (s, e) => { TestEra.eradll.IP_STAmode = frm.Server_IP; Scegli(3); };
            Controls.AddRange(new Control[] { buttonUSB, buttonWiFi, comboPorte, buttonBT });
        }

        void Scegli(byte tipo)
        {
            frm.typeCONN = tipo;
            DialogResult = DialogResult.OK;
        }
    }
}
