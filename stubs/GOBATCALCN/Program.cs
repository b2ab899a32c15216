// Stand-in for GOBATCALCN.exe, another program of the suite (the plan calculator) that is not in
// this repository. FormPAll.button13_Click starts it from the folder of QUARIRIX.exe with the
// argument "IcalcMDPro". This stand-in only shows that it started and what it got: a window
// titled "GOBATCALCN <arguments>" with the arguments in it, and the same line on standard output.

using System;
using System.Drawing;
using System.Windows.Forms;

namespace GobatcalcnStandIn
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            string got = string.Join(" ", args);
            Console.WriteLine("GOBATCALCN started with: " + (got == "" ? "(no arguments)" : got));
            Application.EnableVisualStyles();
            var f = new Form { Text = "GOBATCALCN " + got, ClientSize = new Size(360, 100), StartPosition = FormStartPosition.CenterScreen };
            f.Controls.Add(new Label
            {
                Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter,
                Text = "GOBATCALCN (stand-in)\r\nArgomenti: " + (got == "" ? "(nessuno)" : got)
            });
            Application.Run(f);
        }
    }
}
