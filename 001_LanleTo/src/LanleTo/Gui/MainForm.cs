/*
 * Shows the usable services in a list, each with how many messages it can still send, and opens
 * the other dialogs from the menus and from taps on the list. MainForm_Load sizes the screen panel
 * and starts LoadServices on a new thread. That thread reads the services through DBService and
 * builds one item at a time in _lvi, handing each to the UI thread with Invoke. Every dialog that
 * returns OK calls MainForm_Load again, which clears and rebuilds the whole list.
 */
using LanleTo.Core.Persistence;
using System.Threading;
using LanleTo.Core.Data;
using System;
using System.Windows.Forms;
namespace LanleTo.Gui
{
    public class MainForm : Form
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private Header header1;
        private System.Windows.Forms.ListView srvLst;
        private System.Windows.Forms.StatusBar stsBar;
        private System.Windows.Forms.ImageList imgLst;
        private System.Windows.Forms.ColumnHeader clSrv;
        private System.Windows.Forms.ColumnHeader clMex;
        private Microsoft.WindowsCE.Forms.InputPanel inputPanel;
        private System.Windows.Forms.Panel screen;
        private System.Windows.Forms.MenuItem mnuSetup;
        private System.Windows.Forms.ContextMenu ctxMenu;
        private System.Windows.Forms.MenuItem mnuSaved;

