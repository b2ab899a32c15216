using System;
using System.Windows.Forms;

namespace RalvaLio
{
    static class Program
    {
        /// <summary>
        /// QUARIRIX avvia RalvaLio.exe con "IgraphMD" oppure "IgraphMD tipo_recupero soglia".
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.Run(new FormGrafico(args));
        }
    }
}
