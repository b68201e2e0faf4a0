/*
 * Runs a license activation dialog. The user accepts the terms shown in a read-only rich text box,
 * then types or pastes a 30-character code into six five-character masked boxes. The OK button is
 * enabled only while the accept box is ticked. On OK, the code, a device ID and this assembly's
 * file version go to VRLicense.LicenseService.ActivateSoftware, followed by GetSoftware and
 * GetCertificate, and the results are written to Program.DESTINATION and Program.CERTIFICATEPATH.
 * Exit paths set closeReason and, on failure, Program.RESULT, which Form1_FormClosing writes out.
 * Control texts come from an ini resource keyed by each control's numeric Tag.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;
using System.IO;
using System.Linq;
using System.Text;

namespace CEPSWACT
{
    public class Form1 : Form
    {
        /// <summary>
        /// Cap on the device ID length; _buttonOK_Click cuts longer IDs to their first 100
        /// characters before sending and storing them.
        /// </summary>
        private const int IDLENGTH = 100;
        /// <summary>
        /// Resource text id that _buttonOK_Click reads for the OK button caption shown while
        /// activation runs.
        /// </summary>
        private const int INITIMERTEXT = 81193;
        /// <summary>
        /// Size of the buffer handed to the native getHardDriveId; readIDFromDll treats the first
        /// zero byte in it as the end of the string.
        /// </summary>
        private const int MAXIDLEN = 1024;
        /// <summary>
        /// Type values passed to getHardDriveId; GetHDDId tries USER_RIGHTS, then ADMIN_RIGHTS,
        /// then SCSI, stopping at the first non-blank ID.
        /// </summary>
        private const short ADMIN_RIGHTS = 0;
        private const short USER_RIGHTS = 1;
        private const short SCSI = 2;

        /// <summary>
        /// When Program.PATH contains this file name, the form runs in Android mode and takes its
        /// device ID from that file instead of a drive.
        /// </summary>
        private const string ANDROIDIDS = "ids.txt";

        /// <summary>
        /// Stays other unless a button path sets abort or successful; Form1_FormClosing turns a
        /// close that is still other into ResultCodes.Abort.
        /// </summary>
        CloseReason closeReason = CloseReason.other;
        
        /// <summary>
        /// While true, every text change outside a paste reads the clipboard. It is cleared by the
        /// first key other than Ctrl+V, or by a TextChanged that arrives during a paste, so
        /// automatic reads stop after the first paste.
        /// </summary>
        private bool considerClipboard = true;
        /// <summary>
        /// Set once in the constructor; it picks both the ID source in GetID and the activation
        /// branch in _buttonOK_Click.
        /// </summary>
        private bool isAndroid = false;

        #region Windows Forms Designer-Unterstützung

        private System.ComponentModel.IContainer components;
        private Panel panel1;
        private Panel panel3;
        private CheckBox checkBox1;
        private Label lLicenceInput;
        private MaskedTextBox codeBox6;
        private MaskedTextBox codeBox5;
        private MaskedTextBox codeBox4;
        private MaskedTextBox codeBox3;
        private MaskedTextBox codeBox2;
        private MaskedTextBox codeBox1;
        private Button buttonAbort;
        private Button buttonOK;
        private Panel panel4;
        private RichTextBox licenseBox;
        private Panel panel2;
        /// <summary>
        /// True while codeBox1_KeyDown writes into the code boxes, so the TextChanged events this
        /// raises do not start another clipboard read.
        /// </summary>
        private bool isProcessingPaste;

        /// <summary>
        /// Bereinigen der verwendeten Ressourcen.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel3 = new System.Windows.Forms.Panel();
            this.buttonAbort = new System.Windows.Forms.Button();
            this.buttonOK = new System.Windows.Forms.Button();
            this.panel4 = new System.Windows.Forms.Panel();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.lLicenceInput = new System.Windows.Forms.Label();
            this.codeBox6 = new System.Windows.Forms.MaskedTextBox();
            this.codeBox5 = new System.Windows.Forms.MaskedTextBox();
            this.codeBox4 = new System.Windows.Forms.MaskedTextBox();
            this.codeBox3 = new System.Windows.Forms.MaskedTextBox();
            this.codeBox2 = new System.Windows.Forms.MaskedTextBox();
            this.codeBox1 = new System.Windows.Forms.MaskedTextBox();
            this.licenseBox = new System.Windows.Forms.RichTextBox();
            this.panel2 = new System.Windows.Forms.Panel();
            this.panel1.SuspendLayout();
            this.panel3.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.panel3);
            this.panel1.Controls.Add(this.checkBox1);
            this.panel1.Controls.Add(this.lLicenceInput);
            this.panel1.Controls.Add(this.codeBox6);
            this.panel1.Controls.Add(this.codeBox5);
            this.panel1.Controls.Add(this.codeBox4);
            this.panel1.Controls.Add(this.codeBox3);
            this.panel1.Controls.Add(this.codeBox2);
            this.panel1.Controls.Add(this.codeBox1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 331);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(494, 111);
            this.panel1.TabIndex = 5;
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.buttonAbort);
            this.panel3.Controls.Add(this.buttonOK);
            this.panel3.Controls.Add(this.panel4);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel3.Location = new System.Drawing.Point(0, 82);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(494, 29);
            this.panel3.TabIndex = 8;
            // 
            // buttonAbort
            // 
            this.buttonAbort.Dock = System.Windows.Forms.DockStyle.Fill;
            this.buttonAbort.Location = new System.Drawing.Point(246, 0);
            this.buttonAbort.Name = "buttonAbort";
            this.buttonAbort.Size = new System.Drawing.Size(248, 29);
            this.buttonAbort.TabIndex = 8;
            this.buttonAbort.Tag = "81184";
            this.buttonAbort.Text = "Abbrechen";
            this.buttonAbort.UseVisualStyleBackColor = true;
            this.buttonAbort.Click += new System.EventHandler(this.buttonAbort_Click);
            // 
            // buttonOK
            // 
            this.buttonOK.Dock = System.Windows.Forms.DockStyle.Left;
            this.buttonOK.Enabled = false;
            this.buttonOK.Location = new System.Drawing.Point(9, 0);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(237, 29);
            this.buttonOK.TabIndex = 7;
            this.buttonOK.Tag = "81183";
            this.buttonOK.Text = "Prüfen und aktivieren";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // panel4
            // 
            this.panel4.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel4.Location = new System.Drawing.Point(0, 0);
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size(9, 29);
            this.panel4.TabIndex = 4;
            // 
            // checkBox1
            // 
            this.checkBox1.AutoSize = true;
            this.checkBox1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.checkBox1.Location = new System.Drawing.Point(10, 13);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new System.Drawing.Size(167, 17);
            this.checkBox1.TabIndex = 7;
            this.checkBox1.Tag = "";
            this.checkBox1.Text = "Lizenzbedingungen akzeptiert";
            this.checkBox1.UseVisualStyleBackColor = true;
            this.checkBox1.Click += new System.EventHandler(this.checkBox1_CheckedChanged);
            // 
            // lLicenceInput
            // 
            this.lLicenceInput.AutoSize = true;
            this.lLicenceInput.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lLicenceInput.Location = new System.Drawing.Point(7, 35);
            this.lLicenceInput.Name = "lLicenceInput";
            this.lLicenceInput.Size = new System.Drawing.Size(127, 13);
            this.lLicenceInput.TabIndex = 6;
            this.lLicenceInput.Tag = "81192";
            this.lLicenceInput.Text = "Lizenzcode eingeben";
            // 
            // codeBox6
            // 
            this.codeBox6.Location = new System.Drawing.Point(301, 56);
            this.codeBox6.Mask = ">AAAAA";
            this.codeBox6.Name = "codeBox6";
            this.codeBox6.Size = new System.Drawing.Size(53, 20);
            this.codeBox6.TabIndex = 5;
            this.codeBox6.KeyDown += new System.Windows.Forms.KeyEventHandler(this.codeBox1_KeyDown);
            this.codeBox6.TextChanged += new System.EventHandler(this.codeBox1_TextChanged);
            // 
            // codeBox5
            // 
            this.codeBox5.Location = new System.Drawing.Point(242, 56);
            this.codeBox5.Mask = ">AAAAA";
            this.codeBox5.Name = "codeBox5";
            this.codeBox5.Size = new System.Drawing.Size(53, 20);
            this.codeBox5.TabIndex = 4;
            this.codeBox5.KeyDown += new System.Windows.Forms.KeyEventHandler(this.codeBox1_KeyDown);
            this.codeBox5.TextChanged += new System.EventHandler(this.codeBox1_TextChanged);
            // 
            // codeBox4
            // 
            this.codeBox4.Location = new System.Drawing.Point(183, 56);
            this.codeBox4.Mask = ">AAAAA";
            this.codeBox4.Name = "codeBox4";
            this.codeBox4.Size = new System.Drawing.Size(53, 20);
            this.codeBox4.TabIndex = 3;
            this.codeBox4.KeyDown += new System.Windows.Forms.KeyEventHandler(this.codeBox1_KeyDown);
            this.codeBox4.TextChanged += new System.EventHandler(this.codeBox1_TextChanged);
            // 
            // codeBox3
            // 
            this.codeBox3.Location = new System.Drawing.Point(124, 56);
            this.codeBox3.Mask = ">AAAAA";
            this.codeBox3.Name = "codeBox3";
            this.codeBox3.Size = new System.Drawing.Size(53, 20);
            this.codeBox3.TabIndex = 2;
            this.codeBox3.KeyDown += new System.Windows.Forms.KeyEventHandler(this.codeBox1_KeyDown);
            this.codeBox3.TextChanged += new System.EventHandler(this.codeBox1_TextChanged);
            // 
            // codeBox2
            // 
            this.codeBox2.Location = new System.Drawing.Point(65, 56);
            this.codeBox2.Mask = ">AAAAA";
            this.codeBox2.Name = "codeBox2";
            this.codeBox2.Size = new System.Drawing.Size(53, 20);
            this.codeBox2.TabIndex = 1;
            this.codeBox2.KeyDown += new System.Windows.Forms.KeyEventHandler(this.codeBox1_KeyDown);
            this.codeBox2.TextChanged += new System.EventHandler(this.codeBox1_TextChanged);
            // 
            // codeBox1
            // 
            this.codeBox1.Location = new System.Drawing.Point(10, 56);
            this.codeBox1.Mask = ">AAAAA";
            this.codeBox1.Name = "codeBox1";
            this.codeBox1.Size = new System.Drawing.Size(53, 20);
            this.codeBox1.TabIndex = 0;
            this.codeBox1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.codeBox1_KeyDown);
            this.codeBox1.TextChanged += new System.EventHandler(this.codeBox1_TextChanged);
            // 
            // licenseBox
            // 
            this.licenseBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.licenseBox.Dock = System.Windows.Forms.DockStyle.Right;
            this.licenseBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.licenseBox.Location = new System.Drawing.Point(2, 0);
            this.licenseBox.MaxLength = 326;
            this.licenseBox.MinimumSize = new System.Drawing.Size(492, 326);
            this.licenseBox.Name = "licenseBox";
            this.licenseBox.ReadOnly = true;
            this.licenseBox.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.licenseBox.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Vertical;
            this.licenseBox.Size = new System.Drawing.Size(492, 336);
            this.licenseBox.TabIndex = 1;
            this.licenseBox.Text = "Dordario License Agreement";
            this.licenseBox.Enter += new System.EventHandler(this.licenseBox_Enter);
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.licenseBox);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(494, 336);
            this.panel2.TabIndex = 4;
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(494, 442);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.panel2);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximumSize = new System.Drawing.Size(510, 480);
            this.MinimumSize = new System.Drawing.Size(510, 480);
            this.Name = "Form1";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.Tag = "81182";
            this.Text = "Form1";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panel3.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// Walks the control tree depth-first and sets each tagged control's text to the ini entry
        /// whose id is its Tag, or to the default text when that entry is null or empty. A Tag that
        /// does not parse as an int throws inside the try, goes to Program.ProcessException, and
        /// the walk continues with the next control.
        /// </summary>
        private void SetTexts(Control parent) {
            String text;
            foreach (Control c in parent.Controls) {
                if (c.Tag != null) {
                    try {
                        text = QuavoVex.JALTENORRes.ReadFromIni(int.Parse((string)c.Tag));
                        if (text == null || text == "") {
                            text = QuavoVex.JALTENORRes.GetDefaultText(int.Parse((string)c.Tag));
                        }
                        c.Text = text;
                    }
                    catch(Exception xcp) {
                        Program.ProcessException(xcp);
                    }
                }
                // Recursion reaches nested controls, such as the code boxes inside panel1 and the
                // buttons inside panel3.
                if (c.Controls.Count > 0) {
                    SetTexts(c);
                }
            }
        }
       
        /* Sprung zur nächsten Textbox nachdem 5 Zeichen eingegeben wurden.
         */
        private void TextChange(object sender, EventArgs e) {
            MaskedTextBox box = (MaskedTextBox)sender;
            // Only a box holding exactly five characters, its mask's full length, passes focus on.
            // Only one comparison can match the sender, so each event makes at most one Focus
            // call, ending at the OK button after codeBox6.
            if (box.Text.Length == 5) {
                if (box == codeBox1) {
                    codeBox2.Focus();
                }
                if (box == codeBox2) {
                    codeBox3.Focus();
                }
                if (box == codeBox3) {
                    codeBox4.Focus();
                }
                if (box == codeBox4) {
                    codeBox5.Focus();
                }
                if (box == codeBox5) {
                    codeBox6.Focus();
                }
                if (box == codeBox6) {
                    buttonOK.Focus();
                }
            }
        }

        /* Öffnen der Lizenzrichtlinien und anzeige in licenseBox
         */
        private void LoadLicenseFile(String path) {
            // A missing file leaves the designer's placeholder text in the box.
            if (File.Exists(path)) {
                StreamReader reader = null;
                try {
                    licenseBox.Clear();
                    reader = new StreamReader(new FileStream(path, FileMode.Open));
                    // The first line is followed by a literal \par token, and the remaining lines
                    // are appended without separators. The accumulated plain text is then parsed
                    // as RTF, so the file's content is read as RTF markup.
                    licenseBox.AppendText(reader.ReadLine());
                    licenseBox.AppendText(@"\par");
                    while (!reader.EndOfStream) {
                        licenseBox.AppendText(reader.ReadLine());
                    }
                    licenseBox.Rtf = licenseBox.Text;
                }
                catch (Exception e) {
                    // Read and RTF parse errors are only traced; the box keeps whatever was
                    // appended before the failure.
                    Trace.WriteLine(e.ToString());
                    Trace.WriteLine(e.StackTrace);
                }
                finally {
                    if (reader != null) {
                        reader.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Native reader that fills the caller's buffer with a zero-terminated ID for the given
        /// drive letter and type; readIDFromDll ignores its return value.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("hdsm.dll")]
        private extern static short getHardDriveId([System.Runtime.InteropServices.Out] byte[] id, char drive, short type);
        [System.Runtime.InteropServices.DllImport("hdsm.dll")]
        private extern static long getLastError();

        /// <summary>
        /// A non-empty path selects the resource location; an empty one lets the resource location
        /// be set from the executable's path instead.
        /// </summary>
        public Form1(String path) {
            InitializeComponent();
            this.MaximizeBox = false;
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            
            isAndroid = Program.PATH.Contains(ANDROIDIDS);
            
            try {
                if (path != "") {
                    QuavoVex.JALTENORRes.SetRessourcePath(path);
                }
                else {
                    QuavoVex.JALTENORRes.SetRessourcePathL(Application.ExecutablePath);
                }
                String text = QuavoVex.JALTENORRes.ReadFromIni(int.Parse((string)this.Tag));
                if (text == null || text == "") {
                    text = QuavoVex.JALTENORRes.GetDefaultText(int.Parse((string)this.Tag));
                }
                this.Text = text;
            }
            finally {
                // These steps run in finally, so the form is fully wired even when the resource
                // setup or the title lookup throws; that exception still leaves the constructor
                // afterwards.
                SetTexts(this);
                LoadLicenseFile(Program.LICENSEPATH);
                // Added after the designer's codeBox1_TextChanged, so on each change the clipboard
                // handler runs first and the focus move follows.
                codeBox1.TextChanged += new EventHandler(this.TextChange);
                codeBox2.TextChanged += new EventHandler(this.TextChange);
                codeBox3.TextChanged += new EventHandler(this.TextChange);
                codeBox4.TextChanged += new EventHandler(this.TextChange);
                codeBox5.TextChanged += new EventHandler(this.TextChange);
                codeBox6.TextChanged += new EventHandler(this.TextChange);
                // Runs last, so the prefill's text changes reach both the clipboard handler and
                // TextChange.
                initLicenseCode();
            }


        }

        private void buttonAbort_Click(object sender, EventArgs e) {
            Program.RESULT = ResultCodes.Abort;
            closeReason = CloseReason.abort;
            Program.closeApplication(this);
        }

        /// <summary>
        /// Returns the bytes before the first zero, decoded with the system default code page. For
        /// example, a buffer starting 65, 66, 0 stops at i = 2 and gives AB; with no zero byte, all
        /// 1024 bytes are decoded.
        /// </summary>
        private String readIDFromDll(char drive, short type) {
            byte[] id = new byte[MAXIDLEN];

            getHardDriveId(id, drive, type);

            int i = 0;
            for (i = 0; i < MAXIDLEN; i++) {
                if (id[i] == 0) {
                    break;
                }
            }
            return Encoding.Default.GetString(id, 0, i);
        }

        private String GetHDDId(char drive) {
            String result = null;

            try {
                // An exception here is not caught, but the finally still runs the native fallbacks
                // before the exception propagates and discards their result.
                result = LicenseChecks.DeviceIdentifications.GetHardriveId(drive);
            }
            finally {
                try {
                    if (result == null) {
                        result = "";
                    }
                    // Blank means empty or whitespace only; each native call is made only when the
                    // previous source gave a blank string.
                    if (result.Trim() == "") {
                        result = readIDFromDll(drive, USER_RIGHTS);
                        if (result.Trim() == "") {
                            result = readIDFromDll(drive, ADMIN_RIGHTS);
                            if (result.Trim() == "") {
                                result = readIDFromDll(drive, SCSI);
                            }
                        }
                    }
                }
                catch (Exception) {
                    // A throw from the native reader, such as the library being absent, ends the
                    // dialog with HDDReadError; the possibly empty result is still returned to the
                    // caller.
                    Program.RESULT = ResultCodes.HDDReadError;
                    closeReason = CloseReason.abort;
                    Program.closeApplication(this);
                }
            }

            return result;
        }

        /// <summary>
        /// Joins the first two lines of the Program.PATH file with a colon, so lines abc and def
        /// give abc:def. Open and read errors are not caught here; a missing file reaches
        /// _buttonOK_Click as FileNotFoundException, which that method maps to DLLLoadError.
        /// </summary>
        private String GetAndroidIds() {

            StreamReader reader = null;

            string ids = "";

            try {
                reader = new StreamReader(new FileStream(Program.PATH, FileMode.Open));

                ids = reader.ReadLine();

                ids = ids + ":" + reader.ReadLine();

            }
            finally {
                if (reader != null) {
                    reader.Close();
                }
            }

            return ids;
        }

        /// <summary>
        /// In Android mode the drive argument is not used.
        /// </summary>
        private String GetID(char drive) {
            if (isAndroid) {
                return GetAndroidIds();
            }
            else {
                return GetHDDId(drive);
            }
        }

        private void StoreCertificate() {

            StreamWriter writer = null;


            string certificate = "";

            try {

                // The file is created or truncated before the service call, so a nonzero
                // GetCertificate result leaves it empty.
                writer = new StreamWriter(new FileStream(Program.CERTIFICATEPATH, FileMode.Create));

                if (VRLicense.LicenseService.GetCertificate(1, ref certificate) == 0)
                    writer.Write(certificate);


            }
            finally {
                if (writer != null) {
                    writer.Close();
                }
            }

        }

        /// <summary>
        /// Writes apps, signature and certificate as three lines, replacing Program.DESTINATION. In
        /// apps, every third semicolon becomes a colon; for example, a;b;c;d;e;f;g becomes
        /// a;b;c:d;e;f:g.
        /// </summary>
        private void StoreLicense(String apps, String signature, String certificate) {

            StreamWriter writer = null;
 
            try {

                //es wird auf die Anzahl an semikolons als trennzeichen zwischen
                //der Anzahl der apps automatisch reagiert
                int count = 0;
                String result = "";
                for (int i = 0; i < apps.Length; i++) {


                    if (apps[i] == ';') {
                        count++;
                        if (count % 3 == 0) {
                            result += ":";
                        }
                        else {
                            result += ";";
                        }
                    }
                    else {
                        result += apps[i];
                    }

                }

             
                writer = new StreamWriter(new FileStream(Program.DESTINATION, FileMode.Create));

                writer.WriteLine(result);
                writer.WriteLine(signature);
                writer.WriteLine(certificate);


            }
            finally {
                if (writer != null) {
                    writer.Close();
                }
            }
        }

        /// <summary>
        /// Writes the single composed license line, replacing any existing Program.DESTINATION.
        /// </summary>
        private void StoreLicense(String lic) {

            StreamWriter writer = null;

            try {

                writer = new StreamWriter(new FileStream(Program.DESTINATION, FileMode.Create));

                writer.WriteLine(lic);

            }
            finally {
                if (writer != null) {
                    writer.Close();
                }
            }
        }

        /// <summary>
        /// While activation runs, the cursor and the OK caption show a busy state, and both are
        /// restored in finally on every path. The code sent is the six boxes' texts concatenated,
        /// normally 30 characters.
        /// </summary>
        private void _buttonOK_Click() {
            String oldT = buttonOK.Text;
            try {
                String timerText = QuavoVex.JALTENORRes.ReadFromIni(INITIMERTEXT);
                this.Cursor = Cursors.WaitCursor;
                if (timerText != null && timerText != "") {
                    buttonOK.Text = timerText;
                }
                else {
                    buttonOK.Text = QuavoVex.JALTENORRes.GetDefaultText(INITIMERTEXT);
                }
                string licenseCode = String.Format("{0}{1}{2}{3}{4}{5}",
                                                    codeBox1.Text,
                                                    codeBox2.Text,
                                                    codeBox3.Text,
                                                    codeBox4.Text,
                                                    codeBox5.Text,
                                                    codeBox6.Text);
                LicenseChecks.LicenseClass licCheck = new LicenseChecks.LicenseClass();

                // The first character of Program.PATH is taken as the drive letter.
                String Device_ID = GetID(Program.PATH[0]);

                // For example, a 130-character ID is cut to 100 characters, and the cut value is
                // used for both activation and the stored line.
                if (Device_ID.Length > IDLENGTH) {
                    Device_ID = Device_ID.Substring(0, IDLENGTH);
                }

                Assembly executingAssembly = Assembly.GetExecutingAssembly();
                FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(executingAssembly.Location);
                string ourVersion = fileVersionInfo.FileVersion;

                int resultCode = VRLicense.LicenseService.ActivateSoftware(licenseCode, Device_ID, QuavoVex.JALTENORRes.GetInf(Program.PATH), ourVersion);
                if (isAndroid) {
                    // In the Android branch, ActivationLimitReached from ActivateSoftware continues
                    // like 0.
                    if (resultCode == 0 || resultCode == QuavoVex.WSErrors.ActivationLimitReached) {
                        // GetSoftware fills msg as colon-separated parts; the first two are passed
                        // to the three-argument StoreLicense together with the fetched
                        // certificate.
                        string msg = "";
                        resultCode = VRLicense.LicenseService.GetSoftware(licenseCode, Device_ID, ref msg);
                        if (resultCode != 0) {
                            QuavoVex.JALTENORRes.ProcessWSError(resultCode);
                        } else {
                            string certificate = "";
                            resultCode = VRLicense.LicenseService.GetCertificate(1, ref certificate);
                            if (resultCode != 0) {
                                QuavoVex.JALTENORRes.ProcessWSError(resultCode);
                            } else {
                                String[] result = msg.Split(new char[] { ':' });
                                StoreLicense(result[0], result[1], certificate);

                                closeReason = CloseReason.successful;
                                Program.closeApplication(this);
                            }
                        }
                    }
                    else {
                        QuavoVex.JALTENORRes.ProcessWSError(resultCode);
                    }
                } else if (resultCode != 0) {
                    QuavoVex.JALTENORRes.ProcessWSError(resultCode);
                }
                else {
                    string msg = "";
                    resultCode = VRLicense.LicenseService.GetSoftware(licenseCode, Device_ID, ref msg);
                    if (resultCode != 0) {
                        QuavoVex.JALTENORRes.ProcessWSError(resultCode);
                    } else  {
                        // Hash is the lower-case hex of the bytes licCheck.SHA256 returns for
                        // GetInf's text, with BitConverter's dashes removed; bytes 0A and FF give
                        // 0aff.
                        String[] result = msg.Split(new char[] { ':' });

                        //hash ermitteln
                        String Hash = BitConverter.ToString(licCheck.SHA256(Encoding.Default.GetBytes(QuavoVex.JALTENORRes.GetInf(Program.PATH)))).Replace("-", "");
                        Hash = Hash.ToLower();

                        // With two parts the line is first:code:hash:id;second; with three parts
                        // the third part is inserted after the id, giving
                        // first:code:hash:id:third;second.
                        if (result.Count() == 2) {
                            StoreLicense(result[0] + ":" + licenseCode + ":" + Hash + ":" + Device_ID + ";" + result[1]);
                        }

                        if (result.Count() == 3) {
                            StoreLicense(result[0] + ":" + licenseCode + ":" + Hash + ":" + Device_ID + ":" + result[2] + ";" + result[1]);
                        }

                        // The certificate is written after the license line. initLicenseCode later
                        // reads the code back as field 1 of that line.
                        StoreCertificate();

                        closeReason = CloseReason.successful;
                        Program.closeApplication(this);

                    }


                }
            }
            catch (FileNotFoundException) {
                // A missing file or native library ends the dialog with DLLLoadError; any other
                // exception goes to Program.ProcessException.
                Program.RESULT = ResultCodes.DLLLoadError;
                closeReason = CloseReason.abort;
                Program.closeApplication(this);
            }
            catch (DllNotFoundException) {
                Program.RESULT = ResultCodes.DLLLoadError;
                closeReason = CloseReason.abort;
                Program.closeApplication(this);
            }
            catch (Exception e) {
                Program.ProcessException(e);
            }
            finally {
                this.Cursor = Cursors.Default;
                buttonOK.Text = oldT;
            }
        }

        private void buttonOK_Click(object sender, EventArgs e) {
            _buttonOK_Click();
           
        }

        private void codeBox1_Enter(object sender, EventArgs e) {
            MaskedTextBox box = (MaskedTextBox)sender;
            box.SelectionStart = box.Text.Length;
            box.SelectionLength = 0;
        }

        /// <summary>
        /// Hooked to Click rather than CheckedChanged; Checked already reflects the click by then,
        /// so OK is enabled exactly while the box is ticked.
        /// </summary>
        private void checkBox1_CheckedChanged(object sender, EventArgs e) {
            if ((sender as CheckBox).Checked) {
                buttonOK.Enabled = true;
            }
            else {
                buttonOK.Enabled = false;
            }
        }

        private void codeBox1_MouseDown(object sender, MouseEventArgs e) {
            MaskedTextBox box = (MaskedTextBox)sender;
            box.SelectionStart = box.Text.Length;
            box.SelectionLength = 0;
        }

        /// <summary>
        /// Keeps only ASCII digits and upper-case A to Z, so callers upper-case first. For example,
        /// AB-12 cd becomes AB12, and after upper-casing, AB-12 CD becomes AB12CD.
        /// </summary>
        private string RemoveSpecialCharacters(string str) {
            StringBuilder sb = new StringBuilder();
            foreach (char c in str) {
                if ((c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z')) {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Called only for a preset Program.code, after it has been pasted, so that code cannot be
        /// edited.
        /// </summary>
        private void disableCodeBoxes() {
            codeBox1.Enabled = false;
            codeBox2.Enabled = false;
            codeBox3.Enabled = false;
            codeBox4.Enabled = false;
            codeBox5.Enabled = false;
            codeBox6.Enabled = false;
        }

        /// <summary>
        /// A preset Program.code wins over a saved license file. The code is put on the clipboard,
        /// replacing its content, and the text change on codeBox1 makes codeBox1_TextChanged run
        /// the paste path, which fills all six boxes. TextChange then walks focus box by box to OK.
        /// </summary>
        private void initLicenseCode() {
            if (Program.code != "") {
                Clipboard.SetText(Program.code);
                codeBox1.Text = "tmp"; // diesen Wert so setzen, dass paste-Event ausgelöst wird
                disableCodeBoxes();
                
            }
            else if (File.Exists(Program.DESTINATION)) {
                StreamReader reader = null;
                try {

                    reader = new StreamReader(new FileStream(Program.DESTINATION, FileMode.Open));

                    string firstLine = reader.ReadLine();
                    if (firstLine != null) {
                        // Field 1 of the first colon-separated line is taken as the code; for
                        // example, apps:CODE:hash:id;sig gives CODE.
                        string[] result = firstLine.Split(new char[] { ':' });
                        if (result.Length > 1) {
                            Clipboard.SetText(result[1]);
                            codeBox1.Text = "tmp"; // diesen Wert so setzen, dass paste-Event ausgelöst wird
                        }

                    }
                }
                finally {
                    if (reader != null) {
                        reader.Close();
                    }
                }

            }
        }

        /// <summary>
        /// A null e marks a call from codeBox1_TextChanged. KeyCode leaves out the modifiers, so Ctrl+V in
        /// any box always re-reads the clipboard. isProcessingPaste stops the Text assignments
        /// below from re-entering through TextChanged.
        /// </summary>
        private void codeBox1_KeyDown(object sender, KeyEventArgs e) {
            if (e == null || (e.Control && e.KeyCode == Keys.V)) {
                isProcessingPaste = true;
                try {
                    // Upper-casing comes before filtering so that lower-case letters survive
                    // RemoveSpecialCharacters, and dashes or spaces between groups are dropped.
                    String text = Clipboard.GetText().ToUpper();
                    text = RemoveSpecialCharacters(text);
                    // bei ungültigem Code nichts machen
                    if (text.Length >= 30) {
                        // Only the first 30 cleaned characters are used; with 35, the last five
                        // are ignored.
                        int i = 0;
                        codeBox1.Text = text.Substring(i, 5);
                        i += 5;
                        codeBox2.Text = text.Substring(i, 5);
                        i += 5;
                        codeBox3.Text = text.Substring(i, 5);
                        i += 5;
                        codeBox4.Text = text.Substring(i, 5);
                        i += 5;
                        codeBox5.Text = text.Substring(i, 5);
                        i += 5;
                        codeBox6.Text = text.Substring(i, 5);
                        i += 5;
                    }
                }
                finally {
                    isProcessingPaste = false;
                }
            }
            else {
                // Any other key means the user is typing, so later text changes stop reading the
                // clipboard.
                considerClipboard = false;
            }

        }

        /// <summary>
        /// Moves the focus request to lLicenceInput whenever the read-only license box is entered.
        /// </summary>
        private void licenseBox_Enter(object sender, EventArgs e) {
            lLicenceInput.Focus();
        }

        private void codeBox1_TextChanged(object sender, EventArgs e) {
            // Shared by all six boxes. A change outside a paste while considerClipboard holds
            // starts a clipboard read; any other change clears considerClipboard.
            if (!isProcessingPaste && considerClipboard) {
                codeBox1_KeyDown(sender, null);
            }
            else {
                considerClipboard = false;
            }
        }

        /// <summary>
        /// A close not marked through closeReason, such as one from the window's close box, is
        /// recorded as Abort before Program.RESULT is written.
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e) {
            if (closeReason == CloseReason.other) {
                Program.RESULT = ResultCodes.Abort;
            }

            Program.writeResultCode(Program.RESULT);
        }
    }
}
