/*
 * Lets only one copy of the application run, using a named mutex taken from the product name. When
 * this process creates the mutex, it runs the main form and releases the mutex after the message
 * loop ends. Otherwise a message box reports that the application is already running.
 */
using System;
using System.Windows.Forms;
using System.Threading;

namespace QUARIRIX
{
    static class Program
    {
        public static bool firstAPP = false;
        /// <summary>
        /// Kept in a static field so the mutex handle stays open for the whole run.
        /// </summary>
        static Mutex m = null;
        /// <summary>
        /// The stream stays open and locked until the process ends.
        /// </summary>
        static System.IO.FileStream lockMono;
        [STAThread]
        static void Main()
        {
            firstAPP = false;
            m = new Mutex(true, Application.ProductName, out firstAPP);
            // Mono's named mutexes do not reach other processes: there a lock on a file in TEMP keeps
            // the second start out.
            if (firstAPP && Type.GetType("Mono.Runtime") != null)
                try { lockMono = new System.IO.FileStream(System.IO.Path.Combine(System.IO.Path.GetTempPath(), Application.ProductName + ".lock"), System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite, System.IO.FileShare.ReadWrite); lockMono.Lock(0, 1); }
                catch (System.IO.IOException) { firstAPP = false; }
            if (firstAPP == true)
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Form1 f1 = new Form1();
                // UI-thread exceptions go to the main form's handler, hooked up before the message
                // loop starts.
                Application.ThreadException += new ThreadExceptionEventHandler(f1.UnhandledThreadExceptionHandler);
                Application.Run(f1);
                m.ReleaseMutex();
            }
            else

                MessageBox.Show("Application is already running!", " ", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

        }

    }
}
