using System;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Diagnostics;
using System.Threading;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using Ionic.Zip;


namespace Firmware_Update_Tool
{
    public class Form1 : Form
    {
        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox IP4_TB;
        private System.Windows.Forms.TextBox IP3_TB;
        private System.Windows.Forms.TextBox IP2_TB;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox IP1_TB;
        private System.Windows.Forms.ComboBox EthInterface_CB;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Button Compress_BTN;
        private System.Windows.Forms.Button Browser_BTN;
        private System.Windows.Forms.TextBox FilePath_TB;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Button Update_BTN;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.ComponentModel.BackgroundWorker backgroundWorker1;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.ProgressBar Progress_PB;
        private System.Windows.Forms.Button UnPack_BTN;
        private System.Windows.Forms.Button Pack_BTN;
        private System.Windows.Forms.Label Progress_LB;
        private System.Windows.Forms.TextBox UDPTXDELAY_TB;
        private System.Windows.Forms.Label errcnt_LB;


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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.IP4_TB = new System.Windows.Forms.TextBox();
            this.IP3_TB = new System.Windows.Forms.TextBox();
            this.IP2_TB = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.IP1_TB = new System.Windows.Forms.TextBox();
            this.EthInterface_CB = new System.Windows.Forms.ComboBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.Compress_BTN = new System.Windows.Forms.Button();
            this.Browser_BTN = new System.Windows.Forms.Button();
            this.FilePath_TB = new System.Windows.Forms.TextBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.label5 = new System.Windows.Forms.Label();
            this.UDPTXDELAY_TB = new System.Windows.Forms.TextBox();
            this.UnPack_BTN = new System.Windows.Forms.Button();
            this.Pack_BTN = new System.Windows.Forms.Button();
            this.Update_BTN = new System.Windows.Forms.Button();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.Progress_PB = new System.Windows.Forms.ProgressBar();
            this.Progress_LB = new System.Windows.Forms.Label();
            this.errcnt_LB = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.IP4_TB);
            this.groupBox1.Controls.Add(this.IP3_TB);
            this.groupBox1.Controls.Add(this.IP2_TB);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.IP1_TB);
            this.groupBox1.Controls.Add(this.EthInterface_CB);
            this.groupBox1.Location = new System.Drawing.Point(13, 13);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(372, 88);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "1. Download Interface";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("新細明體", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.label4.Location = new System.Drawing.Point(250, 60);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(13, 16);
            this.label4.TabIndex = 4;
            this.label4.Text = ".";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("新細明體", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.label3.Location = new System.Drawing.Point(184, 60);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(13, 16);
            this.label3.TabIndex = 4;
            this.label3.Text = ".";
            // 
            // IP4_TB
            // 
            this.IP4_TB.Location = new System.Drawing.Point(269, 57);
            this.IP4_TB.MaxLength = 3;
            this.IP4_TB.Name = "IP4_TB";
            this.IP4_TB.Size = new System.Drawing.Size(44, 22);
            this.IP4_TB.TabIndex = 4;
            this.IP4_TB.Text = "1";
            this.IP4_TB.TextChanged += new System.EventHandler(this.IP4_TB_TextChanged);
            this.IP4_TB.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.IP4_TB_KeyPress);
            // 
            // IP3_TB
            // 
            this.IP3_TB.Location = new System.Drawing.Point(203, 57);
            this.IP3_TB.MaxLength = 3;
            this.IP3_TB.Name = "IP3_TB";
            this.IP3_TB.Size = new System.Drawing.Size(44, 22);
            this.IP3_TB.TabIndex = 3;
            this.IP3_TB.Text = "255";
            this.IP3_TB.TextChanged += new System.EventHandler(this.IP3_TB_TextChanged);
            this.IP3_TB.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.IP3_TB_KeyPress);
            // 
            // IP2_TB
            // 
            this.IP2_TB.Location = new System.Drawing.Point(137, 57);
            this.IP2_TB.MaxLength = 3;
            this.IP2_TB.Name = "IP2_TB";
            this.IP2_TB.Size = new System.Drawing.Size(44, 22);
            this.IP2_TB.TabIndex = 2;
            this.IP2_TB.Text = "168";
            this.IP2_TB.TextChanged += new System.EventHandler(this.IP2_TB_TextChanged);
            this.IP2_TB.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.IP2_TB_KeyPress);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("新細明體", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.label2.Location = new System.Drawing.Point(118, 60);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(13, 16);
            this.label2.TabIndex = 2;
            this.label2.Text = ".";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(7, 60);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(58, 12);
            this.label1.TabIndex = 2;
            this.label1.Text = "IP Address:";
            // 
            // IP1_TB
            // 
            this.IP1_TB.Location = new System.Drawing.Point(71, 57);
            this.IP1_TB.MaxLength = 3;
            this.IP1_TB.Name = "IP1_TB";
            this.IP1_TB.Size = new System.Drawing.Size(44, 22);
            this.IP1_TB.TabIndex = 1;
            this.IP1_TB.Text = "192";
            this.IP1_TB.TextChanged += new System.EventHandler(this.IP1_TB_TextChanged);
            this.IP1_TB.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.IP1_TB_KeyPress);
            // 
            // EthInterface_CB
            // 
            this.EthInterface_CB.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.EthInterface_CB.DropDownWidth = 360;
            this.EthInterface_CB.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.EthInterface_CB.FormattingEnabled = true;
            this.EthInterface_CB.Location = new System.Drawing.Point(6, 22);
            this.EthInterface_CB.Name = "EthInterface_CB";
            this.EthInterface_CB.Size = new System.Drawing.Size(360, 20);
            this.EthInterface_CB.TabIndex = 0;
            this.EthInterface_CB.SelectedIndexChanged += new System.EventHandler(this.EthInterface_CB_SelectedIndexChanged);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.Compress_BTN);
            this.groupBox2.Controls.Add(this.Browser_BTN);
            this.groupBox2.Controls.Add(this.FilePath_TB);
            this.groupBox2.Location = new System.Drawing.Point(13, 117);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(372, 88);
            this.groupBox2.TabIndex = 1;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "2. Firmware Path";
            // 
            // Compress_BTN
            // 
            this.Compress_BTN.BackColor = System.Drawing.SystemColors.Highlight;
            this.Compress_BTN.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.Compress_BTN.Font = new System.Drawing.Font("新細明體", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.Compress_BTN.ForeColor = System.Drawing.SystemColors.Info;
            this.Compress_BTN.Location = new System.Drawing.Point(6, 51);
            this.Compress_BTN.Name = "Compress_BTN";
            this.Compress_BTN.Size = new System.Drawing.Size(95, 31);
            this.Compress_BTN.TabIndex = 1;
            this.Compress_BTN.Text = "Make *.fw";
            this.Compress_BTN.UseVisualStyleBackColor = false;
            this.Compress_BTN.Visible = false;
            this.Compress_BTN.Click += new System.EventHandler(this.Compress_BTN_Click);
            // 
            // Browser_BTN
            // 
            this.Browser_BTN.BackColor = System.Drawing.SystemColors.Highlight;
            this.Browser_BTN.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.Browser_BTN.Font = new System.Drawing.Font("新細明體", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.Browser_BTN.ForeColor = System.Drawing.SystemColors.Info;
            this.Browser_BTN.Location = new System.Drawing.Point(271, 50);
            this.Browser_BTN.Name = "Browser_BTN";
            this.Browser_BTN.Size = new System.Drawing.Size(95, 31);
            this.Browser_BTN.TabIndex = 1;
            this.Browser_BTN.Text = "Browser...";
            this.Browser_BTN.UseVisualStyleBackColor = false;
            this.Browser_BTN.Click += new System.EventHandler(this.Browser_BTN_Click);
            // 
            // FilePath_TB
            // 
            this.FilePath_TB.Location = new System.Drawing.Point(6, 22);
            this.FilePath_TB.Name = "FilePath_TB";
            this.FilePath_TB.ReadOnly = true;
            this.FilePath_TB.Size = new System.Drawing.Size(360, 22);
            this.FilePath_TB.TabIndex = 0;
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.pictureBox1);
            this.groupBox3.Controls.Add(this.label5);
            this.groupBox3.Controls.Add(this.UDPTXDELAY_TB);
            this.groupBox3.Controls.Add(this.UnPack_BTN);
            this.groupBox3.Controls.Add(this.Pack_BTN);
            this.groupBox3.Controls.Add(this.Update_BTN);
            this.groupBox3.Location = new System.Drawing.Point(13, 225);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(372, 88);
            this.groupBox3.TabIndex = 2;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "3. Firmware Update";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(9, 38);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(52, 44);
            this.pictureBox1.TabIndex = 2;
            this.pictureBox1.TabStop = false;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Font = new System.Drawing.Font("新細明體", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.label5.Location = new System.Drawing.Point(68, 18);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(246, 13);
            this.label5.TabIndex = 0;
            this.label5.Text = "Click \"Update\" button to start firmware updating!!";
            // 
            // UDPTXDELAY_TB
            // 
            this.UDPTXDELAY_TB.Location = new System.Drawing.Point(334, 15);
            this.UDPTXDELAY_TB.MaxLength = 3;
            this.UDPTXDELAY_TB.Name = "UDPTXDELAY_TB";
            this.UDPTXDELAY_TB.Size = new System.Drawing.Size(30, 22);
            this.UDPTXDELAY_TB.TabIndex = 4;
            this.UDPTXDELAY_TB.Text = "10";
            this.UDPTXDELAY_TB.Visible = false;
            this.UDPTXDELAY_TB.TextChanged += new System.EventHandler(this.IP4_TB_TextChanged);
            this.UDPTXDELAY_TB.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.IP4_TB_KeyPress);
            // 
            // UnPack_BTN
            // 
            this.UnPack_BTN.BackColor = System.Drawing.SystemColors.Highlight;
            this.UnPack_BTN.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.UnPack_BTN.Font = new System.Drawing.Font("新細明體", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.UnPack_BTN.ForeColor = System.Drawing.SystemColors.Info;
            this.UnPack_BTN.Location = new System.Drawing.Point(151, 51);
            this.UnPack_BTN.Name = "UnPack_BTN";
            this.UnPack_BTN.Size = new System.Drawing.Size(74, 31);
            this.UnPack_BTN.TabIndex = 1;
            this.UnPack_BTN.Text = "解Data.bin";
            this.UnPack_BTN.UseVisualStyleBackColor = false;
            this.UnPack_BTN.Visible = false;
            this.UnPack_BTN.Click += new System.EventHandler(this.UnPack_BTN_Click);
            // 
            // Pack_BTN
            // 
            this.Pack_BTN.BackColor = System.Drawing.SystemColors.Highlight;
            this.Pack_BTN.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.Pack_BTN.Font = new System.Drawing.Font("新細明體", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.Pack_BTN.ForeColor = System.Drawing.SystemColors.Info;
            this.Pack_BTN.Location = new System.Drawing.Point(71, 51);
            this.Pack_BTN.Name = "Pack_BTN";
            this.Pack_BTN.Size = new System.Drawing.Size(74, 31);
            this.Pack_BTN.TabIndex = 1;
            this.Pack_BTN.Text = "壓Data.bin";
            this.Pack_BTN.UseVisualStyleBackColor = false;
            this.Pack_BTN.Visible = false;
            this.Pack_BTN.Click += new System.EventHandler(this.Pack_BTN_Click);
            // 
            // Update_BTN
            // 
            this.Update_BTN.BackColor = System.Drawing.SystemColors.Highlight;
            this.Update_BTN.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.Update_BTN.Font = new System.Drawing.Font("新細明體", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.Update_BTN.ForeColor = System.Drawing.SystemColors.Info;
            this.Update_BTN.Location = new System.Drawing.Point(269, 51);
            this.Update_BTN.Name = "Update_BTN";
            this.Update_BTN.Size = new System.Drawing.Size(95, 31);
            this.Update_BTN.TabIndex = 1;
            this.Update_BTN.Text = "Update";
            this.Update_BTN.UseVisualStyleBackColor = false;
            this.Update_BTN.Click += new System.EventHandler(this.Update_BTN_Click);
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.CheckFileExists = false;
            // 
            // backgroundWorker1
            // 
            this.backgroundWorker1.WorkerSupportsCancellation = true;
            this.backgroundWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker1_DoWork);
            // 
            // timer1
            // 
            this.timer1.Enabled = true;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // Progress_PB
            // 
            this.Progress_PB.Location = new System.Drawing.Point(13, 319);
            this.Progress_PB.Name = "Progress_PB";
            this.Progress_PB.Size = new System.Drawing.Size(263, 23);
            this.Progress_PB.TabIndex = 3;
            // 
            // Progress_LB
            // 
            this.Progress_LB.BackColor = System.Drawing.Color.Gold;
            this.Progress_LB.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Progress_LB.Font = new System.Drawing.Font("新細明體", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.Progress_LB.Location = new System.Drawing.Point(285, 319);
            this.Progress_LB.Name = "Progress_LB";
            this.Progress_LB.Size = new System.Drawing.Size(92, 23);
            this.Progress_LB.TabIndex = 4;
            this.Progress_LB.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // errcnt_LB
            // 
            this.errcnt_LB.AutoSize = true;
            this.errcnt_LB.Font = new System.Drawing.Font("新細明體", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.errcnt_LB.ForeColor = System.Drawing.Color.Red;
            this.errcnt_LB.Location = new System.Drawing.Point(383, 328);
            this.errcnt_LB.Name = "errcnt_LB";
            this.errcnt_LB.Size = new System.Drawing.Size(12, 12);
            this.errcnt_LB.TabIndex = 5;
            this.errcnt_LB.Text = "0";
            this.errcnt_LB.Visible = false;
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(398, 348);
            this.Controls.Add(this.errcnt_LB);
            this.Controls.Add(this.Progress_LB);
            this.Controls.Add(this.Progress_PB);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "Form1";
            this.Text = "FW_Update_Tool v2.10";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        string UpdateFileName = "", globalRespStr = "", destip = "";
        byte maxerrcnt = 20;
        IPAddressInfo[] EthCard;
        int UpdateStep;
        bool Threadrun;
        int PBarValue;
        byte errcnt;
        byte g_ip4;
        byte g_EthCardip4; 
       String EthCardIPStr = "";
		
		


        public Form1()
        {
            InitializeComponent();
            GetEthInterface();
            AutoDropDownWidthComboBox();
            FilePath_TB.Text = UpdateFileName = Application.StartupPath + @"\firmware.fw";
            backgroundWorker1.RunWorkerAsync();	//Enable background worker thread
        }

        #region private Methods

        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            Del_firmwareHex();
        }

        private void GetEthInterface()
        {
            EthInterface_CB.Items.Clear();

            NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces(); //Get network cards
            EthCard = new IPAddressInfo[nics.Length];

            //Initialize the IP/MAC struct
            for (int n = 0; n < nics.Length; n++)
            {
                EthCard[n].ipaddr = new byte[4];
                Array.Clear(EthCard[n].ipaddr, 0, 4);

                EthCard[n].macaddr = new byte[6];
                Array.Clear(EthCard[n].macaddr, 0, 6);

                EthCard[n].name = "";
                EthCard[n].ipaddrStr = "";
                EthCard[n].macaddrStr = "";
                EthCard[n].ConnectionName = nics[n].Name;
            }

            int ecount = 0;
            foreach (NetworkInterface item in nics)				//NIC indices
            {
                byte[] mac = item.GetPhysicalAddress().GetAddressBytes();

                string name = item.Description;

                foreach (IPAddressInformation ip in item.GetIPProperties().UnicastAddresses)	//IP indices
                {
                    if (!IPAddress.IsLoopback(ip.Address) && ip.Address.AddressFamily != AddressFamily.InterNetworkV6)
                    {
                        byte[] bytes = ip.Address.GetAddressBytes();    // Get IP address.
                        Array.Copy(bytes, EthCard[ecount].ipaddr, 4);
                        Array.Copy(mac, EthCard[ecount].macaddr, 6);
                        EthCard[ecount].name = name;
                        EthCard[ecount].ConnectionName = item.Name;
                        EthCard[ecount].ipaddrStr = EthCard[ecount].ipaddr[0].ToString() + "." + EthCard[ecount].ipaddr[1].ToString() + "." + EthCard[ecount].ipaddr[2].ToString() + "." + EthCard[ecount].ipaddr[3].ToString();
                        EthCard[ecount].macaddrStr = EthCard[ecount].macaddr[0].ToString("X2") + "-" + EthCard[ecount].macaddr[1].ToString("X2") + "-" + EthCard[ecount].macaddr[2].ToString("X2") + "-" + EthCard[ecount].macaddr[3].ToString("X2") + "-" + EthCard[ecount].macaddr[4].ToString("X2") + "-" + EthCard[ecount].macaddr[5].ToString("X2");
                        ecount++;
                        String itemStr = name + "   IP:" + bytes[0].ToString() + "." + bytes[1].ToString() + "." + bytes[2].ToString() + "." + bytes[3].ToString();
                        EthInterface_CB.Items.Add(itemStr);
                        EthInterface_CB.SelectedIndex = 0;
                    }
                }
            }
            
        }

        private void AutoDropDownWidthComboBox()
        {
            int maxWidth = 0;
            Graphics g = this.CreateGraphics();
            for (int i = 0; i < EthInterface_CB.Items.Count; i++)
            {
                EthInterface_CB.SelectedIndex = i;
                SizeF s = g.MeasureString(EthInterface_CB.Text, EthInterface_CB.Font);
                if (maxWidth < (int)s.Width) maxWidth = (int)s.Width;
            }
            EthInterface_CB.DropDownWidth = EthInterface_CB.Width;
            if (EthInterface_CB.DropDownWidth < maxWidth) EthInterface_CB.DropDownWidth = maxWidth;
            if (EthInterface_CB.Items.Count > 0) EthInterface_CB.SelectedIndex = 0;
        }

        private void EthInterface_CB_SelectedIndexChanged(object sender, EventArgs e)
        {
            IP1_TB.Text = EthCard[EthInterface_CB.SelectedIndex].ipaddr[0].ToString();
            IP2_TB.Text = EthCard[EthInterface_CB.SelectedIndex].ipaddr[1].ToString();
            IP3_TB.Text = EthCard[EthInterface_CB.SelectedIndex].ipaddr[2].ToString();
            g_EthCardip4 = EthCard[EthInterface_CB.SelectedIndex].ipaddr[3];
            EthCardIPStr = EthCard[EthInterface_CB.SelectedIndex].ipaddrStr;
        }

        private void IP1_TB_KeyPress(object sender, KeyPressEventArgs e)
        {
            //back(控制)鍵 + 數字鍵
            if (Char.IsDigit(e.KeyChar) || Char.IsControl(e.KeyChar))
            {
                e.Handled = false;
                return;
            }

            //(壓哪一個鍵,忽略不做任何事)
            e.Handled = true;
            return;
        }

        private void IP1_TB_TextChanged(object sender, EventArgs e)
        {
            int datamin = 0;
            int datamax = 255;

            if (IP1_TB.Text != "")
            {
                if (!int.TryParse(IP1_TB.Text, out int value) || value < datamin || value > datamax)
                {
                    IP1_TB.Text = datamin.ToString();
                    MessageBox.Show("Range: " + datamin.ToString() + "~" + datamax.ToString());
                }
            }
        }

        private void IP2_TB_KeyPress(object sender, KeyPressEventArgs e)
        {
            //back(控制)鍵 + 數字鍵
            if (Char.IsDigit(e.KeyChar) || Char.IsControl(e.KeyChar))
            {
                e.Handled = false;
                return;
            }

            //(壓哪一個鍵,忽略不做任何事)
            e.Handled = true;
            return;
        }

        private void IP2_TB_TextChanged(object sender, EventArgs e)
        {
            int datamin = 0;
            int datamax = 255;

            if (IP2_TB.Text != "")
            {
                if (!int.TryParse(IP2_TB.Text, out int value) || value < datamin || value > datamax)
                {
                    IP2_TB.Text = datamin.ToString();
                    MessageBox.Show("Range: " + datamin.ToString() + "~" + datamax.ToString());
                }
            }
        }

        private void IP3_TB_KeyPress(object sender, KeyPressEventArgs e)
        {
            //back(控制)鍵 + 數字鍵
            if (Char.IsDigit(e.KeyChar) || Char.IsControl(e.KeyChar))
            {
                e.Handled = false;
                return;
            }

            //(壓哪一個鍵,忽略不做任何事)
            e.Handled = true;
            return;
        }

        private void IP3_TB_TextChanged(object sender, EventArgs e)
        {
            int datamin = 0;
            int datamax = 255;

            if (IP3_TB.Text != "")
            {
                if (!int.TryParse(IP3_TB.Text, out int value) || value < datamin || value > datamax)
                {
                    IP3_TB.Text = datamin.ToString();
                    MessageBox.Show("Range: " + datamin.ToString() + "~" + datamax.ToString());
                }
            }
        }

        private void IP4_TB_KeyPress(object sender, KeyPressEventArgs e)
        {
            //back(控制)鍵 + 數字鍵
            if (Char.IsDigit(e.KeyChar) || Char.IsControl(e.KeyChar))
            {
                e.Handled = false;
                return;
            }

            //(壓哪一個鍵,忽略不做任何事)
            e.Handled = true;
            return;
        }

        private void IP4_TB_TextChanged(object sender, EventArgs e)
        {
            int datamin = 0;
            int datamax = 255;
            TextBox box = (TextBox)sender;

            if (box.Text != "")
            {
                if (!int.TryParse(box.Text, out int value) || value < datamin || value > datamax)
                {
                    box.Text = datamin.ToString();
                    MessageBox.Show("Range: " + datamin.ToString() + "~" + datamax.ToString());
                }
            }
        }

        private void Browser_BTN_Click(object sender, EventArgs e)
        {
            openFileDialog1.FileName = "";
            openFileDialog1.Filter = "Firmware File|*.fw";
            openFileDialog1.InitialDirectory = Application.StartupPath;
            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                String[] tempstr;
                tempstr = openFileDialog1.FileName.Split('\\');
                if (tempstr[tempstr.Length - 1].Contains("ed")) //Open protection lock
                {
                    Compress_BTN.Visible = true;
                    UnPack_BTN.Visible = true;
                    Pack_BTN.Visible = true;
                    return;
                }
                else if (tempstr[tempstr.Length - 1].Contains("debug")) //Open debug
                {
                    UDPTXDELAY_TB.Visible = true;
                    errcnt_LB.Visible = true;
                    return;
                }

                if (tempstr[tempstr.Length - 1].Contains(".fw")) //Support file type
                {
                    if (File.Exists(openFileDialog1.FileName))
                    {
                        UpdateFileName = openFileDialog1.FileName;
                        FilePath_TB.Text = openFileDialog1.FileName;
                    }
                    else
                    {
                        MessageBox.Show("檔案不存在!!", "Firmware Path", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                else
                {
                    MessageBox.Show("不支援的檔案類型!!", "Firmware Path", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private void Compress_BTN_Click(object sender, EventArgs e)
        {
            openFileDialog1.FileName = "";
            openFileDialog1.Filter = "hex file|*.hex|bin file|*.bin";
            openFileDialog1.InitialDirectory = Application.StartupPath;
            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                if (File.Exists(openFileDialog1.FileName))
                {
                    //UnPackage
                    UnPack_BTN_Click(null, null);
                    Call_Izari(1, openFileDialog1.FileName);
                    InitialHandle();
                }
            }
        }

        private void Pack_BTN_Click(object sender, EventArgs e)
        {
            string FilePath = "Data.bin";

            //Package
            using (ZipFile zip = new ZipFile())
            {
                zip.Password = "ZIP_PASSWORD_PLACEHOLDER";		//Set password

                zip.AddFile(@"FM.EXE");
                zip.AddFile(@"irazl.exe");
                zip.AddFile(@"FlashMagicARMCortexEthernet.dll");
                zip.Save(FilePath);
            }
        }

        private void UnPack_BTN_Click(object sender, EventArgs e)
        {
            string FilePath = "Data.bin";
            string UnZipPath = @"C:\fwtemp";

            //UnPackage
            using (ZipFile zip = ZipFile.Read(FilePath))
            {
                foreach (ZipEntry tmpzip in zip)
                {
                    tmpzip.Password = "ZIP_PASSWORD_PLACEHOLDER";		//Set password
                    tmpzip.Extract(UnZipPath, ExtractExistingFileAction.OverwriteSilently);
                }
            }
        }

        private void Update_BTN_Click(object sender, EventArgs e)
        {
            bool bRes = true;

            globalRespStr = "";
            PBarValue = 0;
            
            //Disable field
            Field_Enable(false);

            //Get dest ip
            destip = IP1_TB.Text + "." + IP2_TB.Text + "." + IP3_TB.Text + "." + IP4_TB.Text;

            //Create /fwtemp folder
            Directory.CreateDirectory(@"C:\fwtemp");

            if (!File.Exists(UpdateFileName))
            {
                ErrorHandle();
                UpdateFileName = "";
                MessageBox.Show("檔案不存在!!", "Firmware Update", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            if (GetOS() == 1) //Win7
            {
                //Toggle Network
                if (ChangeNetworkConnectionStatus(false, EthCard[EthInterface_CB.SelectedIndex].ConnectionName))
                {
                    bRes = ChangeNetworkConnectionStatus(true, EthCard[EthInterface_CB.SelectedIndex].ConnectionName);
                    if (!bRes)
                    {
                        ErrorHandle();
                        MessageBox.Show("網卡啟用失敗1!!", "Firmware Update", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                }
                else
                {
                    ErrorHandle();
                    MessageBox.Show("網卡啟用失敗2!!", "Firmware Update", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                Thread.Sleep(5000);
            }

            //Add ip to ARP table
            bRes = Add_IP_ToARPTable(1);
            if (!bRes)
            {
                ErrorHandle();
                MessageBox.Show("新增IP至ARP table失敗!!", "Firmware Update", MessageBoxButtons.OK, MessageBoxIcon.Error);
                byte.TryParse(IP4_TB.Text, out byte tempptr);
                tempptr++;
                IP4_TB.Text = tempptr.ToString();
                return;
            }

            UnPack_BTN_Click(null, null);
            bRes = Call_Izari(2, UpdateFileName);
            if (!bRes)
            {
                ErrorHandle();
                MessageBox.Show("檔案設定失敗!!", "Firmware Update", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            //Update step
            UpdateStep = 1;

            //Enable thread running
            Threadrun = true;
        }

        private void backgroundWorker1_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            while (true)
            {
                if (Threadrun)
                {
                    Threadrun = false;	//Prevent to recall this process
                    StartUpdateFW();
                }

                Thread.Sleep(500);	//wait 500 ms
            }
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            Progress_LB.Text = globalRespStr;
            Progress_PB.Value = PBarValue;
            if (errcnt > 0)
            {
                IP4_TB.Text = g_ip4.ToString();
            }

            errcnt_LB.Text = errcnt.ToString();
            if (UpdateStep == 4 || UpdateStep == -1)
            {
                if (GetOS() == 1) //OS7
                {
                    g_ip4 = (byte)(Convert.ToByte(IP4_TB.Text) + 1);
                    IP4_TB.Text = g_ip4.ToString();
                }

                InitialHandle();
            }
        }

        #endregion

        #region Logical methods

        private bool Call_Izari(int type, string filename)
        {
            String responsestr = "";
            bool result = false;
            // Call Izari
            Process p = new Process();
            p.StartInfo.FileName = @"C:\fwtemp\irazl.exe";
            p.StartInfo.Arguments = type + " \"" + filename + "\"";		//Arguemtn
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.RedirectStandardInput = true;
            p.StartInfo.RedirectStandardOutput = true;
            p.StartInfo.RedirectStandardError = true;
            p.StartInfo.CreateNoWindow = true;
            p.Start();
            responsestr += p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            p.Close();
            if (type == 1 && responsestr.Contains("CompressOK"))
            {
                result = true;
                MessageBox.Show("Compress OK");
            }
            if (type == 2 && responsestr.Contains("UnCompressOK"))
            {
                result = true;
            }
            return result;
        }

        private void Del_firmwareHex()
        {

            String FilePath = @"C:\fwtemp";

            Process[] MyProcesses = Process.GetProcesses();
            foreach (Process MyProcess in MyProcesses)
            {
                if (MyProcess.ProcessName.IndexOf("FM.EXE", StringComparison.InvariantCultureIgnoreCase) != -1)
                {
                    MyProcess.WaitForExit(1000);
                    MyProcess.CloseMainWindow();
                    MyProcess.Kill();
                }
            }

            if (Directory.Exists(FilePath))
            {
                try
                {
                    Directory.Delete(FilePath, true);
                }
                catch (Exception)
                {
                    Thread.Sleep(2000);
                    string[] FilePathAry = { "C:\\fwtemp\\firmware.hex", "C:\\fwtemp\\irazl.exe", "C:\\fwtemp\\FM.EXE", "C:\\fwtemp\\FlashMagicARMCortexEthernet.dll", "C:\\fwtemp\\iperr.txt", "C:\\fwtemp\\ip.bat" };
                    foreach (String FilePathtmp in FilePathAry)
                    {
                        if (File.Exists(FilePathtmp))
                        {
                            File.Delete(FilePathtmp);
                        }
                    }
                }
            }
        }

        private void InitialHandle()
        {
            Threadrun = false;
            UpdateStep = 0;
            errcnt = 0;
            g_ip4 = 0;
            Field_Enable(true);
            Del_firmwareHex();
            destip = "";
        }

        private void ErrorHandle()
        {
            InitialHandle();
            globalRespStr = "";
            PBarValue = 0;
        }

        private void Field_Enable(bool boolvaule)
        {
            IP1_TB.Enabled = boolvaule;
            IP2_TB.Enabled = boolvaule;
            IP3_TB.Enabled = boolvaule;
            IP4_TB.Enabled = boolvaule;
            Browser_BTN.Enabled = boolvaule;
            Update_BTN.Enabled = boolvaule;
            EthInterface_CB.Enabled = boolvaule;
        }

        private bool Check_IP_BeUsed()
        {
            bool bRes = true;
            string rep = "";

            //Send ping request
            Process p = new Process();
            p.StartInfo.FileName = "cmd.exe";
            p.StartInfo.Arguments = "/c ping -n 2 -w 1000 " + destip;		//Arguemtn
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.RedirectStandardInput = true;
            p.StartInfo.RedirectStandardOutput = true;
            p.StartInfo.RedirectStandardError = true;
            p.StartInfo.CreateNoWindow = true;
            p.Start();
            p.StandardInput.AutoFlush = true;

            //get response
            rep += p.StandardOutput.ReadToEnd();
            if (!rep.Contains("TTL"))
            {
                bRes = false;
            }

            p.WaitForExit();
            p.Close();
            return bRes;
        }

        private bool Add_IP_ToARPTable(int step)
        {
            if (File.Exists(@"C:\fwtemp\iperr.txt"))
            {
                File.Delete(@"C:\fwtemp\iperr.txt");
            }

            //Add OR Modify arp table
            string batfilename = @"C:\fwtemp\ip.bat";
            FileStream fs = new FileStream(batfilename, FileMode.Create);
            StreamWriter sw = new StreamWriter(fs);
            sw.WriteLine("cls");
            sw.WriteLine("@echo on");
            sw.WriteLine("arp -d");
            sw.WriteLine("arp -s " + destip + " 0c-1d-12-e0-1f-10 " + EthCardIPStr);
            sw.WriteLine("arp -a | find \"" + destip + "\"");
            sw.WriteLine("if errorlevel 1 echo.empty > C:\\fwtemp\\iperr.txt");
            sw.Close();

            bool bRes = true;
            Process p = new Process();
            p.StartInfo.FileName = batfilename;
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.RedirectStandardInput = true;
            p.StartInfo.RedirectStandardOutput = true;
            p.StartInfo.RedirectStandardError = true;
            p.StartInfo.CreateNoWindow = true;
            p.Start();
            p.WaitForExit();
            p.Close();
            if (File.Exists(@"C:\fwtemp\iperr.txt"))
            {
                bRes = false;
            }
            else
            {
                bRes = true;
            }
            return bRes;
        }

        private void Del_ARPTable()
        {
            //Clear arp table
            string batfilename = @"C:\fwtemp\delarp.bat";
            FileStream fs = new FileStream(batfilename, FileMode.Create);
            StreamWriter sw = new StreamWriter(fs);
            sw.WriteLine("cls");
            sw.WriteLine("@echo on");
            sw.WriteLine("arp -d");
            sw.Close();
            
            Process p = new Process();
            p.StartInfo.FileName = @"C:\fwtemp\delarp.bat";
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.RedirectStandardInput = true;
            p.StartInfo.RedirectStandardOutput = true;
            p.StartInfo.RedirectStandardError = true;
            p.StartInfo.CreateNoWindow = true;
            p.Start();
            p.WaitForExit();
            p.Close();
        }

		private void StartUpdateFW()
		{
            

			Process p = new Process();
            p.StartInfo.FileName = @"C:\fwtemp\FM.exe";

            //Update file
            string firmwarefile = @"C:\fwtemp\firmware.hex";

            if (!File.Exists(firmwarefile))
            {
                UpdateFileName = "";
                MessageBox.Show("檔案不存在!!", "Firmware Update", MessageBoxButtons.OK, MessageBoxIcon.Error);
                UpdateStep = -1;
                return;
            }
            switch (UpdateStep)
            {
                case 1: //ERASE - DEVICE
                    p.StartInfo.Arguments = "ETHERNET(" + destip + ", 0c-1d-12-e0-1f-10, " + UDPTXDELAY_TB.Text + ") DEVICE(LPC1778ETH, 0, 0) ERASEUSED(" + firmwarefile + ", PROTECTISP)";		//Arguemtn
                    break;
                case 2:	//Set FW
                    p.StartInfo.Arguments = "ETHERNET(" + destip + ", 0c-1d-12-e0-1f-10, " + UDPTXDELAY_TB.Text + ") DEVICE(LPC1778ETH, 0, 0) HEXFILE(" + firmwarefile + ", NOCHECKSUMS, NOFILL, PROTECTISP)";		//Arguemtn
                    break;
                case 3: //Verify
                    p.StartInfo.Arguments = "ETHERNET(" + destip + ", 0c-1d-12-e0-1f-10, " + UDPTXDELAY_TB.Text + ") DEVICE(LPC1778ETH, 0, 0) VERIFY(" + firmwarefile + ", NOCHECKSUMS)";		//Arguemtn
                    break;
            }

			p.StartInfo.UseShellExecute = false;
			p.StartInfo.RedirectStandardInput = true;
			p.StartInfo.RedirectStandardOutput = true;
			p.StartInfo.RedirectStandardError = true;
			p.StartInfo.CreateNoWindow = true;
			p.Start();
			p.StandardInput.AutoFlush = true;

            string tempstr = "";
			while (true)
			{
				Thread.Sleep(50);
				tempstr =  p.StandardOutput.ReadLine();
				try
				{
					//Status
					if (tempstr.Length > 0)
					{
						if (tempstr.Contains("Device selected"))
						{
							//transfer ok
							globalRespStr = "設備連線";
						}
						else if (tempstr.Contains("Erase complete"))
						{
							//transfer ok
							globalRespStr = "檔案已抹除";
							PBarValue = 33;
							UpdateStep = 2;
							Threadrun = true;
                            break;
						}
						else if (tempstr.Contains("Hex file programming complete"))
						{
							//transfer ok
							globalRespStr = "檔案已燒錄";
							PBarValue = 66;
							UpdateStep = 3;
							Threadrun = true;
							break;
						}
						else if (tempstr.Contains("Verify passed"))
						{
							//transfer ok
							globalRespStr = "更新完成";
							PBarValue = 100;
							UpdateStep = 4;
							Threadrun = false;
							Del_ARPTable();
							break;
						}
						else if (tempstr.Contains("failed") || tempstr.Contains("invalid"))
						{
							//Update again
							if (errcnt < maxerrcnt)
							{
                                Del_ARPTable();
								g_ip4 = (byte)(Convert.ToByte(destip.Substring(destip.LastIndexOf('.') + 1)) + 1);
								if (g_ip4 == g_EthCardip4)
								{
									g_ip4++;
								}
                                destip = destip.Substring(0, destip.LastIndexOf('.') + 1) + g_ip4;
								Add_IP_ToARPTable(1);
								Threadrun = true;
                                errcnt++;
							}
							else
							{
								globalRespStr = "更新失敗";
                                MessageBox.Show(tempstr, "", MessageBoxButtons.OK, MessageBoxIcon.None);	
								UpdateStep = -1;
								Threadrun = false;
								Del_ARPTable();
							}
							break;
						}

					}
				}
				catch (Exception)
				{
					globalRespStr = "更新失敗";
					UpdateStep = -1;
					break;
				}
			}
			p.WaitForExit();
			p.Close();
		}
        
        private int GetOS()
        {
            Version ver = System.Environment.OSVersion.Version;
            if (ver.Major == 5 && ver.Minor == 0) //windows 2000
            {
                return 0;
            }
            else if (ver.Major == 5 && ver.Minor == 1) //windows xp sp2,sp3
            {
                return 0;
            }
            else if (ver.Major == 5 && ver.Minor == 2) //windows 2003
            {
                return 0;
            }
            else if (ver.Major == 6 && ver.Minor == 0) //Vista
            {
                return 1;
            }
            else if (ver.Major == 6 && ver.Minor == 1) //OS7 
            {
                return 1;
            }
            else if (ver.Major == 6 && ver.Minor == 2) //OS8
            {
                return 1;
            }
            else
            {
                return 0; //xp mode
            }
        }

        private static String GetBit()
        {
            if (System.Environment.Is64BitOperatingSystem) // 64 bit
            {
                return "64bit";
            }
            else // 32 bit
            {
                return "32bit";
            }
        }

        private bool ChangeNetworkConnectionStatus(bool enable, string networkConnectionName)
        {
            using (Process p = new Process())
            {
                string args = @"interface set interface name=""{0}"" admin={1}";
                p.EnableRaisingEvents = false;
                p.StartInfo.Arguments = string.Format(args, networkConnectionName, enable ? "ENABLED" : "DISABLED");
                p.StartInfo.FileName = @"netsh.exe";
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.ErrorDialog = false;
                p.StartInfo.RedirectStandardError = false;
                p.StartInfo.RedirectStandardInput = false;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.UseShellExecute = false;
                p.Start();
                string output = p.StandardOutput.ReadToEnd();
                if (output.Trim().Length == 0)
                    return true;
                else
                    return false;
            }
        }
        #endregion
    }
}
