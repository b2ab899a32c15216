using System.Windows.Forms;

namespace QUARIRIX
{
    // filled by #6
    public class FormOpenSaveFileALL : Form
    {
        public FormOpenSaveFileALL(int tipo, Form1 f) { Name = "FormOpenSaveFileALL"; }
    }
}
