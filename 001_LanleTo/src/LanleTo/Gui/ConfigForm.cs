/*
 * On Load, the controls are filled from DBConfig and ServiceLogic, and only Save writes them back
 * before closing with OK. The constructor translates the designer texts, then adds the translated
 * entries of the two fixed lists, whose positions stand for the stored values.
 */
using System;
using System.Windows.Forms;
using LanleTo.Core;
using LanleTo.Core.Data;
using LanleTo.Core.Localization;
using LanleTo.Core.Persistence;

namespace LanleTo.Gui
{
    /// <summary>
    /// Settings: the international prefix added to phone numbers, the language, when messages
    /// are saved and whether the last message is kept.
    /// </summary>
    public class ConfigForm : LocalizedForm
    {
        private Header header;
        private Panel screen;
        private Label lblPrefix;
        private TextBox txtPrefix;
        private Label lblLang;
        private ComboBox cmbLang;
        private Label lblSaving;
        private ComboBox cmbSaving;
        private Label lblPolicy;
        private ComboBox cmbPolicy;
        private CheckBox chkLastMessage;
        private MenuItem mnuSave;

        public ConfigForm()
        {
            InitializeComponent();

            // UpdateResources runs after this, so this title can be replaced by the string under
            // "ConfigForm_header".
            header.Text = "Settings";

            AddMenusToDictionary();
            UpdateResources();

            // These are added after UpdateResources, so each entry has its own key. Their order is
            // what the code relies on: the saving index is the value plus one, and the policy
            // index is the value itself.
            cmbSaving.Items.AddRange(new object[] {
                Utility.Tr("ConfigForm_saveNever", "Never"),
                Utility.Tr("ConfigForm_saveAlways", "Always"),
                Utility.Tr("ConfigForm_saveAsk", "Ask") });
            cmbPolicy.Items.AddRange(new object[] {
                Utility.Tr("ConfigForm_policyBefore", "Before sending"),
                Utility.Tr("ConfigForm_policyAfter", "After a successful send") });
        }

        protected override void AddMenusToDictionary()
        {
            AddMenuToDictionary(mnuSave, "mnuSave");
        }

        /// <summary>
        /// A stored saving value above 1 shows as Ask, because Math.Min caps it at 1; for example,
        /// 3 gives index 2.
        /// </summary>
        private void ConfigForm_Load(object sender, EventArgs e)
        {
            txtPrefix.Text = DBConfig.get("prefix");
            string lang = DBConfig.get("lang");
            // If no language matches the stored code, nothing is selected, and Save then leaves
            // the language as it is.
            foreach (Language l in Languages.Langs)
            {
                cmbLang.Items.Add(l);
                if (l.LangCode == lang)
                    cmbLang.SelectedItem = l;
            }
            // -1 never, 0 always, 1 ask: the index is the value plus one.
            cmbSaving.SelectedIndex = Math.Min(ServiceLogic.GetSavingMessagesEnabled(), 1) + 1;
            // Index 0 is "Before sending" and index 1 is "After a successful send".
            cmbPolicy.SelectedIndex = ServiceLogic.GetSavingPolicy();
            chkLastMessage.Checked = ServiceLogic.GetSavingLastMessageEnabled();
        }

