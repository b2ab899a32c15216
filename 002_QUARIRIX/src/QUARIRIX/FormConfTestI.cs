using System.Windows.Forms;

namespace QUARIRIX
{
    // filled by #6
    public class FormConfTestI : Form
    {
        public FormConfTestI(Form1 f, string file, byte fTest) { Name = "FormConfTestI"; }
    }
}
