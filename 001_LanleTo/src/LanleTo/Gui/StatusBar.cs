/*
 * A status strip made of a text label filling the space and an Animator docked to its right. Text
 * and ProgressStarted pass straight through to the label text and the animator's Started flag.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace LanleTo.Gui
{
	public class StatusBar : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.Label label;
		private LanleTo.Gui.Animator animator;
		private System.ComponentModel.IContainer components = null;
		
		public StatusBar()
		{
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.label = new System.Windows.Forms.Label();
			this.animator = new LanleTo.Gui.Animator();
			this.SuspendLayout();
			// 
			// label
			// 
			this.label.Dock = System.Windows.Forms.DockStyle.Fill;
			this.label.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.label.Location = new System.Drawing.Point(0, 0);
			this.label.Name = "label";
			this.label.Size = new System.Drawing.Size(180, 19);
			// 
			// animator
			// 
			this.animator.Dock = System.Windows.Forms.DockStyle.Right;
			this.animator.Location = new System.Drawing.Point(180, 0);
			this.animator.Name = "animator";
			this.animator.Size = new System.Drawing.Size(19, 19);
			this.animator.Started = false;
			this.animator.TabIndex = 1;
			// 
			// StatusBar
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.Controls.Add(this.label);
			this.Controls.Add(this.animator);
			this.Name = "StatusBar";
			this.Size = new System.Drawing.Size(199, 19);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Declared without override or new, so this hides Control.Text. Only calls made through a
		/// StatusBar reference reach the label.
		/// </summary>
		public string Text
		{
			get
			{
				return label.Text;
			}
			set
			{
				label.Text = value;
			}
		}
		
		public bool ProgressStarted
		{
			get
			{
				return this.animator.Started;
			}
			set
			{
				this.animator.Started = value;
			}
		}
	}
}
