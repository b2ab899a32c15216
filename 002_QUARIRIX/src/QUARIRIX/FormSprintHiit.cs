using System.Windows.Forms;

namespace QUARIRIX
{
    // filled by #5
    public class FormSprintHiit : Form
    {
        public FormSprintHiit(Form1 f, int tipo) { Name = "FormSprintHiit"; }
    }
}
