/*
 * Lists the stored services and lets the user create, configure or delete one, reloading the whole
 * list after every confirmed change. A nested helper does the loading and deleting on worker
 * threads and reports back through three events. The form's handlers pass each event to the UI
 * thread with Invoke before touching any control. Before each background job, the New menu and the
 * list are disabled, and only the loaded-data or error handler enables them again. Any confirmed
 * change sets a flag so that closing the form leaves DialogResult as OK.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using LanleTo.Core.Data;

namespace LanleTo.Gui
{
	public class ServicesForm : LanleTo.Core.Localization.LocalizedForm
	{
		private ServicesForm.Logic logic;
		private Header header;
		private ListView srvLst;
		private ImageList imgLst;
		private ContextMenu ctxMenu;
		private MenuItem mnuConfig;
		private MenuItem mnuDel;
		private Panel screen;
		private MenuItem mnuNew;
		private CustomInputPanel customInputPanel;
		private StatusBar stsBar;
		private MenuItem mnuNewScratch;
		private MenuItem mnuNewRep;
		/// <summary>
		/// Set by every confirmed create, configure or delete, even if the later reload fails; read
		/// only when the form closes.
		/// </summary>
		private bool modified = false;
		private System.ComponentModel.IContainer components = null;

		#region logic

		private class Logic
		{
			public delegate void StatusTextChangedHandler (string text);
			public delegate void ErrorCausedHandler (string text);
			public delegate void LoadedDataHandler (System.Collections.Generic.List<Service> services);

			public event StatusTextChangedHandler StatusTextChangedEvent;
			public event ErrorCausedHandler ErrorCausedEvent;
			public event LoadedDataHandler LoadedDataEvent;

			/// <summary>
			/// The form assigns this before starting DeleteService on a new thread, because that
			/// thread reads it.
			/// </summary>
			public Service Selected;

			/// <summary>
			/// Runs on a worker thread. On any exception, the error event fires instead of the
			/// loaded-data event, so the list stays empty and only the error handler enables the
			/// controls again.
			/// </summary>
			public void LoadProcedure ()
			{
				try {
					FireStatusTextChanged (Utility.Tr("ServicesForm_sts3", "Loading Services ..."));
					Service[] srvs = LanleTo.Core.Persistence.DBService.GetServices ();
					FireLoadedData (new System.Collections.Generic.List<Service>(srvs));
				} catch (Exception ex) {
					FireErrorCaused (String.Format(Utility.Tr("ServicesForm_cantload", "Cannot load Services: {0}"), ex.Message));
				}
			}

			/// <summary>
			/// After a successful delete this reloads through LoadProcedure. That method catches
			/// its own exceptions, so a failed reload is reported as a load error, not a remove
			/// error.
			/// </summary>
			public void DeleteService ()
			{
				FireStatusTextChanged (Utility.Tr("ServicesForm_sts2", "Removing Service ..."));
				try {
					LanleTo.Core.ServiceLogic.DeleteService (Selected);
					LoadProcedure ();
				} catch (Exception ex) {
					FireErrorCaused (String.Format(Utility.Tr("ServicesForm_cantdel", "Cannot remove the service: {0}"), ex.Message));
				}
			}

			/// <summary>
			/// An event with no subscribers is null, so each Fire method checks for null before
			/// raising it.
			/// </summary>
			private void FireLoadedData (System.Collections.Generic.List<Service> sl)
			{
				if (LoadedDataEvent != null)
					LoadedDataEvent (sl);
			}
			private void FireErrorCaused (string text)
			{
				if (ErrorCausedEvent != null)
					ErrorCausedEvent (text);
			}
			private void FireStatusTextChanged (string text)
			{
				if (StatusTextChangedEvent != null)
					StatusTextChangedEvent (text);
			}
		}

		#endregion

		public ServicesForm ()
		{
			logic = new ServicesForm.Logic ();
			logic.ErrorCausedEvent += new Logic.ErrorCausedHandler (Logic_ErrorCaused);
			logic.LoadedDataEvent += new Logic.LoadedDataHandler (Logic_LoadedData);
			logic.StatusTextChangedEvent += new Logic.StatusTextChangedHandler (Logic_StatusTextChanged);
			InitializeComponent ();
			header.Text = "Services";
			AddMenusToDictionary ();
			UpdateResources ();
		}

		protected override void AddMenusToDictionary ()
		{
			AddMenuToDictionary (mnuNew, "mnuNew");
			AddMenuToDictionary (mnuDel, "mnuDel");
			AddMenuToDictionary (mnuConfig, "mnuConfig");
			AddMenuToDictionary (mnuNewScratch, "mnuNewScratch");
			AddMenuToDictionary (mnuNewRep, "mnuNewRep");
		}

		private void mnuNewScratch_Click (object sender, EventArgs e)
		{
			NewServiceForm nwsf = new NewServiceForm ();
			if (nwsf.ShowDialog () == DialogResult.OK) {
				modified = true;
				// The list is cleared and disabled before the thread starts, so stale items can't
				// be activated while the reload runs.
				srvLst.Items.Clear ();
				mnuNew.Enabled = srvLst.Enabled = false;
				new Thread (new ThreadStart (logic.LoadProcedure)).Start ();
			}
		}

		private void mnuNewRep_Click (object sender, EventArgs e)
		{
			FromRepositoryForm frf = new FromRepositoryForm ();
			if (frf.ShowDialog () == DialogResult.OK) {
				modified = true;
				srvLst.Items.Clear ();
				mnuNew.Enabled = srvLst.Enabled = false;
				new Thread (new ThreadStart (logic.LoadProcedure)).Start ();
			}
		}

		private void srvLst_ItemActivate (object sender, EventArgs e)
		{
			// Needs a selected item; with OneClick activation a click both selects and activates
			// it.
			ConfigServiceForm csf = new ConfigServiceForm((Service) srvLst.Items[srvLst.SelectedIndices[0]].Tag);
			if (csf.ShowDialog () == DialogResult.OK) {
				modified = true;
				srvLst.Items.Clear ();
				mnuNew.Enabled = srvLst.Enabled = false;
				new Thread (new ThreadStart (logic.LoadProcedure)).Start ();
			}
		}

		private void mnuConfig_Click (object sender, EventArgs e)
		{
			srvLst_ItemActivate (sender, e);
		}

		private void mnuDel_Click (object sender, EventArgs e)
		{
			Service selected = (Service) srvLst.Items[srvLst.SelectedIndices[0]].Tag;
			if (MessageBox.Show (string.Format(Utility.Tr("ServicesForm_delsrv", "Do you want to remove the service '{0}' ?"), selected.Name),
								header.Text, MessageBoxButtons.YesNo,
								MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes) {
				// Set before the thread starts so that DeleteService sees this service.
				logic.Selected = selected;
				modified = true;
				mnuNew.Enabled = srvLst.Enabled = false;
				new Thread (new ThreadStart (logic.DeleteService)).Start ();
			}
		}

		private void srvLst_SelectedIndexChanged (object sender, EventArgs e)
		{
      // The menu is detached when nothing is selected, so Configuration and Delete can't index an
      // empty SelectedIndices.
      if (srvLst.SelectedIndices.Count == 0)
        srvLst.ContextMenu = null;
      else
        srvLst.ContextMenu = ctxMenu;
		}

		private void ServicesForm_Load (object sender, EventArgs e)
		{
			// The screen panel is handed to the input panel only when a soft input panel exists.
			if (customInputPanel.SipSupported) {
				customInputPanel.Screen = screen;
				customInputPanel.Refresh ();
			}
			srvLst.Items.Clear ();
			mnuNew.Enabled = srvLst.Enabled = false;
			new Thread (new ThreadStart (logic.LoadProcedure)).Start ();
		}

		private void ServicesForm_Closing (object sender, CancelEventArgs e)
		{
			// Runs on every close, so the caller sees OK if anything changed during the session.
			if (modified)
				DialogResult = DialogResult.OK;
		}

		#region logic events

		public void Logic_LoadedData (System.Collections.Generic.List<Service> sl)
		{
			// Called from a worker thread, this re-runs itself on the UI thread through Invoke;
			// the worker waits until the list is filled.
			if (this.InvokeRequired) {
				Logic.LoadedDataHandler d = new Logic.LoadedDataHandler (Logic_LoadedData);
				this.Invoke (d, new object[] { sl });

			} else {
				stsBar.ProgressStarted = stsBar.Visible = false;
				mnuNew.Enabled = srvLst.Enabled = true;
				srvLst.Items.Clear ();

				foreach (Service srv in sl) {
					ListViewItem srvLvi = new ListViewItem ();
					srvLvi.Text = srv.Name;
					srvLvi.Tag = srv;
					// Image 0 marks services that have a Config, image 1 those whose Config is
					// null.
					srvLvi.ImageIndex = srv.Config != null ? 0 : 1;
					srvLst.Items.Add (srvLvi);
				}
				srvLst.Refresh ();
			}
		}

		public void Logic_StatusTextChanged (string text)
		{
			if (this.InvokeRequired) {
				Logic.StatusTextChangedHandler d = new Logic.StatusTextChangedHandler (Logic_StatusTextChanged);
				this.Invoke (d, new object[] { text });
			} else {
				// The bar is shown and its progress started on the first message; later messages
				// only change the text until loaded data or an error hides it.
				if (!stsBar.Visible)
					stsBar.Visible = stsBar.ProgressStarted = true;
				stsBar.Text = text;
			}
		}

		public void Logic_ErrorCaused (string text)
		{
			if (this.InvokeRequired) {
				Logic.ErrorCausedHandler d = new Logic.ErrorCausedHandler (Logic_ErrorCaused);
				this.Invoke (d, new object[] { text });
			} else {
				// The bar is hidden and the controls enabled before the blocking message box, so
				// the form is usable again once the box is dismissed.
				stsBar.ProgressStarted = stsBar.Visible = false;
				mnuNew.Enabled = srvLst.Enabled = true;
				MessageBox.Show (text, header.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
			}
		}
		#endregion

		#region Windows Form Designer generated code
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ServicesForm));
			this.mnuNew = new System.Windows.Forms.MenuItem();
			this.mnuNewScratch = new System.Windows.Forms.MenuItem();
			this.mnuNewRep = new System.Windows.Forms.MenuItem();
			this.srvLst = new System.Windows.Forms.ListView();
			this.imgLst = new System.Windows.Forms.ImageList();
			this.ctxMenu = new System.Windows.Forms.ContextMenu();
			this.mnuConfig = new System.Windows.Forms.MenuItem();
			this.mnuDel = new System.Windows.Forms.MenuItem();
			this.screen = new System.Windows.Forms.Panel();
			this.header = new LanleTo.Gui.Header();
			this.stsBar = new LanleTo.Gui.StatusBar();
			this.customInputPanel = new LanleTo.Gui.CustomInputPanel(this.components);
			System.Windows.Forms.MainMenu mnuMain = new System.Windows.Forms.MainMenu();
			this.screen.SuspendLayout();
			this.SuspendLayout();
			//
			// mnuMain
			//
			mnuMain.MenuItems.Add(this.mnuNew);
			//
			// mnuNew
			//
			this.mnuNew.MenuItems.Add(this.mnuNewScratch);
			this.mnuNew.MenuItems.Add(this.mnuNewRep);
			this.mnuNew.Text = "New";
			//
			// mnuNewScratch
			//
			this.mnuNewScratch.Text = "From Scratch";
			this.mnuNewScratch.Click += new System.EventHandler(this.mnuNewScratch_Click);
			//
			// mnuNewRep
			//
			this.mnuNewRep.Text = "Use a Repository";
			this.mnuNewRep.Click += new System.EventHandler(this.mnuNewRep_Click);
			//
			// srvLst
			//
			this.srvLst.Activation = System.Windows.Forms.ItemActivation.OneClick;
			this.srvLst.Dock = System.Windows.Forms.DockStyle.Fill;
			this.srvLst.FullRowSelect = true;
			this.srvLst.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.srvLst.Location = new System.Drawing.Point(0, 48);
			this.srvLst.Name = "srvLst";
			this.srvLst.Size = new System.Drawing.Size(240, 201);
			this.srvLst.SmallImageList = this.imgLst;
			this.srvLst.TabIndex = 1;
			this.srvLst.View = System.Windows.Forms.View.List;
			this.srvLst.ItemActivate += new System.EventHandler(this.srvLst_ItemActivate);
			this.srvLst.SelectedIndexChanged += new System.EventHandler(this.srvLst_SelectedIndexChanged);
			//
			// imgLst
			//
			this.imgLst.Images.Clear();
			this.imgLst.Images.Add((System.Drawing.Image)(resources.GetObject("resource")));
			this.imgLst.Images.Add((System.Drawing.Image)(resources.GetObject("resource1")));
			//
			// ctxMenu
			//
			this.ctxMenu.MenuItems.Add(this.mnuConfig);
			this.ctxMenu.MenuItems.Add(this.mnuDel);
			//
			// mnuConfig
			//
			this.mnuConfig.Text = "Configuration";
			this.mnuConfig.Click += new System.EventHandler(this.mnuConfig_Click);
			//
			// mnuDel
			//
			this.mnuDel.Text = "Delete";
			this.mnuDel.Click += new System.EventHandler(this.mnuDel_Click);
			//
			// screen
			//
			this.screen.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this.screen.Controls.Add(this.srvLst);
			this.screen.Controls.Add(this.header);
			this.screen.Controls.Add(this.stsBar);
			this.screen.Location = new System.Drawing.Point(0, 0);
			this.screen.Name = "screen";
			this.screen.Size = new System.Drawing.Size(240, 268);
			//
			// header
			//
			this.header.BackColor = System.Drawing.SystemColors.Window;
			this.header.Dock = System.Windows.Forms.DockStyle.Top;
			this.header.Location = new System.Drawing.Point(0, 0);
			this.header.Name = "header";
			this.header.Size = new System.Drawing.Size(240, 48);
			this.header.TabIndex = 0;
			//
			// stsBar
			//
			this.stsBar.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.stsBar.Location = new System.Drawing.Point(0, 249);
			this.stsBar.Name = "stsBar";
			this.stsBar.Size = new System.Drawing.Size(240, 19);
			this.stsBar.TabIndex = 2;
			//
			// ServicesForm
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.screen);
			this.Menu = mnuMain;
			this.Name = "ServicesForm";
			this.Text = "valreLio - Services";
			this.Load += new System.EventHandler(this.ServicesForm_Load);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.ServicesForm_Closing);
			this.screen.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
