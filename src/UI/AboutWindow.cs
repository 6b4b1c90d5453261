/*
 * Shows the About resource text in a fixed-size dialog whose auto-sizing label wraps at 425 pixels
 * inside a scrolling panel; the constructor fills the label and Run opens it modally.
 */
using System.Windows.Forms;
using System.Drawing;
using Flare_Target_Spreadsheets.Util;

namespace Flare_Target_Spreadsheets.UI
{
    public class AboutWindow : Form
    {
        internal Panel panel1;
        private Label label_about;

        public AboutWindow()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which creates label_about; this replaces its "N/A"
            // placeholder.
            label_about.Text = ReadAboutFile();
        }

        /// <summary>
        /// Displays the window.
        /// </summary>
        public void Run()
        {
            // Blocks the caller until the window closes.
            ShowDialog();
        }

        private string ReadAboutFile()
        {
            return Properties.Resources.About;
        }


        #region Windows Form Designer generated code

        /// <summary>
        /// When calling this method do not modify contents of this code dealing with component positioning
        /// and definition while utilizing a Windows Form Designer (WFD).
        /// Likely that the WFD will then be unable to load this application.
        /// </summary>
        private void InitializeComponent()
        {
            this.panel1 = new System.Windows.Forms.Panel();
            this.label_about = new System.Windows.Forms.Label();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.AutoScroll = true;
            this.panel1.Controls.Add(this.label_about);
            this.panel1.Location = new System.Drawing.Point(12, 12);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(445, 295);
            this.panel1.TabIndex = 0;
            // 
            // label_about
            // 
            this.label_about.AutoSize = true;
            this.label_about.Location = new System.Drawing.Point(0, 0);
            this.label_about.MaximumSize = new System.Drawing.Size(425, 0);
            this.label_about.Name = "label_about";
            this.label_about.Size = new System.Drawing.Size(27, 13);
            this.label_about.TabIndex = 0;
            this.label_about.Text = "N/A";
            // 
            // AboutWindow
            // 
            this.ClientSize = new System.Drawing.Size(469, 319);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "AboutWindow";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "About Target Control";
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
