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
            this.btStatus = new System.Windows.Forms.Button();
            this.btFirmware = new System.Windows.Forms.Button();
            this.btUserProgram = new System.Windows.Forms.Button();
            this.btReset = new System.Windows.Forms.Button();
            this.btRun = new System.Windows.Forms.Button();
            this.cbWaitBootloader = new System.Windows.Forms.CheckBox();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.lStatus = new System.Windows.Forms.Label();
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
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
            // btStatus
            // 
            this.btStatus.Location = new System.Drawing.Point(6, 44);
            this.btStatus.Name = "btStatus";
            this.btStatus.Size = new System.Drawing.Size(90, 26);
            this.btStatus.TabIndex = 1;
            this.btStatus.Text = "Status";
            this.btStatus.UseVisualStyleBackColor = true;
            this.btStatus.Click += new System.EventHandler(this.btStatus_Click);
            // 
            // btFirmware
            // 
            this.btFirmware.Location = new System.Drawing.Point(102, 44);
            this.btFirmware.Name = "btFirmware";
            this.btFirmware.Size = new System.Drawing.Size(90, 26);
            this.btFirmware.TabIndex = 2;
            this.btFirmware.Text = "Firmware…";
            this.btFirmware.UseVisualStyleBackColor = true;
            this.btFirmware.Click += new System.EventHandler(this.btFirmware_Click);
            // 
            // btUserProgram
            // 
            this.btUserProgram.Location = new System.Drawing.Point(198, 44);
            this.btUserProgram.Name = "btUserProgram";
            this.btUserProgram.Size = new System.Drawing.Size(100, 26);
            this.btUserProgram.TabIndex = 3;
            this.btUserProgram.Text = "User program…";
            this.btUserProgram.UseVisualStyleBackColor = true;
            this.btUserProgram.Click += new System.EventHandler(this.btUserProgram_Click);
            // 
            // btReset
            // 
            this.btReset.Location = new System.Drawing.Point(304, 44);
            this.btReset.Name = "btReset";
            this.btReset.Size = new System.Drawing.Size(90, 26);
            this.btReset.TabIndex = 4;
            this.btReset.Text = "Reset";
            this.btReset.UseVisualStyleBackColor = true;
            this.btReset.Click += new System.EventHandler(this.btReset_Click);
            // 
            // btRun
            // 
            this.btRun.Location = new System.Drawing.Point(400, 44);
            this.btRun.Name = "btRun";
            this.btRun.Size = new System.Drawing.Size(90, 26);
            this.btRun.TabIndex = 5;
            this.btRun.Text = "Run";
            this.btRun.UseVisualStyleBackColor = true;
            this.btRun.Click += new System.EventHandler(this.btRun_Click);
            // 
            // cbWaitBootloader
            // 
            this.cbWaitBootloader.AutoSize = true;
            this.cbWaitBootloader.Location = new System.Drawing.Point(500, 49);
            this.cbWaitBootloader.Name = "cbWaitBootloader";
            this.cbWaitBootloader.Size = new System.Drawing.Size(138, 16);
            this.cbWaitBootloader.TabIndex = 6;
            this.cbWaitBootloader.Text = "Wait for bootloader";
            this.cbWaitBootloader.UseVisualStyleBackColor = true;
            this.cbWaitBootloader.CheckedChanged += new System.EventHandler(this.cbWaitBootloader_CheckedChanged);
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(6, 78);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(634, 16);
            this.progressBar.Step = 1;
            this.progressBar.TabIndex = 7;
            // 
            // lStatus
            // 
            this.lStatus.AutoSize = true;
            this.lStatus.Location = new System.Drawing.Point(6, 100);
            this.lStatus.Name = "lStatus";
            this.lStatus.Size = new System.Drawing.Size(0, 12);
            this.lStatus.TabIndex = 8;
            // 
            // openFileDialog
            // 
            this.openFileDialog.Filter = "Binary image (*.bin)|*.bin";
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(650, 120);
            this.Controls.Add(this.lStatus);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.cbWaitBootloader);
            this.Controls.Add(this.btRun);
            this.Controls.Add(this.btReset);
            this.Controls.Add(this.btUserProgram);
            this.Controls.Add(this.btFirmware);
            this.Controls.Add(this.btStatus);
            this.Controls.Add(this.comManager);
            this.Name = "MainForm";
            this.Text = "FirmwareUpload";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MainForm_FormClosed);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private AVRDownloadProgram.ComManager comManager;
        private System.Windows.Forms.Button btStatus;
        private System.Windows.Forms.Button btFirmware;
        private System.Windows.Forms.Button btUserProgram;
        private System.Windows.Forms.Button btReset;
        private System.Windows.Forms.Button btRun;
        private System.Windows.Forms.CheckBox cbWaitBootloader;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.Label lStatus;
        private System.Windows.Forms.OpenFileDialog openFileDialog;
    }
}
