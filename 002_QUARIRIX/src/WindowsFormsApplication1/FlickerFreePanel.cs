using System.CodeDom;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using Microsoft.VisualBasic.FileIO;

namespace WindowsFormsApplication1
{
    /// <summary>
    /// Panel that paints itself entirely in OnPaint into an offscreen buffer, for images redrawn
    /// often.
    /// </summary>
    class FlickerFreePanel : System.Windows.Forms.Panel
    {
        public FlickerFreePanel()   //azzera il flickering delle immagini
        {
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true); //Determines if a control is drawn to an offscreen bitmap first and then drawn to the screen. This style is used to reduce or prevent flicker.
            this.SetStyle(ControlStyles.UserPaint, true); // Prevents the operating system from painting the background if AllPaintingInWmPaint is also set
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true); //Ignores the WM_ERASEBKGND window message to reduce flicker.
        }
    }

}
