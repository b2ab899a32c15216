using System;
using System.Windows.Forms;
using System.Threading;

namespace QUARIRIX
{
    static class Program
    {
        public static bool firstAPP = false;
        static Mutex m = null;
        [STAThread]
        static void Main()
        {
            firstAPP = false;
            // The mutex name is the product name, so two builds with the same product name block
            // each other.
            m = new Mutex(true, Application.ProductName.ToString(), out firstAPP);
            if (firstAPP == true)
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Form1 f1 = new Form1();
                // Only exceptions on the UI thread reach this handler; other threads are not
                // covered.
                Application.ThreadException += new ThreadExceptionEventHandler(f1.UnhandledThreadExceptionHandler);
                Application.Run(f1);
                // Runs after the main window closes, releasing the mutex this thread owns.
                m.ReleaseMutex();
            }
            else

                MessageBox.Show("Application is already running!", " ", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

        }

    }
}
