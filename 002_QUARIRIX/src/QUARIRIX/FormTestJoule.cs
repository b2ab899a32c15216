/*
 * Lists the TESTJOULE steps through the base list form, each shown as watts, duration to one
 * decimal and recommended rpm, and reports which step is running with its description and
 * remaining seconds, or -1 with null text when the index is out of range.
 */
using System;
using System.Linq;

namespace QUARIRIX
{
    /// <summary>
    /// The steps of a TESTJOULE step and the one running. Closing it ends the step
    /// (esegui_test_joule).
    /// </summary>
    public class FormTestJoule : FormListaStep
    {
        public FormTestJoule(Form1 f)
            : base(f, "FormTestJoule", "Test Joule", f.lista_step_test_joule.Select(s => s.watt + " W   " + s.tempo.ToString("0.0") + " s   " + s.rpm_consigliati + " rpm"))
        {
        }

        protected override int corrente(out string testo)
        {
            testo = null;
            int i = f.index_step_test_joule;
            if (i < 0 || i >= f.lista_step_test_joule.Count) return -1;
            step_test_joule s = f.lista_step_test_joule[i];
            // Seconds left are the step's duration minus the time elapsed since the test began,
            // shown clamped at zero and rounded, so a 30 s step at 12.4 s elapsed shows "18".
            float resto = s.tempo - (TestEra.eradll.user.Tempo - f.tempo_iniziale_test_joule);
            testo = s.descrizione + "\nStep " + (i + 1) + "/" + f.lista_step_test_joule.Count + ":  " + s.watt + " W   " + Math.Max(0, resto).ToString("0") + " s   " + s.rpm_consigliati + " rpm";
            return i;
        }
    }
}
