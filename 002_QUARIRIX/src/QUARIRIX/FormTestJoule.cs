using System.Windows.Forms;

namespace QUARIRIX
{
    // filled by #5
    public class FormTestJoule : Form
    {
        public FormTestJoule(Form1 f) { Name = "FormTestJoule"; }
    }
}
