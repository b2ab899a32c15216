/*
 * Uploads a training CSV to a remote service and launches a helper executable from this form. The
 * upload button opens a file dialog, whose FileOk handler passes any ".csv" file to UploadCSV.
 * UploadCSV first authenticates with the account credentials held in TestEra.eradll, storing the
 * returned cookie and user id there. It then reads the file, checks its header, and posts its
 * lines as form fields together with that cookie and id. The result or error is reported to the
 * user in a message box.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.IO;

using System.Net;
using Newtonsoft.Json.Linq;
using System.ComponentModel;

namespace QUARIRIX
{
    public partial class FormPAll : Form
    {
        private void UploadCSV(string file, string tipo)
        {


            #region autenticazione

            string url = TestEra.eradll.urlMD + "/api/user/generate_auth_cookie/?" + "username=" + Uri.EscapeDataString(TestEra.eradll.AccountUser ?? string.Empty) + "&" + "password=" + Uri.EscapeDataString(TestEra.eradll.AccountPassword ?? string.Empty);

            string json;
            JObject jsonObj = null;
            json = TestEra.eradll.HttpGet(url);
            // The raw text must contain the status "ok" before it is parsed; any other reply ends
            // the upload silently, with no message.
            if (json.Contains("\"status\":\"ok\""))
            {
                // parse response
                jsonObj = JObject.Parse(json);
                // get cookie
                TestEra.eradll.cookie_all = (string)jsonObj["cookie"];
                // get id
                TestEra.eradll.id_utente = (string)jsonObj["user"]["id"];
                if ((string)jsonObj["status"] != "ok")
                {

                    return;
                }

            }
            else
            {
                return;
            }
            #endregion
            #region postfile
            // the URL to process the request
            string postdata;
            string result = string.Empty;

            string posturl = "http://www.trainingservice.example/api/md/post_allenamento_da_eseguire/";
            NameValueCollection postData = new NameValueCollection();
            string licenza = "-";

            // The cookie is set by the authentication step above, so that step must finish before
            // any form field is built.
            postData.Add("auth_cookie", TestEra.eradll.cookie_all);

            #region CSV
            string a;
            string[] a1 = new string[35];
            // The second argument turns off byte-order-mark detection, so the reader decodes the
            // file with its default UTF-8 encoding.
            StreamReader SR = new StreamReader(@file, false);
            try
            {
                // If the file is empty, ReadLine returns null and Split throws; the catch below
                // still sends the file name as "nome".
                a = SR.ReadLine();
                a1 = a.Split(';');
                // Every branch sends the same "nome": the text after the last backslash in the
                // path, for example "run1.csv" from "C:\data\run1.csv".
                string[] word = file.Split('\\');

                if (a1[0] != null)
                {

                    if (a1[0].Length > 1)
                    {
                        postData.Add("nome", (word.Last()));
                    }
                    else
                    {
                        postData.Add("nome", (word.Last()));
                    }

                }
                else
                {
                    postData.Add("nome", (word.Last()));
                }


            }
            catch
            {
                string[] word = file.Split('\\');
                postData.Add("nome", (word.Last()));
            }
            postData.Add("tipo", tipo);
            postData.Add("id_allenatore", TestEra.eradll.id_utente);
            postData.Add("id_utente[0]", TestEra.eradll.id_utente);

            string a2;
            string[] aa;
            try
            {
                // Lines two to four are skipped, and the fifth line must start with the field
                // "Nr.", or the upload stops with an error message.
                SR.ReadLine();
                SR.ReadLine();
                SR.ReadLine();
                a2 = SR.ReadLine();
                aa = a2.Split(';');
                try
                {
                    if (a2.Split(';').First() != "Nr.")
                    {
                        MessageBox.Show("Errore! \n Questo file non può essere caricato", "Errore Upload", MessageBoxButtons.OK, MessageBoxIcon.Error);

                        SR.Close();
                        return;
                    }
                }
                catch (Exception)
                {
                    SR.Close();
                    return;

                }

            }
            catch
            {
                // This path is reached when the file ends before its fifth line; the reader is
                // closed and the method returns without a message.
                SR.Close();
                return;
            }

            string dati_cuore = @";;;;;;;;;;;;;;;;;;;;;;";

            
            int cnt = 0;
            // The loop sends up to 206 following lines as dati[0] to dati[205] and stops early at
            // end of stream.
            for (cnt = 0; cnt < 102 + 104; cnt++)
            {
                string s = "dati" + "[" + cnt.ToString() + "]";
                try
                {
                    if (SR.EndOfStream == true)
                    {
                        break;
                    }
                    postdata = SR.ReadLine();
                    postData.Add(s, postdata);
                    if (cnt == (102 + 98))
                        licenza = postdata;
                    else if (cnt == (102 + 99))
                        dati_cuore = postdata;

                }
                catch
                {


                }



            }
            SR.Close();
            postData.Add("licenza", licenza); 
            postData.Add("dati_cuore", dati_cuore);
            #endregion
            try
            {
                using (WebClient client = new WebClient())
                {
                    // UploadValues sends the collection as a form-encoded POST and returns the raw
                    // response body.
                    byte[] responseArray = client.UploadValues(posturl, postData); // raw response

                    result = Encoding.UTF8.GetString(responseArray); // full response


                    // Success is shown only when the reply contains "ok"; any other successful
                    // reply shows nothing.
                    if (result.Contains("ok"))
                    {
                        MessageBox.Show("Allenamento Caricato");
                    }

                }
            }
            catch (WebException ex)
            {
                // When the server returned an error response, its body is shown; otherwise the
                // exception message is shown.
                if (ex.Response != null)
                {
                    using (StreamReader oSR = new StreamReader(ex.Response.GetResponseStream()))
                    {
                        result = oSR.ReadToEnd();
                    }
                }
                MessageBox.Show("Errore! \n " + (result != string.Empty ? result : ex.Message), "Errore Upload", MessageBoxButtons.OK, MessageBoxIcon.Error);

            }

            #endregion
        }
        private void openfiledialog_upload_FileOk(object sender, CancelEventArgs e)
        {


            // GetExtension keeps the dot and the comparison is case-sensitive, so only names
            // ending exactly in ".csv" are uploaded.
            if (Path.GetExtension(openfiledialog_upload.FileName) != ".csv")
                return;
            UploadCSV(openfiledialog_upload.FileName, "Allenamento");
        }
        private void button12_Click(object sender, EventArgs e)
        {
            openfiledialog_upload.ShowDialog();
        }
        private void button13_Click(object sender, EventArgs e)
        {
            // The helper is started only when no process with that name is running. It is started
            // from the application's own folder with the argument "IcalcMDPro".
            if (System.Diagnostics.Process.GetProcessesByName("GOBATCALCN").Length != 0)
                return;
            process1.StartInfo.FileName = System.IO.Path.GetDirectoryName(Application.ExecutablePath) + "\\GOBATCALCN.exe";

            process1.StartInfo.Arguments = "IcalcMDPro";
            process1.Start();

        }
        
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
