using System;
using System.Collections.Generic;

namespace QUARIRIX
{
    /// <summary>One point of a brake table: power in watts at a speed in tenths of km/h.</summary>
    public struct itemtab
    {
        public short Potenza;
        public short Velocita;
    }

    /// <summary>One brake level of a table (GDATA*.txt): its number and 100 points.</summary>
    public struct usertab
    {
        public short Numero;
        public itemtab[] item;
    }

    /// <summary>One step of a training plan.</summary>
    public struct tData
    {
        public int freno, tempo, mediaV, picco_hr, picco_watt, tipo_tabella;
        public string watt, rpm, bpm, desc, rapp, Nm, perceBpm, tipo_step;
        public string[] vett_prog, vett_tab;
        public bool master, smart_recover, usa_tabella;
    }

    /// <summary>One step of the power-step test: seconds, repetitions, increment, starting watts.</summary>
    public struct tDataT
    {
        public int tempo, ripe, incre, wattini;
    }

    /// <summary>One sample of a workout; dAll[0] holds the running sums (iapp*).</summary>
    public struct dataS
    {
        public TimeSpan Tempo;
        public uint Potenza, Rpm, avgPotenza, avgRpm, iappW, iappR;
        public float Velocita, avgVelocita, iappV, Spazio;
        public int heartrate, avgheartrate, iappH;
        public string tipo_step;
        public int? delta_rpm;
    }

    public class step_test_joule
    {
        public float tempo;
        public int watt, totale_lavoro, incremento_watt;
        public string rpm_consigliati, descrizione;
    }

    public class step_progressione_joule
    {
        public int tempo_watt, watt, totale_lavoro, incremento_watt;
        public string descrizione;
    }

    /// <summary>Results of one sprint repetition.</summary>
    public class ripetizione_sprint
    {
        public int max_watt, avg_watt, max_rpm, avg_rpm, max_bpm, avg_bpm, index_ripetizione, count;
    }

    /// <summary>Heart-rate check of a step; the default is disabled.</summary>
    public struct hr_control
    {
        public bool Enabled;
        public int Soglia_cuore;
        public int Tipo_controllo;
    }

    public class step_curva
    {
    }

    public class power_peak_test
    {
    }

    public enum tipo_step { AUTO, AUTO_Nm, PROG_RPM, PROG_W, PROG_Nm, Prog_Joule }

    public enum T_ERG { HIIT_SPRINT, HIIT_POWER_PEAK }

    /// <summary>Brake level written when a session stops (the same 5 as at the end of a plan).</summary>
    public enum FRENO { ON = 5 }

    /// <summary>fService values of MEM_RUN: 1 locks the roller (blocca_rullo), SetAvanzate opens the advanced settings.</summary>
    public enum FSERVICE { SetAvanzate = 2 }

    public partial class Form1
    {
        public enum tipo_azione_controllo_cuore { STOP = 99, RICALCOLA = 100 }

        /// <summary>Rows of the plan: trnData, testData and the 200-row step grid.</summary>
        public const int nrig = 200;
        /// <summary>1 once the constructor has loaded the tables.</summary>
        int tablesLoaded = 0;
        /// <summary>Serial connection (typeCONN 2): true once the board has answered.</summary>
        bool initDone = false;
        char[] receiveBuffer = new char[256];
        /// <summary>Frames of the Bluetooth heart-rate belt (serialPort2).</summary>
        byte[] receiveBytes = new byte[256];
        System.Text.StringBuilder boardAddress = new System.Text.StringBuilder();
    }
}
