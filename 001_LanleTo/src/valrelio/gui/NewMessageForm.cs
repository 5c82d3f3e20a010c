/*
 * Lets the user compose a message for one Service: build a recipient list, write and optionally
 * compress the text, then send it. Recipients are either typed in and checked against phone or
 * email patterns, or picked from the address book, up to the service's recipient cap. The text
 * counter weighs some characters more than one. Sending runs the SendMessage dialog; on success
 * the service's sent count is updated and saved, and the form closes with DialogResult.OK. The
 * Service given to the constructor supplies the type, limits and weight table that every handler
 * reads.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using Microsoft.WindowsMobile.Forms;
using Microsoft.WindowsMobile.PocketOutlook;
using valrelio.core;
using valrelio.core.persist;
using valrelio.cmp;



namespace valrelio.gui
{
	public class NewMessageForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.MainMenu mainMenu1;
		private valrelio.gui.Header header;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ListView recLst;
		private System.Windows.Forms.Label lblRec;
		private System.Windows.Forms.TextBox txtMessage;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label lblTxtCount;
		private System.Windows.Forms.MenuItem sendMnu;
		private System.Windows.Forms.TextBox txtCustom;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage tbRecs;
		private System.Windows.Forms.TabPage tbMex;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Button btnAddContact;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Button btnAddCustom;
		private Microsoft.WindowsCE.Forms.InputPanel inputPanel;
		private System.Windows.Forms.Panel screen;
		private System.Windows.Forms.ContextMenu recMnu;
		private System.Windows.Forms.MenuItem mnuRemoveRec;
		private System.Windows.Forms.Button compressBtn;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.Panel panel3;

		/// <summary>
		/// Assigned before InitializeComponent, so it is already set when Load and the other
		/// handlers run.
		/// </summary>
		private Service s;
		/// <summary>
		/// Becomes true only after a successful send; the Closing handler turns it into
		/// DialogResult.OK for the caller.
		/// </summary>
		private bool sent=false;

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
		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.sendMnu = new System.Windows.Forms.MenuItem();
			this.label1 = new System.Windows.Forms.Label();
			this.recLst = new System.Windows.Forms.ListView();
			this.recMnu = new System.Windows.Forms.ContextMenu();
			this.mnuRemoveRec = new System.Windows.Forms.MenuItem();
			this.lblRec = new System.Windows.Forms.Label();
			this.txtMessage = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.lblTxtCount = new System.Windows.Forms.Label();
			this.txtCustom = new System.Windows.Forms.TextBox();
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.tbRecs = new System.Windows.Forms.TabPage();
			this.panel3 = new System.Windows.Forms.Panel();
			this.panel2 = new System.Windows.Forms.Panel();
			this.btnAddCustom = new System.Windows.Forms.Button();
			this.btnAddContact = new System.Windows.Forms.Button();
			this.label5 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.tbMex = new System.Windows.Forms.TabPage();
			this.panel1 = new System.Windows.Forms.Panel();
			this.compressBtn = new System.Windows.Forms.Button();
			this.inputPanel = new Microsoft.WindowsCE.Forms.InputPanel(this.components);
			this.screen = new System.Windows.Forms.Panel();
			this.header = new global::valrelio.gui.Header();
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
			this.sendMnu.Text = "Invia";
			this.sendMnu.Click += new System.EventHandler(this.sendMnu_Click);
			// 
			// label1
			// 
			this.label1.Dock = System.Windows.Forms.DockStyle.Left;
			this.label1.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.label1.Location = new System.Drawing.Point(0, 0);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(17, 127);
			this.label1.Text = "A:";
			// 
			// recLst
			// 
			this.recLst.ContextMenu = this.recMnu;
			this.recLst.Dock = System.Windows.Forms.DockStyle.Fill;
			this.recLst.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.recLst.FullRowSelect = true;
			this.recLst.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.recLst.Location = new System.Drawing.Point(17, 0);
			this.recLst.Name = "recLst";
			this.recLst.Size = new System.Drawing.Size(223, 127);
			this.recLst.TabIndex = 2;
			this.recLst.View = System.Windows.Forms.View.SmallIcon;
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
			this.lblRec.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// txtMessage
			// 
			this.txtMessage.AcceptsReturn = true;
			this.txtMessage.Dock = System.Windows.Forms.DockStyle.Fill;
			this.txtMessage.Location = new System.Drawing.Point(0, 0);
			this.txtMessage.Multiline = true;
			this.txtMessage.Name = "txtMessage";
			this.txtMessage.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.txtMessage.Size = new System.Drawing.Size(232, 170);
			this.txtMessage.TabIndex = 6;
			this.txtMessage.TextChanged += new System.EventHandler(this.txtMessage_TextChanged);
			// 
			// label3
			// 
			this.label3.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.label3.Location = new System.Drawing.Point(188, 3);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(49, 18);
			this.label3.Text = "Caratteri";
			// 
			// lblTxtCount
			// 
			this.lblTxtCount.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.lblTxtCount.Location = new System.Drawing.Point(73, 3);
			this.lblTxtCount.Name = "lblTxtCount";
			this.lblTxtCount.Size = new System.Drawing.Size(107, 18);
			this.lblTxtCount.Text = "1000/1000";
			this.lblTxtCount.TextAlign = System.Drawing.ContentAlignment.TopRight;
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
			this.tbRecs.Text = "Recapiti";
			// 
			// panel3
			// 
			this.panel3.Controls.Add(this.recLst);
			this.panel3.Controls.Add(this.label1);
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
			this.panel2.Controls.Add(this.label5);
			this.panel2.Controls.Add(this.label4);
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
			this.btnAddCustom.Text = "Aggiungi";
			this.btnAddCustom.Click += new System.EventHandler(this.btnAddCustom_Click);
			// 
			// btnAddContact
			// 
			this.btnAddContact.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.btnAddContact.Location = new System.Drawing.Point(17, 3);
			this.btnAddContact.Name = "btnAddContact";
			this.btnAddContact.Size = new System.Drawing.Size(81, 21);
			this.btnAddContact.TabIndex = 20;
			this.btnAddContact.Text = "Rubrica";
			this.btnAddContact.Click += new System.EventHandler(this.btnAddContact_Click);
			// 
			// label5
			// 
			this.label5.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.label5.Location = new System.Drawing.Point(174, 9);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(59, 15);
			this.label5.Text = "Destinatari";
			// 
			// label4
			// 
			this.label4.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.label4.Location = new System.Drawing.Point(3, 27);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(84, 15);
			this.label4.Text = "Personalizzato:";
			// 
			// tbMex
			// 
			this.tbMex.Controls.Add(this.txtMessage);
			this.tbMex.Controls.Add(this.panel1);
			this.tbMex.Location = new System.Drawing.Point(0, 0);
			this.tbMex.Name = "tbMex";
			this.tbMex.Size = new System.Drawing.Size(232, 194);
			this.tbMex.Text = "Messaggio";
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.compressBtn);
			this.panel1.Controls.Add(this.lblTxtCount);
			this.panel1.Controls.Add(this.label3);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel1.Location = new System.Drawing.Point(0, 170);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(232, 24);
			// 
			// compressBtn
			// 
			this.compressBtn.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.compressBtn.Location = new System.Drawing.Point(3, 3);
			this.compressBtn.Name = "compressBtn";
			this.compressBtn.Size = new System.Drawing.Size(64, 18);
			this.compressBtn.TabIndex = 13;
			this.compressBtn.Text = "Comprimi";
			this.compressBtn.Click += new System.EventHandler(this.compressBtn_Click);
			// 
			// inputPanel
			// 
			this.inputPanel.EnabledChanged += new System.EventHandler(this.inputPanel_EnabledChanged);
			// 
			// screen
			// 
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
			this.header.Title = "Nuovo Messaggio";
			// 
			// NewMessageForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.screen);
			this.Menu = this.mainMenu1;
			this.Name = "NewMessageForm";
			this.Text = "VALRELIO - Nuovo Messaggio";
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
		/// Filled from the "prefix" config entry in Load, and stays empty if that entry is null or
		/// loading throws.
		/// </summary>
		private string _prefix="";
		public NewMessageForm(Service s)
		{
			this.s=s;
			InitializeComponent();
		}

		/// <summary>
		/// Starts from the raw length and adds weight minus one for every occurrence of each
		/// weighted character. For example, 10 characters with three occurrences of a character of
		/// weight 2 show 13. The count is shown against MaxChars but is not capped.
		/// </summary>
		private void UpdateTextCounter()
		{

			int textLen=this.txtMessage.TextLength;

			foreach(char c in s.CharsToRecount.Keys)
			{
				// Starting at -1 makes the first search begin at index 0; each later search begins
				// just past the previous hit.
				int pos=-1;
				while((pos=this.txtMessage.Text.IndexOf(c,pos+1))>=0)
				{
					textLen+=(s.CharsToRecount[c]-1);
				}
			}

			this.lblTxtCount.Text=textLen+"/"+s.MaxChars;
		}

		private void UpdateRecipiensCounter()
		{
			this.lblRec.Text=this.recLst.Items.Count+"/"+s.MaxRecipiens;

			// The add buttons are disabled only when the count exactly equals the cap; the add
			// buttons are the only way to add items, so the count cannot pass it.
			bool enabled=this.recLst.Items.Count!=s.MaxRecipiens;

			// The contact button gets the cap check, and the custom button also needs some typed
			// text.
			this.btnAddCustom.Enabled=(this.btnAddContact.Enabled=enabled)?txtCustom.TextLength>0:false;

			Refresh();
		}

		private void NewMessageForm_Load(object sender, System.EventArgs e)
		{
			// Calling the handler directly sizes the screen panel once at load, before the input
			// panel is ever toggled.
			inputPanel_EnabledChanged(null,null);
			UpdateTextCounter();
			UpdateRecipiensCounter();
			try
			{
				_prefix=valrelio.core.ServiceLogic.LoadConfig("prefix");

				if(_prefix==null)
					_prefix="";
			}
			catch(Exception){}			
		}

		private void inputPanel_EnabledChanged(object sender, System.EventArgs e)
		{
			this.screen.Size=inputPanel.VisibleDesktop.Size;

			if(!inputPanel.Enabled)
			{
				// With the input panel hidden, the panel is made a further 26 pixels shorter than
				// the visible desktop.
				this.screen.Height-=26;
			}
		}

		private void txtCustom_TextChanged(object sender, System.EventArgs e)
		{
			// Keeps the custom button disabled while the list is full, however the text changes.
			if(this.recLst.Items.Count!=s.MaxRecipiens)
				this.btnAddCustom.Enabled=txtCustom.TextLength>0;
		}

		private void btnAddCustom_Click(object sender, System.EventArgs e)
		{
			// Both patterns are unanchored, so IsMatch passes if any part of the text matches.
			Regex emre=new Regex(@"(\w[-._\w]*\w@\w[-._\w]*\w\.\w{2,3})");
			// Needs two to ten groups of 3 to 20 digits, each group optionally surrounded by a
			// separator; "333 1234567" matches as two groups.
			Regex nure=new Regex(@"(\+)?([-\._\(\) ]?[\d]{3,20}[-\._\(\) ]?){2,10}");

			if(s.Type==Service.ServiceType.SMS)
			{
				if(!nure.IsMatch(txtCustom.Text))
					MessageBox.Show("Inserire un numero di telefono valido",
						"Nuovo Messaggio",MessageBoxButtons.OK,MessageBoxIcon.Warning,MessageBoxDefaultButton.Button1);
				else
				{
					// Typed entries get no Tag, so sending uses their text as the address.
					this.recLst.Items.Add(new ListViewItem(Util.FormatNumber(txtCustom.Text)));
					txtCustom.Text="";
				}
			}
			else if(s.Type==Service.ServiceType.EMAIL)
			{
				if(!emre.IsMatch(txtCustom.Text))
					MessageBox.Show("Inserire una email valida",
						"Nuovo Messaggio",MessageBoxButtons.OK,MessageBoxIcon.Warning,MessageBoxDefaultButton.Button1);
				else
				{
					this.recLst.Items.Add(new ListViewItem(txtCustom.Text));
					txtCustom.Text="";
				}
			}
			else if(s.Type==Service.ServiceType.MIXED)
			{
				bool nuMat=false;

				// The number test runs first; text that matches both patterns is stored as a
				// formatted number. For any other service type nothing is added, but the counter
				// is still refreshed.
				if(!(nuMat=nure.IsMatch(txtCustom.Text)) && !emre.IsMatch(txtCustom.Text))
					MessageBox.Show("Inserire un numero di telefono o una email valida",
						"Nuovo Messaggio",MessageBoxButtons.OK,MessageBoxIcon.Warning,MessageBoxDefaultButton.Button1);
				else
				{
					this.recLst.Items.Add(new ListViewItem(nuMat?Util.FormatNumber(txtCustom.Text):txtCustom.Text));
					txtCustom.Text="";
				}
			}

			UpdateRecipiensCounter();
		}

		private void mnuRemoveRec_Click(object sender, System.EventArgs e)
		{
			if(recLst.SelectedIndices.Count==0)
				return;

			// Removes only the first selected item.
			this.recLst.Items.Remove(this.recLst.Items[recLst.SelectedIndices[0]]);
			UpdateRecipiensCounter();
		}

		/// <summary>
		/// Uses the same dialog twice: first to choose a contact, then, with ChoosePropertyOnly
		/// set, to choose one of its properties. Only EMAIL and SMS restrict that choice to one
		/// required property.
		/// </summary>
		private void btnAddContact_Click(object sender, System.EventArgs e)
		{
			Microsoft.WindowsMobile.Forms.ChooseContactDialog ccd=new Microsoft.WindowsMobile.Forms.ChooseContactDialog();
			ccd.AllowNewContactSelection=true;

			if(s.Type==Service.ServiceType.EMAIL)
			{	
				ccd.RequiredProperties=new Microsoft.WindowsMobile.PocketOutlook.ContactProperty[1];
				ccd.RequiredProperties[0]=Microsoft.WindowsMobile.PocketOutlook.ContactProperty.Email1Address;
			}
			else if(s.Type==Service.ServiceType.SMS) 
			{
				ccd.RequiredProperties=new Microsoft.WindowsMobile.PocketOutlook.ContactProperty[1];
				ccd.RequiredProperties[0]=Microsoft.WindowsMobile.PocketOutlook.ContactProperty.MobileTelephoneNumber;
			}
			
			if(ccd.ShowDialog()==DialogResult.OK)
			{
				string name=ccd.SelectedContactName;

				ccd.AllowNewContactSelection=false;
				ccd.ChooseContactOnly=false;
				ccd.ChoosePropertyOnly=true;

				if(ccd.ShowDialog()==DialogResult.OK)
				{
					ListViewItem li=new ListViewItem(name);
					// The display name goes in Text and the chosen address in Tag; only SMS
					// numbers are formatted.
					li.Tag=(s.Type==Service.ServiceType.SMS)?Util.FormatNumber(ccd.SelectedPropertyValue):ccd.SelectedPropertyValue;
						

					this.recLst.Items.Add(li);

					UpdateRecipiensCounter();
				}
			}
		}

		private void txtMessage_TextChanged(object sender, System.EventArgs e)
		{
			// Splits the text at the caret and converts the part before it separately, so that its
			// converted length gives the new caret position.
			StringBuilder sb=new StringBuilder(Converter.Instance.Convert(this.txtMessage.Text.Substring(0,txtMessage.SelectionStart)));
			txtMessage.Text=sb.ToString()+Converter.Instance.Convert(txtMessage.Text.Substring(txtMessage.SelectionStart));
			// Keeps the caret at the same logical place even when conversion changes the length of
			// the text.
			txtMessage.SelectionStart=sb.Length;

			UpdateTextCounter();
		}

		private void compressBtn_Click(object sender, System.EventArgs e)
		{
			if(txtMessage.TextLength==0)
			{
				// An empty message only gets a joke reply; answering No does nothing.
				if(MessageBox.Show("Vuoi comprimere davvero un messaggio vuoto ???",header.Title,
					MessageBoxButtons.YesNo,MessageBoxIcon.Question,MessageBoxDefaultButton.Button2)==DialogResult.Yes)
				{
					MessageBox.Show("Ceeerto... diciamo che questo messaggio vuoto e'stato compresso in automatico da un avanzatissimo algoritmo",header.Title,
						MessageBoxButtons.OK,MessageBoxIcon.Warning,MessageBoxDefaultButton.Button1);
					return;
				}						
			}
			else
			{
				CompressMessage cm=new CompressMessage();
				cm.Message=txtMessage.Text;
				// The compression dialog receives MaxChars as its target, and its result replaces
				// the text only on OK.
				cm.MessageCount=this.s.MaxChars;

				if(cm.ShowDialog()==DialogResult.OK)
				{
					txtMessage.Text=cm.Message;
				}				
			}						
		}

		private void sendMnu_Click(object sender, System.EventArgs e)
		{
			if(this.recLst.Items.Count==0)
			{
				MessageBox.Show("Scegliere prima almeno un destinatario per il messaggio",
					header.Title,MessageBoxButtons.OK,MessageBoxIcon.Warning,MessageBoxDefaultButton.Button1);
				return;
			}
			else if(txtMessage.TextLength==0)
			{
				if(MessageBox.Show("Inviare un messaggio vuoto ? (l'esito dell'operazione e' imprevedibile)",header.Title,
					MessageBoxButtons.YesNo,MessageBoxIcon.Warning,MessageBoxDefaultButton.Button1)==DialogResult.No)
					return;
			}

			List<string> recipients=new List<string>();
			foreach(ListViewItem li in recLst.Items)
				recipients.Add(li.Tag==null?li.Text:li.Tag.ToString());

			SendMessage sndMsg=new SendMessage(s,recipients,this.txtMessage.Text);
			DialogResult result=sndMsg.ShowDialog();

			// If the send dialog does not return OK, nothing is reported and the form stays open.
			if(result==DialogResult.OK)
			{
				ServerResponse response=sndMsg.Response;

				if(response.Type==ServerResponse.ResponseType.RESPONSE_OK)
				{
					//Scalo il numero di msg dal totale disponibile per il servizio selezionato
					s.Stat.Date=DateTime.Now;

					// When the server reports how many messages remain, the sent count is derived
					// from it; for example, MaxMessages 10 and Remains 7 give 3. A value of -1
					// means no report, and the stored count is simply increased by one.
					s.Stat.Sent=response.Remains!=-1?s.MaxMessages-response.Remains:s.Stat.Sent+1;

					// The stat is saved before the form closes, so the new count survives it.
					DBService.UpdateServiceStat(s);

					MessageBox.Show("Messaggio inviato correttamente",header.Title,
						MessageBoxButtons.OK,MessageBoxIcon.None,MessageBoxDefaultButton.Button1);

					sent=true;

					this.Close();
				}
				else
				{
					string msg="\rServer :"+response.Message.Trim();

					// Only error and connection-error responses get an extra hint; any other type
					// shows the server text alone.
					switch(response.Type)
					{
						case ServerResponse.ResponseType.RESPONSE_ERROR:
							msg+="\rVALRELIO: Forse destinatari non conformi o errori nel messaggio";break;
						case ServerResponse.ResponseType.CONNECTION_ERROR:
							msg+="\rVALRELIO: Forse dati di login errato";break;
					}

					MessageBox.Show("Impossibile inviare il messaggio"+msg,header.Title,
						MessageBoxButtons.OK,MessageBoxIcon.None,MessageBoxDefaultButton.Button1);
				}
			}
		}

		private void NewMessageForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Otherwise the dialog result is left unchanged, so the caller can tell that nothing
			// was sent.
			if(sent)
				this.DialogResult=DialogResult.OK;
		}
	}
}
