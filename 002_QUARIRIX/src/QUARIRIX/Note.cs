/*
 * Holds eleven text fields of a record and moves them to and from a binary stream. Read and Write
 * handle the fields in the same fixed order, each as a length-prefixed string. Changing the order
 * or count in one method without the other shifts every later field.
 */
using System.IO;
using System.Data.SqlClient;
using System.Windows;


namespace QUARIRIX
{
    public class Note
    {

        /// <summary>
        /// Reading from a stream that ends early throws EndOfStreamException, leaving the later
        /// fields at their earlier values.
        /// </summary>
        internal void Read(BinaryReader f)
        {
            {
                note = f.ReadString();
                ttest = f.ReadString();
                ptest = f.ReadString();
                sport = f.ReadString();
                spec = f.ReadString();
                categoria = f.ReadString();
                socspo = f.ReadString();
                lpedi = f.ReadString();
                rappcoro = f.ReadString();
                pmassagrassa = f.ReadString();
                fcRiposo = f.ReadString();
            }
        }

        internal void Write(BinaryWriter f)
        {
            // An empty note is written as a single space, so "" read back becomes " ".
            if (note == "") note = " ";
            f.Write(note);
            f.Write(ttest);
            f.Write(ptest);
            f.Write(sport);
            f.Write(spec);
            f.Write(categoria);
            f.Write(socspo);
            f.Write(lpedi);
            f.Write(rappcoro);
       
            f.Write(pmassagrassa);
            f.Write(fcRiposo);
        }
       
        /// <summary>
        /// Each field starts empty, so a new Note can be written without setting any field.
        /// </summary>
        public string note = "";
        public string ttest = "";
        public string ptest = "";
        public string sport = "";
        public string spec = "";
        public string categoria = "";
        public string socspo = "";
        public string lpedi = "";
        public string rappcoro = "";
        public string pmassagrassa = "";
        public string fcRiposo = "";

                   
        
       
    }
}
