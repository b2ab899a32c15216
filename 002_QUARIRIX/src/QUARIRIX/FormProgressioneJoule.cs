using System.Windows.Forms;

namespace QUARIRIX
{
    // filled by #5
    public class FormProgressioneJoule : Form
    {
        public FormProgressioneJoule(Form1 f) { Name = "FormProgressioneJoule"; }
    }
}
