using System.Windows.Forms;

namespace QUARIRIX
{
    // filled by #7
    public class FormCred : Form
    {
        public FormCred(Form1 f, bool b) { Name = "FormCred"; }
    }
}