        /// <summary>
        /// Holds the item the loading thread has just built, and AddListItem reads it on the UI
        /// thread. Invoke waits for AddListItem to finish, so the next item is never assigned
        /// before the previous one has been added.
        /// </summary>
        private ListViewItem _lvi;
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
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
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.MainMenu mainMenu1;
            System.Windows.Forms.MenuItem mnuService;
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.mnuSetup = new System.Windows.Forms.MenuItem();
            this.ctxMenu = new System.Windows.Forms.ContextMenu();
            this.mnuSaved = new System.Windows.Forms.MenuItem();
            this.srvLst = new System.Windows.Forms.ListView();
            this.clSrv = new System.Windows.Forms.ColumnHeader();
            this.clMex = new System.Windows.Forms.ColumnHeader();
            this.imgLst = new System.Windows.Forms.ImageList();
            this.stsBar = new System.Windows.Forms.StatusBar();
            this.header1 = new Header();
            this.inputPanel = new Microsoft.WindowsCE.Forms.InputPanel(this.components);
            this.screen = new System.Windows.Forms.Panel();
            mainMenu1 = new System.Windows.Forms.MainMenu();
            mnuService = new System.Windows.Forms.MenuItem();
            this.screen.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            mainMenu1.MenuItems.Add(mnuService);
            mainMenu1.MenuItems.Add(this.mnuSetup);
            // 
            // mnuService
            // 
            mnuService.Text = "Servizi";
            mnuService.Click += new System.EventHandler(this.mnuServices_Click);
            // 
            // mnuSetup
            // 
            this.mnuSetup.Text = "Impostazioni";
            this.mnuSetup.Click += new System.EventHandler(this.mnuSetup_Click);
            // 
            // ctxMenu
            // 
            this.ctxMenu.MenuItems.Add(this.mnuSaved);
            // 
            // mnuSaved
            // 
            this.mnuSaved.Text = "Messaggi salvati";
            this.mnuSaved.Click += new System.EventHandler(this.mnuSaved_Click);
            // 
            // srvLst
            // 
            this.srvLst.Activation = System.Windows.Forms.ItemActivation.OneClick;
            this.srvLst.Columns.Add(this.clSrv);
            this.srvLst.Columns.Add(this.clMex);
            this.srvLst.Dock = System.Windows.Forms.DockStyle.Fill;
            this.srvLst.FullRowSelect = true;
            this.srvLst.Location = new System.Drawing.Point(0, 48);
            this.srvLst.Name = "srvLst";
            this.srvLst.Size = new System.Drawing.Size(240, 198);
            this.srvLst.SmallImageList = this.imgLst;
            this.srvLst.TabIndex = 3;
            this.srvLst.View = System.Windows.Forms.View.Details;
            this.srvLst.ItemActivate += new System.EventHandler(this.srvLst_ItemActivate);
            this.srvLst.SelectedIndexChanged += new System.EventHandler(this.srvLst_SelectedIndexChanged);
            // 
            // clSrv
            // 
            this.clSrv.Text = "Servizio";
            this.clSrv.Width = 176;
            // 
            // clMex
            // 
            this.clMex.Text = "Messaggi";
            this.clMex.Width = 60;
            // 
            // imgLst
            // 
            this.imgLst.Images.Clear();
            this.imgLst.Images.Add(((System.Drawing.Image)(resources.GetObject("resource"))));
            this.imgLst.Images.Add(((System.Drawing.Image)(resources.GetObject("resource1"))));
            this.imgLst.Images.Add(((System.Drawing.Icon)(resources.GetObject("resource2"))));
            // 
            // stsBar
            // 
            this.stsBar.Location = new System.Drawing.Point(0, 246);
            this.stsBar.Name = "stsBar";
            this.stsBar.Size = new System.Drawing.Size(240, 22);
            // 
            // header1
            // 
            this.header1.BackColor = System.Drawing.SystemColors.Window;
            this.header1.Dock = System.Windows.Forms.DockStyle.Top;
            this.header1.Location = new System.Drawing.Point(0, 0);
            this.header1.Name = "header1";
            this.header1.Size = new System.Drawing.Size(240, 48);
            this.header1.TabIndex = 0;
            // 
            // screen
            // 
            this.screen.Controls.Add(this.srvLst);
            this.screen.Controls.Add(this.header1);
            this.screen.Controls.Add(this.stsBar);
            this.screen.Location = new System.Drawing.Point(0, 0);
            this.screen.Name = "screen";
            this.screen.Size = new System.Drawing.Size(240, 268);
            // 
            // MainForm
            // 
            this.inputPanel.EnabledChanged += new System.EventHandler(this.inputPanel_EnabledChanged);
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.screen);
            this.Menu = mainMenu1;
            this.Name = "MainForm";
            this.Text = "TortaRo Palm";
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.MainForm_Closing);
            this.screen.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        public MainForm()
        {
            InitializeComponent();
        }

        private void mnuServices_Click(object sender, EventArgs e)
        {
            ServicesForm s = new ServicesForm();
            // An OK result from the services dialog reloads the whole list.
            if (s.ShowDialog() == DialogResult.OK)
                this.MainForm_Load(null, null);
        }

        private void srvLst_ItemActivate(object sender, EventArgs e)
        {
            // With one-click activation, index 0 of the selection is the tapped row. Its Tag is
            // the Service stored by LoadServices, and an OK from the dialog reloads the list,
            // which recomputes the remaining counts.
            if (new NewMessageForm((Service)this.srvLst.Items[srvLst.SelectedIndices[0]].Tag).ShowDialog() == DialogResult.OK)
                this.MainForm_Load(null, null);
        }

        private void srvLst_SelectedIndexChanged(object sender, EventArgs e)
        {
            // As in ServicesForm, the context menu is there only while a service is selected.
            if (srvLst.SelectedIndices.Count == 0)
                srvLst.ContextMenu = null;
            else
                srvLst.ContextMenu = ctxMenu;
        }

        private void mnuSaved_Click(object sender, EventArgs e)
        {
            // ctxMenu is attached only while a row is selected, so SelectedIndices[0] is the row
            // the menu was opened on.
            if (new MessagesSavedForm((Service)this.srvLst.Items[srvLst.SelectedIndices[0]].Tag).ShowDialog() == DialogResult.OK)
                this.MainForm_Load(null, null);
        }

        /// <summary>
        /// The dialogs call this with null arguments to reload the list.
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e)
        {
            this.inputPanel_EnabledChanged(null, null);
            
            this.stsBar.Text = "Caricamento Servizi . . .";            
            // The database read runs off the UI thread. The status text is set first, so it shows
            // while the read runs.
            new Thread(LoadServices).Start();
        }

        // A load started while another still runs waits for it, so the two never share _lvi.
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void LoadServices()
        {
            // If the form is closed during a load, Invoke on the disposed form throws
            // ObjectDisposedException, which is swallowed so the thread just ends.
            try
            {
                this.Invoke(new EventHandler(ClearList));
                Service[] services = DBService.GetUsableServices();

                // The rows follow the order defined by Service's own comparison.
                Array.Sort<Service>(services);

                foreach (Service service in services)
                {
                    _lvi = new ListViewItem();
                    _lvi.Text = service.Name;
                    _lvi.Tag = service;
                    // The enum's integer value is used as a position in imgLst, which holds three
                    // images.
                    _lvi.ImageIndex = (int)service.Type;

                    // The count starts at MaxMessages and drops by Stat.Sent only if the last send
                    // falls in the current period. For example, DAILY with MaxMessages 10, Sent 3
                    // and Stat.Date today shows 7, while Stat.Date yesterday shows 10. MONTHLY
                    // needs both month and year to match. Any other mode shows MaxMessages
                    // unchanged.
                    int avMex = service.MaxMessages;
                    DateTime lastSent = service.Stat.Date;

                    switch (service.MMMode)
                    {
                        case Service.MaxMessagesMode.DAILY:                        
                            if (lastSent.Date == DateTime.Today)
                                avMex -= service.Stat.Sent;
                            break;
                        
                        case Service.MaxMessagesMode.MONTHLY:                        
                            if ((lastSent.Month == DateTime.Today.Month) && (lastSent.Year == DateTime.Today.Year)) 
                                avMex -= service.Stat.Sent;
                            break;
                    }

                    _lvi.SubItems.Add(avMex.ToString());                                    
                    this.Invoke(new EventHandler(this.AddListItem));                    
                }                

                // Runs once, after every item has been added.
                this.Invoke(new EventHandler(this.RefreshList));
            }
            catch (ObjectDisposedException)
            { }
        }

        private void ClearList(object sender, EventArgs e)
        {
            this.srvLst.Items.Clear();
        }

        private void AddListItem(object sender, EventArgs e)
        {
            srvLst.Items.Add(this._lvi);            
        }

        private void RefreshList(object sender, EventArgs e)
        {            
            this.srvLst.Refresh();
            this.stsBar.Text = "Operazione Completata";
        }

        private void MainForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {            
            // Mono's Application.Exit raises Closing on this form again: unhooked first.
            this.Closing -= new System.ComponentModel.CancelEventHandler(this.MainForm_Closing);
            Application.Exit();
        }

        private void inputPanel_EnabledChanged(object sender, EventArgs e)
        {
            // The screen panel takes the size of the desktop area the input panel leaves visible.
            // When the input panel is off, Constants.SIPBarHeight is also taken off the height.
            this.screen.Size = this.inputPanel.VisibleDesktop.Size;

            if (!this.inputPanel.Enabled)
            {
                this.screen.Height -= Constants.SIPBarHeight;
            }
        }

        private void mnuSetup_Click(object sender, EventArgs e)
        {
            // The dialog's result is not checked, and the list is not reloaded afterwards.
            ConfigForm cf = new ConfigForm();
            cf.ShowDialog();            
        }
    }
}
