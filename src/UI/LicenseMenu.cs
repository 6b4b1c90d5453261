/*
 * A WinForms dialog lets the user either start a trial with an email address or activate a license
 * key, handing both actions to the license manager passed in at construction. Run sets which
 * controls are enabled from the manager's state, then shows the form modally. Each action disables
 * every input and shows "Activating..." while the manager works. On success the fields and status
 * labels are cleared and the form closes. On an exception the message appears in that section's
 * status label. Typing in either box clears its section's label.
 */
using Flare_Target_Spreadsheets.License;
using System;
using System.Windows.Forms;

namespace Flare_Target_Spreadsheets.UI
{
    public class LicenseMenu : Form
    {
        private TextBox textBox_license;
        private Label label2;
        private Button button_trial;
        private Label label_infoLicense;
        private TextBox textBox_email;
        private Label label_email;
        private Label label_infoTrial;
        private Button button_purchase;
        private TableLayoutPanel table_trial;
        private Label label3;
        private Label label4;
        private TableLayoutPanel table_license;
        private Label label5;
        private Button button_activate;

        /// <summary>
        /// Opened by button_purchase_Click through Process.Start.
        /// </summary>
        private static string PURCHASE_URL = "https://shop.example/products/target-control";

        private ZENVITIALicenseManager _manager;

        /// <summary>
        /// Computed on each read, so any change in the manager's state shows up the next time
        /// ShowDefaultAvailability runs.
        /// </summary>
        private bool AllowTrial { get { return !_manager.HasValidLicense; } }
        /// <summary>
        /// Unlike AllowTrial, this stays true while on trial, so a key can still be entered once a
        /// trial has started.
        /// </summary>
        private bool AllowActivation { get { return !_manager.HasValidLicense || _manager.IsOnTrial; } }

        public LicenseMenu(ZENVITIALicenseManager manager)
        {
            _manager = manager;
            InitializeComponent();

            // The designer sets both labels to "N/A", so they are blanked here and the form opens
            // with no status text.
            label_infoLicense.Text = null;
            label_infoTrial.Text = null;
        }

        private void ShowDefaultAvailability()
        {
            textBox_email.Enabled = AllowTrial;
            button_trial.Enabled = AllowTrial;

            textBox_license.Enabled = AllowActivation;
            button_activate.Enabled = AllowActivation;
        }

        public void Run()
        {
            ShowDefaultAvailability();
            ShowDialog();
        }

        /// <summary>
        /// Builds a three-part summary of owner email, key and expiry date, each under its own
        /// heading, and shows it in a message box.
        /// </summary>
        public void ShowLicense(LicenseSpring.ILicense license)
        {
            string caption = "Target Control is activated";
            var text = new System.Text.StringBuilder();

            text.Append("Licensed to:");
            text.Append("\n" + license.Owner().Email);

            text.Append("\n\nKey:");
            text.Append("\n" + license.Key());

            text.Append("\n\nExpires:");
            text.Append("\n" + license.ValidityPeriodUTC().ToShortDateString());

            MessageBox.Show(text.ToString(), caption);
        }

        private void StartTrial(string email)
        {
            try
            {
                textBox_email.Enabled = false;
                button_trial.Enabled = false;
                textBox_license.Enabled = false;
                button_activate.Enabled = false;
                label_infoTrial.Text = "Activating...";

                // If this throws, the clearing and Close below are skipped and the catch shows the
                // exception message instead.
                _manager.StartTrial(email);

                textBox_email.Text = null;
                textBox_license.Text = null;
                label_infoTrial.Text = null;
                label_infoLicense.Text = null;

                Close();
            }
            catch (Exception e)
            {
                label_infoTrial.Text = e.Message;
            }

            // Runs after both success and failure; after a failure it re-enables whatever the
            // manager's current state allows.
            ShowDefaultAvailability();
        }

