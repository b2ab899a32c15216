namespace QUARIRIX
{
    public partial class Form1
    {
        // filled by #5
        void reset_test_PI() { }
        void inizializza_test_PI2() { }
        void esegui_test_PI() { }
        bool inizializza_ritmi_ideali() { return false; }
        void esegui_ritmi_ideali() { }
        void calcola_rapporto_pre_sprint() { }
        void sotto_le_40(uint t) { }
    }
}
