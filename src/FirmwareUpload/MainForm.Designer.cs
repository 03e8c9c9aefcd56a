namespace FirmwareUpload
{
    partial class MainForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.comManager = new AVRDownloadProgram.ComManager();
            this.SuspendLayout();
            // 
            // comManager
            // 
            this.comManager.Dock = System.Windows.Forms.DockStyle.Top;
            this.comManager.Location = new System.Drawing.Point(0, 0);
            this.comManager.Name = "comManager";
            this.comManager.Size = new System.Drawing.Size(650, 38);
            this.comManager.TabIndex = 0;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(650, 120);
            this.Controls.Add(this.comManager);
            this.Name = "MainForm";
            this.Text = "FirmwareUpload";
            this.ResumeLayout(false);

        }

        #endregion

        private AVRDownloadProgram.ComManager comManager;
    }
}
