// FormCred: the credentials dialog of QUARIRIX (CREDENZIALI, button8_Click_1 in Form1.Upload.cs), written
// from what its callers read: the sign-in on the web service (/api/user/generate_auth_cookie)
// with the account user and password, and the athlete's name, surname, weight and birth date.
// On a successful sign-in it sets what the uploads and the lock check read: eradll.AccountUser,
// AccountPassword (the /api sign-in of uploadF_new, get_cookie, FormPAll), eradll.login, passw
// (the old /v1 site and the "is someone signed in" tests of save_data and button TEST),
// eradll.id_utente, username_utente, cookie_all (from the reply), and Form1.nomeA, cognomeA,
// pesoA, nascitaA. They stay in those statics for the session (nothing in the code reads them
// back from a file). Esci signs out: all of them are emptied, so saving is local again.
// The bool argument is passed as false by the only caller; nothing shows what true would mean,
// so it is kept and not used.

using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using TestEra;

namespace QUARIRIX
{
    public class FormCred : Form
    {
        readonly Form1 frm;
        readonly bool mode;
        public TextBox textUser, textPassword, textNome, textCognome, textPeso;
        public DateTimePicker dateNascita;
        public Button buttonOK, buttonCancel, buttonLogout;
        public Label labelStato;

        public FormCred(Form1 f, bool b)
        {
            frm = f;
            mode = b;
            Name = "FormCred";
            Text = "Credenziali";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(340, 290);

            int y = 12;
            textUser = Row("Utente", eradll.AccountUser, ref y);
            textPassword = Row("Password", eradll.AccountPassword, ref y);
            textPassword.UseSystemPasswordChar = true;
            textNome = Row("Nome", f.nomeA, ref y);
            textCognome = Row("Cognome", f.cognomeA, ref y);
            textPeso = Row("Peso (kg)", f.pesoA > 0 ? f.pesoA.ToString("0.0", CultureInfo.InvariantCulture) : "", ref y);
            Controls.Add(new Label { Text = "Data di nascita", Location = new Point(12, y + 3), AutoSize = true });
            dateNascita = new DateTimePicker { Location = new Point(120, y), Width = 200, Format = DateTimePickerFormat.Short };
            if (f.nascitaA > dateNascita.MinDate) dateNascita.Value = f.nascitaA;
            Controls.Add(dateNascita);
            y += 32;
            labelStato = new Label
            {
                Location = new Point(12, y), Size = new Size(316, 20),
                Text = string.IsNullOrEmpty(eradll.id_utente) ? "Non collegato" : "Collegato come " + eradll.username_utente
            };
            Controls.Add(labelStato);
            y += 28;
            buttonOK = new Button { Text = "OK", Location = new Point(12, y), Size = new Size(96, 30) };
            buttonLogout = new Button { Text = "Esci", Location = new Point(122, y), Size = new Size(96, 30) };
            buttonCancel = new Button { Text = "Annulla", Location = new Point(232, y), Size = new Size(96, 30), DialogResult = DialogResult.Cancel };
            buttonOK.Click += buttonOK_Click;
            buttonLogout.Click += buttonLogout_Click;
            Controls.AddRange(new Control[] { buttonOK, buttonLogout, buttonCancel });
            AcceptButton = buttonOK;
            CancelButton = buttonCancel;
        }

        TextBox Row(string label, string value, ref int y)
        {
            Controls.Add(new Label { Text = label, Location = new Point(12, y + 3), AutoSize = true });
            var t = new TextBox { Location = new Point(120, y), Width = 200, Text = value ?? "" };
            Controls.Add(t);
            y += 32;
            return t;
        }

        void buttonOK_Click(object sender, EventArgs e)
        {
            string user = textUser.Text.Trim(), password = textPassword.Text;
            if (user == "" || password == "")
            {
                MessageBox.Show("ERROR Username or Password", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            Cursor = Cursors.WaitCursor;
            string answer = eradll.HttpGet(eradll.urlMD + "/api/user/generate_auth_cookie/?username=" + Uri.EscapeDataString(user) + "&password=" + Uri.EscapeDataString(password));
            Cursor = Cursors.Default;
            if (answer == "error")
            {
                MessageBox.Show("No Network Connection", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            JObject jo = null;
            try { jo = JObject.Parse(answer); } catch (Exception) { }
            if (jo == null || (string)jo["status"] != "ok")
            {
                MessageBox.Show("ERROR Username or Password", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            eradll.AccountUser = user;
            eradll.AccountPassword = password;
            eradll.login = user;
            eradll.passw = password;
            eradll.cookie_all = (string)jo["cookie"] ?? string.Empty;
            eradll.id_utente = (string)jo["user"]?["id"] ?? string.Empty;
            eradll.username_utente = (string)jo["user"]?["username"] ?? user;

            frm.nomeA = textNome.Text.Trim();
            frm.cognomeA = textCognome.Text.Trim();
            float peso;
            if (float.TryParse(textPeso.Text.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out peso)) frm.pesoA = peso;
            frm.nascitaA = dateNascita.Value.Date;

            labelStato.Text = "Collegato come " + eradll.username_utente;
            DialogResult = DialogResult.OK;
            Close();
        }

        void buttonLogout_Click(object sender, EventArgs e)
        {
            eradll.AccountUser = eradll.AccountPassword = string.Empty;
            eradll.login = eradll.passw = string.Empty;
            eradll.id_utente = eradll.username_utente = eradll.cookie_all = string.Empty;
            labelStato.Text = "Non collegato";
            DialogResult = DialogResult.Abort;
            Close();
        }
    }
}
