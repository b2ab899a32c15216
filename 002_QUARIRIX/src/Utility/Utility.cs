/*
 * Shared helpers for WinForms input and fixed-point values. Converti turns en-US decimal text into
 * integers scaled by dec and back. CheckInput filters KeyPress events, rejecting a key by setting
 * Handled and beeping. Commessa keeps a fixed table of job entries, saved to and loaded from a
 * binary file with one shared record layout.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.Pipes;
using System.Windows.Forms;
using System.Media;


namespace Utility
{
	public class Converti
	{
		/// <summary>
		/// Parses with '.' as the decimal separator and rounds half away from zero. "1.25" with dec
		/// 10 gives 12.5 + 0.5, truncated to 13; "-0.34" with dec 100 gives about -34.5, truncated
		/// to -34.
		/// </summary>
		public static short str2short(string txt, int dec)
		{
			float l = float.Parse(txt, CultureInfo.CreateSpecificCulture("en-US"));
			if (l < 0)
				return (short)(l * dec - 0.5);
			else if (l > 0)
				return (short)(l * dec + 0.5);
			else
				return (short)(l * dec);
		}

		/// <summary>
		/// Shows value/dec with one decimal for dec 10, two for dec 100 and none otherwise, so 125
		/// with dec 10 is "12.5".
		/// </summary>
		public static string short2str(short value, int dec)
		{
			if (dec == 10)
				return ((float)value / dec).ToString("0.0", CultureInfo.CreateSpecificCulture("en-US"));

			else if (dec == 100)
				return ((float)value / dec).ToString("0.00", CultureInfo.CreateSpecificCulture("en-US"));
			else
				return ((float)value / dec).ToString("0", CultureInfo.CreateSpecificCulture("en-US"));

		}


		public static long str2long(string txt, int dec)
		{
			float l = float.Parse(txt, CultureInfo.CreateSpecificCulture("en-US"));
			if (l < 0)
				return (long)(l * dec - 0.5);
			else if (l > 0)
				return (long)(l * dec + 0.5);
			else
				return (long)(l * dec);
		}

		/// <summary>
		/// Same as short2str, but dec 1000 also gets three decimals.
		/// </summary>
		public static string long2str(long value, int dec)
		{
			if (dec == 10)
				return ((float)value / dec).ToString("0.0", CultureInfo.CreateSpecificCulture("en-US"));
			else if (dec == 100)
				return ((float)value / dec).ToString("0.00", CultureInfo.CreateSpecificCulture("en-US"));
			else if (dec == 1000)
				return ((float)value / dec).ToString("0.000", CultureInfo.CreateSpecificCulture("en-US"));
			else
				return ((float)value / dec).ToString("0", CultureInfo.CreateSpecificCulture("en-US"));
		}


	}
	public class CheckInput
	{
		/// <summary>
		/// l is the current text length. At l &gt;= max only Backspace, char 8, gets through; below
		/// that the key goes to Numb(e).
		/// </summary>
		public static void Numb(System.Windows.Forms.KeyPressEventArgs e, int l, int max)
		{
			if (l > (max - 1) && e.KeyChar != (char)8)
			{
				e.Handled = true;
				SystemSounds.Beep.Play();
			}
			else
				Numb(e);

		}

		/// <summary>
		/// Allows digits, '.', '-', ',' and Backspace.
		/// </summary>
		public static void NumbOrig(System.Windows.Forms.KeyPressEventArgs e)
		{
			String s = e.KeyChar.ToString();
			if (!Char.IsDigit(e.KeyChar))
			{
				if (s.Equals(".") || s.Equals("-") || s.Equals(","))
				{
					return;
				}
				if (e.KeyChar == (char)8)
				{
					return;
				}
				e.Handled = true;
				SystemSounds.Beep.Play();
			}
		}

        /// <summary>
        /// Allows letters, digits, '-', '(', ')', '+', '_', space and Backspace. Returns false only
        /// for a rejected key.
        /// </summary>
        public static bool Numb(System.Windows.Forms.KeyPressEventArgs e)
        {
            string EditText = e.KeyChar.ToString();
            if (!Char.IsLetterOrDigit(e.KeyChar))
            {
                if (EditText.Equals("-") || EditText.Equals("(") || EditText.Equals(")"))
                {
                }
                else
                    if (EditText.Equals("+")) { }
                else
                        if (EditText.Equals("_")) { }
                else
                            if (EditText.Equals(" ")) { }
                else
                                if (e.KeyChar == (char)8) { }
                                else
                                {
                                    e.Handled = true;
                                    SystemSounds.Beep.Play();
                                    return false;
                                }
            }
            return true;
        }



		/// <summary>
		/// num is the value typed so far. A digit is accepted only if appending it keeps the value
		/// within maxv: num 12 with maxv 127 accepts '7' (127) but rejects '8' (128). Any other key
		/// except Backspace is rejected.
		/// </summary>
		public static void Number(System.Windows.Forms.KeyPressEventArgs e, int num, int maxl, int maxv)
		{
			int l = num.ToString().Length;
			if (l > (maxl - 1) && e.KeyChar != (char)8)
			{
				e.Handled = true;
				SystemSounds.Beep.Play();
			}
			else
			{
				if (Char.IsDigit(e.KeyChar))
				{
					if ((num * 10 + (e.KeyChar - '0')) > maxv)
					{
						e.Handled = true;
						SystemSounds.Beep.Play();
					}
				}
				else
				{
					if (e.KeyChar == (char)8)
					{
					}
					else
					{
						e.Handled = true;
						SystemSounds.Beep.Play();
					}
				}
			}
		}


		/// <summary>
		/// Rejects Enter, char 13.
		/// </summary>
		public static void NoEnter(System.Windows.Forms.KeyPressEventArgs e)
		{
			if (e.KeyChar == (char)13)
			{
				e.Handled = true;
				SystemSounds.Beep.Play();
			}

		}
	}
	public class Commessa
	{
        // classi ausiliarie
        public struct Dati 
        {
            public string fileISO;
            public int ripetizioni;
            public bool pausa;
            public bool pausa_riga;
            public short origine;

            public int tempo_lavoro;

        }

        // dati


        public Dati[] DatiCommessa = new Dati[100];

        public int ripetizioni_tot;
        public bool pausa_tot;

        public Commessa()
		{
            for (short i = 0; i < 100; i++)
            {
                DatiCommessa[i] = new Dati();
            }

        }

		/// <summary>
		/// Writes only entries 0 to 30 of the 100, in the field order load reads them. Entries
		/// start with a null fileISO, which makes BinaryWriter.Write throw.
		/// </summary>
		public void save(String path)
		{
            using (BinaryWriter f = new BinaryWriter(File.Open(path, FileMode.Create)))
            {
            for (int i = 0; i < 31; i++)
            {
                f.Write(DatiCommessa[i].fileISO);
                f.Write(DatiCommessa[i].origine);
                f.Write(DatiCommessa[i].pausa);
                f.Write(DatiCommessa[i].pausa_riga);
                f.Write(DatiCommessa[i].ripetizioni);
                f.Write(DatiCommessa[i].tempo_lavoro);               
            }
            f.Close();
            }
		}

		public void load(String path)
		{
            using (BinaryReader f = new BinaryReader(File.Open(path, FileMode.Open)))
            {
            // A file with fewer than 31 records ends in EndOfStreamException after the earlier
            // entries are already overwritten.
            for (int i = 0; i < 31; i++)
            {
                DatiCommessa[i].fileISO = f.ReadString();
                DatiCommessa[i].origine = f.ReadInt16();
                DatiCommessa[i].pausa = f.ReadBoolean();
                DatiCommessa[i].pausa_riga = f.ReadBoolean();
                DatiCommessa[i].ripetizioni = f.ReadInt32();
                DatiCommessa[i].tempo_lavoro = f.ReadInt32();
            }
            f.Close();
            }
		}
	}
}
