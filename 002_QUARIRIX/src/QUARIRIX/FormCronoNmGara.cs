using System.Windows.Forms;

namespace QUARIRIX
{
    // filled by #5
    public class FormCronoNmGara : Form
    {
        public FormCronoNmGara(Form1 f, int indice_step_gara, int indexALL) { Name = "FormCronoNmGara"; }
    }
}
