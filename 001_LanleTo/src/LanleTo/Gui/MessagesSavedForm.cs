/*
 * Lists the stored messages in a three-column list view and lets the user reopen or delete one.
 * The constructor hooks the nested Logic object's events, then fills the list from
 * Service.Messages and registers menus and columns for translation. Opening a message passes it to
 * NewMessageForm and then closes this form with that dialog's result. Deleting disables the list
 * and menus and runs Logic.DeleteProcedure on a new thread. Its events are brought back to the UI
 * thread with Invoke, where the form either drops the message and rebuilds the list, or shows the
 * error and re-enables the controls.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Threading;

using LanleTo.Core.Data;
using LanleTo.Core.Persistence;
using LanleTo.Core.Localization;
using Message = LanleTo.Core.Data.Message;

namespace LanleTo.Gui
{
	/// <summary>
	/// Saved messages window
	/// </summary>
	public class MessagesSavedForm : LocalizedForm
	{
		/// <summary>
		/// Supplies the messages shown here; it is also passed to NewMessageForm, and its list is
		/// edited after a successful delete.
		/// </summary>
		private Service Service;
		/// <summary>
		/// One instance serves every delete, so its Message field is overwritten each time a delete
		/// starts.
		/// </summary>
		private MessagesSavedForm.Logic logic;

		private System.Windows.Forms.MainMenu mnuMain;
		private System.Windows.Forms.MenuItem mnuOpen;
		private System.Windows.Forms.MenuItem mnuDel;

		private System.Windows.Forms.Panel screen;
		private LanleTo.Gui.CustomInputPanel customInputPanel;
		private System.Windows.Forms.ListView lstMessages;
		private Header header;
		private System.Windows.Forms.ColumnHeader clDate;
		private System.Windows.Forms.ColumnHeader clText;
		private System.Windows.Forms.ColumnHeader clRcpt;
		private System.Windows.Forms.ContextMenu ctxMenu;
		private System.Windows.Forms.MenuItem mnuCtxOpen;
		private System.Windows.Forms.MenuItem mnuCtxDel;
		private StatusBar stsBar;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Initializes the form
		/// </summary>
		/// <param name="Service">Service object</param>
		public MessagesSavedForm(Service Service)
		{
			// The events are hooked before the controls exist, which works because they can only
			// fire after a delete is started from a menu.
			logic = new MessagesSavedForm.Logic();
			logic.DeleteOperationEndedEvent += new LanleTo.Gui.MessagesSavedForm.Logic.DeleteOperationEndedHandler(Logic_DeleteOperationEnded);
			logic.ErrorCausedEvent += new LanleTo.Gui.MessagesSavedForm.Logic.ErrorCausedHandler(Logic_ErrorCaused);
			logic.StatusTextChangedEvent += new LanleTo.Gui.MessagesSavedForm.Logic.StatusTextChangedHandler(Logic_StatusTextChanged);
			this.Service = Service;

			InitializeComponent();

			// Fills lstMessages, so it has to run after InitializeComponent.
			LoadMessages();

			AddMenusToDictionary();
			AddColumnsToDictionary();

			UpdateResources();
		}

		/// <summary>
		/// Adds columns to translation dictionary
		/// </summary>
		protected override void AddColumnsToDictionary()
		{
			AddColumnToDictionary(clDate, "clDate");
			AddColumnToDictionary(clText, "clText");
			AddColumnToDictionary(clRcpt, "clRcpt");
		}

		/// <summary>
		/// Adds menu items to translation dictionary
		/// </summary>
		protected override void AddMenusToDictionary()
		{
			AddMenuToDictionary(mnuDel, "mnuDel");
			AddMenuToDictionary(mnuOpen, "mnuOpen");
			
			// The context items reuse the main menu keys, so both menus show the same translated
			// text.
			AddMenuToDictionary(mnuCtxOpen, "mnuOpen");
			AddMenuToDictionary(mnuCtxDel, "mnuDel");
		}

		private void LoadMessages()
		{
			List<Message> Msgs = Service.Messages;
			ListViewItem item;
			StringBuilder Rcpts;

			lstMessages.Items.Clear();

			foreach(Message Msg in Msgs)
			{
				item = new ListViewItem(Msg.Now.ToString()); 

				item.SubItems.Add(Msg.Text);

				// The builder is reset for each message and created on the first recipient, so no
				// comma leads. For recipients A <1> and B <2> the cell reads "A <1>, B <2>"; with
				// none it is empty.
				Rcpts = null;
				foreach(MessageRecipient Rcpt in Msg.Recipients)
				{
					if(Rcpts == null)
						Rcpts = new StringBuilder(Rcpt.Label + " <" + Rcpt.Value + ">");
					else
						Rcpts.Append(", " + Rcpt.Label + " <" + Rcpt.Value + ">");
				}

				item.SubItems.Add(Rcpts == null ? string.Empty : Rcpts.ToString());
		
				// Open and Delete read the message back from the selected item's Tag.
				item.Tag = Msg; // store message itself into ListViewItem.Tag property

				lstMessages.Items.Add(item);
			}

			lstMessages.Refresh();
		}

		private void MessagesSavedForm_Load(object sender, EventArgs e)
		{
			// The screen panel is handed to the input panel only on devices that support it.
			if (customInputPanel.SipSupported)
			{
				customInputPanel.Screen = this.screen;
				customInputPanel.Refresh();
			}
		} 

		private void lstMessages_ItemActivate(object sender, System.EventArgs e)
		{
			// Open is enabled only while an item is selected, so index 0 exists; with several
			// items selected, the first is used. This form then closes with the message form's
			// result.
			this.DialogResult = (new NewMessageForm(Service,(Message)(lstMessages.Items[lstMessages.SelectedIndices[0]]).Tag)).ShowDialog();
			
			Close();
		}

		private void mnuCtxOpen_Click(object sender, System.EventArgs e)
		{
			this.lstMessages_ItemActivate(sender, e);
		}

		private void mnuCtxDel_Click(object sender, System.EventArgs e)
		{
			// Keeps a second delete from starting while the worker runs; the ended and error
			// handlers re-enable these controls.
			lstMessages.Enabled = mnuOpen.Enabled = mnuDel.Enabled = false;

			// Set before the thread starts so the worker reads this message.
			logic.Message = (Message)(lstMessages.Items[lstMessages.SelectedIndices[0]]).Tag;

			(new Thread(new ThreadStart(logic.DeleteProcedure))).Start();
		}

		private void mnuOpen_Click(object sender, System.EventArgs e)
		{
			this.lstMessages_ItemActivate(sender, e);
		}

		private void mnuDel_Click(object sender, System.EventArgs e)
		{
			this.mnuCtxDel_Click(sender, e);
		}

		private void Logic_StatusTextChanged(string text)
		{
			// Invoke calls this same handler again on the UI thread, where the else branch runs.
			if(this.InvokeRequired)
			{
				MessagesSavedForm.Logic.StatusTextChangedHandler D =
					new MessagesSavedForm.Logic.StatusTextChangedHandler(this.Logic_StatusTextChanged);

				this.Invoke(D, new object[]{text});
			}
			else
			{
				// Only the first status text shows the bar and starts progress; later texts just
				// replace the text.
				if(!stsBar.Visible)
					stsBar.ProgressStarted = stsBar.Visible = true;

				stsBar.Text = text;
			}
		}

		private void Logic_DeleteOperationEnded()
		{
			if(this.InvokeRequired)
			{
				MessagesSavedForm.Logic.DeleteOperationEndedHandler D =
					new MessagesSavedForm.Logic.DeleteOperationEndedHandler(this.Logic_DeleteOperationEnded);

				this.Invoke(D, new object[]{});
			}
			else
			{
				stsBar.Visible = stsBar.ProgressStarted = false;
				lstMessages.Enabled = mnuOpen.Enabled = mnuDel.Enabled = true;

				// Runs only after the database delete succeeded, so the in-memory list matches
				// storage before the list is rebuilt.
				Service.Messages.Remove(logic.Message);

				LoadMessages();
				// The rebuilt list has no selection, so Open and Delete follow it again.
				lstMessages_SelectedIndexChanged(null, null);
			}
		}

		private void Logic_ErrorCaused(string text)
		{
			if(this.InvokeRequired)
			{
				MessagesSavedForm.Logic.ErrorCausedHandler D =
					new MessagesSavedForm.Logic.ErrorCausedHandler(this.Logic_ErrorCaused);

				this.Invoke(D, new object[]{text});
			}
			else
			{
				stsBar.Visible = stsBar.ProgressStarted = false;
				lstMessages.Enabled = mnuOpen.Enabled = mnuDel.Enabled = true;

				// The header text is used as the message box caption.
				MessageBox.Show(text, this.header.Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
			}
		}

		private void lstMessages_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			bool value = lstMessages.SelectedIndices.Count > 0;

			this.mnuOpen.Enabled = this.mnuDel.Enabled = value;
			// With nothing selected, the context menu is detached so it cannot act on a missing
			// item.
			this.lstMessages.ContextMenu = value ? this.ctxMenu : null;
		}

		/// <summary>
		/// Runs on the worker thread and never touches controls; it reports only through its three
		/// events.
		/// </summary>
		private class Logic
		{
			public delegate void StatusTextChangedHandler(string text);
			public event StatusTextChangedHandler StatusTextChangedEvent;

			public delegate void DeleteOperationEndedHandler();
			public event DeleteOperationEndedHandler DeleteOperationEndedEvent;

			public delegate void ErrorCausedHandler(string text);
			public event ErrorCausedHandler ErrorCausedEvent;

			public Message Message;

			/// <summary>
			/// Reports status first, then deletes. Success raises DeleteOperationEnded and a
			/// DBException raises ErrorCaused, so exactly one of them ends a run that throws
			/// nothing else.
			/// </summary>
			public void DeleteProcedure()
			{
				this.FireStatusTextChanged(Utility.Tr("MessagesSavedForm_stsdel", "Deleting message ..."));

				try
				{
					DBMessage.DeleteMessage((Int32)Message.ID);
					
					this.FireDeleteOperationEnded();
				}
				catch(DBException err)
				{
					this.FireErrorCaused(string.Format(Utility.Tr("MessagesSaveForm_dbex", "Cannot delete message: {0}"), err.Message));
				}
			}

			/// <summary>
			/// The event is null when nothing is subscribed, so it is checked before being raised.
			/// </summary>
			private void FireStatusTextChanged(string text)
			{
				if(StatusTextChangedEvent != null)
					StatusTextChangedEvent(text);
			}

			private void FireDeleteOperationEnded()
			{
				if(DeleteOperationEndedEvent != null)
					DeleteOperationEndedEvent();
			}

			private void FireErrorCaused(string text)
			{
				if(ErrorCausedEvent != null)
					ErrorCausedEvent(text);
			}
		}

		#region Windows Form Designer generated code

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

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.mnuMain = new System.Windows.Forms.MainMenu();
			this.mnuOpen = new System.Windows.Forms.MenuItem();
			this.mnuDel = new System.Windows.Forms.MenuItem();
			this.screen = new System.Windows.Forms.Panel();
			this.lstMessages = new System.Windows.Forms.ListView();
			this.clDate = new System.Windows.Forms.ColumnHeader();
			this.clText = new System.Windows.Forms.ColumnHeader();
			this.clRcpt = new System.Windows.Forms.ColumnHeader();
			this.header = new LanleTo.Gui.Header();
			this.stsBar = new LanleTo.Gui.StatusBar();
			this.ctxMenu = new System.Windows.Forms.ContextMenu();
			this.mnuCtxOpen = new System.Windows.Forms.MenuItem();
			this.mnuCtxDel = new System.Windows.Forms.MenuItem();
			this.customInputPanel = new LanleTo.Gui.CustomInputPanel(this.components);
			this.screen.SuspendLayout();
			this.SuspendLayout();
			// 
			// mnuMain
			// 
			this.mnuMain.MenuItems.Add(this.mnuOpen);
			this.mnuMain.MenuItems.Add(this.mnuDel);
			// 
			// mnuOpen
			// 
			this.mnuOpen.Enabled = false;
			this.mnuOpen.Text = "Open";
			this.mnuOpen.Click += new System.EventHandler(this.mnuOpen_Click);
			// 
			// mnuDel
			// 
			this.mnuDel.Enabled = false;
			this.mnuDel.Text = "Delete";
			this.mnuDel.Click += new System.EventHandler(this.mnuDel_Click);
			// 
			// screen
			// 
			this.screen.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.screen.Controls.Add(this.lstMessages);
			this.screen.Controls.Add(this.header);
			this.screen.Controls.Add(this.stsBar);
			this.screen.Location = new System.Drawing.Point(0, 0);
			this.screen.Name = "screen";
			this.screen.Size = new System.Drawing.Size(240, 268);
			// 
			// lstMessages
			// 
			this.lstMessages.Columns.Add(this.clDate);
			this.lstMessages.Columns.Add(this.clText);
			this.lstMessages.Columns.Add(this.clRcpt);
			this.lstMessages.Dock = System.Windows.Forms.DockStyle.Top;
			this.lstMessages.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.lstMessages.FullRowSelect = true;
			this.lstMessages.Location = new System.Drawing.Point(0, 48);
			this.lstMessages.Name = "lstMessages";
			this.lstMessages.Size = new System.Drawing.Size(240, 201);
			this.lstMessages.TabIndex = 1;
			this.lstMessages.View = System.Windows.Forms.View.Details;
			this.lstMessages.ItemActivate += new System.EventHandler(this.lstMessages_ItemActivate);
			this.lstMessages.SelectedIndexChanged += new System.EventHandler(this.lstMessages_SelectedIndexChanged);
			// 
			// clDate
			// 
			this.clDate.Text = "Date";
			this.clDate.Width = 109;
			// 
			// clText
			// 
			this.clText.Text = "Text";
			this.clText.Width = 175;
			// 
			// clRcpt
			// 
			this.clRcpt.Text = "Recipients";
			this.clRcpt.Width = 200;
			// 
			// header
			// 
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
			// ctxMenu
			// 
			this.ctxMenu.MenuItems.Add(this.mnuCtxOpen);
			this.ctxMenu.MenuItems.Add(this.mnuCtxDel);
			// 
			// mnuCtxOpen
			// 
			this.mnuCtxOpen.Text = "Open";
			this.mnuCtxOpen.Click += new System.EventHandler(this.mnuCtxOpen_Click);
			// 
			// mnuCtxDel
			// 
			this.mnuCtxDel.Text = "Delete";
			this.mnuCtxDel.Click += new System.EventHandler(this.mnuCtxDel_Click);
			// 
			// MessagesSavedForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.screen);
			this.Menu = this.mnuMain;
			this.Name = "MessagesSavedForm";
			this.Text = "valreLio - Saved Messages";
			this.Load += new System.EventHandler(this.MessagesSavedForm_Load);
			this.screen.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
