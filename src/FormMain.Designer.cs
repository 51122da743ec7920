namespace ALVATOR
{
    partial class FormMain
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
            this.label1 = new System.Windows.Forms.Label();
            this.cbSerialPort = new System.Windows.Forms.ComboBox();
            this.lblFreqBand = new System.Windows.Forms.Label();
            this.btnDebug = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 15);
            this.label1.Name = "label1";
            this.label1.Text = "串口";
            // 
            // cbSerialPort
            // 
            this.cbSerialPort.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbSerialPort.Location = new System.Drawing.Point(60, 12);
            this.cbSerialPort.Name = "cbSerialPort";
            this.cbSerialPort.Size = new System.Drawing.Size(150, 20);
            this.cbSerialPort.SelectedIndexChanged += new System.EventHandler(this.cbSerialPort_SelectedIndexChanged);
            // 
            // lblFreqBand
            // 
            this.lblFreqBand.AutoSize = true;
            this.lblFreqBand.Location = new System.Drawing.Point(12, 50);
            this.lblFreqBand.Name = "lblFreqBand";
            // 
            // btnDebug
            // 
            this.btnDebug.Location = new System.Drawing.Point(230, 10);
            this.btnDebug.Name = "btnDebug";
            this.btnDebug.Size = new System.Drawing.Size(75, 23);
            this.btnDebug.Text = "调试";
            this.btnDebug.Click += new System.EventHandler(this.btnDebug_Click);
            // 
            // FormMain
            // 
            this.ClientSize = new System.Drawing.Size(320, 80);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cbSerialPort);
            this.Controls.Add(this.lblFreqBand);
            this.Controls.Add(this.btnDebug);
            this.Name = "FormMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "写频软件";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox cbSerialPort;
        private System.Windows.Forms.Label lblFreqBand;
        private System.Windows.Forms.Button btnDebug;
    }
}
