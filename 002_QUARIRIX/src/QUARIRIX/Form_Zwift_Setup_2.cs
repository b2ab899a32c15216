using System.Windows.Forms;

namespace QUARIRIX
{
    // filled by a later issue
    public class Form_Zwift_Setup_2 : Form
    {
        public Form_Zwift_Setup_2(Zwift_Control_2 zc) { Name = "Form_Zwift_Setup_2"; }
    }
}
