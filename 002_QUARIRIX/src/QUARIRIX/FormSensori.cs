using System.Windows.Forms;

namespace QUARIRIX
{
    // filled by #8
    public class FormSensori : Form
    {
        public FormSensori(Form1 f) { Name = "FormSensori"; }
    }
}
