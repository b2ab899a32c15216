namespace QUARIRIX
{
    partial class FormPAll
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button button12;
        private System.Windows.Forms.Button button13;
        private System.Windows.Forms.OpenFileDialog openfiledialog_upload;
        private System.Diagnostics.Process process1;

        public FormPAll(Form1 f)
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.button12 = new System.Windows.Forms.Button();
            this.button13 = new System.Windows.Forms.Button();
            this.openfiledialog_upload = new System.Windows.Forms.OpenFileDialog();
            this.process1 = new System.Diagnostics.Process();
            this.SuspendLayout();
            this.button12.Location = new System.Drawing.Point(20, 20);
            this.button12.Size = new System.Drawing.Size(200, 40);
            this.button12.Text = "Upload piano (.csv)";
            this.button12.Click += new System.EventHandler(this.button12_Click);
            this.button13.Location = new System.Drawing.Point(20, 70);
            this.button13.Size = new System.Drawing.Size(200, 40);
            this.button13.Text = "Calcolo piani";
            this.button13.Click += new System.EventHandler(this.button13_Click);
            this.openfiledialog_upload.Filter = "CSV|*.csv";
            this.openfiledialog_upload.FileOk += new System.ComponentModel.CancelEventHandler(this.openfiledialog_upload_FileOk);
            this.ClientSize = new System.Drawing.Size(240, 130);
            this.Controls.Add(this.button12);
            this.Controls.Add(this.button13);
            this.Name = "FormPAll";
            this.Text = "Piani";
            this.ResumeLayout(false);
        }
    }
}
