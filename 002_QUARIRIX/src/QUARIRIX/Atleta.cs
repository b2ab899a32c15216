/*
 * Holds one athlete's identity, current readings and accumulated statistics. AddSample is called
 * once per sample and folds the current Watt, HR and RPM readings into running averages, counted
 * by a private sample counter. Reset clears identity and readings. ResetStats starts a new session
 * but keeps name, age, weight and current readings.
 */
using System;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace QUARIRIX {
    public class Atleta {

        public String Nome;
        public String Eta;
        public float Peso;
        public UInt32 Spazio;
        public double Tempo;

        public float WattPeso;
        public int Watt;
        public float Kmh;
        public int HR;
        public int RPM;
        public int piccoWatt;
        public float piccoKmh;
        public int piccoHR;
        public int piccoRPM;
        public float avgWatt, avgKmh, avgHeart, avgRPM;

        public void Reset() {
            SecondiGara = 0;
            Nome = "";
            Eta = "";
            Peso = 0;
            Spazio = 0;
            WattPeso = 0;
            Watt = 0;
            Kmh = 0;
            HR = 0;
            RPM = 0;
            avgWatt = 0;
            avgKmh = 0;
            avgHeart = 0;
            avgRPM = 0;

            piccoWatt = 0;
            piccoKmh = 0;
            piccoHR = 0;
            piccoRPM = 0;
        }

        /// <summary>
        /// Neither reset method touches Tempo, so it keeps its last value.
        /// </summary>
        public void ResetStats() {
            SecondiGara = 0;
            Spazio = 0;
            
            avgWatt = 0;
            avgKmh = 0;
            avgHeart = 0;
            avgRPM = 0;

            piccoWatt = 0;
            piccoKmh = 0;
            piccoHR = 0;
            piccoRPM = 0;
        }

        int SecondiGara = 0;
        internal void AddSample() {
            SecondiGara++;
            // Incremental mean: with 2 earlier samples averaging 100 and Watt 130, the result is
            // (100*2+130)/3 = 110.
            avgWatt = (avgWatt * (SecondiGara - 1) + Watt) / SecondiGara;
            // Speed comes from distance over Tempo rather than from averaged Kmh samples, and a
            // zero Tempo yields an infinite or NaN value.
            avgKmh = (float)Spazio / 1000 / (float)Tempo;
            avgHeart = (avgHeart * (SecondiGara - 1) + HR) / SecondiGara;
            avgRPM = (avgRPM * (SecondiGara - 1) + RPM) / SecondiGara;

            // Skips the ratio while weight is unset, avoiding a division by zero.
            if (Peso > 0)
                WattPeso = avgWatt / Peso;
        }

    }
}
