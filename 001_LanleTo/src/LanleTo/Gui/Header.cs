/*
 * Each screen's title bar is set through Text, which reads and writes the title label.
 * AboutVisible keeps its field and the link's visibility the same. Clicking the link opens
 * AboutForm as a modal box.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace LanleTo.Gui
{
    /// <summary>
    /// Title bar at the top of every screen: Text is the screen's title, and the About link opens
    /// the About box.
    /// </summary>
    public class Header : System.Windows.Forms.UserControl
    {
        private Label lblTitle;
        private LinkLabel lnkAbout;
        private bool aboutVisible = true;

        public Header()
        {
            InitializeComponent();
        }

        public override string Text
        {
            get { return lblTitle.Text; }
            set { lblTitle.Text = value; }
        }

        public bool AboutVisible
        {
            get { return aboutVisible; }
            set { lnkAbout.Visible = aboutVisible = value; }
        }

        private void lnkAbout_Click(object sender, EventArgs e)
        {
            new AboutForm().ShowDialog();
        }

        private void InitializeComponent()
        {
            this.lblTitle = new System.Windows.Forms.Label();
            this.lnkAbout = new System.Windows.Forms.LinkLabel();
            this.SuspendLayout();
            // 
            // lblTitle
            // 
            this.lblTitle.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblTitle.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lnkAbout
            // 
            this.lnkAbout.Dock = System.Windows.Forms.DockStyle.Right;
            this.lnkAbout.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Underline);
            this.lnkAbout.Name = "lnkAbout";
            this.lnkAbout.Size = new System.Drawing.Size(44, 48);
            this.lnkAbout.Text = "About";
            this.lnkAbout.Click += new System.EventHandler(this.lnkAbout_Click);
            // 
            // Header
            // 
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.lnkAbout);
            this.Name = "Header";
            this.Size = new System.Drawing.Size(240, 48);
            this.ResumeLayout(false);
        }
    }
}