        private void ActivateLicense(string license)
        {
            try
            {
                textBox_email.Enabled = false;
                button_trial.Enabled = false;
                textBox_license.Enabled = false;
                button_activate.Enabled = false;
                label_infoLicense.Text = "Activating...";

                _manager.ActivateLicense(license, true);

                textBox_email.Text = null;
                textBox_license.Text = null;
                label_infoTrial.Text = null;
                label_infoLicense.Text = null;

                Close();
            }
            catch (Exception e)
            {
                label_infoLicense.Text = e.Message;
            }

            ShowDefaultAvailability();
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LicenseMenu));
            this.textBox_license = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.button_activate = new System.Windows.Forms.Button();
            this.button_trial = new System.Windows.Forms.Button();
            this.label_infoLicense = new System.Windows.Forms.Label();
            this.textBox_email = new System.Windows.Forms.TextBox();
            this.label_email = new System.Windows.Forms.Label();
            this.label_infoTrial = new System.Windows.Forms.Label();
            this.button_purchase = new System.Windows.Forms.Button();
            this.table_trial = new System.Windows.Forms.TableLayoutPanel();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.table_license = new System.Windows.Forms.TableLayoutPanel();
            this.label5 = new System.Windows.Forms.Label();
            this.table_trial.SuspendLayout();
            this.table_license.SuspendLayout();
            this.SuspendLayout();
            // 
            // textBox_license
            // 
            this.textBox_license.Location = new System.Drawing.Point(8, 50);
            this.textBox_license.MaxLength = 19;
            this.textBox_license.Name = "textBox_license";
            this.textBox_license.Size = new System.Drawing.Size(236, 20);
            this.textBox_license.TabIndex = 0;
            this.textBox_license.TextChanged += new System.EventHandler(this.textBox_license_TextChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(8, 34);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(65, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "License Key";
            // 
            // button_activate
            // 
            this.button_activate.Location = new System.Drawing.Point(250, 50);
            this.button_activate.Name = "button_activate";
            this.button_activate.Size = new System.Drawing.Size(74, 23);
            this.button_activate.TabIndex = 1;
            this.button_activate.Text = "Activate";
            this.button_activate.UseVisualStyleBackColor = true;
            this.button_activate.Click += new System.EventHandler(this.button_activate_Click);
            // 
            // button_trial
            // 
            this.button_trial.Location = new System.Drawing.Point(250, 21);
            this.button_trial.Name = "button_trial";
            this.button_trial.Size = new System.Drawing.Size(74, 23);
            this.button_trial.TabIndex = 3;
            this.button_trial.Text = "Start trial";
            this.button_trial.UseVisualStyleBackColor = true;
            this.button_trial.Click += new System.EventHandler(this.button_trial_Click);
            // 
            // label_infoLicense
            // 
            this.label_infoLicense.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.label_infoLicense.Location = new System.Drawing.Point(12, 227);
            this.label_infoLicense.Name = "label_infoLicense";
            this.label_infoLicense.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.label_infoLicense.Size = new System.Drawing.Size(334, 14);
            this.label_infoLicense.TabIndex = 11;
            this.label_infoLicense.Text = "N/A";
            this.label_infoLicense.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // textBox_email
            // 
            this.textBox_email.Location = new System.Drawing.Point(8, 21);
            this.textBox_email.MaxLength = 999;
            this.textBox_email.Name = "textBox_email";
            this.textBox_email.Size = new System.Drawing.Size(236, 20);
            this.textBox_email.TabIndex = 2;
            this.textBox_email.TextChanged += new System.EventHandler(this.textBox_email_TextChanged);
            // 
            // label_email
            // 
            this.label_email.AutoSize = true;
            this.label_email.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label_email.Location = new System.Drawing.Point(8, 5);
            this.label_email.Name = "label_email";
            this.label_email.Size = new System.Drawing.Size(72, 13);
            this.label_email.TabIndex = 13;
            this.label_email.Text = "Email address";
            // 
            // label_infoTrial
            // 
            this.label_infoTrial.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.label_infoTrial.Location = new System.Drawing.Point(12, 92);
            this.label_infoTrial.Name = "label_infoTrial";
            this.label_infoTrial.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.label_infoTrial.Size = new System.Drawing.Size(334, 14);
            this.label_infoTrial.TabIndex = 14;
            this.label_infoTrial.Text = "N/A";
            this.label_infoTrial.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // button_purchase
            // 
            this.button_purchase.Location = new System.Drawing.Point(250, 8);
            this.button_purchase.Name = "button_purchase";
            this.button_purchase.Size = new System.Drawing.Size(74, 23);
            this.button_purchase.TabIndex = 15;
            this.button_purchase.Text = "Purchase";
            this.button_purchase.UseVisualStyleBackColor = true;
            this.button_purchase.Click += new System.EventHandler(this.button_purchase_Click);
            // 
            // table_trial
            // 
            this.table_trial.AutoSize = true;
            this.table_trial.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.table_trial.ColumnCount = 2;
            this.table_trial.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.table_trial.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 80F));
            this.table_trial.Controls.Add(this.button_trial, 1, 1);
            this.table_trial.Controls.Add(this.textBox_email, 0, 1);
            this.table_trial.Controls.Add(this.label_email, 0, 0);
            this.table_trial.Location = new System.Drawing.Point(12, 34);
            this.table_trial.Name = "table_trial";
            this.table_trial.Padding = new System.Windows.Forms.Padding(5);
            this.table_trial.RowCount = 2;
            this.table_trial.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.table_trial.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.table_trial.Size = new System.Drawing.Size(334, 54);
            this.table_trial.TabIndex = 17;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.Location = new System.Drawing.Point(9, 17);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(179, 13);
            this.label3.TabIndex = 18;
            this.label3.Text = "Trial (10 days, fully functional)";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label4.Location = new System.Drawing.Point(9, 124);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(51, 13);
            this.label4.TabIndex = 19;
            this.label4.Text = "License";
            // 
            // table_license
            // 
            this.table_license.AutoSize = true;
            this.table_license.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.table_license.ColumnCount = 2;
            this.table_license.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.table_license.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 80F));
            this.table_license.Controls.Add(this.textBox_license, 0, 2);
            this.table_license.Controls.Add(this.button_activate, 1, 2);
            this.table_license.Controls.Add(this.label2, 0, 1);
            this.table_license.Controls.Add(this.button_purchase, 1, 0);
            this.table_license.Controls.Add(this.label5, 0, 0);
            this.table_license.Location = new System.Drawing.Point(12, 140);
            this.table_license.Name = "table_license";
            this.table_license.Padding = new System.Windows.Forms.Padding(5);
            this.table_license.RowCount = 3;
            this.table_license.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.table_license.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.table_license.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.table_license.Size = new System.Drawing.Size(334, 83);
            this.table_license.TabIndex = 20;
            // 
            // label5
            // 
            this.label5.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(8, 13);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(199, 13);
            this.label5.TabIndex = 16;
            this.label5.Text = "Click \'Purchase\' to get your License Key.";
            // 
            // LicenseMenu
            // 
            this.ClientSize = new System.Drawing.Size(360, 248);
            this.Controls.Add(this.table_license);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.table_trial);
            this.Controls.Add(this.label_infoTrial);
            this.Controls.Add(this.label_infoLicense);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "LicenseMenu";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Target Control Activation";
            this.table_trial.ResumeLayout(false);
            this.table_trial.PerformLayout();
            this.table_license.ResumeLayout(false);
            this.table_license.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private void button_trial_Click(object sender, EventArgs e)
        {
            StartTrial(textBox_email.Text);
        }

        private void button_activate_Click(object sender, EventArgs e)
        {
            ActivateLicense(textBox_license.Text);
        }

        private void button_purchase_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start(PURCHASE_URL);
        }

        private void textBox_license_TextChanged(object sender, EventArgs e)
        {
            // Editing the key removes an earlier error message so it doesn't linger beside new
            // input.
            label_infoLicense.Text = null;
        }

        private void textBox_email_TextChanged(object sender, EventArgs e)
        {
            label_infoTrial.Text = null;
        }
    }
}
