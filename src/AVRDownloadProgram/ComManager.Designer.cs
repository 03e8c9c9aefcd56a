namespace AVRDownloadProgram
{
    partial class ComManager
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

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.btCOMRefresh = new System.Windows.Forms.Button();
            this.cbBaud = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.cbComPort = new System.Windows.Forms.ComboBox();
            this.lCOM = new System.Windows.Forms.Label();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // btCOMRefresh
            // 
            this.btCOMRefresh.Font = new System.Drawing.Font("宋体", 9F);
            this.btCOMRefresh.Location = new System.Drawing.Point(254, 6);
            this.btCOMRefresh.Name = "btCOMRefresh";
            this.btCOMRefresh.Size = new System.Drawing.Size(106, 26);
            this.btCOMRefresh.TabIndex = 3;
            this.btCOMRefresh.Text = "刷新";
            this.toolTip1.SetToolTip(this.btCOMRefresh, "更新端口列表\r\n并自动选中控制板端口");
            this.btCOMRefresh.UseVisualStyleBackColor = true;
            this.btCOMRefresh.Click += new System.EventHandler(this.btCOMRefresh_Click);
            // 
            // cbBaud
            // 
            this.cbBaud.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbBaud.Enabled = false;
            this.cbBaud.FormattingEnabled = true;
            this.cbBaud.Location = new System.Drawing.Point(547, 8);
            this.cbBaud.Name = "cbBaud";
            this.cbBaud.Size = new System.Drawing.Size(93, 20);
            this.cbBaud.TabIndex = 2;
            this.toolTip1.SetToolTip(this.cbBaud, "选择通讯速率\r\n默认为38400bps");
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(491, 13);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(41, 12);
            this.label2.TabIndex = 2;
            this.label2.Text = "波特率";
            // 
            // cbComPort
            // 
            this.cbComPort.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbComPort.Font = new System.Drawing.Font("宋体", 9F);
            this.cbComPort.FormattingEnabled = true;
            this.cbComPort.Location = new System.Drawing.Point(76, 7);
            this.cbComPort.Name = "cbComPort";
            this.cbComPort.Size = new System.Drawing.Size(110, 20);
            this.cbComPort.Sorted = true;
            this.cbComPort.TabIndex = 1;
            this.toolTip1.SetToolTip(this.cbComPort, "选择端口号");
            // 
            // lCOM
            // 
            this.lCOM.AutoSize = true;
            this.lCOM.Font = new System.Drawing.Font("宋体", 9F);
            this.lCOM.Location = new System.Drawing.Point(3, 10);
            this.lCOM.Name = "lCOM";
            this.lCOM.Size = new System.Drawing.Size(29, 12);
            this.lCOM.TabIndex = 0;
            this.lCOM.Text = "串口";
            // 
            // ComManager
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.btCOMRefresh);
            this.Controls.Add(this.cbComPort);
            this.Controls.Add(this.cbBaud);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.lCOM);
            this.Name = "ComManager";
            this.Size = new System.Drawing.Size(403, 38);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button btCOMRefresh;
        private System.Windows.Forms.ComboBox cbBaud;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox cbComPort;
        private System.Windows.Forms.Label lCOM;
        private System.Windows.Forms.ToolTip toolTip1;
    }
}
