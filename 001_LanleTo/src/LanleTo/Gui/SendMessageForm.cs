/*
 * Sends one message on a worker thread while a small form shows its progress. The form creates a
 * private Logic object and subscribes to its five events. When the form loads, it starts
 * Logic.SendProcedure on a new thread, and each event handler re-invokes itself on the UI thread
 * before it touches any control. A run ends in one of three ways: a parsed server response, an
 * error, or an image whose code the user must type. In the image case, Continue starts another run
 * on the same Logic, which posts the typed code together with the stored cookie.
 */
using System;
using System.Drawing;
using System.Net;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using System.Xml; //Added to use Xml support
using LanleTo.Core;
using LanleTo.Core.Data;
using LanleTo.Core.Persistence;
using CoreService = LanleTo.Core.ServiceLogic;
using LanleTo.Core.Localization;
using Message = LanleTo.Core.Data.Message;

namespace LanleTo.Gui
{
	/// <summary>
	/// SendMessage Form.
	/// </summary>
	public class SendMessageForm : LocalizedForm
	{
		//Logic class instance to do the procedures in a separate thread.
		private Logic logic;
		//Thread task obj.
		private Thread task;
		/// <summary>
		/// Set true only after a DONE response has been recorded; the Closing handler reads it to
		/// choose OK or Cancel.
		/// </summary>
		private bool sent;
		//Variable to control the errors displaying
		private bool showErrors = true;
		//Menus
		private MenuItem cancelMnu;
		#region Controls
		private System.Windows.Forms.MainMenu mainMenu1;
		private Panel panel1;
		private Header header;
		private ProgressBar pbar;
		private Label lblStatus;
		private Panel pnlImage;
		private PictureBox icPicture;
		private Button btnContinue;
		private TextBox txtCod;
		private Label lblPic;
		private Animator animator;
		private System.ComponentModel.IContainer components = null;
		#endregion
		
		/// <summary>
		/// Construct the SendMessageForm.
		///	    Subscribe to the Logic Class events.
		/// </summary>
		/// <param name="Service">Service Object.</param>
		/// <param name="m">Message Object.</param>
		public SendMessageForm(Service Service, Message m)
		{
			// The handlers are wired before the controls are built, but nothing fires until
			// SendMessage_Load starts the worker, so every control exists by the time a handler
			// runs.
			this.logic = new Logic();
			//Subscribe to the logic class events.
			logic.ErrorCausedEvent += this.Logic_ErrorCaused;
			logic.ImageCodeRequestedEvent += this.Logic_ImageCodeRequested;
			logic.ProgressBarToNextEvent += this.Logic_ProgressBarToNext;
			logic.SendProcedureEndedEvent += this.Logic_SendProcedureEnded;
			logic.StatusTextChangedEvent += this.Logic_StatusTextChanged;
			//Set logic vars
			logic.Service = Service;
			// The form does not copy these; SendProcedure reads them on the worker thread and
			// Logic_SendProcedureEnded reads them afterwards.
			logic.Message = m;
			//GUI
			InitializeComponent();
			this.header.Text = "Sending Message";
			//Menu
			AddMenusToDictionary();
			//Localization
			UpdateResources();
		}
		
		/// <summary>
		/// Registers the Cancel item with the LocalizedForm base under the key "cancelMnu".
		/// </summary>
		protected override void AddMenusToDictionary()
		{		
			AddMenuToDictionary(cancelMnu, "cancelMnu");
		}	
		
		#region Menus Handler
		/// <summary>
		/// Cancel command.
		/// </summary>
		private void cancelMnu_Click(object sender, EventArgs e)
		{
			// Any exception from stopping the worker is swallowed, so Cancel still reaches Close.
			try
			{
				task.Abort();
			}
			catch {}
			sent = false;
			// An ErrorCaused event raised by the stopped worker then closes the form without
			// showing a message box.
			showErrors = false;
			this.Close();
		}
		#endregion
		
		/// <summary>
		/// Prepare and Start the communication procedure.
		/// </summary>
		private void SendMessage_Load(object sender, System.EventArgs e)
		{
			// The first run advances the bar three times, so it stops at 3 of 4 unless a final
			// response closes the form.
			pbar.Maximum = 4;
			task = new Thread(new ThreadStart(logic.SendProcedure));
			task.Start();
		}
		
