using System.Windows.Forms;

namespace QUARIRIX
{
    // filled by #6
    public class FormTPS : Form
    {
        public FormTPS(Form1 f) { Name = "FormTPS"; }
        public FormTPS(Form1 f, bool auto) : this(f) { }
    }
}
