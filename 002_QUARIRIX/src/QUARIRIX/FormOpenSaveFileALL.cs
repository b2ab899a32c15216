using System;
using System.Windows.Forms;
using Newtonsoft.Json;
using TestEra;

namespace QUARIRIX
{
    /// <summary>
    /// The web file dialog of RalvaLio (001_RalvaLio/src/RalvaLio/FormOpenSaveFileALL.cs, compiled
    /// into QUARIRIX by a link in QUARIRIX.csproj), reading and writing through the adapter
    /// RalvaLio.FormGrafico below what QUARIRIX keeps in TestEra.eradll and Form1. It sets
    /// eradll.opensaveLocale: 1 a file was downloaded into TEMP\TEMP, 0 pick a local file, -1
    /// cancel.
    /// </summary>
    public class FormOpenSaveFileALL : RalvaLio.FormOpenSaveFileALL
    {
        // QUARIRIX asks with 2 for a test; the dialog lists the tests with its layout 1.
        public FormOpenSaveFileALL(int tipo, Form1 f) : base(new RalvaLio.FormGrafico(f), tipo == 2 ? 1 : tipo)
        {
            Name = "FormOpenSaveFileALL";
        }
    }
}

namespace RalvaLio
{
    /// <summary>
    /// What RalvaLio's FormOpenSaveFileALL reads from its FormGrafico, taken from QUARIRIX: the
    /// account and site in TestEra.eradll, the rider and the list of workouts done in Form1.
    /// </summary>
    public class FormGrafico
    {
        QUARIRIX.Form1 frm;
        public string file_selezionato_eseguito = String.Empty;

        public FormGrafico(QUARIRIX.Form1 f)
        {
            frm = f;
        }

        public int opensaveLocale { get { return eradll.opensaveLocale; } set { eradll.opensaveLocale = value; } }
        public bool oldSite { get { return eradll.oldSite; } }
        public string urlMD { get { return eradll.urlMD; } }
        public string login { get { return eradll.login; } }
        public string passw { get { return eradll.passw; } }
        public string id_utente { get { return eradll.id_utente; } }
        public string username_utente { get { return eradll.AccountUser; } }
        public string password_utente { get { return eradll.AccountPassword; } }
        public int syncAuto { get { return eradll.syncAuto; } }
        public string Nome { get { return frm.nomeA; } set { frm.nomeA = value; } }
        public string Cognome { get { return frm.cognomeA; } set { frm.cognomeA = value; } }
        public string Eta { get { return frm.nascitaA.ToShortDateString(); } }
        public DataGridView dGV { get { return frm.resultGrid; } }

        public void backup_datagrid(DataGridView tabella)
        {
            frm.backup_datagrid(tabella);
        }

        // reply of getAllenamenti (old site)
        internal class TrainingProgramList : eradll.TrainingProgramList
        {
        }
    }

    public class Database1DataSet : QUARIRIX.Database1DataSet
    {
    }
}

namespace RalvaLio.Database1DataSetTableAdapters
{
    public class AllenamentiEseguitiTableAdapter : QUARIRIX.Database1DataSetTableAdapters.AllenamentiEseguitiTableAdapter
    {
    }
}

namespace TestEra
{
    // what RalvaLio's dialog uses of its own eradll when it deletes a workout on the site
    partial class eradll
    {
        public class UtenteLogin
        {
            [JsonProperty(PropertyName = "user")]
            public DatiUtenteLogin user { get; set; }
        }

        public class DatiUtenteLogin
        {
            [JsonProperty(PropertyName = "id")]
            public string id { get; set; }
        }
    }
}