		/// <summary>
		/// Invio del messaggio con codice verifica
		/// </summary>
		private void btnContinue_Click(object sender, EventArgs e)
		{
			if(txtCod.TextLength == 0)
			{
				MessageBox.Show(Utility.Tr("SendMessageForm_needic", "Insert the Image Code to continue"), this.header.Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
				return;
			}
			// ImageCode stays set on the Logic from here on, so every later run posts only the
			// code, the language and the stored cookie, not the credentials, text or recipients.
			logic.ImageCode = this.txtCod.Text;
			pnlImage.Visible = false;
			// Three more steps go on from where the bar stands, however many codes came before.
			pbar.Maximum = pbar.Value + 4;
			// A new Thread is needed each time; the previous run ended after raising
			// ImageCodeRequested.
			task = new Thread(new ThreadStart(logic.SendProcedure));
			task.Start();	
		}

		/// <summary>
		/// Send/Show DialogResult.
		/// </summary>
		private void SendMessageForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Cancel, worker errors and non-DONE server replies all leave sent false, so the
			// caller sees Cancel.
			this.DialogResult = (sent) ? DialogResult.OK : DialogResult.Cancel; 
		}

		#region Logic's Events Handlers
		/// <summary>
		/// Change the lblStatus text.
		/// </summary>
		/// <param name="text">New text.</param>
		public void Logic_StatusTextChanged(string text)
		{
			// Logic raises its events on the worker thread. InvokeRequired sends the call back
			// through a delegate of the matching Logic type onto the UI thread, and Invoke blocks
			// the worker until the handler returns.
			if (InvokeRequired)
			{
				Logic.StatusTextChangedHandler c = new Logic.StatusTextChangedHandler(Logic_StatusTextChanged);			
				Invoke(c, new object[] { text });
				return;
			}
			
			// The animation starts on the first status text and starts again after an image
			// request has stopped it.
			if (!animator.Started)
				animator.Started = true;
			lblStatus.Text = text;
		}

		/// <summary>
		/// Add one to pbar value.
		/// </summary>
		public void Logic_ProgressBarToNext()
		{
			if (InvokeRequired)
			{
				Logic.ProgressBarToNextHandler c = new Logic.ProgressBarToNextHandler(Logic_ProgressBarToNext);			
				Invoke(c);
				return;
			}
			
			// A second code shows the range at work: Value 6 and Maximum 6+4=10, so that run goes
			// to 9.
			pbar.Value += 1;
		}

