/*
 * Holds one athlete's personal and body data and moves it between memory, a binary stream, and an
 * INI archive plus a picture file. Eta and FCMaxTeorica are computed on each read from Nascita and
 * Sesso. Read and Write must keep one field order, just as SalvaInArchivio and CaricaDaArchivio
 * must keep one set of sections, keys and picture paths. The binary form omits Sesso and Foto, so
 * Read leaves them as they were.
 */
using System;
using System.Drawing;
using Utility;

public class ManagementAtleta
{

    public string Nome
    {
        get { return nNome; }
        set { nNome = value; }
    }
    public string Cognome
    {
        get { return nCognome; }
        set { nCognome = value; }
    }

    public string Indirizzo
    {
        get { return nIndirizzo; }
        set { nIndirizzo = value; }
    }

    public string Citta
    {
        get { return nCitta; }
        set { nCitta = value; }
    }

    public string Prov
    {
        get { return nProv; }
        set { nProv = value; }
    }

    public string CAP
    {
        get { return nCAP; }
        set { nCAP = value; }
    }
    public string Telefono
    {
        get { return nTelefono; }
        set { nTelefono = value; }
    }
    public string Telefono2
    {
        get { return nTelefono2; }
        set { nTelefono2 = value; }
    }
    public string EMail
    {
        get { return nemail; }
        set { nemail = value; }
    }

    private DateTime nascita;
    public DateTime Nascita
    {
        get { return nascita; }
        set { nascita = value; }
    }
    public string Note
    {
        get { return note; }
        set { note = value; }
    }
    public string Peso
    {
        get { return nPeso; }
        set { nPeso = value; }
    }
    public string MassaG
    {
        get { return nMassaG; }
        set { nMassaG = value; }
    }

    public string Altezza
    {
        get { return nAltezza; }
        set { nAltezza = value; }
    }

    private int nSesso;
    public int Sesso
    {
        get { return nSesso; }
        set { nSesso = value; }
    }

    /// <summary>
    /// Stored and saved as given; nothing in this class derives it from Peso and Altezza.
    /// </summary>
    public float Bmi { get; set; }

    /// <summary>
    /// Whole years from birth to today, via Years. A Nascita still at its default, year 1, counts
    /// as unset and gives 0.
    /// </summary>
    public int Eta
    {
        get
        {
            if (nascita == null) return 0;
            if (nascita.Year == 1) return 0;
            return Years(nascita, DateTime.Today);
        }
    }

    /// <summary>
    /// Sesso 0 gives 220 minus age. Any other value, including the -1 from CaricaDaArchivio, gives
    /// 226 minus age. For Eta 30 that is "190" or "196".
    /// </summary>
    public string FCMaxTeorica
    {
        get
        {
            if (nascita == null) return "N.D.";
            if (nascita.Year == 1) return "N.D.";
            if (Sesso == 0)
            {
                return (220 - Eta).ToString();
            }
            else
            {
                return (226 - Eta).ToString();
            }
        }
    }

    public Image Foto { get; set; }

    private string nNome = "";
    private string nCognome = "";
    private string nIndirizzo = "";
    private string nCitta = "";
    private string nProv = "";
    private string nCAP = "";
    private string nTelefono = "";
    private string nTelefono2 = "";
    private string nemail = "";
    private string note = "";
    private string nPeso = "";
    private string nMassaG = "";
    private string nAltezza = "";



    public ManagementAtleta()
    {
    }

    /// <summary>
    /// Copies every backing field plus Bmi from aa. Foto is an Image reference, so both objects
    /// then share the same picture object.
    /// </summary>
    public void Copy(ManagementAtleta aa)
    {
        nNome = aa.nNome;
        nCognome = aa.nCognome;
        nCitta = aa.nCitta;
        nProv = aa.nProv;
        nCAP = aa.nCAP;
        nTelefono = aa.nTelefono;
        nTelefono2 = aa.nTelefono2;
        nPeso = aa.nPeso;
        nMassaG = aa.nMassaG;
        nemail = aa.nemail;
        nascita = aa.nascita;
        note = aa.note;
        nAltezza = aa.nAltezza;
        nSesso = aa.nSesso;
        nIndirizzo = aa.nIndirizzo;

        Bmi = aa.Bmi;
        Foto = aa.Foto;
    }

