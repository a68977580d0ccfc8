/*
 * A Windows Forms tool that opens one serial port at fixed settings (9600 baud, 8 data bits, no
 * parity, one stop bit), sends fixed byte sequences from buttons and shows received bytes as
 * decimal, hex or text. It also shows the CD, CTS and DSR lines and can pulse RTS for 100 ms. The
 * text of lblStatus, "open" or "closed", is the shared flag that btnOpen_Click,
 * comboBox1_SelectedIndexChanged and btnRefreshSelectBox_Click test. label2 holds the port name
 * that opening uses. The Load handler must run first, because it creates the static serialPort1
 * that every handler uses, and port events from worker threads are posted to the UI thread with
 * BeginInvoke.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO.Ports;
using System.Threading;

namespace SeriellTestProgramm
{
    public class SeriellPortTester : Form
    {
        private System.ComponentModel.IContainer components;
        private TextBox textBoxReceive;
        private Button btnEpsonSatusBack;
        private ComboBox comboBox1;
        private Button btnOpen;
        private Label lblStatus;
        private Label label2;
        private Button btnClear;
        private RadioButton radioButtonDEZ;
        private RadioButton radioButtonASCII;
        private Label label3;
        private RadioButton radioButtonHEX;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem dateiToolStripMenuItem;
        private ToolStripMenuItem beendenToolStripMenuItem;
        private GroupBox groupBox1;
        private GroupBox groupBox2;
        private GroupBox groupBox3;
        private Panel panel1;
        private Button btnDumpFirmware;
        private Button btnProtoOpen;
        private Button btnEpsonOpen;
        private Button btnStarOpen;
        private Button btnCitizenOpen;
        private Label label8;
        private Label label7;
        private Label label6;
        private Label label5;
        private Label label4;
        private Label label9;
        private Button btnRefreshSelectBox;
        private Label label1;
        private GroupBox groupBox4;
        private Button btnRtsOn;
        private Label label10;
        private CheckBox checkBoxDSR;
        private CheckBox checkBoxCTS;
        private CheckBox checkBoxCD;
        /// <summary>
        /// Holds only the most recent pulse thread started by btnRtsOn_Click. Nothing joins it or
        /// reads it later.
        /// </summary>
        private System.Threading.Thread thread;

        private Label label12;
        private Label label11;
        private Label label13;
        /// <summary>
        /// Text put back on label10 when an RTS pulse ends. It matches the line state RTSOffThread
        /// restores, RTS off and DTR on.
        /// </summary>
        private string msgLBL = "RTS 0 DTR 1";

        /// <summary>
        /// Static, so it is shared by every instance of the form. It is created in Load and
        /// replaced in btnRefreshSelectBox_Click, which does this only while the status is
        /// "closed".
        /// </summary>
        static System.IO.Ports.SerialPort serialPort1;
        
        
        public SeriellPortTester()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds four group boxes: port settings, send buttons, the RTS pulse button and the
        /// receive area. Each send button's caption shows the hex bytes its handler writes. Click
        /// and Load handlers are wired here, so renaming a handler means changing its wiring too.
        /// radioButtonHEX starts checked, so received data is shown as hex by default. The status
        /// check boxes are disabled so they only display line states. label3 shows the fixed
        /// settings that btnOpen_Click applies.
        /// </summary>
        private void InitializeComponent()
        {
            this.textBoxReceive = new TextBox();
            this.btnEpsonSatusBack = new Button();
            this.comboBox1 = new ComboBox();
            this.btnOpen = new Button();
            this.lblStatus = new Label();
            this.label2 = new Label();
            this.btnClear = new Button();
            this.radioButtonDEZ = new RadioButton();
            this.radioButtonASCII = new RadioButton();
            this.label3 = new Label();
            this.radioButtonHEX = new RadioButton();
            this.menuStrip1 = new MenuStrip();
            this.dateiToolStripMenuItem = new ToolStripMenuItem();
            this.beendenToolStripMenuItem = new ToolStripMenuItem();
            this.groupBox1 = new GroupBox();
            this.label12 = new Label();
            this.label11 = new Label();
            this.checkBoxDSR = new CheckBox();
            this.checkBoxCTS = new CheckBox();
            this.checkBoxCD = new CheckBox();
            this.groupBox2 = new GroupBox();
            this.label1 = new Label();
            this.btnRefreshSelectBox = new Button();
            this.panel1 = new Panel();
            this.groupBox3 = new GroupBox();
            this.label9 = new Label();
            this.label8 = new Label();
            this.label7 = new Label();
            this.label6 = new Label();
            this.label5 = new Label();
            this.label4 = new Label();
            this.btnDumpFirmware = new Button();
            this.btnProtoOpen = new Button();
            this.btnEpsonOpen = new Button();
            this.btnStarOpen = new Button();
            this.btnCitizenOpen = new Button();
            this.groupBox4 = new GroupBox();
            this.label13 = new Label();
            this.label10 = new Label();
            this.btnRtsOn = new Button();
            this.menuStrip1.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.SuspendLayout();
            // 
            // textBoxReceive
            // 
            this.textBoxReceive.Dock = DockStyle.Bottom;
            this.textBoxReceive.Location = new Point(3, 64);
            this.textBoxReceive.Multiline = true;
            this.textBoxReceive.Name = "textBoxReceive";
            this.textBoxReceive.ScrollBars = ScrollBars.Vertical;
            this.textBoxReceive.Size = new Size(612, 121);
            this.textBoxReceive.TabIndex = 0;
            // 
            // btnEpsonSatusBack
            // 
            this.btnEpsonSatusBack.Location = new Point(446, 54);
            this.btnEpsonSatusBack.Name = "btnEpsonSatusBack";
            this.btnEpsonSatusBack.Size = new Size(69, 52);
            this.btnEpsonSatusBack.TabIndex = 2;
            this.btnEpsonSatusBack.Text = "1D.61,FF h";
            this.btnEpsonSatusBack.UseVisualStyleBackColor = true;
            this.btnEpsonSatusBack.Click += new EventHandler(this.btnEpsonStatusBack);
            // 
            // comboBox1
            // 
            this.comboBox1.FormattingEnabled = true;
            this.comboBox1.Location = new Point(6, 33);
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Size = new Size(160, 21);
            this.comboBox1.TabIndex = 4;
            this.comboBox1.SelectedIndexChanged += new EventHandler(this.comboBox1_SelectedIndexChanged);
            // 
            // btnOpen
            // 
            this.btnOpen.Location = new Point(464, 28);
            this.btnOpen.Name = "btnOpen";
            this.btnOpen.Size = new Size(136, 23);
            this.btnOpen.TabIndex = 5;
            this.btnOpen.Text = "Schnittstelle öffnen";
            this.btnOpen.UseVisualStyleBackColor = true;
            this.btnOpen.Click += new EventHandler(this.btnOpen_Click);
            // 
            // lblStatus
            // 
            this.lblStatus.AutoSize = true;
            this.lblStatus.ForeColor = SystemColors.ControlDarkDark;
            this.lblStatus.Location = new Point(328, 38);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new Size(37, 13);
            this.lblStatus.TabIndex = 8;
            this.lblStatus.Text = "Status";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(221, 38);
            this.label2.Name = "label2";
            this.label2.Size = new Size(26, 13);
            this.label2.TabIndex = 9;
            this.label2.Text = "Port";
            // 
            // btnClear
            // 
            this.btnClear.Location = new Point(464, 25);
            this.btnClear.Name = "btnClear";
            this.btnClear.Size = new Size(136, 23);
            this.btnClear.TabIndex = 10;
            this.btnClear.Text = "Anzeige löschen";
            this.btnClear.UseVisualStyleBackColor = true;
            this.btnClear.Click += new EventHandler(this.btnClear_Click);
            // 
            // radioButtonDEZ
            // 
            this.radioButtonDEZ.AutoSize = true;
            this.radioButtonDEZ.Location = new Point(66, 41);
            this.radioButtonDEZ.Name = "radioButtonDEZ";
            this.radioButtonDEZ.Size = new Size(47, 17);
            this.radioButtonDEZ.TabIndex = 11;
            this.radioButtonDEZ.Text = "DEZ";
            this.radioButtonDEZ.UseVisualStyleBackColor = true;
            // 
            // radioButtonASCII
            // 
            this.radioButtonASCII.AutoSize = true;
            this.radioButtonASCII.Location = new Point(13, 41);
            this.radioButtonASCII.Name = "radioButtonASCII";
            this.radioButtonASCII.Size = new Size(52, 17);
            this.radioButtonASCII.TabIndex = 12;
            this.radioButtonASCII.Text = "ASCII";
            this.radioButtonASCII.UseVisualStyleBackColor = true;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new Point(270, 38);
            this.label3.Name = "label3";
            this.label3.Size = new Size(60, 13);
            this.label3.TabIndex = 13;
            this.label3.Text = "9600,N,8,1";
            // 
            // radioButtonHEX
            // 
            this.radioButtonHEX.AutoSize = true;
            this.radioButtonHEX.Checked = true;
            this.radioButtonHEX.Location = new Point(119, 41);
            this.radioButtonHEX.Name = "radioButtonHEX";
            this.radioButtonHEX.Size = new Size(47, 17);
            this.radioButtonHEX.TabIndex = 14;
            this.radioButtonHEX.TabStop = true;
            this.radioButtonHEX.Text = "HEX";
            this.radioButtonHEX.UseVisualStyleBackColor = true;
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new ToolStripItem[] {
            this.dateiToolStripMenuItem});
            this.menuStrip1.Location = new Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new Size(636, 24);
            this.menuStrip1.TabIndex = 17;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // dateiToolStripMenuItem
            // 
            this.dateiToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            this.beendenToolStripMenuItem});
            this.dateiToolStripMenuItem.Name = "dateiToolStripMenuItem";
            this.dateiToolStripMenuItem.Size = new Size(44, 20);
            this.dateiToolStripMenuItem.Text = "Datei";
            // 
            // beendenToolStripMenuItem
            // 
            this.beendenToolStripMenuItem.Name = "beendenToolStripMenuItem";
            this.beendenToolStripMenuItem.Size = new Size(127, 22);
            this.beendenToolStripMenuItem.Text = "Beenden";
            this.beendenToolStripMenuItem.Click += new EventHandler(this.beendenToolStripMenuItem_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label12);
            this.groupBox1.Controls.Add(this.label11);
            this.groupBox1.Controls.Add(this.checkBoxDSR);
            this.groupBox1.Controls.Add(this.checkBoxCTS);
            this.groupBox1.Controls.Add(this.checkBoxCD);
            this.groupBox1.Controls.Add(this.btnClear);
            this.groupBox1.Controls.Add(this.radioButtonASCII);
            this.groupBox1.Controls.Add(this.radioButtonDEZ);
            this.groupBox1.Controls.Add(this.radioButtonHEX);
            this.groupBox1.Controls.Add(this.textBoxReceive);
            this.groupBox1.Location = new Point(12, 250);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(618, 188);
            this.groupBox1.TabIndex = 18;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Empfangen";
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new Point(231, 21);
            this.label12.Name = "label12";
            this.label12.Size = new Size(80, 13);
            this.label12.TabIndex = 19;
            this.label12.Text = "Statusleitungen";
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new Point(10, 21);
            this.label11.Name = "label11";
            this.label11.Size = new Size(65, 13);
            this.label11.TabIndex = 18;
            this.label11.Text = "Datenformat";
            // 
            // checkBoxDSR
            // 
            this.checkBoxDSR.AutoSize = true;
            this.checkBoxDSR.Enabled = false;
            this.checkBoxDSR.Location = new Point(331, 41);
            this.checkBoxDSR.Name = "checkBoxDSR";
            this.checkBoxDSR.Size = new Size(49, 17);
            this.checkBoxDSR.TabIndex = 17;
            this.checkBoxDSR.Text = "DSR";
            this.checkBoxDSR.UseVisualStyleBackColor = true;
            // 
            // checkBoxCTS
            // 
            this.checkBoxCTS.AutoSize = true;
            this.checkBoxCTS.Enabled = false;
            this.checkBoxCTS.Location = new Point(278, 41);
            this.checkBoxCTS.Name = "checkBoxCTS";
            this.checkBoxCTS.Size = new Size(47, 17);
            this.checkBoxCTS.TabIndex = 16;
            this.checkBoxCTS.Text = "CTS";
            this.checkBoxCTS.UseVisualStyleBackColor = true;
            // 
            // checkBoxCD
            // 
            this.checkBoxCD.AutoSize = true;
            this.checkBoxCD.Enabled = false;
            this.checkBoxCD.Location = new Point(231, 41);
            this.checkBoxCD.Name = "checkBoxCD";
            this.checkBoxCD.Size = new Size(41, 17);
            this.checkBoxCD.TabIndex = 15;
            this.checkBoxCD.Text = "CD";
            this.checkBoxCD.UseVisualStyleBackColor = true;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.label1);
            this.groupBox2.Controls.Add(this.btnRefreshSelectBox);
            this.groupBox2.Controls.Add(this.panel1);
            this.groupBox2.Controls.Add(this.comboBox1);
            this.groupBox2.Controls.Add(this.btnOpen);
            this.groupBox2.Controls.Add(this.label3);
            this.groupBox2.Controls.Add(this.label2);
            this.groupBox2.Controls.Add(this.lblStatus);
            this.groupBox2.Location = new Point(12, 27);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new Size(618, 70);
            this.groupBox2.TabIndex = 19;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Einstellungen";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(173, 16);
            this.label1.Name = "label1";
            this.label1.Size = new Size(44, 13);
            this.label1.TabIndex = 16;
            this.label1.Text = "Refresh";
            // 
            // btnRefreshSelectBox
            // 
            this.btnRefreshSelectBox.Location = new Point(176, 32);
            this.btnRefreshSelectBox.Name = "btnRefreshSelectBox";
            this.btnRefreshSelectBox.Size = new Size(36, 23);
            this.btnRefreshSelectBox.TabIndex = 15;
            this.btnRefreshSelectBox.Text = ">";
            this.btnRefreshSelectBox.UseVisualStyleBackColor = true;
            this.btnRefreshSelectBox.Click += new EventHandler(this.btnRefreshSelectBox_Click);
            // 
            // panel1
            // 
            this.panel1.BackColor = Color.Red;
            this.panel1.Location = new Point(389, 29);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(69, 22);
            this.panel1.TabIndex = 14;
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.label9);
            this.groupBox3.Controls.Add(this.label8);
            this.groupBox3.Controls.Add(this.label7);
            this.groupBox3.Controls.Add(this.label6);
            this.groupBox3.Controls.Add(this.label5);
            this.groupBox3.Controls.Add(this.label4);
            this.groupBox3.Controls.Add(this.btnDumpFirmware);
            this.groupBox3.Controls.Add(this.btnProtoOpen);
            this.groupBox3.Controls.Add(this.btnEpsonOpen);
            this.groupBox3.Controls.Add(this.btnStarOpen);
            this.groupBox3.Controls.Add(this.btnCitizenOpen);
            this.groupBox3.Controls.Add(this.btnEpsonSatusBack);
            this.groupBox3.Location = new Point(12, 103);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new Size(522, 138);
            this.groupBox3.TabIndex = 20;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Senden TX";
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new Point(446, 38);
            this.label9.Name = "label9";
            this.label9.Size = new Size(70, 13);
            this.label9.TabIndex = 13;
            this.label9.Text = "Epson Status";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new Point(327, 38);
            this.label8.Name = "label8";
            this.label8.Size = new Size(116, 13);
            this.label8.TabIndex = 12;
            this.label8.Text = "CU 5.24 Dmp Firmware";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new Point(246, 38);
            this.label7.Name = "label7";
            this.label7.Size = new Size(75, 13);
            this.label7.TabIndex = 11;
            this.label7.Text = "CU 5.24 Open";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new Point(146, 38);
            this.label6.Name = "label6";
            this.label6.Size = new Size(66, 13);
            this.label6.TabIndex = 10;
            this.label6.Text = "Epson Open";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new Point(70, 38);
            this.label5.Name = "label5";
            this.label5.Size = new Size(26, 13);
            this.label5.TabIndex = 9;
            this.label5.Text = "Star";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new Point(17, 38);
            this.label4.Name = "label4";
            this.label4.Size = new Size(38, 13);
            this.label4.TabIndex = 8;
            this.label4.Text = "Citizen";
            // 
            // btnDumpFirmware
            // 
            this.btnDumpFirmware.Location = new Point(331, 54);
            this.btnDumpFirmware.Name = "btnDumpFirmware";
            this.btnDumpFirmware.Size = new Size(109, 52);
            this.btnDumpFirmware.TabIndex = 7;
            this.btnDumpFirmware.Text = "44,47,20,32,0D h";
            this.btnDumpFirmware.UseVisualStyleBackColor = true;
            this.btnDumpFirmware.Click += new EventHandler(this.btnDumpFirmware_Click);
            // 
            // btnProtoOpen
            // 
            this.btnProtoOpen.Location = new Point(229, 54);
            this.btnProtoOpen.Name = "btnProtoOpen";
            this.btnProtoOpen.Size = new Size(98, 52);
            this.btnProtoOpen.TabIndex = 6;
            this.btnProtoOpen.Text = "43,43,20,31,0D h";
            this.btnProtoOpen.UseVisualStyleBackColor = true;
            this.btnProtoOpen.Click += new EventHandler(this.btnProtoOpen_Click);
            // 
            // btnEpsonOpen
            // 
            this.btnEpsonOpen.Location = new Point(117, 54);
            this.btnEpsonOpen.Name = "btnEpsonOpen";
            this.btnEpsonOpen.Size = new Size(106, 52);
            this.btnEpsonOpen.TabIndex = 5;
            this.btnEpsonOpen.Text = "1B,70,00,32,FF h";
            this.btnEpsonOpen.UseVisualStyleBackColor = true;
            this.btnEpsonOpen.Click += new EventHandler(this.btnEpsonOpen_Click);
            // 
            // btnStarOpen
            // 
            this.btnStarOpen.Location = new Point(62, 54);
            this.btnStarOpen.Name = "btnStarOpen";
            this.btnStarOpen.Size = new Size(46, 52);
            this.btnStarOpen.TabIndex = 4;
            this.btnStarOpen.Text = "1C h";
            this.btnStarOpen.UseVisualStyleBackColor = true;
            this.btnStarOpen.Click += new EventHandler(this.btnStarOpen_Click);
            // 
            // btnCitizenOpen
            // 
            this.btnCitizenOpen.Location = new Point(7, 54);
            this.btnCitizenOpen.Name = "btnCitizenOpen";
            this.btnCitizenOpen.Size = new Size(48, 52);
            this.btnCitizenOpen.TabIndex = 3;
            this.btnCitizenOpen.Text = "07 h";
            this.btnCitizenOpen.UseVisualStyleBackColor = true;
            this.btnCitizenOpen.Click += new EventHandler(this.btnCitizenOpen_Click);
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.label13);
            this.groupBox4.Controls.Add(this.label10);
            this.groupBox4.Controls.Add(this.btnRtsOn);
            this.groupBox4.Location = new Point(540, 103);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new Size(90, 138);
            this.groupBox4.TabIndex = 21;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "Open mit Statusleitung";
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new Point(7, 109);
            this.label13.Name = "label13";
            this.label13.Size = new Size(71, 13);
            this.label13.TabIndex = 2;
            this.label13.Text = "100ms Impuls";
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new Point(3, 38);
            this.label10.Name = "label10";
            this.label10.Size = new Size(73, 13);
            this.label10.TabIndex = 1;
            this.label10.Text = "RTS 0 DTR 0";
            // 
            // btnRtsOn
            // 
            this.btnRtsOn.Location = new Point(10, 54);
            this.btnRtsOn.Name = "btnRtsOn";
            this.btnRtsOn.Size = new Size(66, 52);
            this.btnRtsOn.TabIndex = 0;
            this.btnRtsOn.Text = "Ein";
            this.btnRtsOn.UseVisualStyleBackColor = true;
            this.btnRtsOn.Click += new EventHandler(this.btnRtsOn_Click);
            // 
            // SeriellPortTester
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(636, 444);
            this.Controls.Add(this.groupBox4);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.menuStrip1);
            this.FormBorderStyle = FormBorderStyle.Fixed3D;
            this.MainMenuStrip = this.menuStrip1;
            this.MaximizeBox = false;
            this.Name = "SeriellPortTester";
            this.Text = "Cash-USB CU 5.24 Tester 1.3";
            this.Load += new EventHandler(this.SeriellPortTester_Load);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Creates the port object and fills the combo box with the system's port names. Setting
        /// SelectedIndex raises SelectedIndexChanged, which copies the name to label2. lblStatus
        /// still reads "Status" at that moment, so that handler does not try to close anything. All
        /// send buttons and the pulse button stay disabled until a port is opened.
        /// </summary>
        private void SeriellPortTester_Load(object sender, EventArgs e)
        {
            serialPort1 = new System.IO.Ports.SerialPort();

            foreach (string s in SerialPort.GetPortNames())
            {
                comboBox1.Items.Add(s);
            }
            
            // Sorted is set after the items are added, so the existing items are sorted and index
            // 0 is the first name in string order. Because the sort is by string, "COM10" comes
            // before "COM2".
            comboBox1.Sorted = true;
            // With no ports found the list is empty, and setting SelectedIndex to 0 would throw,
            // so no item is selected.
            if (comboBox1.Items.Count > 0)
                comboBox1.SelectedIndex = 0;
            // The exact text "closed" is what btnOpen_Click and btnRefreshSelectBox_Click compare
            // against.
            lblStatus.Text = "closed";
            label2.Text = comboBox1.Text;
            
            btnCitizenOpen.Enabled  = false;
            btnStarOpen.Enabled     = false;
            btnEpsonOpen.Enabled    = false;
            btnProtoOpen.Enabled    = false;
            btnDumpFirmware.Enabled = false;
            btnEpsonSatusBack.Enabled = false;
            btnRtsOn.Enabled = false;
            label10.Text            = "RTS 0 DTR 0";


        }

        /// <summary>
        /// Toggles the port. When closed, it applies the name in label2 and the fixed settings,
        /// hooks the port events, switches the UI to open, and calls Open last. If anything in the
        /// try throws, the catch puts the UI back to closed. When open, it closes the port and
        /// unhooks the events.
        /// </summary>
        private void btnOpen_Click(object sender, EventArgs e)
        {
            if (lblStatus.Text == "closed")
            {
                try
                {
                    serialPort1.PortName = label2.Text;
                    // Parsing the literal strings always gives the same values as label3 shows:
                    // 9600 baud, no parity, 8 bits, one stop bit, no handshake.
                    serialPort1.BaudRate = int.Parse("9600");
                    serialPort1.Parity = (Parity)Enum.Parse(typeof(System.IO.Ports.Parity), "None");
                    serialPort1.DataBits = int.Parse("8");
                    serialPort1.StopBits = (StopBits)Enum.Parse(typeof(StopBits), "One");
                    serialPort1.Handshake = (Handshake)Enum.Parse(typeof(Handshake), "None");
                    // Reads and writes give up after 500 ms with a TimeoutException. The send
                    // handlers catch this in their catch blocks.
                    serialPort1.ReadTimeout = 500;
                    serialPort1.WriteTimeout = 500;
                    // DTR on with RTS off is the idle line state. RTSOffThread returns to this
                    // same state after a pulse.
                    serialPort1.DtrEnable = true;
                    serialPort1.RtsEnable = false;
                    label10.Text = "RTS 0 DTR 1";
                    
                    // Handlers are added on each open and removed in the else branch on close.
                    // Removing with a new delegate instance works because delegates compare equal
                    // when they have the same target and method.
                    serialPort1.DataReceived += new SerialDataReceivedEventHandler(_serialPort_DataReceived);
                    serialPort1.PinChanged += new SerialPinChangedEventHandler(_serialPort1_PinChanged);

                    lblStatus.Text = "open";
                    btnOpen.Text   = "schliessen";
                    panel1.BackColor = Color.Green;

                    btnCitizenOpen.Enabled  = true;
                    btnStarOpen.Enabled     = true;
                    btnEpsonOpen.Enabled    = true;
                    btnProtoOpen.Enabled    = true;
                    btnDumpFirmware.Enabled = true;
                    btnEpsonSatusBack.Enabled = true;
                    btnRtsOn.Enabled = true;

                    // Open is the last statement, so if it throws, the catch reverts every UI
                    // change made above.
                    serialPort1.Open();
                }
                catch (Exception)
                {
                    lblStatus.Text = "closed";
                    btnOpen.Text = "öffnen";
                    panel1.BackColor = Color.Red;

                    btnCitizenOpen.Enabled = false;
                    btnStarOpen.Enabled = false;
                    btnEpsonOpen.Enabled = false;
                    btnProtoOpen.Enabled = false;
                    btnDumpFirmware.Enabled = false;
                    btnEpsonSatusBack.Enabled = false;
                    btnRtsOn.Enabled = false;

                    MessageBox.Show("Schnittstelle nicht mehr vorhanden..");
                    // lblStatus was just set to "closed", so the refresh handler runs in full and
                    // re-reads the port names.
                    btnRefreshSelectBox.PerformClick();
                    
                }
                
            }
            else
            {
                // Closed before the handlers are removed. This is the same path
                // comboBox1_SelectedIndexChanged takes through PerformClick.
                serialPort1.Close();
                serialPort1.DataReceived -= new SerialDataReceivedEventHandler(_serialPort_DataReceived);
                serialPort1.PinChanged -= new SerialPinChangedEventHandler(_serialPort1_PinChanged);
                lblStatus.Text = "closed";
                btnOpen.Text = "öffnen";
                panel1.BackColor = Color.Red;
                label10.Text = "RTS 0 DTR 0";

                btnCitizenOpen.Enabled = false;
                btnStarOpen.Enabled = false;
                btnEpsonOpen.Enabled = false;
                btnProtoOpen.Enabled = false;
                btnDumpFirmware.Enabled = false;
                btnEpsonSatusBack.Enabled = false;
                btnRtsOn.Enabled = false;
            }

        }

        /// <summary>
        /// SerialPort raises DataReceived on a worker thread. BeginInvoke posts DoUpdate to the UI
        /// thread, which is the only thread allowed to touch the text box, without waiting for it:
        /// Close on the UI thread waits for the event thread.
        /// </summary>
        private void _serialPort_DataReceived(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
        {
                this.BeginInvoke(new EventHandler(DoUpdate));
        }

        /// <summary>
        /// Runs on the UI thread. It reads whatever is buffered at that moment and appends it in
        /// the format of the checked radio button. The three radio buttons share groupBox1 and one
        /// starts checked, so exactly one branch runs. Several DataReceived events can queue
        /// several calls, so a later call may find nothing left and append nothing. If the port was
        /// closed before this runs, the read throws and the catch appends "Buffer Error..".
        /// </summary>
        private void DoUpdate(Object s, EventArgs e)
        {
            if (radioButtonDEZ.Checked == true)
            {
                try
                {
                    // Sized to the byte count buffered right now. Example: with bytes 0x41 0x42
                    // 0x0D buffered, this branch appends "65 66 13 ".
                    byte[] data = new byte[serialPort1.BytesToRead];

                    serialPort1.Read(data, 0, data.Length);

                    foreach(byte b in data)
                    {
                         // Values are in decimal with no padding, so a byte of 7 shows as "7 ".
                         // Each value has a trailing space, and no line break is added.
                         textBoxReceive.Text += b.ToString() + " ";
                    }
                    
                    // Moves the caret to the end and scrolls so the newest data stays visible.
                    textBoxReceive.SelectionStart = textBoxReceive.Text.Length;
                    textBoxReceive.ScrollToCaret();
                }
                catch (Exception)
                {
                    textBoxReceive.Text += "Buffer Error.." + Environment.NewLine;
                    textBoxReceive.SelectionStart = textBoxReceive.Text.Length;
                    textBoxReceive.ScrollToCaret();
                }
            }

            //wenn receive hex.
            if (radioButtonHEX.Checked == true)
            {
                try
                {
                    byte[] data = new byte[serialPort1.BytesToRead];
                    serialPort1.Read(data, 0, data.Length);
                    String tmpStr = String.Empty;
                    for (int i = 0; i < data.Length; i++)
                    {
                        // "X2" gives two upper-case hex digits, so the example bytes become "41 42
                        // 0D ". The string is built here and appended to the text box once.
                        tmpStr += data[i].ToString("X2") + " ";
                    }
                    textBoxReceive.Text += tmpStr;
                    
                    textBoxReceive.SelectionStart = textBoxReceive.Text.Length;
                    textBoxReceive.ScrollToCaret();
                }
                catch (Exception)
                {
                    textBoxReceive.Text += "Buffer Error.." + Environment.NewLine;
                    textBoxReceive.SelectionStart = textBoxReceive.Text.Length;
                    textBoxReceive.ScrollToCaret();
                }
            }

            if (radioButtonASCII.Checked == true)
            {
                try
                {
                    // ReadExisting decodes with the port's Encoding, which is ASCII by default, so
                    // bytes above 0x7F come out as '?'.
                    textBoxReceive.Text += serialPort1.ReadExisting();

                    textBoxReceive.SelectionStart = textBoxReceive.Text.Length;
                    textBoxReceive.ScrollToCaret();
                }
                catch (Exception)
                {
                    textBoxReceive.Text += "Buffer Error.." + Environment.NewLine;
                    textBoxReceive.SelectionStart = textBoxReceive.Text.Length;
                    textBoxReceive.ScrollToCaret();
                }
            }
             
        }


        /// <summary>
        /// label2 is the name btnOpen_Click opens. If a port is open, PerformClick runs
        /// btnOpen_Click's close branch, so the user has to reopen the port on the new name.
        /// </summary>
        private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            label2.Text = comboBox1.Text;

            if (lblStatus.Text == "open")
            {
                btnOpen.PerformClick();
            }
        }

        private void btnClear_Click(object sender, EventArgs e)
        {
            textBoxReceive.Text = String.Empty;
        }

        private void beendenToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Every send handler uses this pattern. It splits the comma list, parses each piece as a
        /// hex byte, logs the count and the bytes, then writes the array. All send buttons are
        /// enabled only while the port is open. In that state the refresh handler's status check
        /// fails, so its PerformClick calls here do nothing.
        /// </summary>
        private void btnCitizenOpen_Click(object sender, EventArgs e)
        {
            string command = "07";
            string[] SplittedCommand = command.Split(',');
            textBoxReceive.Text += Environment.NewLine;
            textBoxReceive.Text += Environment.NewLine;
            textBoxReceive.Text += "Anzahl Bytes:  " + SplittedCommand.Length + Environment.NewLine;

            byte[] data = new byte[SplittedCommand.Length];
            // Counts the pieces that parsed. A piece that fails is logged and skipped, so the slot
            // it leaves at the end of data stays zero and is still written, because Write sends
            // data.Length bytes.
            byte counter = 0;
            textBoxReceive.Text += "Daten senden..";

            foreach (String item in SplittedCommand)
            {
                try
                {
                    // HexNumber takes bare hex digits without a "0x" prefix, so "07" parses and
                    // "0x07" would throw into the catch below.
                    byte HexByte = byte.Parse(item, System.Globalization.NumberStyles.HexNumber);
                    data[counter] = HexByte;
                    counter++;
                    // The log uses lower-case "x2", while the hex receive view uses upper case.
                    textBoxReceive.Text += "0x" + HexByte.ToString("x2") + ", ";               
                    
                }
                catch
                {
                    textBoxReceive.Text += "Ungültiges Hex Zeichen.." + Environment.NewLine;
                }
            }

            try
            {
                // Throws InvalidOperationException if the port is closed, or TimeoutException
                // after the 500 ms write timeout.
                serialPort1.Write(data, 0, data.Length);
            }
            catch
            {
                textBoxReceive.Text += "Fehler beim Senden.." + Environment.NewLine;
                btnRefreshSelectBox.PerformClick();
            }

            textBoxReceive.Text += Environment.NewLine;
            textBoxReceive.SelectionStart = textBoxReceive.Text.Length;
            textBoxReceive.ScrollToCaret();
            btnRefreshSelectBox.PerformClick();
        }

        /// <summary>
        /// Same pattern with one byte. Unlike btnCitizenOpen_Click, the catch only logs, and the
        /// refresh runs once at the end.
        /// </summary>
        private void btnStarOpen_Click(object sender, EventArgs e)
        {
            string command = "1C"; //0x1c
            string[] SplittedCommand = command.Split(',');
            textBoxReceive.Text += Environment.NewLine;
            textBoxReceive.Text += Environment.NewLine;
            textBoxReceive.Text += "Anzahl Bytes:  " + SplittedCommand.Length + Environment.NewLine;

            byte[] data = new byte[SplittedCommand.Length];
            byte counter = 0;
            textBoxReceive.Text += "Daten senden..";

            foreach (String item in SplittedCommand)
            {
                try
                {
                    byte HexByte = byte.Parse(item, System.Globalization.NumberStyles.HexNumber);
                    data[counter] = HexByte;
                    counter++;
                    textBoxReceive.Text += "0x" + HexByte.ToString("x2") + ", ";

                }
                catch
                {
                    textBoxReceive.Text += "Ungültiges Hex Zeichen.." + Environment.NewLine;
                }
            }

            try
            {
                serialPort1.Write(data, 0, data.Length);

            }
            catch
            {
                textBoxReceive.Text += "Fehler beim Senden.." + Environment.NewLine;
            }

            textBoxReceive.Text += Environment.NewLine;
            textBoxReceive.SelectionStart = textBoxReceive.Text.Length;
            textBoxReceive.ScrollToCaret();
            btnRefreshSelectBox.PerformClick();
        }

        /// <summary>
        /// Same pattern with five bytes. Here the catch refreshes before logging, and no refresh
        /// follows a successful send.
        /// </summary>
        private void btnEpsonOpen_Click(object sender, EventArgs e)
        {
            
            string command = "1B,70,00,32,FF";
            string[] SplittedCommand = command.Split(',');
            textBoxReceive.Text += Environment.NewLine;
            textBoxReceive.Text += Environment.NewLine;
            textBoxReceive.Text += "Anzahl Bytes:  " + SplittedCommand.Length + Environment.NewLine;

            byte[] data = new byte[SplittedCommand.Length];
            byte counter = 0;
            textBoxReceive.Text += "Daten senden..";

            foreach (String item in SplittedCommand)
            {
                try
                {
                    byte HexByte = byte.Parse(item, System.Globalization.NumberStyles.HexNumber);
                    data[counter] = HexByte;
                    counter++;
                    textBoxReceive.Text += "0x" + HexByte.ToString("x2") + ", ";

                }
                catch
                {
                    textBoxReceive.Text += "Ungültiges Hex Zeichen.." + Environment.NewLine;
                }
            }

            try
            {
                serialPort1.Write(data, 0, data.Length);
            }
            catch
            {
                btnRefreshSelectBox.PerformClick();
                textBoxReceive.Text += "Fehler beim Senden.." + Environment.NewLine;
            }

            textBoxReceive.Text += Environment.NewLine;
            textBoxReceive.SelectionStart = textBoxReceive.Text.Length;
            textBoxReceive.ScrollToCaret();

        }

        /// <summary>
        /// Same pattern with five bytes, and with the same refresh-in-catch-only order as
        /// btnEpsonOpen_Click.
        /// </summary>
        private void btnProtoOpen_Click(object sender, EventArgs e)
        {
            string command = "43,43,20,31,0D";
            string[] SplittedCommand = command.Split(',');
            textBoxReceive.Text += Environment.NewLine;
            textBoxReceive.Text += Environment.NewLine;
            textBoxReceive.Text += "Anzahl Bytes:  " + SplittedCommand.Length + Environment.NewLine;

            byte[] data = new byte[SplittedCommand.Length];
            byte counter = 0;
            textBoxReceive.Text += "Daten senden..";

            foreach (String item in SplittedCommand)
            {
                try
                {
                    byte HexByte = byte.Parse(item, System.Globalization.NumberStyles.HexNumber);
                    data[counter] = HexByte;
                    counter++;
                    textBoxReceive.Text += "0x" + HexByte.ToString("x2") + ", ";

                }
                catch
                {
                    textBoxReceive.Text += "Ungültiges Hex Zeichen.." + Environment.NewLine;
                }
            }

            try
            {
                serialPort1.Write(data, 0, data.Length);
            }
            catch
            {
                btnRefreshSelectBox.PerformClick();
                textBoxReceive.Text += "Fehler beim Senden.." + Environment.NewLine;
            }

            textBoxReceive.Text += Environment.NewLine;
            textBoxReceive.SelectionStart = textBoxReceive.Text.Length;
            textBoxReceive.ScrollToCaret();
        }

        /// <summary>
        /// Same pattern with five bytes. The catch only logs, and the refresh runs once at the end.
        /// </summary>
        private void btnDumpFirmware_Click(object sender, EventArgs e)
        {
            string command = "44,47,20,32,0D";
            string[] SplittedCommand = command.Split(',');
            textBoxReceive.Text += Environment.NewLine;
            textBoxReceive.Text += Environment.NewLine;
            textBoxReceive.Text += "Anzahl Bytes:  " + SplittedCommand.Length + Environment.NewLine;

            byte[] data = new byte[SplittedCommand.Length];
            byte counter = 0;
            textBoxReceive.Text += "Daten senden..";

            foreach (String item in SplittedCommand)
            {
                try
                {
                    byte HexByte = byte.Parse(item, System.Globalization.NumberStyles.HexNumber);
                    data[counter] = HexByte;
                    counter++;
                    textBoxReceive.Text += "0x" + HexByte.ToString("x2") + ", ";

                }
                catch
                {
                    textBoxReceive.Text += "Ungültiges Hex Zeichen.." + Environment.NewLine;
                }
            }

            try
            {
                serialPort1.Write(data, 0, data.Length);
            }
            catch
            {
                textBoxReceive.Text += "Fehler beim Senden.." + Environment.NewLine;
            }

            textBoxReceive.Text += Environment.NewLine;
            textBoxReceive.SelectionStart = textBoxReceive.Text.Length;
            textBoxReceive.ScrollToCaret();
            btnRefreshSelectBox.PerformClick();
        }

        /// <summary>
        /// Same pattern with three bytes. Any reply the device sends arrives later through
        /// DataReceived and DoUpdate, not in this method.
        /// </summary>
        private void btnEpsonStatusBack(Object send, EventArgs e)
        {
            string command = "1D,61,FF";

            string[] SplittedCommand = command.Split(',');
            textBoxReceive.Text += Environment.NewLine;
            textBoxReceive.Text += Environment.NewLine;
            textBoxReceive.Text += "Anzahl Bytes:  " + SplittedCommand.Length + Environment.NewLine;

            byte[] data = new byte[SplittedCommand.Length];
            byte counter = 0;
            textBoxReceive.Text += "Daten senden..";

            foreach (String item in SplittedCommand)
            {
                try
                {
                    byte HexByte = byte.Parse(item, System.Globalization.NumberStyles.HexNumber);
                    data[counter] = HexByte;
                    counter++;
                    textBoxReceive.Text += "0x" + HexByte.ToString("x2") + ", ";

                }
                catch
                {
                    textBoxReceive.Text += "Ungültiges Hex Zeichen.." + Environment.NewLine;
                }
            }

            try
            {
                serialPort1.Write(data, 0, data.Length);
            }
            catch
            {
            
                btnRefreshSelectBox.PerformClick();
                textBoxReceive.Text += "Fehler beim Senden.." + Environment.NewLine;
            }

            textBoxReceive.Text += Environment.NewLine;
            textBoxReceive.SelectionStart = textBoxReceive.Text.Length;
            textBoxReceive.ScrollToCaret();
                    
        }

        /// <summary>
        /// Called on a worker thread. The lambda reads the holding properties when the UI thread
        /// runs it, so the boxes show the state at that time and not at the moment of the event.
        /// </summary>
        private void _serialPort1_PinChanged(object sender, SerialPinChangedEventArgs e)
        {
            if (serialPort1.IsOpen)
            {
                ThreadStart portPinChange = () =>
                {
                    // The port can be closed before the UI thread runs this.
                    if (!serialPort1.IsOpen) return;
                    checkBoxCD.Checked = serialPort1.CDHolding;
                    checkBoxCTS.Checked = serialPort1.CtsHolding;
                    checkBoxDSR.Checked = serialPort1.DsrHolding;
                };
                // BeginInvoke does not hold the event thread, which Close waits for.
                this.BeginInvoke(portPinChange);
            }
        }

        /// <summary>
        /// Works only while closed. It rebuilds the port list and disables the send buttons.
        /// Setting SelectedIndex raises SelectedIndexChanged, which sees "closed" and does not
        /// reopen anything.
        /// </summary>
        private void btnRefreshSelectBox_Click(object sender, EventArgs e)
        {
            if (lblStatus.Text == "closed")
            {

                // The new instance starts with default settings. This is fine because
                // btnOpen_Click sets every setting before Open. The handlers were already removed
                // from the old instance when it was closed.
                serialPort1 = new System.IO.Ports.SerialPort();
                comboBox1.Items.Clear();
                foreach (string s in SerialPort.GetPortNames())
                {
                    comboBox1.Items.Add(s);
                }
                // Sorted is already true from Load, so the items added above are kept in string
                // order.
                comboBox1.Sorted = true;
                if (comboBox1.Items.Count > 0)
                    comboBox1.SelectedIndex = 0;
                lblStatus.Text = "closed";
                label2.Text = comboBox1.Text;

                btnCitizenOpen.Enabled = false;
                btnStarOpen.Enabled = false;
                btnEpsonOpen.Enabled = false;
                btnProtoOpen.Enabled = false;
                btnDumpFirmware.Enabled = false;
                btnEpsonSatusBack.Enabled = false;
            }    
        }

        /// <summary>
        /// Reverses the idle state, setting RTS on and DTR off, then starts a thread that restores
        /// it after 100 ms. A second click within 100 ms starts another thread, and each one
        /// restores the lines after its own delay.
        /// </summary>
        private void btnRtsOn_Click(object sender, EventArgs e)
        {
            if(serialPort1.IsOpen)
            {
                serialPort1.RtsEnable = true;
                serialPort1.DtrEnable = false;
                label10.Text = "RTS 1 DTR 0";

                thread = new Thread(this.RTSOffThread);
                // A background thread does not keep the process alive if the form closes during a
                // pulse.
                thread.IsBackground = true;
                thread.Start();
                
            }
        }

        /// <summary>
        /// Ends the pulse started by btnRtsOn_Click. It runs on its own thread, so the 100 ms sleep
        /// does not block the UI. It then restores the idle state set on open, RTS 0 and DTR 1. The
        /// label can only be touched on the UI thread, so its update is posted with BeginInvoke.
        /// </summary>
        private void RTSOffThread()
        {
            Thread.Sleep(100);
            serialPort1.RtsEnable = false;
            serialPort1.DtrEnable = true;
            // msgLBL is passed as the delegate's argument, and UpdateText receives it on the UI
            // thread.
            this.label10.BeginInvoke(new UpdateTextCallback(this.UpdateText), this.msgLBL);
        }

        /// <summary>
        /// Target of UpdateTextCallback, so its parameter list must match that delegate.
        /// </summary>
        private void UpdateText(string message)
        {
            label10.Text = message;
        }

        /// <summary>
        /// Gives BeginInvoke a delegate type that can carry the one string argument to UpdateText.
        /// </summary>
        public delegate void UpdateTextCallback(string message);

    }
}
