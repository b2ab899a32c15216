namespace QUARIRIX
{
    partial class FormSFR
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.datagrid_steps = new System.Windows.Forms.DataGridView();
            this.km = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.pendenza = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.button_aggiungi_step = new System.Windows.Forms.Button();
            this.button_rimuovi_step = new System.Windows.Forms.Button();
            this.button3 = new System.Windows.Forms.Button();
            this.allenamentiDaEseguireTableAdapter1 = new QUARIRIX.Database1DataSetTableAdapters.AllenamentiDaEseguireTableAdapter();
            ((System.ComponentModel.ISupportInitialize)(this.datagrid_steps)).BeginInit();
            this.SuspendLayout();
            // 
            // datagrid_steps
            // 
            this.datagrid_steps.AllowUserToAddRows = false;
            this.datagrid_steps.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.datagrid_steps.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.km,
            this.pendenza});
            this.datagrid_steps.Location = new System.Drawing.Point(12, 12);
            this.datagrid_steps.Name = "datagrid_steps";
            this.datagrid_steps.RowHeadersWidth = 50;
            this.datagrid_steps.Size = new System.Drawing.Size(449, 351);
            this.datagrid_steps.TabIndex = 0;
            this.datagrid_steps.CellValidating += new System.Windows.Forms.DataGridViewCellValidatingEventHandler(this.Datagrid_steps_CellValidating);
            // 
            // km
            // 
            this.km.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.km.HeaderText = "Km";
            this.km.Name = "km";
            // 
            // pendenza
            // 
            this.pendenza.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.pendenza.HeaderText = "Pendenza";
            this.pendenza.Name = "pendenza";
            // 
            // button_aggiungi_step
            // 
            this.button_aggiungi_step.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button_aggiungi_step.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.button_aggiungi_step.ForeColor = System.Drawing.Color.White;
            this.button_aggiungi_step.Location = new System.Drawing.Point(12, 379);
            this.button_aggiungi_step.Name = "button_aggiungi_step";
            this.button_aggiungi_step.Size = new System.Drawing.Size(111, 39);
            this.button_aggiungi_step.TabIndex = 1;
            this.button_aggiungi_step.Text = "Aggiungi step";
            this.button_aggiungi_step.UseVisualStyleBackColor = true;
            this.button_aggiungi_step.Click += new System.EventHandler(this.Button_aggiungi_step_Click);
            // 
            // button_rimuovi_step
            // 
            this.button_rimuovi_step.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button_rimuovi_step.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.button_rimuovi_step.ForeColor = System.Drawing.Color.White;
            this.button_rimuovi_step.Location = new System.Drawing.Point(129, 379);
            this.button_rimuovi_step.Name = "button_rimuovi_step";
            this.button_rimuovi_step.Size = new System.Drawing.Size(111, 39);
            this.button_rimuovi_step.TabIndex = 1;
            this.button_rimuovi_step.Text = "Rimuovi Step";
            this.button_rimuovi_step.UseVisualStyleBackColor = true;
            this.button_rimuovi_step.Click += new System.EventHandler(this.Button_rimuovi_step_Click);
            // 
            // button3
            // 
            this.button3.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button3.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.button3.ForeColor = System.Drawing.Color.White;
            this.button3.Location = new System.Drawing.Point(350, 379);
            this.button3.Name = "button3";
            this.button3.Size = new System.Drawing.Size(111, 39);
            this.button3.TabIndex = 1;
            this.button3.Text = "Salva";
            this.button3.UseVisualStyleBackColor = true;
            this.button3.Click += new System.EventHandler(this.Button3_Click);
            // 
            // allenamentiDaEseguireTableAdapter1
            // 
            this.allenamentiDaEseguireTableAdapter1.ClearBeforeFill = true;
            // 
            // FormSFR
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Black;
            this.ClientSize = new System.Drawing.Size(473, 425);
            this.Controls.Add(this.button3);
            this.Controls.Add(this.button_rimuovi_step);
            this.Controls.Add(this.button_aggiungi_step);
            this.Controls.Add(this.datagrid_steps);
            this.Name = "FormSFR";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "SFR";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormSFR_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.datagrid_steps)).EndInit();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.DataGridView datagrid_steps;
        private System.Windows.Forms.DataGridViewTextBoxColumn km;
        private System.Windows.Forms.DataGridViewTextBoxColumn pendenza;
        private System.Windows.Forms.Button button_aggiungi_step;
        private System.Windows.Forms.Button button_rimuovi_step;
        private System.Windows.Forms.Button button3;
        private QUARIRIX.Database1DataSetTableAdapters.AllenamentiDaEseguireTableAdapter allenamentiDaEseguireTableAdapter1;
    }
}