    /// <summary>
    /// Identity is first name, surname and birth date only. The strings are compared ordinally and
    /// case-sensitively.
    /// </summary>
    public bool Equal(ManagementAtleta aa)
    {
        if ((nNome == aa.nNome) && (nCognome == aa.nCognome) && (nascita == aa.nascita)) return true;
        return false;
    }

    /// <summary>
    /// Takes the year difference minus one, then adds one back unless end's month and day fall
    /// before start's. Example: start 10 May 1990 gives 33 on 9 May 2024 and 34 on 10 May 2024.
    /// </summary>
    public int Years(DateTime start, DateTime end)
    {
        var result = end.Year - start.Year - 1;
        if (!(end.Month <= start.Month && (end.Month != start.Month || end.Day < start.Day))) result += 1;
        return result;
    }
    




    /// <summary>
    /// Fields must be read in exactly the order Write emits them, or every later field is misread.
    /// Nascita round-trips as current-culture short date text, so it must be read under the culture
    /// that wrote it.
    /// </summary>
    public void Read(System.IO.BinaryReader f)
    {
        Nome = f.ReadString();
        Cognome = f.ReadString();
        Nascita = DateTime.Parse(f.ReadString());
        Peso = f.ReadString();
        Altezza = f.ReadString();
        Bmi = f.ReadSingle();
        MassaG = f.ReadString();
        Indirizzo = f.ReadString();
        Citta = f.ReadString();
        Prov = f.ReadString();
        CAP = f.ReadString();
        Telefono = f.ReadString();
        Telefono2 = f.ReadString();
        EMail = f.ReadString();
        Note = f.ReadString();
    }

    internal void Write(System.IO.BinaryWriter f)
    {
        f.Write(Nome);
        f.Write(Cognome);
        f.Write(Nascita.ToShortDateString());
        f.Write(Peso);
        f.Write(Altezza);
        f.Write(Bmi);
        f.Write(MassaG);
        f.Write(Indirizzo);
        f.Write(Citta);
        f.Write(Prov);
        f.Write(CAP);
        f.Write(Telefono);
        f.Write(Telefono2);
        f.Write(EMail);
        f.Write(Note);
    }