		/// <summary>
		/// Show an error.
		/// </summary>
		/// <param name="text">Descr of error.</param>
		public void Logic_ErrorCaused(string text)
		{
			if (InvokeRequired)
			{
				Logic.ErrorCausedHandler c = new Logic.ErrorCausedHandler(Logic_ErrorCaused);			
				Invoke(c, new object[] { text });
				return;
			}

			animator.Started = false;
			if (showErrors)
				MessageBox.Show(text, this.header.Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
			this.Close();
		}

		/// <summary>
		/// Show the message with success and close.
		/// </summary>
		public void Logic_SendProcedureEnded(ServerResponse sr)
		{
			if (InvokeRequired)
			{
				Logic.SendProcedureEndedHandler c = new Logic.SendProcedureEndedHandler(Logic_SendProcedureEnded);			
				Invoke(c, new object[] { sr });
				return;
			}
			// Only DONE updates the statistics, sets sent and offers saving; every other type
			// falls through to the error display below.
			if (sr.Type == ServerResponse.ResponseType.DONE)
			{
				//DB STAT
				Service s = logic.Service;
				s.Stat.Date = DateTime.Now;
				// When the server reports what remains, the sent count is derived from it, e.g.
				// MaxMessages 10 and Remains 7 give 3. Remains is -1 when no srm/srmm node was
				// read, and then the count just grows by one.
				s.Stat.Sent = (sr.Remains != -1) ? s.MaxMessages - sr.Remains : s.Stat.Sent + 1;
				DBService.UpdateServiceStat(s);
				
				animator.Started = false;
				MessageBox.Show(Utility.Tr("SendMessageForm_mexsent", "Message sent!"), this.header.Text, MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
				sent = true;
				//Salvataggio (se abilitato) del messaggio (o meno)
				int opt = 0;
				// opt is assigned inside the condition and, because of &&, only when the policy is
				// 1. A value of 1 asks the user; any other non-negative value saves without
				// asking.
				if ((CoreService.GetSavingPolicy() == 1) && ((opt = CoreService.GetSavingMessagesEnabled()) >= 0))
				{
					bool save = true;
					if (opt == 1)
					{
						DialogResult dr = MessageBox.Show(Utility.Tr("NewMessageForm_savemsg", "Do you want to save this message ?"), this.header.Text, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
						// Cancel returns before last-message saving and Close, leaving the form
						// open with sent already true.
						if (dr == DialogResult.Cancel)
							return;
						if (dr == DialogResult.No)
							save = false;
					}
					if (save)
						CoreService.SaveMessage(s.Id.Value, ref logic.Message);
				}
				if (CoreService.GetSavingLastMessageEnabled())
					CoreService.SaveLastMessage(logic.Service, ref logic.Message);
				this.Close();
				return;
			}
			
			//Remove the animator
			animator.Started = false;
			
			//Handle errors
			
			//String to print is empty or have the server response
			//plus some text that's same for all the errors.
			string errmsg = Utility.Tr("SendMessageForm_errorcnt", "Server: {0}\rvalreLio: {1}");
			//Trim Server Response
			string srvres = sr.Message.Trim();
			// Only DATA_ERROR and LOGIN_ERROR get a hint; other types show the trimmed server text
			// alone, which is empty when no txt node came back.
			switch(sr.Type)
			{
				case ServerResponse.ResponseType.DATA_ERROR:
					errmsg = string.Format(errmsg, srvres, Utility.Tr("SendMessageForm_err1", "Maybe recipients are malformed or there are errors in the message"));
					break;
				case ServerResponse.ResponseType.LOGIN_ERROR:
					errmsg = string.Format(errmsg, srvres, Utility.Tr("SendMessageForm_err2", "Maybe login failed"));
					break;
				default:
					errmsg = srvres;
					break;
			}
			MessageBox.Show(errmsg, this.header.Text, MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
			this.Close();
		}

		/// <summary>
		/// Show the requested Image Code.
		/// </summary>
		public void Logic_ImageCodeRequested(Bitmap code)
		{
			if (InvokeRequired)
			{
				Logic.ImageCodeRequestedHandler c = new Logic.ImageCodeRequestedHandler(Logic_ImageCodeRequested);			
				Invoke(c, new object[] { code });
				return;
			}
			
			animator.Started = false;
			this.lblStatus.Text = Utility.Tr("SendMessageForm_waitic", "Waiting Image Code ...");

			// Sizing the box to the bitmap makes StretchImage draw it at 1:1.
			this.icPicture.Size = code.Size; 
			// This is the copy made in SendProcedure, so it does not depend on the closed response
			// stream.
			this.icPicture.Image = code;
			this.pnlImage.Visible = true;
		}
		#endregion

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
				components.Dispose();
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.cancelMnu = new System.Windows.Forms.MenuItem();
			this.panel1 = new System.Windows.Forms.Panel();
			this.animator = new Animator();
			this.pnlImage = new System.Windows.Forms.Panel();
			this.btnContinue = new System.Windows.Forms.Button();
			this.txtCod = new System.Windows.Forms.TextBox();
			this.lblPic = new System.Windows.Forms.Label();
			this.icPicture = new System.Windows.Forms.PictureBox();
			this.lblStatus = new System.Windows.Forms.Label();
			this.pbar = new System.Windows.Forms.ProgressBar();
			this.header = new Header();
			this.panel1.SuspendLayout();
			this.pnlImage.SuspendLayout();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.cancelMnu);
			// 
			// cancelMnu
			// 
			this.cancelMnu.Text = "Cancel";
			this.cancelMnu.Click += new System.EventHandler(this.cancelMnu_Click);
			// 
			// panel1
			// 
			this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.panel1.Controls.Add(this.animator);
			this.panel1.Controls.Add(this.pnlImage);
			this.panel1.Controls.Add(this.lblStatus);
			this.panel1.Controls.Add(this.pbar);
			this.panel1.Controls.Add(this.header);
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(240, 268);
			// 
			// animator
			// 
			this.animator.Location = new System.Drawing.Point(212, 72);
			this.animator.Name = "animator";
			this.animator.Size = new System.Drawing.Size(16, 16);
			this.animator.TabIndex = 3;
			// 
			// pnlImage
			// 
			this.pnlImage.Controls.Add(this.btnContinue);
			this.pnlImage.Controls.Add(this.txtCod);
			this.pnlImage.Controls.Add(this.lblPic);
			this.pnlImage.Controls.Add(this.icPicture);
			this.pnlImage.Location = new System.Drawing.Point(12, 120);
			this.pnlImage.Name = "pnlImage";
			this.pnlImage.Size = new System.Drawing.Size(197, 58);
			this.pnlImage.Visible = false;
			// 
			// btnContinue
			// 
			this.btnContinue.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.btnContinue.Location = new System.Drawing.Point(102, 25);
			this.btnContinue.Name = "btnContinue";
			this.btnContinue.Size = new System.Drawing.Size(80, 20);
			this.btnContinue.TabIndex = 3;
			this.btnContinue.Text = "Continue";
			this.btnContinue.Click += new System.EventHandler(this.btnContinue_Click);
			// 
			// txtCod
			// 
			this.txtCod.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.txtCod.Location = new System.Drawing.Point(3, 25);
			this.txtCod.Name = "txtCod";
			this.txtCod.Size = new System.Drawing.Size(93, 19);
			this.txtCod.TabIndex = 2;
			// 
			// lblPic
			// 
			this.lblPic.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.lblPic.Location = new System.Drawing.Point(3, 3);
			this.lblPic.Name = "lblPic";
			this.lblPic.Size = new System.Drawing.Size(106, 19);
			this.lblPic.Text = "Image Code";
			// 
			// icPicture
			// 
			this.icPicture.Location = new System.Drawing.Point(115, 3);
			this.icPicture.Name = "icPicture";
			this.icPicture.Size = new System.Drawing.Size(50, 14);
			this.icPicture.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			// 
			// lblStatus
			// 
			this.lblStatus.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.lblStatus.Location = new System.Drawing.Point(13, 89);
			this.lblStatus.Name = "lblStatus";
			this.lblStatus.Size = new System.Drawing.Size(211, 17);
			this.lblStatus.Text = "Sending ...";
			// 
			// pbar
			// 
			this.pbar.Location = new System.Drawing.Point(12, 73);
			this.pbar.Name = "pbar";
			this.pbar.Size = new System.Drawing.Size(194, 13);
			// 
			// header
			// 
			this.header.Dock = System.Windows.Forms.DockStyle.Top;
			this.header.Location = new System.Drawing.Point(0, 0);
			this.header.Name = "header";
			this.header.Size = new System.Drawing.Size(240, 48);
			this.header.TabIndex = 0;
			// 
			// SendMessageForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.ControlBox = false;
			this.Controls.Add(this.panel1);
			this.Menu = this.mainMenu1;
			this.Name = "SendMessageForm";
			this.Text = "valreLio - Sending Message";
			this.Load += new System.EventHandler(this.SendMessage_Load);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.SendMessageForm_Closing);
			this.panel1.ResumeLayout(false);
			this.pnlImage.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion
		
		#region Logic Class
		/// <summary>
		/// Holds the state of one send across its runs: Service and Message come in from the form,
		/// ImageCode is set by Continue, and Cookies is kept from an image response. SendProcedure
		/// only raises events and never touches controls, so the form must subscribe before it
		/// starts a thread.
		/// </summary>
		private class Logic
		{
			//Service Instance
			internal Service Service;
			//Message Instance
			internal Message Message;
			//Cookies
			private string Cookies = null;

			#region HANDLERS
			/// <summary>
			/// The form also uses these delegate types to marshal its handlers back onto the UI
			/// thread.
			/// </summary>
			public delegate void StatusTextChangedHandler(string text);
			public delegate void ProgressBarToNextHandler();
			public delegate void ErrorCausedHandler(string text);
			public delegate void SendProcedureEndedHandler(ServerResponse sr);
			public delegate void ImageCodeRequestedHandler(Bitmap image);
			#endregion
			
			#region EVENTS
			public event StatusTextChangedHandler StatusTextChangedEvent;
			public event ProgressBarToNextHandler ProgressBarToNextEvent;
			public event ImageCodeRequestedHandler ImageCodeRequestedEvent;
			public event SendProcedureEndedHandler SendProcedureEndedEvent;
			public event ErrorCausedHandler ErrorCausedEvent;
			#endregion
			
			/// <summary>
			/// Formata la stringa del messaggio e i destinatari
			/// affinche' il server non debba poi convertirli.
			/// </summary>
			private static string FormatText(string text)
			{
				// '%' must be replaced first; otherwise the '%' produced by later replacements
				// would be encoded again, e.g. "+" to "%2B" to "%252B". Accented letters map to
				// single-byte codes, e.g. "è" to "%E8". Characters not listed pass through
				// unchanged.
				StringBuilder t = new StringBuilder(text);
				t.Replace("%", "%25");
				t.Replace("+", "%2B");
				t.Replace("&", "%26");
				t.Replace("$", "%24");
				t.Replace("\\", "%5C");
				t.Replace("/", "%2F");
				t.Replace("=", "%3D");
				t.Replace("'", "%27");
				t.Replace(";", "%3B");
				t.Replace("È", "%C8");
				t.Replace("É", "%C9");
				t.Replace("à", "%E0");
				t.Replace("á", "%E1");
				t.Replace("è", "%E8");
				t.Replace("é", "%E9");
				t.Replace("ì", "%EC");
				t.Replace("í", "%ED");
				t.Replace("ò", "%F2");
				t.Replace("ó", "%F3");
				t.Replace("ù", "%F9");
				t.Replace("#", "%23");
				t.Replace("£", "%A3");
				t.Replace("@", "%40");
				t.Replace(" ", "%20"); //Mod. 25/05/2006 : Fixed Space in Nick/Pass
				return t.ToString();
			}

			/// <summary>
			/// Invia il messaggio via HTTP(S).
			/// </summary>
			public void SendProcedure()
			{
				try
				{
					//Prepare the POST Data. 
					FireStatusTextChanged(Utility.Tr("ServiceLogic_sts1", "Request Creation ..."));
					// Everything appended after this prefix starts with "&".
					StringBuilder data = new StringBuilder(Constants.PARAM_SPV);
					// A null ImageCode marks the first run, which carries the whole message.
					if (ImageCode == null)
					{
						//Create the POST data
						if (Service.NeedsUsername)
							data.Append("&user=" + FormatText(Service.Config.Username.Value));
						if (Service.NeedsPassword)
							data.Append("&pass=" + FormatText(Service.Config.Password.Value));
						if (Service.NeedsNickname)
						{
							// When the nickname is empty, "&nick" is sent with no value.
							data.Append("&nick");
							if (Service.Config.Nickname.Value.Length != 0)
								data.Append("=" + FormatText(Service.Config.Nickname.Value));
						}
						//Format text and recipients
						data.Append("&text=" + FormatText(Message.Text));
						// Recipients are joined with ';' before encoding, so "a" and "b" become
						// "a;b" and then "a%3Bb".
						StringBuilder recips = null;
						foreach (MessageRecipient recip in Message.Recipients)
						{
							if (recips == null)
								recips = new StringBuilder(recip.Value);
							else
								recips.Append(";" + recip.Value);
						}
						data.Append("&rcpt=" + FormatText(recips.ToString()));
					}
					else
						//We have ImageCode! Add to Post Data
						data.Append("&ic=" + Logic.FormatText(ImageCode));

					//Language
					data.Append("&lang=" + FormatText(LanleTo.Core.Persistence.DBConfig.get("lang").Substring(0, 2)));
					
					// ASCIIEncoding turns any character outside ASCII into '?'. ContentLength
					// below uses this byte count.
					byte[] ByteArray = new ASCIIEncoding().GetBytes(data.ToString());
					// Each run advances the bar three times. The first run ends at 3 of 4; the
					// first image-code run goes on from 3 to 6 of 7, and each later one three more.
					FireProgressBarToNext();
			
					//Request Creation.
					FireStatusTextChanged(Utility.Tr("ServiceLogic_sts2", "Connection to server ..."));
					HttpWebRequest Request = (HttpWebRequest)WebRequest.Create(Service.Url);
					//Send Cookies if we have it
					if (ImageCode != null && Cookies != null)
						Request.Headers["Cookie"] = this.Cookies;
					FireProgressBarToNext();
					FireStatusTextChanged(Utility.Tr("ServiceLogic_sts3", "Sending request ..."));
					Request.Method = "POST";
					Request.ContentType = "application/x-www-form-urlencoded";
					Request.ContentLength = ByteArray.Length;
					Stream s = Request.GetRequestStream();
					s.Write(ByteArray, 0, ByteArray.Length);
					s.Close();
					
					//Send and Recv Response
					FireProgressBarToNext();
					FireStatusTextChanged(Utility.Tr("ServiceLogic_sts4", "Fetching Response ..."));
					// Failures here, such as a WebException, reach the general catch and are
					// reported as a connection problem.
					HttpWebResponse Response = (HttpWebResponse)Request.GetResponse();
					
					//If it is an image
					if (Response.ContentType.StartsWith("image"))
					{
						Stream stream = Response.GetResponseStream();
						// A Bitmap needs its stream as long as it lives: the copy does not.
						Bitmap image = new Bitmap(stream);
						Bitmap icon = new Bitmap(image);
						image.Dispose();
						stream.Close();
						// The session cookie the server sets is stored for the next run of this
						// same Logic instance, which sends it back.
						Cookies = Response.Headers["Set-Cookie"];
						Response.Close();
						FireImageCodeRequested(icon);
					}
					else
					{
						//Out as XML
						XmlReader reader = XmlReader.Create(Response.GetResponseStream());
						XmlDocument document = new XmlDocument();
						XmlNode res = document.ReadNode(reader);
						// Reads top-level nodes one at a time until it reaches the element named
						// "res".
						while (res != null && res.Name != "res")
							res = document.ReadNode(reader);
						//Parse response
						LanleTo.Core.ServerResponse.ResponseType Num = ServerResponse.ResponseType.OTHER_ERROR;
						string Text = "";
						int Remains = -1;					
						foreach(XmlNode node in res.ChildNodes)
						{
							if (node.Name == "num")
								Num = (ServerResponse.ResponseType)Convert.ToInt32(node.InnerText);
							else if (node.Name == "txt")
								Text = node.InnerText;
							else if (node.Name == "srm" || node.Name == "srmm")
							{
								try
								{
									// A value that does not parse leaves Remains unchanged. When
									// both srm and srmm are present, the later one wins.
									Remains = Convert.ToInt32(node.InnerText);
								}
								catch {}
							}
						}
						//Close XmlReader
						reader.Close();
						//Close WebResponse
						Response.Close();
						// OTHER_ERROR with no text is treated as a malformed response, not as a
						// server error.
						if (Num == ServerResponse.ResponseType.OTHER_ERROR && Text.Length == 0)
							FireErrorCaused(Utility.Tr("ServiceLogic_badsrvres", "The Service response is incorrect"));
						else
							FireSendProcedureEnded(new ServerResponse(Num, Text, Remains));
					}
				}
				catch(System.Xml.XmlException)
				{
					// Raised when the body is not well-formed XML.
					FireErrorCaused(Utility.Tr("ServiceLogic_badsrvres", "The Service response is incorrect"));
				}
				catch(Exception)
				{
					FireErrorCaused(Utility.Tr("ServiceLogic_loadex1","Cannot connect to the service. Maybe the internet connection is absent"));
				}
			}
			
			#region FIRE EVENTS
			private void FireStatusTextChanged(string text)
			{
				// Copying to a local keeps a concurrent unsubscribe from nulling the event between
				// the check and the call.
				StatusTextChangedHandler ev = StatusTextChangedEvent;
				if (ev != null)
					ev(text);
			}
			private void FireProgressBarToNext()
			{
				ProgressBarToNextHandler ev = ProgressBarToNextEvent;
				if (ev != null)
					ev();
			}
			private void FireErrorCaused(string text)
			{
				ErrorCausedHandler ev = ErrorCausedEvent;
				if (ev != null)
					ev(text);
			}
			private void FireSendProcedureEnded(ServerResponse sr)
			{				
				SendProcedureEndedHandler ev = SendProcedureEndedEvent;
				if (ev != null)
					ev(sr);
			}
			private void FireImageCodeRequested(Bitmap icon)
			{
				ImageCodeRequestedHandler ev = ImageCodeRequestedEvent;
				if (ev != null)
					ev(icon);
			}
			#endregion
			
			//Codice bitmap
			internal string ImageCode = null;
		}
		#endregion
	}
}
