/*
 * Shows the stored services in a list on a Windows CE form, loading them on a worker thread that
 * sorts the results and hands each item to the UI thread through Invoke. Tapping an item or
 * choosing the configure entry opens a config dialog, while the delete entry asks for
 * confirmation, then deletes on another thread and reloads. Creating, configuring or deleting sets
 * a flag that makes the form close with DialogResult.OK. The fields _lvi, _service and _textToShow
 * carry data between the worker threads and the UI callbacks.
 */
#region Using Directives

using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Microsoft.WindowsCE.Forms;
using valrelio.core.persist;
using valrelio.core;

#endregion

namespace valrelio.gui
{
	public class ServicesForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Set after any change that succeeded, and read only when the form closes.
		/// </summary>
		private bool modified = false;
		private ListViewItem _lvi = null;
		/// <summary>
		/// The service chosen for deletion, set on the UI thread before the delete thread starts
		/// and read by DeleteService.
		/// </summary>
		private Service _service = null;
		/// <summary>
		/// Text for UpdateStatus and ShowError. Each write is followed by a blocking Invoke, so the
		/// callback sees exactly that text.
		/// </summary>
		private string _textToShow = null;
		private System.ComponentModel.IContainer components = null;
		private Header header1;
		private System.Windows.Forms.ListView srvLst;
		private System.Windows.Forms.StatusBar stsBar;
		private System.Windows.Forms.ImageList imgLst;
		private System.Windows.Forms.ContextMenu ctxMenu;
		private System.Windows.Forms.MenuItem mnuConfig;
		private System.Windows.Forms.MenuItem mnuDel;
		private System.Windows.Forms.Panel screen;
		private InputPanel inputPanel;

		public ServicesForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Runs on a worker thread, so every control change goes through Invoke. Invoke blocks
		/// until the UI thread finishes, so the shared _lvi field is added to the list before the
		/// next iteration overwrites it; a second load waits until the first one has ended.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		private void _LoadServices() 
		{
			this.Invoke(new EventHandler(ClearList));
			
			Service[] srv = DBService.GetServices();
			Array.Sort( srv );

			foreach(Service service in srv) 
			{
				_lvi = new ListViewItem();
				_lvi.Text = service.Name;
				_lvi.Tag = service;
				// Image 0 marks a service that has a configuration and image 1 one without,
				// following the order in which imgLst adds its images.
				_lvi.ImageIndex = service.Config != null ? 0 : 1;
				this.Invoke(new EventHandler(AddListItem));
			}
		
			this.Invoke(new EventHandler(RefreshList));
		}

		private void ClearList(object sender, EventArgs e) 
		{
			this.srvLst.Items.Clear();
		}

		private void AddListItem(object sender, EventArgs e) 
		{
			this.srvLst.Items.Add(_lvi);
		}

		private void RefreshList(object sender, EventArgs e) 
		{
			this.srvLst.Refresh();
			this.stsBar.Text = "Operazione Completata";
		}

		private void mnuNew_Click(object sender, EventArgs e) 
		{
			NewServiceForm form = new NewServiceForm(new OnNewServiceCreated(delegate
			{
				this.modified = true;
				// Reuses the load handler to rebuild the list on a background thread. The null
				// arguments are not read.
				ServicesForm_Load(null, null);
			}));
			form.Show();
		}

		private void srvLst_ItemActivate(object sender, EventArgs e)
		{
			// Reads SelectedIndices[0], so it needs a selected item. With OneClick activation, the
			// tapped item is the selected one.
			Service service = (Service) this.srvLst.Items[ this.srvLst.SelectedIndices[0] ].Tag;

			ConfigServiceForm form = new ConfigServiceForm(service);
			if(form.ShowDialog() == DialogResult.OK) 
			{
				this.modified = true;
				ServicesForm_Load(null, null);
			}
		}

		private void mnuConfig_Click(object sender, EventArgs e)
		{
			this.srvLst_ItemActivate(sender, e);
		}

		private void mnuDel_Click(object sender, EventArgs e)
		{
			_service = (Service) this.srvLst.Items[ this.srvLst.SelectedIndices[0] ].Tag;
			if(MessageBox.Show("Eliminare l'elemento '"+ _service.Name +"' ?", 
				"Elimina", 
				MessageBoxButtons.YesNo   , 
				MessageBoxIcon.Question, 
				MessageBoxDefaultButton.Button1) == DialogResult.Yes) 
			{
				this.stsBar.Text = "Eliminazione servizio . . .";
				// The deletion runs off the UI thread so the form keeps responding, and _service
				// is already set above.
				new System.Threading.Thread(new System.Threading.ThreadStart(this.DeleteService)).Start();
			}
		}
		
		private void DeleteService() 
		{
			try 
			{
				ServiceLogic.DeleteService(_service);
				_textToShow = "Caricamento Servizi . . .";
				this.Invoke(new EventHandler(UpdateStatus));
				this.modified = true;
				// The reload runs on this same delete thread rather than on a new one.
				this._LoadServices();
			} 
			catch(Exception ex) 
			{
				_textToShow = "Impossibile eliminare il servizio";
				this.Invoke(new EventHandler(UpdateStatus));
				// The status bar gets the short text first and the dialog then gets the full
				// message. The first Invoke has already returned before the text is replaced.
				_textToShow = "Impossibile eliminare il servizio: " + ex.Message;
				this.Invoke(new EventHandler(ShowError));
			}
		}

		private void UpdateStatus(object sender, EventArgs e)
		{
			this.stsBar.Text = _textToShow;
		}
		