    /// <summary>
    /// Every key goes under section "Atleta " plus ii+1, so index 0 uses section "Atleta 1". The
    /// picture file uses ii itself, so the same athlete's image is pic0.jpg in picPath.
    /// </summary>
    internal void SalvaInArchivio(int ii, ManagementINI ArchINI, string picPath)
    {
        string s = String.Empty;
        string u = String.Empty;
        //
        ArchINI.WriteFile("Atleta " + (ii + 1).ToString(), "Nome:", Nome);
        ArchINI.WriteFile("Atleta " + (ii + 1).ToString(), "Cognome:", Cognome);
        ArchINI.WriteFile("Atleta " + (ii + 1).ToString(), "Data Nascita:", Nascita.ToLongDateString());
        ArchINI.WriteFile("Atleta " + (ii + 1).ToString(), "Peso:", Peso);
        ArchINI.WriteFile("Atleta " + (ii + 1).ToString(), "Altezza:", Altezza);
        ArchINI.WriteFile("Atleta " + (ii + 1).ToString(), "MassaG:", MassaG);
        ArchINI.WriteFile("Atleta " + (ii + 1).ToString(), "Sesso:", Sesso.ToString());
        ArchINI.WriteFile("Atleta " + (ii + 1).ToString(), "Bmi:", Bmi.ToString("0.0"));
        // Line breaks become "__" so the value fits on one INI line, as with Note below.
        // CaricaDaArchivio turns "__" back into line breaks, so a literal "__" in the text returns
        // as a line break.
        s = Indirizzo.Replace("\r\n", "__");
        ArchINI.WriteFile("Atleta " + (ii + 1).ToString(), "Indirizzo:", s);
        ArchINI.WriteFile("Atleta " + (ii + 1).ToString(), "Citta:", Citta);
        ArchINI.WriteFile("Atleta " + (ii + 1).ToString(), "Prov:", Prov);
        ArchINI.WriteFile("Atleta " + (ii + 1).ToString(), "CAP:", CAP);
        ArchINI.WriteFile("Atleta " + (ii + 1).ToString(), "e-mail:", EMail);
        ArchINI.WriteFile("Atleta " + (ii + 1).ToString(), "Telefono:", Telefono);
        ArchINI.WriteFile("Atleta " + (ii + 1).ToString(), "Telefono2:", Telefono2);
        u = Note.Replace("\r\n", "__");
        ArchINI.WriteFile("Atleta " + (ii + 1).ToString(), "Note:", u);
        //
        if (Foto == null) return;
        // With no picture the method has already returned, and any earlier picN.jpg stays in
        // place. Save errors are swallowed, so the INI data can be stored while the picture is
        // not.
        try
        {
            Foto.Save(picPath + "\\pic" + ii.ToString() + ".jpg");
        }
        catch
        {
        }

    }
    /// <summary>
    /// Mirrors SalvaInArchivio's sections and keys. Bmi is not read here, so it keeps its prior
    /// value.
    /// </summary>
    internal void CaricaDaArchivio(int ii, ManagementINI ArchINI, string picPath)
    {
        string s = String.Empty;
        string u = String.Empty;
        //
        Nome = ArchINI.ReadKey("Atleta " + (ii + 1).ToString(), "Nome:");
        Cognome = ArchINI.ReadKey("Atleta " + (ii + 1).ToString(), "Cognome:");
        try
        {
            // Parse errors are swallowed and leave Nascita unchanged. The long date text is
            // culture-dependent.
            Nascita = Convert.ToDateTime(ArchINI.ReadKey("Atleta " + (ii + 1).ToString(), "Data Nascita:"));
        }
        catch
        {
        }
        Peso = ArchINI.ReadKey("Atleta " + (ii + 1).ToString(), "Peso:");
        Altezza = ArchINI.ReadKey("Atleta " + (ii + 1).ToString(), "Altezza:");
        MassaG = ArchINI.ReadKey("Atleta " + (ii + 1).ToString(), "MassaG:");
        int temp;
        // A missing or non-numeric value becomes -1, which FCMaxTeorica treats like any non-zero
        // Sesso.
        if (!int.TryParse(ArchINI.ReadKey("Atleta " + (ii + 1).ToString(), "Sesso:"), out temp)) temp = -1;
        Sesso = temp;

        s = ArchINI.ReadKey("Atleta " + (ii + 1).ToString(), "Indirizzo:");
        Indirizzo = s.Replace("__", "\r\n");
        Citta = ArchINI.ReadKey("Atleta " + (ii + 1).ToString(), "Citta:");
        Prov = ArchINI.ReadKey("Atleta " + (ii + 1).ToString(), "Prov:");
        CAP = ArchINI.ReadKey("Atleta " + (ii + 1).ToString(), "CAP:");
        EMail = ArchINI.ReadKey("Atleta " + (ii + 1).ToString(), "e-mail:");
        Telefono = ArchINI.ReadKey("Atleta " + (ii + 1).ToString(), "Telefono:");
        Telefono2 = ArchINI.ReadKey("Atleta " + (ii + 1).ToString(), "Telefono2:");
        u = ArchINI.ReadKey("Atleta " + (ii + 1).ToString(), "Note:");
        Note = u.Replace("__", "\r\n");
        //
        try
        {
            // Read through memory: Image.FromFile would keep the file open while this Image is
            // alive, so saving over the same picN.jpg would fail, and that failure is swallowed.
            Foto = Image.FromStream(new System.IO.MemoryStream(System.IO.File.ReadAllBytes(picPath + "\\pic" + ii.ToString() + ".jpg")));
        }
        catch
        {
            // A missing or unreadable picture file clears Foto rather than keeping an older image.
            Foto = null;
        }

    }
}
