/*
 * Shows a service's details (name, URL, type, message and character limits) read-only on one tab,
 * and lets the user enter a username, password and nickname on another tab. Only the credential
 * panels the service asks for are shown. Save checks the required fields, copies the values into
 * the nested Logic object and runs its SaveProcedure on a new thread, with the tabs and menu
 * disabled. Logic reports status, errors and completion through events. The form's handlers move
 * those calls back to the UI thread with Invoke, re-enable the controls, and close with
 * DialogResult.OK only after a save that was not aborted.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using LanleTo.Core;
using LanleTo.Core.Data;
using LanleTo.Core.Localization;
using System.Threading;

namespace LanleTo.Gui
{
	public class ConfigServiceForm : LocalizedForm
	{
		private MainMenu mnuMain;
		private TabControl tabControl1;
		private TabPage pnlMain;
		private TabPage pnlConfig;
		private Header header;
		private TextBox txtUrl;
		private Label lblUrl;
		private TextBox txtName;
		private Label lblName;
		private Panel pnlUsername;
		private TextBox txtUsername;
		private Label lblUser;
		private Panel pnlNickname;
		private TextBox txtNickname;
		private Label lblNick;
		private Panel pnlPassword;
		private TextBox txtPassword;
		private Label lblPass;
		private Label lblNumMessages;
		private Label lblType;
		private Label lblServiceType;
		private Label lblMM;
		private Label lblMC;
		private Label lblNumChars;
		private MenuItem mnuSave;
		private Panel screen;
		private CustomInputPanel customInputPanel;		
		private StatusBar stsBar;
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}
		
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.mnuMain = new System.Windows.Forms.MainMenu();
			this.mnuSave = new System.Windows.Forms.MenuItem();
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.pnlMain = new System.Windows.Forms.TabPage();
			this.lblMC = new System.Windows.Forms.Label();
			this.lblNumChars = new System.Windows.Forms.Label();
			this.lblMM = new System.Windows.Forms.Label();
			this.lblNumMessages = new System.Windows.Forms.Label();
			this.lblType = new System.Windows.Forms.Label();
			this.lblServiceType = new System.Windows.Forms.Label();
			this.txtUrl = new System.Windows.Forms.TextBox();
			this.lblUrl = new System.Windows.Forms.Label();
			this.txtName = new System.Windows.Forms.TextBox();
			this.lblName = new System.Windows.Forms.Label();
			this.pnlConfig = new System.Windows.Forms.TabPage();
			this.pnlNickname = new System.Windows.Forms.Panel();
			this.txtNickname = new System.Windows.Forms.TextBox();
			this.lblNick = new System.Windows.Forms.Label();
			this.pnlPassword = new System.Windows.Forms.Panel();
			this.txtPassword = new System.Windows.Forms.TextBox();
			this.lblPass = new System.Windows.Forms.Label();
			this.pnlUsername = new System.Windows.Forms.Panel();
			this.txtUsername = new System.Windows.Forms.TextBox();
			this.lblUser = new System.Windows.Forms.Label();
			this.header = new LanleTo.Gui.Header();
			this.screen = new System.Windows.Forms.Panel();
			this.stsBar = new LanleTo.Gui.StatusBar();
			this.customInputPanel = new LanleTo.Gui.CustomInputPanel( this.components );
			this.tabControl1.SuspendLayout ();
			this.pnlMain.SuspendLayout ();
			this.pnlConfig.SuspendLayout ();
			this.pnlNickname.SuspendLayout ();
			this.pnlPassword.SuspendLayout ();
			this.pnlUsername.SuspendLayout ();
			this.screen.SuspendLayout ();
			this.SuspendLayout ();
			// 
			// mnuMain
			// 
			this.mnuMain.MenuItems.Add (this.mnuSave);
			// 
			// mnuSave
			// 
			this.mnuSave.Text = "Save";
			this.mnuSave.Click += new System.EventHandler (this.mnuSave_Click);
			// 
			// tabControl1
			// 
			this.tabControl1.Controls.Add (this.pnlMain);
			this.tabControl1.Controls.Add (this.pnlConfig);
			this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControl1.Location = new System.Drawing.Point (0, 48);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size (240, 201);
			this.tabControl1.TabIndex = 0;
			// 
			// pnlMain
			// 
			this.pnlMain.AutoScroll = true;
			this.pnlMain.Controls.Add (this.lblMC);
			this.pnlMain.Controls.Add (this.lblNumChars);
			this.pnlMain.Controls.Add (this.lblMM);
			this.pnlMain.Controls.Add (this.lblNumMessages);
			this.pnlMain.Controls.Add (this.lblType);
			this.pnlMain.Controls.Add (this.lblServiceType);
			this.pnlMain.Controls.Add (this.txtUrl);
			this.pnlMain.Controls.Add (this.lblUrl);
			this.pnlMain.Controls.Add (this.txtName);
			this.pnlMain.Controls.Add (this.lblName);
			this.pnlMain.Location = new System.Drawing.Point (0, 0);
			this.pnlMain.Name = "pnlMain";
			this.pnlMain.Size = new System.Drawing.Size (240, 178);
			this.pnlMain.Text = "Summary";
			// 
			// lblMC
			// 
			this.lblMC.Font = new System.Drawing.Font ("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.lblMC.Location = new System.Drawing.Point (151, 117);
			this.lblMC.Name = "lblMC";
			this.lblMC.Size = new System.Drawing.Size (71, 18);
			this.lblMC.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lblNumChars
			// 
			this.lblNumChars.Font = new System.Drawing.Font ("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.lblNumChars.Location = new System.Drawing.Point (3, 120);
			this.lblNumChars.Name = "lblNumChars";
			this.lblNumChars.Size = new System.Drawing.Size (153, 15);
			this.lblNumChars.Text = "Chars per Message Count:";
			// 
			// lblMM
			// 
			this.lblMM.Font = new System.Drawing.Font ("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.lblMM.Location = new System.Drawing.Point (104, 99);
			this.lblMM.Name = "lblMM";
			this.lblMM.Size = new System.Drawing.Size (118, 18);
			this.lblMM.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lblNumMessages
			// 
			this.lblNumMessages.Font = new System.Drawing.Font ("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.lblNumMessages.Location = new System.Drawing.Point (3, 102);
			this.lblNumMessages.Name = "lblNumMessages";
			this.lblNumMessages.Size = new System.Drawing.Size (95, 15);
			this.lblNumMessages.Text = "Message Count:";
			// 
			// lblType
			// 
			this.lblType.Font = new System.Drawing.Font ("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.lblType.Location = new System.Drawing.Point (80, 81);
			this.lblType.Name = "lblType";
			this.lblType.Size = new System.Drawing.Size (142, 15);
			this.lblType.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lblServiceType
			// 
			this.lblServiceType.Font = new System.Drawing.Font ("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.lblServiceType.Location = new System.Drawing.Point (3, 81);
			this.lblServiceType.Name = "lblServiceType";
			this.lblServiceType.Size = new System.Drawing.Size (79, 15);
			this.lblServiceType.Text = "Service Type:";
			// 
			// txtUrl
			// 
			this.txtUrl.Font = new System.Drawing.Font ("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.txtUrl.Location = new System.Drawing.Point (58, 33);
			this.txtUrl.MaxLength = 255;
			this.txtUrl.Multiline = true;
			this.txtUrl.Name = "txtUrl";
			this.txtUrl.ReadOnly = true;
			this.txtUrl.Size = new System.Drawing.Size (164, 38);
			this.txtUrl.TabIndex = 8;
			// 
			// lblUrl
			// 
			this.lblUrl.Font = new System.Drawing.Font ("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.lblUrl.Location = new System.Drawing.Point (3, 34);
			this.lblUrl.Name = "lblUrl";
			this.lblUrl.Size = new System.Drawing.Size (49, 15);
			this.lblUrl.Text = "URL";
			// 
			// txtName
			// 
			this.txtName.Font = new System.Drawing.Font ("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.txtName.Location = new System.Drawing.Point (58, 6);
			this.txtName.MaxLength = 50;
			this.txtName.Name = "txtName";
			this.txtName.ReadOnly = true;
			this.txtName.Size = new System.Drawing.Size (164, 19);
			this.txtName.TabIndex = 7;
			// 
			// lblName
			// 
			this.lblName.Font = new System.Drawing.Font ("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.lblName.Location = new System.Drawing.Point (3, 7);
			this.lblName.Name = "lblName";
			this.lblName.Size = new System.Drawing.Size (49, 15);
			this.lblName.Text = "Name";
			// 
			// pnlConfig
			// 
			this.pnlConfig.Controls.Add (this.pnlNickname);
			this.pnlConfig.Controls.Add (this.pnlPassword);
			this.pnlConfig.Controls.Add (this.pnlUsername);
			this.pnlConfig.Location = new System.Drawing.Point (0, 0);
			this.pnlConfig.Name = "pnlConfig";
			this.pnlConfig.Size = new System.Drawing.Size (232, 175);
			this.pnlConfig.Text = "Configuration";
			// 
			// pnlNickname
			// 
			this.pnlNickname.Controls.Add (this.txtNickname);
			this.pnlNickname.Controls.Add (this.lblNick);
			this.pnlNickname.Location = new System.Drawing.Point (7, 58);
			this.pnlNickname.Name = "pnlNickname";
			this.pnlNickname.Size = new System.Drawing.Size (226, 20);
			// 
			// txtNickname
			// 
			this.txtNickname.Font = new System.Drawing.Font ("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.txtNickname.Location = new System.Drawing.Point (76, 0);
			this.txtNickname.Name = "txtNickname";
			this.txtNickname.Size = new System.Drawing.Size (150, 19);
			this.txtNickname.TabIndex = 1;
			// 
			// lblNick
			// 
			this.lblNick.Font = new System.Drawing.Font ("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.lblNick.Location = new System.Drawing.Point (3, 2);
			this.lblNick.Name = "lblNick";
			this.lblNick.Size = new System.Drawing.Size (67, 15);
			this.lblNick.Text = "Nickname";
			// 
			// pnlPassword
			// 
			this.pnlPassword.Controls.Add (this.txtPassword);
			this.pnlPassword.Controls.Add (this.lblPass);
			this.pnlPassword.Location = new System.Drawing.Point (7, 32);
			this.pnlPassword.Name = "pnlPassword";
			this.pnlPassword.Size = new System.Drawing.Size (226, 20);
			// 
			// txtPassword
			// 
			this.txtPassword.Font = new System.Drawing.Font ("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.txtPassword.Location = new System.Drawing.Point (76, 0);
			this.txtPassword.Name = "txtPassword";
			this.txtPassword.PasswordChar = '*';
			this.txtPassword.Size = new System.Drawing.Size (150, 19);
			this.txtPassword.TabIndex = 1;
			// 
			// lblPass
			// 
			this.lblPass.Font = new System.Drawing.Font ("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.lblPass.Location = new System.Drawing.Point (3, 2);
			this.lblPass.Name = "lblPass";
			this.lblPass.Size = new System.Drawing.Size (67, 15);
			this.lblPass.Text = "Password";
			// 
			// pnlUsername
			// 
			this.pnlUsername.Controls.Add (this.txtUsername);
			this.pnlUsername.Controls.Add (this.lblUser);
			this.pnlUsername.Location = new System.Drawing.Point (7, 6);
			this.pnlUsername.Name = "pnlUsername";
			this.pnlUsername.Size = new System.Drawing.Size (226, 20);
			// 
			// txtUsername
			// 
			this.txtUsername.Font = new System.Drawing.Font ("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.txtUsername.Location = new System.Drawing.Point (76, 0);
			this.txtUsername.Name = "txtUsername";
			this.txtUsername.Size = new System.Drawing.Size (150, 19);
			this.txtUsername.TabIndex = 1;
			// 
			// lblUser
			// 
			this.lblUser.Font = new System.Drawing.Font ("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.lblUser.Location = new System.Drawing.Point (3, 2);
			this.lblUser.Name = "lblUser";
			this.lblUser.Size = new System.Drawing.Size (67, 15);
			this.lblUser.Text = "Username";
			// 
			// header
			// 
			this.header.BackColor = System.Drawing.SystemColors.Window;
			this.header.Dock = System.Windows.Forms.DockStyle.Top;
			this.header.Location = new System.Drawing.Point (0, 0);
			this.header.Name = "header";
			this.header.Size = new System.Drawing.Size (240, 48);
			this.header.TabIndex = 1;
			// 
			// screen
			// 
			this.screen.Anchor = ((System.Windows.Forms.AnchorStyles) ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.screen.Controls.Add (this.tabControl1);
			this.screen.Controls.Add (this.header);
			this.screen.Controls.Add (this.stsBar);
			this.screen.Location = new System.Drawing.Point (0, 0);
			this.screen.Name = "screen";
			this.screen.Size = new System.Drawing.Size (240, 268);
			// 
			// stsBar
			// 
			this.stsBar.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.stsBar.Location = new System.Drawing.Point (0, 249);
			this.stsBar.Name = "stsBar";
			this.stsBar.Size = new System.Drawing.Size (240, 19);
			this.stsBar.TabIndex = 11;
			this.stsBar.Visible = false;
			// 
			// ConfigServiceForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF (96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size (240, 268);
			this.Controls.Add (this.screen);
			this.Menu = this.mnuMain;
			this.Name = "ConfigServiceForm";
			this.Text = "valreLio - Service Config";
			this.Load += new System.EventHandler (this.ConfigServiceForm_Load);
			this.tabControl1.ResumeLayout (false);
			this.pnlMain.ResumeLayout (false);
			this.pnlConfig.ResumeLayout (false);
			this.pnlNickname.ResumeLayout (false);
			this.pnlPassword.ResumeLayout (false);
			this.pnlUsername.ResumeLayout (false);
			this.screen.ResumeLayout (false);
			this.ResumeLayout (false);
		}
		
		#endregion
		
		private Service s;
		Logic logic;

		/// <summary>
		/// Logic's events are wired up before the controls exist, which works because they can only
		/// fire once Save has started a worker thread. Menus are added to the dictionary before
		/// UpdateResources runs.
		/// </summary>
		public ConfigServiceForm( Service s )
		{
			this.s = s;
			this.logic = new Logic();
			logic.SaveProcedureClosedEvent += new LanleTo.Gui.ConfigServiceForm.Logic.SaveProcedureClosedHandler( Logic_SaveProcedureClosed );
			logic.StatusChangedEvent += new LanleTo.Gui.ConfigServiceForm.Logic.StatusTextChangedHandler( Logic_StatusTextChanged );
			logic.ErrorCausedEvent += new LanleTo.Gui.ConfigServiceForm.Logic.ErrorCausedHandler( Logic_ErrorCausedEvent );
			InitializeComponent();
			header.Text = "Service Config";
			AddMenusToDictionary();
			UpdateResources();
		}
		
		protected override void AddMenusToDictionary()
		{
			AddMenuToDictionary( mnuSave, "mnuSave" );
		}

		private void mnuSave_Click( object sender, EventArgs e )
		{
			// Text made only of spaces counts as empty. Username is checked before password, so
			// when both are missing only the username warning appears.
			if( s.NeedsUsername && txtUsername.Text.Trim().Length == 0 )
			{
				MessageBox.Show( Utility.Tr( "ConfigServiceForm_needUser", "Username field is needed!" ), header.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1 );
				return;
			}
			else if( s.NeedsPassword && txtPassword.Text.Trim().Length == 0 )
			{
				MessageBox.Show( Utility.Tr( "ConfigServiceForm_needPass", "Password field is needed!" ), header.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1 );
				return;
			}

			// The password is saved as typed: its leading or trailing spaces belong to it.
			logic.Username = this.txtUsername.Text.Trim();
			logic.Password = this.txtPassword.Text;
			logic.Nickname = this.txtNickname.Text.Trim();
			logic.Service = s;
			// These stay disabled for the whole save, so a second save cannot start meanwhile.
			// Only Logic_SaveProcedureClosed turns them back on.
			tabControl1.Enabled = mnuSave.Enabled = false;

			// The thread is not joined; this handler returns at once, and the outcome comes back
			// through Logic's events raised on that worker thread.
			new Thread( new ThreadStart( logic.SaveProcedure ) ).Start();
		}

		private void ConfigServiceForm_Load( object sender, System.EventArgs e )
		{
			// The input panel gets the screen panel only where SIP is supported; otherwise it is
			// left untouched.
			if( customInputPanel.SipSupported )
			{
				customInputPanel.Screen = screen;
				customInputPanel.Refresh();
			}

			txtName.Text = s.Name;
			txtUrl.Text = s.Url;
			if( s.Type == Service.ServiceType.PHONE )
				lblType.Text = Utility.Tr( "ConfigServiceForm_lblType1", "Phone" );
			else if( s.Type == Service.ServiceType.EMAIL )
				lblType.Text = Utility.Tr( "ConfigServiceForm_lblType2", "Email" );
			else
				lblType.Text = Utility.Tr( "ConfigServiceForm_lblType3", "Phone and Email" );
			string n = null;
			if( s.MMMode == Service.MaxMessagesMode.DAILY )
				n = Utility.Tr( "ConfigServiceForm_lblMM1", "day" );
			else
				n = Utility.Tr( "ConfigServiceForm_lblMM2", "month" );
			// The localized text is the format string, and MaxMessages is passed as argument {0}.
			lblMM.Text = String.Format( n, s.MaxMessages );
			lblMC.Text = String.Format( Utility.Tr( "ConfigServiceForm_lblMC", "mex" ), s.MaxChars );

			pnlNickname.Visible = s.NeedsNickname;
			pnlUsername.Visible = s.NeedsUsername;
			pnlPassword.Visible = s.NeedsPassword;

			// Config can be null for a service with no saved settings. Each field is copied only
			// when it is not IsNull, so missing values leave the boxes empty.
			if( s.Config != null )
			{
				if( !s.Config.Nickname.IsNull )
					txtNickname.Text = s.Config.Nickname.Value;
				if( !s.Config.Password.IsNull )
					txtPassword.Text = s.Config.Password.Value;
				if( !s.Config.Username.IsNull )
					txtUsername.Text = s.Config.Username.Value;
			}
		}

		public void Logic_StatusTextChanged( String text )
		{
			// Raised on the worker thread, so the handler calls itself again through Invoke on the
			// UI thread. The first status shows the bar and starts its animation.
			if( this.InvokeRequired )
				this.Invoke( new LanleTo.Gui.ConfigServiceForm.Logic.StatusTextChangedHandler( this.Logic_StatusTextChanged ), new object[]{text} );
			else
			{
				if( !stsBar.Visible )
					stsBar.Visible = stsBar.ProgressStarted = true;
				stsBar.Text = text;
			}
		}


		public void Logic_SaveProcedureClosed( bool aborted )
		{
			if( this.InvokeRequired )
				this.Invoke( new LanleTo.Gui.ConfigServiceForm.Logic.SaveProcedureClosedHandler( this.Logic_SaveProcedureClosed ), new object[]{aborted} );
			else
			{
				// Runs after both success and failure, so the user can correct the input and save
				// again after an error.
				stsBar.Visible = stsBar.ProgressStarted = false;
				tabControl1.Enabled = mnuSave.Enabled = true;
				if( !aborted )
				{
					this.DialogResult = DialogResult.OK;
					this.Close();
				}
			}
		}

		public void Logic_ErrorCausedEvent( string text )
		{
			// Invoke is synchronous, so the worker thread waits here until the message box is
			// dismissed. Only then does SaveProcedure go on to raise the aborted close.
			if( this.InvokeRequired )
				this.Invoke( new LanleTo.Gui.ConfigServiceForm.Logic.ErrorCausedHandler( this.Logic_ErrorCausedEvent ), new object[]{text} );
			else
				MessageBox.Show( text, header.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1 );
		}

		/// <summary>
		/// Holds the input the form copied on the UI thread and does the save off that thread. It
		/// touches no controls and talks back only through its three events.
		/// </summary>
		class Logic
		{
			public delegate void StatusTextChangedHandler( string text );
			public event StatusTextChangedHandler StatusChangedEvent;

			public delegate void SaveProcedureClosedHandler( bool aborted );
			public event SaveProcedureClosedHandler SaveProcedureClosedEvent;

			public delegate void ErrorCausedHandler( string text );
			public event ErrorCausedHandler ErrorCausedEvent;
			
			internal string Username;
			internal string Password;
			internal string Nickname;
			internal Service Service;

			/// <summary>
			/// Both the success path and the catch end by raising SaveProcedureClosedEvent: false
			/// after the configuration is saved, true after the error message.
			/// </summary>
			public void SaveProcedure()
			{
				FireStatusTextChanged( Utility.Tr( "ConfigServiceForm_stsSave1", "Saving Configuration ..." ) );
				try
				{
					Core.ServiceLogic.SaveServiceConfig( Service, Username, Nickname, Password );
					FireStatusTextChanged( Utility.Tr( "ConfigServiceForm_stsSave2", "Configuration Saved" ) );
					FireSaveProcedureClosed( false );
				}
				catch( Exception e )
				{
					FireErrorCaused( string.Format( Utility.Tr( "ConfigServiceForm_cantsaveconfig", "Cannot save configuration data: {0}" ), e.Message ) );
					FireSaveProcedureClosed( true );
				}
			}

			/// <summary>
			/// An event with no subscribers is null, so each Fire method checks before raising.
			/// </summary>
			private void FireErrorCaused( string text )
			{
				if( ErrorCausedEvent != null )
					ErrorCausedEvent( text );
			}
			
			private void FireStatusTextChanged( string text )
			{
				if( StatusChangedEvent != null )
					StatusChangedEvent( text );
			}
			
			private void FireSaveProcedureClosed( bool aborted )
			{
				if( SaveProcedureClosedEvent != null )
					SaveProcedureClosedEvent( aborted );
			}
		}
	}
}