		private void ShowError(object sender, EventArgs e) 
		{
			MessageBox.Show(_textToShow, "Servizi", 
				MessageBoxButtons.OK, 
				MessageBoxIcon.Warning, 
				MessageBoxDefaultButton.Button1);
		}
		
		private void srvLst_SelectedIndexChanged(object sender, EventArgs e)
		{
			// The context menu is attached only while an item is selected, so its entries, which
			// read SelectedIndices[0], cannot be opened with nothing selected.
			if(this.srvLst.SelectedIndices.Count == 0 ) 
			{
				this.srvLst.ContextMenu = null;
				return;
			}

			this.srvLst.ContextMenu = this.ctxMenu;
		}

		private void ServicesForm_Load(object sender, System.EventArgs e)
		{
			// Called with nulls to size the panel once at load, before the input panel changes
			// state.
			inputPanel_EnabledChanged(null,null);

			this.stsBar.Text = "Caricamento Servizi . . .";
			new System.Threading.Thread(new System.Threading.ThreadStart(this._LoadServices)).Start();
		}

		private void ServicesForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (modified)
			{
				// The caller can read the OK result to learn whether any service was changed.
				this.DialogResult = DialogResult.OK;
			}
		}

		private void inputPanel_EnabledChanged(object sender, EventArgs e)
		{
			// The panel takes the visible desktop size, and 26 pixels come off its height while
			// the input panel is disabled.
			screen.Size = inputPanel.VisibleDesktop.Size;
			if (!inputPanel.Enabled)
				screen.Height -= 26;
		}

		#region Dispose

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Windows.Forms.MainMenu mainMenu1;
			System.Windows.Forms.MenuItem menuItem1;
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ServicesForm));
			this.srvLst = new System.Windows.Forms.ListView();
			this.imgLst = new System.Windows.Forms.ImageList();
			this.stsBar = new System.Windows.Forms.StatusBar();
			this.ctxMenu = new System.Windows.Forms.ContextMenu();
			this.mnuConfig = new System.Windows.Forms.MenuItem();
			this.mnuDel = new System.Windows.Forms.MenuItem();
			this.screen = new System.Windows.Forms.Panel();
			this.header1 = new Header();
			this.inputPanel = new Microsoft.WindowsCE.Forms.InputPanel(this.components);
			mainMenu1 = new System.Windows.Forms.MainMenu();
			menuItem1 = new System.Windows.Forms.MenuItem();
			this.screen.SuspendLayout();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			mainMenu1.MenuItems.Add(menuItem1);
			// 
			// menuItem1
			// 
			menuItem1.Text = "Nuovo";
			menuItem1.Click += new System.EventHandler(this.mnuNew_Click);
			// 
			// srvLst
			// 
			this.srvLst.Activation = System.Windows.Forms.ItemActivation.OneClick;
			this.srvLst.Dock = System.Windows.Forms.DockStyle.Fill;
			this.srvLst.FullRowSelect = true;
			this.srvLst.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.srvLst.Location = new System.Drawing.Point(0, 48);
			this.srvLst.Name = "srvLst";
			this.srvLst.Size = new System.Drawing.Size(240, 220);
			this.srvLst.SmallImageList = this.imgLst;
			this.srvLst.TabIndex = 1;
			this.srvLst.View = System.Windows.Forms.View.List;
			this.srvLst.ItemActivate += new System.EventHandler(this.srvLst_ItemActivate);
			this.srvLst.SelectedIndexChanged += new System.EventHandler(this.srvLst_SelectedIndexChanged);
			// 
			// imgLst
			// 
			this.imgLst.Images.Clear();
			this.imgLst.Images.Add(((System.Drawing.Image)(resources.GetObject("resource"))));
			this.imgLst.Images.Add(((System.Drawing.Image)(resources.GetObject("resource1"))));
			// 
			// stsBar
			// 
			this.stsBar.Location = new System.Drawing.Point(0, 246);
			this.stsBar.Name = "stsBar";
			this.stsBar.Size = new System.Drawing.Size(240, 22);
			// 
			// ctxMenu
			// 
			this.ctxMenu.MenuItems.Add(this.mnuConfig);
			this.ctxMenu.MenuItems.Add(this.mnuDel);
			// 
			// mnuConfig
			// 
			this.mnuConfig.Text = "Configura";
			this.mnuConfig.Click += new System.EventHandler(this.mnuConfig_Click);
			// 
			// mnuDel
			// 
			this.mnuDel.Text = "Elimina";
			this.mnuDel.Click += new System.EventHandler(this.mnuDel_Click);
			// 
			// screen
			// 
			this.screen.Controls.Add(this.stsBar);
			this.screen.Controls.Add(this.srvLst);
			this.screen.Controls.Add(this.header1);
			this.screen.Location = new System.Drawing.Point(0, 0);
			this.screen.Name = "screen";
			this.screen.Size = new System.Drawing.Size(240, 268);
			// 
			// header1
			// 
			this.header1.BackColor = System.Drawing.SystemColors.Window;
			this.header1.Dock = System.Windows.Forms.DockStyle.Top;
			this.header1.Location = new System.Drawing.Point(0, 0);
			this.header1.Name = "header1";
			this.header1.Size = new System.Drawing.Size(240, 48);
			this.header1.TabIndex = 0;
			this.header1.Title = "Servizi";
			// 
			// inputPanel
			// 
			this.inputPanel.EnabledChanged += new System.EventHandler(this.inputPanel_EnabledChanged);
			// 
			// ServicesForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.screen);
			this.Menu = mainMenu1;
			this.Name = "ServicesForm";
			this.Text = "VALRELIO - Servizi";
			this.Load += new System.EventHandler(this.ServicesForm_Load);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.ServicesForm_Closing);
			this.screen.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
