/*
 * Lets the user compose a message for one Service on a Windows Mobile form with two tabs, one for
 * recipients and one for the message text. Recipients are either picked from Contacts in two steps
 * or typed and checked against a pattern chosen by the service type. Each list item shows a label
 * in Text and, for contacts and forwarded messages, keeps the address in Tag. Every edit to the
 * text is passed through the Reducer converter, and the text is counted with per-character weights
 * against the service limit. Send builds a Message from the list, may save it once, and opens
 * SendMessageForm; only an OK result there closes the form with DialogResult.OK.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Data;
using Microsoft.WindowsMobile.Forms;
using Microsoft.WindowsMobile.PocketOutlook;
using LanleTo.Core;
using LanleTo.Core.Localization;

namespace LanleTo.Gui
{
	
	
	public class NewMessageForm : LanleTo.Core.Localization.LocalizedForm
	{
		private System.Windows.Forms.MainMenu mainMenu1;
		private Header header;
		private System.Windows.Forms.Label lblTo;
		private System.Windows.Forms.ListView recLst;
		private System.Windows.Forms.Label lblRec;
		private System.Windows.Forms.TextBox txtMessage;
		private System.Windows.Forms.Label lblChars;
		private System.Windows.Forms.Label lblTxtCount;
		private System.Windows.Forms.MenuItem sendMnu;
		private System.Windows.Forms.TextBox txtCustom;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage tbRecs;
		private System.Windows.Forms.TabPage tbMex;
		private System.Windows.Forms.Label lblCustom;
		private System.Windows.Forms.Button btnAddContact;
		private System.Windows.Forms.Label lblRcpt;
		private System.Windows.Forms.Button btnAddCustom;
		private System.Windows.Forms.Panel screen;
		private System.Windows.Forms.ContextMenu recMnu;
		private System.Windows.Forms.MenuItem mnuRemoveRec;
		private System.Windows.Forms.Button compressBtn;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.Panel panel3;
		private CustomInputPanel customInputPanel;
		/// <summary>
		/// Service whose Type, Id, MaxChars, MaxRecipiens and CharsToRecount drive validation,
		/// counters and sending; it is assigned before InitializeComponent so every handler can
		/// read it.
		/// </summary>
		private LanleTo.Core.Data.Service s;
		/// <summary>
		/// The components container also owns customInputPanel, because it is built with
		/// this.components, so disposing the container disposes the panel too.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Layout: the screen panel holds the header docked on top and the tab control filling the
		/// rest; each tab splits into a filling area and a panel docked at the bottom.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.sendMnu = new System.Windows.Forms.MenuItem();
			this.lblTo = new System.Windows.Forms.Label();
			this.recLst = new System.Windows.Forms.ListView();
			this.recMnu = new System.Windows.Forms.ContextMenu();
			this.mnuRemoveRec = new System.Windows.Forms.MenuItem();
			this.lblRec = new System.Windows.Forms.Label();
			this.txtMessage = new System.Windows.Forms.TextBox();
			this.lblChars = new System.Windows.Forms.Label();
			this.lblTxtCount = new System.Windows.Forms.Label();
			this.txtCustom = new System.Windows.Forms.TextBox();
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.tbRecs = new System.Windows.Forms.TabPage();
			this.panel3 = new System.Windows.Forms.Panel();
			this.panel2 = new System.Windows.Forms.Panel();
			this.btnAddCustom = new System.Windows.Forms.Button();
			this.btnAddContact = new System.Windows.Forms.Button();
			this.lblRcpt = new System.Windows.Forms.Label();
			this.lblCustom = new System.Windows.Forms.Label();
			this.tbMex = new System.Windows.Forms.TabPage();
			this.panel1 = new System.Windows.Forms.Panel();
			this.compressBtn = new System.Windows.Forms.Button();
			this.screen = new System.Windows.Forms.Panel();
			this.header = new LanleTo.Gui.Header();
			this.customInputPanel = new CustomInputPanel(this.components);
			this.tabControl1.SuspendLayout();
			this.tbRecs.SuspendLayout();
			this.panel3.SuspendLayout();
			this.panel2.SuspendLayout();
			this.tbMex.SuspendLayout();
			this.panel1.SuspendLayout();
			this.screen.SuspendLayout();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.sendMnu);
			// 
			// sendMnu
			// 
			this.sendMnu.Text = "Send";
			this.sendMnu.Click += new System.EventHandler(this.sendMnu_Click);
			// 
			// lblTo
			// 
			this.lblTo.Dock = System.Windows.Forms.DockStyle.Left;
			this.lblTo.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.lblTo.Location = new System.Drawing.Point(0, 0);
			this.lblTo.Name = "lblTo";
			this.lblTo.Size = new System.Drawing.Size(21, 127);
			this.lblTo.Text = "To:";
			// 
			// recLst
			// 
			this.recLst.ContextMenu = this.recMnu;
			this.recLst.Dock = System.Windows.Forms.DockStyle.Fill;
			this.recLst.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.recLst.FullRowSelect = true;
			this.recLst.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.recLst.Location = new System.Drawing.Point(21, 0);
			this.recLst.Name = "recLst";
			this.recLst.Size = new System.Drawing.Size(219, 127);
			this.recLst.TabIndex = 2;
			this.recLst.View = System.Windows.Forms.View.List;
			// 
			// recMnu
			// 
			this.recMnu.MenuItems.Add(this.mnuRemoveRec);
			// 
			// mnuRemoveRec
			// 
			this.mnuRemoveRec.Text = "Rimuovi";
			this.mnuRemoveRec.Click += new System.EventHandler(this.mnuRemoveRec_Click);
			// 
			// lblRec
			// 
			this.lblRec.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.lblRec.Location = new System.Drawing.Point(113, 9);
			this.lblRec.Name = "lblRec";
			this.lblRec.Size = new System.Drawing.Size(52, 15);
			this.lblRec.Text = "0/10";
			this.lblRec.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtMessage
			// 
			this.txtMessage.AcceptsReturn = true;
			this.txtMessage.Dock = System.Windows.Forms.DockStyle.Fill;
			this.txtMessage.Location = new System.Drawing.Point(0, 0);
			this.txtMessage.Multiline = true;
			this.txtMessage.Name = "txtMessage";
			this.txtMessage.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.txtMessage.Size = new System.Drawing.Size(240, 173);
			this.txtMessage.TabIndex = 6;
			this.txtMessage.TextChanged += new System.EventHandler(this.txtMessage_TextChanged);
			// 
			// lblChars
			// 
			this.lblChars.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.lblChars.Location = new System.Drawing.Point(188, 3);
			this.lblChars.Name = "lblChars";
			this.lblChars.Size = new System.Drawing.Size(49, 18);
			this.lblChars.Text = "Chars";
			// 
			// lblTxtCount
			// 
			this.lblTxtCount.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.lblTxtCount.Location = new System.Drawing.Point(73, 3);
			this.lblTxtCount.Name = "lblTxtCount";
			this.lblTxtCount.Size = new System.Drawing.Size(107, 18);
			this.lblTxtCount.Text = "1000/1000";
			this.lblTxtCount.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtCustom
			// 
			this.txtCustom.Location = new System.Drawing.Point(30, 45);
			this.txtCustom.Name = "txtCustom";
			this.txtCustom.Size = new System.Drawing.Size(135, 21);
			this.txtCustom.TabIndex = 14;
			this.txtCustom.TextChanged += new System.EventHandler(this.txtCustom_TextChanged);
			// 
			// tabControl1
			// 
			this.tabControl1.Controls.Add(this.tbRecs);
			this.tabControl1.Controls.Add(this.tbMex);
			this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControl1.Location = new System.Drawing.Point(0, 48);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(240, 220);
			this.tabControl1.TabIndex = 15;
			// 
			// tbRecs
			// 
			this.tbRecs.Controls.Add(this.panel3);
			this.tbRecs.Controls.Add(this.panel2);
			this.tbRecs.Location = new System.Drawing.Point(0, 0);
			this.tbRecs.Name = "tbRecs";
			this.tbRecs.Size = new System.Drawing.Size(240, 197);
			this.tbRecs.Text = "Recipients";
			// 
			// panel3
			// 
			this.panel3.Controls.Add(this.recLst);
			this.panel3.Controls.Add(this.lblTo);
			this.panel3.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel3.Location = new System.Drawing.Point(0, 0);
			this.panel3.Name = "panel3";
			this.panel3.Size = new System.Drawing.Size(240, 127);
			// 
			// panel2
			// 
			this.panel2.Controls.Add(this.btnAddCustom);
			this.panel2.Controls.Add(this.btnAddContact);
			this.panel2.Controls.Add(this.txtCustom);
			this.panel2.Controls.Add(this.lblRec);
			this.panel2.Controls.Add(this.lblRcpt);
			this.panel2.Controls.Add(this.lblCustom);
			this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel2.Location = new System.Drawing.Point(0, 127);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(240, 70);
			// 
			// btnAddCustom
			// 
			this.btnAddCustom.Enabled = false;
			this.btnAddCustom.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.btnAddCustom.Location = new System.Drawing.Point(170, 45);
			this.btnAddCustom.Name = "btnAddCustom";
			this.btnAddCustom.Size = new System.Drawing.Size(63, 21);
			this.btnAddCustom.TabIndex = 18;
			this.btnAddCustom.Text = "Add";
			this.btnAddCustom.Click += new System.EventHandler(this.btnAddCustom_Click);
			// 
			// btnAddContact
			// 
			this.btnAddContact.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.btnAddContact.Location = new System.Drawing.Point(17, 3);
			this.btnAddContact.Name = "btnAddContact";
			this.btnAddContact.Size = new System.Drawing.Size(81, 21);
			this.btnAddContact.TabIndex = 20;
			this.btnAddContact.Text = "Contacts";
			this.btnAddContact.Click += new System.EventHandler(this.btnAddContact_Click);
			// 
			// lblRcpt
			// 
			this.lblRcpt.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.lblRcpt.Location = new System.Drawing.Point(174, 9);
			this.lblRcpt.Name = "lblRcpt";
			this.lblRcpt.Size = new System.Drawing.Size(59, 15);
			this.lblRcpt.Text = "Recipients";
			// 
			// lblCustom
			// 
			this.lblCustom.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.lblCustom.Location = new System.Drawing.Point(3, 27);
			this.lblCustom.Name = "lblCustom";
			this.lblCustom.Size = new System.Drawing.Size(84, 15);
			this.lblCustom.Text = "Custom:";
			// 
			// tbMex
			// 
			this.tbMex.Controls.Add(this.txtMessage);
			this.tbMex.Controls.Add(this.panel1);
			this.tbMex.Location = new System.Drawing.Point(0, 0);
			this.tbMex.Name = "tbMex";
			this.tbMex.Size = new System.Drawing.Size(240, 197);
			this.tbMex.Text = "Message";
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.compressBtn);
			this.panel1.Controls.Add(this.lblTxtCount);
			this.panel1.Controls.Add(this.lblChars);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel1.Location = new System.Drawing.Point(0, 173);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(240, 24);
			// 
			// compressBtn
			// 
			this.compressBtn.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.compressBtn.Location = new System.Drawing.Point(3, 3);
			this.compressBtn.Name = "compressBtn";
			this.compressBtn.Size = new System.Drawing.Size(64, 18);
			this.compressBtn.TabIndex = 13;
			this.compressBtn.Text = "Compress";
			this.compressBtn.Click += new System.EventHandler(this.compressBtn_Click);
			// 
			// screen
			// 
			this.screen.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right));
			this.screen.Controls.Add(this.tabControl1);
			this.screen.Controls.Add(this.header);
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
			// NewMessageForm
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.screen);
			this.Menu = this.mainMenu1;
			this.Name = "NewMessageForm";
			this.Text = "valreLio - New Message";
			this.Load += new System.EventHandler(this.NewMessageForm_Load);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.NewMessageForm_Closing);
			this.tabControl1.ResumeLayout(false);
			this.tbRecs.ResumeLayout(false);
			this.panel3.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			this.tbMex.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			this.screen.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion
	
		/// <summary>
		/// Set only after SendMessageForm returns OK; NewMessageForm_Closing turns it into the
		/// form's DialogResult.
		/// </summary>
		bool sent = false;
		/// <summary>
		/// Read from DBConfig in Load; stays an empty string when the key is missing or the read
		/// throws.
		/// </summary>
		string _prefix = "";
		/// <summary>
		/// Keeps the message from being saved more than once when Send is pressed again after the
		/// send dialog did not return OK.
		/// </summary>
		bool alredySaved = false;

		/// <summary>
		/// Order matters: the send menu is registered with AddMenusToDictionary before
		/// UpdateResources applies localized text to it.
		/// </summary>
		public NewMessageForm(LanleTo.Core.Data.Service s)
		{
			this.s = s; 
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// aggiunta di un campo testo titolo per la schermata
			this.header.Text = "New Message";
			
			// Add menus in form to specified dictionary
			AddMenusToDictionary();

			// Apply reosurces to let localize the form
			UpdateResources();
		}

		// used to edit a message (forwarding)
		public NewMessageForm(LanleTo.Core.Data.Service s, LanleTo.Core.Data.Message m):this(s)
		{
			// Label is shown while Value goes into Tag, so sendMnu_Click sends the original Value
			// and not the label.
			foreach(LanleTo.Core.Data.MessageRecipient r in m.Recipients)
			{
				ListViewItem item = new ListViewItem(r.Label);
				item.Tag = r.Value; 
				recLst.Items.Add(item);
			}
			recLst.Refresh();
			// Setting Text raises txtMessage_TextChanged, so forwarded text is also passed through
			// the Reducer converter.
			txtMessage.Text = m.Text;
			UpdateRecipiensCounter();
			UpdateTextCounter();
		}


		protected override void AddMenusToDictionary()
		{
			AddMenuToDictionary(this.sendMnu,"sendMnu");
		}

		/// <summary>
		/// Weighted count, for example a 5-character text holding two characters that
		/// CharsToRecount weights at 2 gives 5 + 2×(2−1) = 7, shown as "7/MaxChars"; the limit is
		/// only displayed here, not enforced.
		/// </summary>
		private void UpdateTextCounter()
		{
			// aggiornare il numero dei caratteri inseriti nel campo testo
			int count = txtMessage.TextLength;
			// ricontiamo i caratteri "strani" che richiedono piu' spazio nell'invio
			foreach( char c in s.CharsToRecount.Keys)
			{
				// Starting at -1 makes the first search begin at index 0; each match resumes one
				// position past the previous hit, so every occurrence is counted.
				int offset = -1;
				while( (offset = txtMessage.Text.IndexOf(c,offset+1)) >= 0 )
					count += s.CharsToRecount[c] - 1;
			}
			this.lblTxtCount.Text = count + @"/" + s.MaxChars;
		}

		/// <summary>
		/// Refreshes the "n/max" label and the enabled state of both add buttons after any change
		/// to the recipient list.
		/// </summary>
		private void UpdateRecipiensCounter()
		{
			// aggiorno la label con il numero di destinatari
			this.lblRec.Text = @"" + this.recLst.Items.Count + @"/" + s.MaxRecipiens;
			// se non ho raggiunto il numero massimo di recipients vuol dire
			// che posso aggiungere all'elenco altri destinatari
			// e quindi che posso abilitare la possibilita' di avere un destinatario custom	
			bool b = (this.recLst.Items.Count != s.MaxRecipiens);
			// The inner assignment sets the Contacts button to b first; custom Add is then enabled
			// only when b holds and txtCustom is not empty, so at 10 of 10 both buttons are
			// disabled. Adding is blocked only when the count equals MaxRecipiens exactly.
			this.btnAddCustom.Enabled = (this.btnAddContact.Enabled = b) ? (this.txtCustom.TextLength > 0) : false;
			this.Refresh();
		}

		/// <summary>
		/// The input panel gets the screen panel only on devices that report SIP support; the
		/// counters run here so the labels show real values before the first edit.
		/// </summary>
		private void NewMessageForm_Load(object sender, System.EventArgs e)
		{
			// setting the input panel within the form		
			if( this.customInputPanel.SipSupported  )
			{
				customInputPanel.Screen = screen;
				customInputPanel.Refresh();
			}
			// aggiorniamo i numeri
			this.UpdateTextCounter();
			this.UpdateRecipiensCounter();
			// lettura prefisso personalizzato
			try
			{
				// Any exception from DBConfig is swallowed and _prefix keeps the empty string.
				_prefix = LanleTo.Core.Persistence.DBConfig.get("prefix");
				if( _prefix == null )
					_prefix = "";
			}
			catch 
			{

			}
		}

		private void txtCustom_TextChanged(object sender, System.EventArgs e)
		{
			// At the limit the button stays as UpdateRecipiensCounter left it, which is disabled.
			if( this.recLst.Items.Count != s.MaxRecipiens )
				this.btnAddCustom.Enabled = (this.txtCustom.TextLength > 0);
		}

		private void btnAddCustom_Click(object sender, System.EventArgs e)
		{
			// verifying if the number or the email address is valid, 
			// either the service type
			System.Text.RegularExpressions.Regex emailreg = new System.Text.RegularExpressions.Regex(@"(\w[-._\w]*\w@\w[-._\w]*\w\.\w{2,3})");
			// IsMatch is not anchored, so a match anywhere in the input passes. For example "333
			// 1234567" matches as two digit groups joined by a space.
			System.Text.RegularExpressions.Regex phonereg = new System.Text.RegularExpressions.Regex(@"(\+)?([-\._\(\) ]?[\d]{3,20}[-\._\(\) ]?){2,10}");
			// Each branch starts with an English caption and replaces it with the localized string
			// only if the ResourceManager lookup does not throw.
			string Caption;
			if(  s.Type == LanleTo.Core.Data.Service.ServiceType.PHONE )
			{

				if( !phonereg.IsMatch(this.txtCustom.Text) )
				{
					Caption = "Insert a valid phone number";
					try
					{
						Caption = LanleTo.Core.Localization.ResourceManager.Instance.GetString("NewMessageForm_notphone");
					}
					catch 
					{
					}
					MessageBox.Show(Caption, this.header.Text, MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation, System.Windows.Forms.MessageBoxDefaultButton.Button1 );
				}
				else
				{
					// Custom entries get no Tag, so at send time the formatted text serves as both
					// label and value.
					this.recLst.Items.Add( new ListViewItem(LanleTo.Core.Util.FormatNumber(this.txtCustom.Text)));
					this.txtCustom.Text = "";
				}
			} 
			else if(s.Type == LanleTo.Core.Data.Service.ServiceType.EMAIL)
			{
				if( ! emailreg.IsMatch(this.txtCustom.Text) )
				{
					Caption = "Insert a valid email address";
					try
					{
						Caption = LanleTo.Core.Localization.ResourceManager.Instance.GetString("NewMessageForm_notemail");
					}
					catch 
					{
					}
					MessageBox.Show( Caption ,this.header.Text, MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation, System.Windows.Forms.MessageBoxDefaultButton.Button1 );
				}
				else
				{
					this.recLst.Items.Add( new ListViewItem(this.txtCustom.Text));
					this.txtCustom.Text = "";
				}
			} 
			else if(s.Type == LanleTo.Core.Data.Service.ServiceType.BOTH)
			// BOTH
			{
				bool isPhone = false;
				// The email pattern is tried first and short-circuits, so an address holding
				// digits is kept as typed. Only input that is no address is formatted as a number.
				bool isValid = emailreg.IsMatch(this.txtCustom.Text) || (isPhone = phonereg.IsMatch(this.txtCustom.Text));
				if( !isValid )
				{
					Caption = "Insert a valid email address or phone number";
					try
					{
						Caption = LanleTo.Core.Localization.ResourceManager.Instance.GetString("NewMessageForm_notphonemail");
					}
					catch 
					{
					}
					MessageBox.Show( Caption ,this.header.Text, MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation, System.Windows.Forms.MessageBoxDefaultButton.Button1 );
				}
				else
				{
					this.recLst.Items.Add( new ListViewItem(   (isPhone) ? LanleTo.Core.Util.FormatNumber(this.txtCustom.Text) : this.txtCustom.Text      ));
					this.txtCustom.Text = "";
				}
			}
			// Runs even after a rejected entry; it just resyncs the label and the buttons.
			this.UpdateRecipiensCounter();
		}

		private void mnuRemoveRec_Click(object sender, System.EventArgs e)
		{
			if( this.recLst.SelectedIndices.Count == 0 )
				return;
			// Only the first selected item is removed, even if several are selected.
			this.recLst.Items.Remove(this.recLst.Items[ this.recLst.SelectedIndices[0] ]);
			this.UpdateRecipiensCounter();
		}

		/// <summary>
		/// The first dialog picks a contact, filtered to contacts holding an email or mobile number
		/// by service type; BOTH sets no filter. The dialog is then reused with ChoosePropertyOnly
		/// to pick one value of that contact.
		/// </summary>
		private void btnAddContact_Click(object sender, System.EventArgs e)
		{
			// aggiungere i destinatari selezionati dai Contatti Telefonici.
			
			ChooseContactDialog ccd =  new ChooseContactDialog();
			if( s.Type == LanleTo.Core.Data.Service.ServiceType.EMAIL )
			{
				ccd.RequiredProperties = new ContactProperty[] { ContactProperty.Email1Address };
			}
			else if ( s.Type == LanleTo.Core.Data.Service.ServiceType.PHONE )
			{
				ccd.RequiredProperties = new ContactProperty[] { ContactProperty.MobileTelephoneNumber };
			}

			if( ccd.ShowDialog() == DialogResult.OK )
			{  
				string name = ccd.SelectedContactName;    
				ccd.AllowNewContactSelection = false;
				ccd.ChooseContactOnly = false;
				ccd.ChoosePropertyOnly = true;
				if( ccd.ShowDialog() == DialogResult.OK )
				{
					ListViewItem m = new ListViewItem(name);
					// The contact name is shown and the chosen value is kept in Tag; phone values
					// are passed through FormatNumber.
					m.Tag = (s.Type == LanleTo.Core.Data.Service.ServiceType.PHONE ) ? 
						LanleTo.Core.Util.FormatNumber(ccd.SelectedPropertyValue) : ccd.SelectedPropertyValue;
					this.recLst.Items.Add(m);

					this.UpdateRecipiensCounter();
				}
			}
		}
		/// <summary>
		/// The text before the caret and the text after it are converted separately, so the caret
		/// can be put back right after the converted prefix even when conversion changes the
		/// length.
		/// </summary>
		private void txtMessage_TextChanged(object sender, System.EventArgs e)
		{
			// forziamo l'ingresso di caratteri consentiti
			// creiamo un oggetto SB utile per ricordarci la posizione nella textbox
			StringBuilder sb = new StringBuilder(LanleTo.Core.Localization.Reducer.Converter.Instance.Convert(this.txtMessage.Text.Substring(0,this.txtMessage.SelectionStart)));
			this.txtMessage.Text = sb.ToString() + LanleTo.Core.Localization.Reducer.Converter.Instance.Convert(this.txtMessage.Text.Substring(this.txtMessage.SelectionStart));
			this.txtMessage.SelectionStart = sb.Length;
			this.UpdateTextCounter();
		}

		/// <summary>
		/// An empty text only shows two messages and changes nothing. Otherwise CompressMessage
		/// gets the text and MaxChars, and the text is replaced only on OK, which triggers
		/// conversion and recounting through TextChanged.
		/// </summary>
		private void compressBtn_Click(object sender, System.EventArgs e)
		{
			if( this.txtMessage.TextLength == 0   )
			{
				string msg = "Do you want to compress a blank message ???";
				try
				{
					msg = LanleTo.Core.Localization.ResourceManager.Instance.GetString("NewMessageForm_msgcompress1");
				}
				catch 
				{
				}
				if(  MessageBox.Show( msg, this.header.Text, MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question, System.Windows.Forms.MessageBoxDefaultButton.Button2) == DialogResult.Yes )
				{
					msg = "Suuure... this blank message has been compressed with a very advanced algorithm!";
					try
					{
						msg = LanleTo.Core.Localization.ResourceManager.Instance.GetString("NewMessageForm_msgcompress2");
					}
					catch 
					{
					}
					MessageBox.Show( msg, this.header.Text, MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation, System.Windows.Forms.MessageBoxDefaultButton.Button1 );

				}

			}
			else
			{
				CompressMessage cm = new CompressMessage();
				cm.Message = this.txtMessage.Text;
				cm.MessageCount = this.s.MaxChars;
				if( cm.ShowDialog() == DialogResult.OK ) 
					this.txtMessage.Text = cm.Message;

			}

		}

		/// <summary>
		/// A list item's value is its Tag when set, otherwise its displayed text. Saving happens
		/// only when the form has not saved yet and GetSavingPolicy returns 0. Then
		/// GetSavingMessagesEnabled decides: a negative result skips saving, 1 asks the user, where
		/// Cancel aborts the send, and any other non-negative result saves without asking.
		/// </summary>
		private void sendMnu_Click(object sender, System.EventArgs e)
		{
			// check if recipients are ok
			if( this.recLst.Items.Count == 0 )
				MessageBox.Show(Utility.Tr("NewMessageForm_blankrec","Choose at least one recipient"), this.header.Text, MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation, System.Windows.Forms.MessageBoxDefaultButton.Button1 );
			else
			{
				
				// if message is empty warning the user
				if( this.txtMessage.TextLength == 0 && 
					MessageBox.Show( Utility.Tr("NewMessageForm_blankmsg","Do you want to send a blank message ? (the result may be imprevedible"), this.header.Text, MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Exclamation,System.Windows.Forms.MessageBoxDefaultButton.Button1) == DialogResult.No ) 
					return;
				// preparing message
				LanleTo.Core.Data.Message m = new LanleTo.Core.Data.Message();
				m.Text = this.txtMessage.Text;
				foreach(ListViewItem  l in this.recLst.Items)
				{
					LanleTo.Core.Data.MessageRecipient r = new LanleTo.Core.Data.MessageRecipient();
					r.Label = l.Text;
					r.Value = (l.Tag == null ) ? l.Text : l.Tag.ToString();
					m.Recipients.Add(r);
				}
				// Saving Incomplete message if it isn't yet saved
				if( ! alredySaved &&  LanleTo.Core.ServiceLogic.GetSavingPolicy() == 0 )
				{
					int res;
					if( (res = LanleTo.Core.ServiceLogic.GetSavingMessagesEnabled()) >=0 )
					{
						bool save = true;
						if( res == 1 )	// user interaction
						{
							DialogResult usrInput = MessageBox.Show( Utility.Tr("NewMessageForm_savemsg","Do you want to save this message ?"),this.header.Text, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
							if(	 usrInput == DialogResult.Cancel )
								return;	// annulliamo l'azione di invio
							else if( usrInput == DialogResult.No )
								save = false; // non dobbiamo salvare proseguendo con l'invio!
						}
						// if save is attiva we can save the message
						if(   save )
						{
							this.alredySaved = true;
							// The message is passed by ref, so SaveMessage may replace m before it
							// is handed to SendMessageForm.
							LanleTo.Core.ServiceLogic.SaveMessage(s.Id.Value, ref m);
						}
					}
				}
				
				SendMessageForm sendFrm = new SendMessageForm(s,m);
				// On any result other than OK the form stays open so the user can edit and retry;
				// sent stays false.
				if(  sendFrm.ShowDialog() == System.Windows.Forms.DialogResult.OK )
				{
					this.sent = true;
					this.Close();
				}
	
			}
		
		}

		private void NewMessageForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// A caller of ShowDialog sees OK only after a successful send; closing the form any
			// other way reports Cancel.
			this.DialogResult =  this.sent ? System.Windows.Forms.DialogResult.OK : System.Windows.Forms.DialogResult.Cancel;
		}
	
	}
}
