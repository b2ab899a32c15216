using System;
using System.Linq;

namespace QUARIRIX
{
    /// <summary>
    /// The steps of a PROJOULE step, the one running and the suggested cadence. Closing it ends
    /// the step (esegui_progressione_joule).
    /// </summary>
    public class FormProgressioneJoule : FormListaStep
    {
        public FormProgressioneJoule(Form1 f)
            : base(f, "FormProgressioneJoule", "Progressione Joule", f.lista_step_progressione_joule.Select(s => s.watt + " W   " + s.tempo_watt + " s"))
        {
        }

        protected override int corrente(out string testo)
        {
            testo = null;
            int i = f.index_step_progressione_joule;
            if (i < 0 || i >= f.lista_step_progressione_joule.Count) return -1;
            step_progressione_joule s = f.lista_step_progressione_joule[i];
            long resto = s.tempo_watt - (long)(TestEra.eradll.user.Tempo - f.tempo_iniziale_progressione_joule);
            testo = s.descrizione + "\nStep " + (i + 1) + "/" + f.lista_step_progressione_joule.Count + ":  " + s.watt + " W   " + Math.Max(0, resto) + " s   " + f.PJ_valore_rpm + " rpm";
            return i;
        }
    }
}