        private void mnuSave_Click(object sender, EventArgs e)
        {
            DBConfig.set("prefix", txtPrefix.Text.Trim());
            Language l = cmbLang.SelectedItem as Language;
            // SetLanguage is called only for a real change of language.
            if (l != null && l.LangCode != DBConfig.get("lang"))
                ServiceLogic.SetLanguage(l);
            // This reverses the mapping used on Load: index 0 gives -1, 1 gives 0 and 2 gives 1.
            ServiceLogic.SetSavingMessagesEnabled(cmbSaving.SelectedIndex - 1);
            ServiceLogic.SetSavingPolicy(cmbPolicy.SelectedIndex);
            ServiceLogic.SetSavingLastMessageEnabled(chkLastMessage.Checked);
            DialogResult = DialogResult.OK;
            Close();
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.header = new LanleTo.Gui.Header();
            this.screen = new System.Windows.Forms.Panel();
            this.lblPrefix = new System.Windows.Forms.Label();
            this.txtPrefix = new System.Windows.Forms.TextBox();
            this.lblLang = new System.Windows.Forms.Label();
            this.cmbLang = new System.Windows.Forms.ComboBox();
            this.lblSaving = new System.Windows.Forms.Label();
            this.cmbSaving = new System.Windows.Forms.ComboBox();
            this.lblPolicy = new System.Windows.Forms.Label();
            this.cmbPolicy = new System.Windows.Forms.ComboBox();
            this.chkLastMessage = new System.Windows.Forms.CheckBox();
            this.mnuSave = new System.Windows.Forms.MenuItem();
            System.Windows.Forms.MainMenu mnuMain = new System.Windows.Forms.MainMenu();
            this.screen.SuspendLayout();
            this.SuspendLayout();
            // 
            // mnuMain
            // 
            mnuMain.MenuItems.Add(this.mnuSave);
            // 
            // mnuSave
            // 
            this.mnuSave.Text = "Save";
            this.mnuSave.Click += new System.EventHandler(this.mnuSave_Click);
            // 
            // header
            // 
            this.header.Dock = System.Windows.Forms.DockStyle.Top;
            this.header.Name = "header";
            this.header.Size = new System.Drawing.Size(240, 48);
            // 
            // lblPrefix
            // 
            this.lblPrefix.Location = new System.Drawing.Point(3, 56);
            this.lblPrefix.Name = "lblPrefix";
            this.lblPrefix.Size = new System.Drawing.Size(120, 20);
            this.lblPrefix.Text = "International prefix";
            // 
            // txtPrefix
            // 
            this.txtPrefix.Location = new System.Drawing.Point(129, 54);
            this.txtPrefix.Name = "txtPrefix";
            this.txtPrefix.Size = new System.Drawing.Size(106, 21);
            // 
            // lblLang
            // 
            this.lblLang.Location = new System.Drawing.Point(3, 84);
            this.lblLang.Name = "lblLang";
            this.lblLang.Size = new System.Drawing.Size(120, 20);
            this.lblLang.Text = "Language";
            // 
            // cmbLang
            // 
            this.cmbLang.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbLang.Location = new System.Drawing.Point(129, 82);
            this.cmbLang.Name = "cmbLang";
            this.cmbLang.Size = new System.Drawing.Size(106, 22);
            // 
            // lblSaving
            // 
            this.lblSaving.Location = new System.Drawing.Point(3, 112);
            this.lblSaving.Name = "lblSaving";
            this.lblSaving.Size = new System.Drawing.Size(120, 20);
            this.lblSaving.Text = "Save messages";
            // 
            // cmbSaving
            // 
            this.cmbSaving.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbSaving.Location = new System.Drawing.Point(129, 110);
            this.cmbSaving.Name = "cmbSaving";
            this.cmbSaving.Size = new System.Drawing.Size(106, 22);
            // 
            // lblPolicy
            // 
            this.lblPolicy.Location = new System.Drawing.Point(3, 140);
            this.lblPolicy.Name = "lblPolicy";
            this.lblPolicy.Size = new System.Drawing.Size(120, 20);
            this.lblPolicy.Text = "Save them";
            // 
            // cmbPolicy
            // 
            this.cmbPolicy.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbPolicy.Location = new System.Drawing.Point(129, 138);
            this.cmbPolicy.Name = "cmbPolicy";
            this.cmbPolicy.Size = new System.Drawing.Size(106, 22);
            // 
            // chkLastMessage
            // 
            this.chkLastMessage.Location = new System.Drawing.Point(3, 168);
            this.chkLastMessage.Name = "chkLastMessage";
            this.chkLastMessage.Size = new System.Drawing.Size(232, 20);
            this.chkLastMessage.Text = "Keep the last message sent";
            // 
            // screen
            // 
            this.screen.Controls.Add(this.chkLastMessage);
            this.screen.Controls.Add(this.cmbPolicy);
            this.screen.Controls.Add(this.lblPolicy);
            this.screen.Controls.Add(this.cmbSaving);
            this.screen.Controls.Add(this.lblSaving);
            this.screen.Controls.Add(this.cmbLang);
            this.screen.Controls.Add(this.lblLang);
            this.screen.Controls.Add(this.txtPrefix);
            this.screen.Controls.Add(this.lblPrefix);
            this.screen.Controls.Add(this.header);
            this.screen.Location = new System.Drawing.Point(0, 0);
            this.screen.Name = "screen";
            this.screen.Size = new System.Drawing.Size(240, 268);
            // 
            // ConfigForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.screen);
            this.Menu = mnuMain;
            this.Name = "ConfigForm";
            this.Text = "valreLio - Settings";
            this.Load += new System.EventHandler(this.ConfigForm_Load);
            this.screen.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
