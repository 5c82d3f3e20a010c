/*
 * Setting Message or MessageCount, or moving the track bar, reruns Reduce, so the two properties
 * can be set in either order and the display stays current. Reduce passes the track bar's level
 * and the stored original to Reducer.Instance, then shows the result with a length count.
 */
using System;
using System.Windows.Forms;
using LanleTo.Core.Localization;
using LanleTo.Core.Localization.Reducer;

namespace LanleTo.Gui
{
    /// <summary>
    /// Shows the message as the current language's reducer shortens it at the chosen level
    /// (1 to 4), with its length against MessageCount; OK hands the shortened text back in
    /// Message.
    /// </summary>
    public class CompressMessage : LocalizedForm
    {
        private Header header;
        private Label lblLevel;
        private TrackBar trkLevel;
        private TextBox txtResult;
        private Label lblCount;
        private MenuItem mnuOk;

        private string original;
        private int messageCount;

        public CompressMessage()
        {
            // This runs first because the calls below read the controls and the form's Name that
            // it sets.
            InitializeComponent();

            // Set before UpdateResources so that a string under "CompressMessage_header" can
            // replace it.
            header.Text = "Compress";

            AddMenusToDictionary();
            UpdateResources();
        }

        public string Message
        {
            // Gives the shortened text, not the value that was set.
            get { return txtResult.Text; }
            set
            {
                original = value;
                Reduce();
            }
        }

        public int MessageCount
        {
            get { return messageCount; }
            set
            {
                messageCount = value;
                Reduce();
            }
        }

        protected override void AddMenusToDictionary()
        {
            AddMenuToDictionary(mnuOk, "mnuOk");
        }

        private void Reduce()
        {
            // An unset original becomes "" so that Reduce can run when MessageCount is set first.
            txtResult.Text = Reducer.Instance.Reduce(trkLevel.Value, original ?? "");
            // For example, 95 characters against a MessageCount of 160 shows "95/160".
            lblCount.Text = txtResult.TextLength + "/" + messageCount;
        }

        private void trkLevel_ValueChanged(object sender, EventArgs e)
        {
            Reduce();
        }

        private void mnuOk_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.header = new LanleTo.Gui.Header();
            this.lblLevel = new System.Windows.Forms.Label();
            this.trkLevel = new System.Windows.Forms.TrackBar();
            this.txtResult = new System.Windows.Forms.TextBox();
            this.lblCount = new System.Windows.Forms.Label();
            this.mnuOk = new System.Windows.Forms.MenuItem();
            System.Windows.Forms.MainMenu mnuMain = new System.Windows.Forms.MainMenu();
            this.SuspendLayout();
            // 
            // mnuMain
            // 
            mnuMain.MenuItems.Add(this.mnuOk);
            // 
            // mnuOk
            // 
            this.mnuOk.Text = "OK";
            this.mnuOk.Click += new System.EventHandler(this.mnuOk_Click);
            // 
            // header
            // 
            this.header.Dock = System.Windows.Forms.DockStyle.Top;
            this.header.Name = "header";
            this.header.Size = new System.Drawing.Size(240, 48);
            // 
            // lblLevel
            // 
            this.lblLevel.Location = new System.Drawing.Point(3, 56);
            this.lblLevel.Name = "lblLevel";
            this.lblLevel.Size = new System.Drawing.Size(60, 20);
            this.lblLevel.Text = "Level";
            // 
            // trkLevel
            // 
            this.trkLevel.Location = new System.Drawing.Point(66, 50);
            this.trkLevel.Minimum = 1;
            this.trkLevel.Maximum = 4;
            this.trkLevel.Name = "trkLevel";
            this.trkLevel.Size = new System.Drawing.Size(170, 30);
            this.trkLevel.Value = 1;
            this.trkLevel.ValueChanged += new System.EventHandler(this.trkLevel_ValueChanged);
            // 
            // txtResult
            // 
            this.txtResult.Location = new System.Drawing.Point(3, 86);
            this.txtResult.Multiline = true;
            this.txtResult.Name = "txtResult";
            this.txtResult.ReadOnly = true;
            this.txtResult.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtResult.Size = new System.Drawing.Size(234, 150);
            // 
            // lblCount
            // 
            this.lblCount.Location = new System.Drawing.Point(3, 242);
            this.lblCount.Name = "lblCount";
            this.lblCount.Size = new System.Drawing.Size(234, 20);
            // 
            // CompressMessage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.lblCount);
            this.Controls.Add(this.txtResult);
            this.Controls.Add(this.trkLevel);
            this.Controls.Add(this.lblLevel);
            this.Controls.Add(this.header);
            this.Menu = mnuMain;
            this.Name = "CompressMessage";
            this.Text = "valreLio - Compress";
            this.ResumeLayout(false);
        }

        #endregion
    }
}
