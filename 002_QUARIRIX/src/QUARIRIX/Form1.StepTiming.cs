#region Using directives
using System;
using System.IO.Ports;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
#endregion

namespace QUARIRIX
{
    public partial class Form1 : Form
    {
        public void loadALL()
        {
            // Steps with tempo -1 are skipped. The first other step with tempo below 1 ends the
            // total, unless its vett_prog[1] holds text. That step's own tempo is still added
            // before the check.
            TempoTOT = 0;
            for(int step = 0; step < nrig; step++)
            {
              if (trnData[step].tempo != -1)
                 {
                    TempoTOT += trnData[step].tempo;
                    if (trnData[step].tempo < 1)
                   {
                       if (trnData[step].vett_prog.Length > 1)
                         {
                            if (trnData[step].vett_prog[1] != null && trnData[step].vett_prog[1].Length > 0)
                            {
                               continue;
                            }
                         }
                       // stepTOT is the index of the step that ended the count.
                       stepTOT = step;
                       break;
                    }
                 }
             }
             // Only hours, minutes and seconds are shown, so whole days are dropped. For example,
             // 3725 s shows as 01:02:05.
             TrainingTime = new TimeSpan(0, 0, TempoTOT);
             label32.Text = "Training Time: " + TrainingTime.Hours.ToString("00") + ":" + TrainingTime.Minutes.ToString("00") + ":" + TrainingTime.Seconds.ToString("00");
             set_rif_labels(wattRif, RpmReference);
        }


        public void calcoOT(int indexA)
        {

            offsetT = 0;
            // The offset is the sum of tempo for the steps before indexA. For example, tempos 60
            // and 120 with indexA 2 give 180.
            for (int i = 0; i < indexA; i++)
            {
                offsetT += trnData[i].tempo;
            }
            appT = offsetT;
        }
        private void smart_recover_all(uint t, int delay)
        {
            float prcrec;
            int targ;
            // Peaks are updated on every call, even when recovery logic returns early, so the next
            // step can read them.
            if (player.HR > trnData[indexALL].picco_hr) trnData[indexALL].picco_hr = player.HR;
            if (player.Watt > trnData[indexALL].picco_watt) trnData[indexALL].picco_watt = player.Watt;

            // Recovery compares against the previous step's peak, so step 0 is never handled.
            if (!trnData[indexALL].smart_recover || indexALL < 1)
                return;

            if (trnData[indexALL].freno == 0)
            {
                // The recovery segment is appended once per step, not on every call.
                if (!(trnData[indexALL].tipo_step + "").Contains(";;RECOVERY#"))
                    trnData[indexALL].tipo_step = trnData[indexALL].tipo_step + ";;RECOVERY#" + "0" + "#" + trnData[indexALL - 1].picco_hr.ToString() + "#0";
            }
            else
            {
                if (trnData[indexALL].smart_recover && player.HR >= 10 && float.TryParse(trnData[indexALL].perceBpm, out prcrec) && indexALL >= 1)
                {
                    // For example, a 180 bpm peak at 60% gives a target of 108.
                    targ = (int)((trnData[indexALL - 1].picco_hr / 100.0f) * prcrec);

                    if (!(trnData[indexALL].tipo_step + "").Contains(";;RECOVERY#"))
                        trnData[indexALL].tipo_step = trnData[indexALL].tipo_step + ";;RECOVERY#" + prcrec.ToString("0.0") + "#" + trnData[indexALL - 1].picco_hr.ToString() + "#" + targ;

                    if (player.HR < targ)
                    {
                        if (delay_smart_recover >= delay)
                        {
                            // The counter is reset and then incremented, so it restarts at 1 after
                            // a skip.
                            delay_smart_recover = 0;
                            salta_avanti(t);
                        }
                        delay_smart_recover++;
                    }
                }
            }
        }
    }
}
