using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace LanleTo.Gui
{
	/// <summary>
	/// Cycles the image list on a timer: 8 frames at 80 ms give one full cycle about every 640 ms.
	/// </summary>
	public class Animator : System.Windows.Forms.UserControl
	{
		private Graphics graphics;
		private System.Windows.Forms.Timer timer;

		private int index=0;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.ImageList imageList;

		public Animator()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// One drawing surface is created here and reused by every tick and by stopping.
			graphics = CreateGraphics();
		}

		public bool Started
		{
			get { return timer.Enabled; }
			set 
			{ 
				// Stopping rewinds to the first frame and clears the control to its background
				// colour.
				if(!value)
				{
					index=0;
					graphics.Clear(BackColor);
				}
				timer.Enabled=value;
			}
		}

		/// <summary>
		/// The constructor makes the handle before the control has a parent, and Mono leaves such
		/// a window outside its parent: it is made again inside it, and drawing moves to it.
		/// </summary>
		protected override void OnCreateControl()
		{
			base.OnCreateControl();
			if(!RecreatingHandle)
			{
				RecreateHandle();
				graphics = CreateGraphics();
			}
		}

		private void DrawFrame(int iFrame) 
		{
			try
			{
				Image image = imageList.Images[iFrame];
				Rectangle rect = 
					new Rectangle(0,0,image.Width, image.Height);
				graphics.DrawImage(image,0,0,rect,System.Drawing.GraphicsUnit.Pixel);
			}
			catch(ObjectDisposedException)
			{
				// Ticks that arrive after disposal land here; disposing the timer stops them.
				timer.Dispose();
			}
		}

		private void timer_Tick(object sender, System.EventArgs e)
		{
			// Wrap before drawing, so the drawn index stays within 0..Count-1.
			if(index == imageList.Images.Count)
				index=0;
			DrawFrame(index++);
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// The timer goes first, so no tick draws on the released surface.
				timer.Dispose();
				graphics.Dispose();
				if(components != null)
				{
					components.Dispose();
				}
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Animator));
			this.timer = new System.Windows.Forms.Timer();
			this.imageList = new System.Windows.Forms.ImageList();
			this.SuspendLayout();
			// 
			// timer
			// 
			this.timer.Interval = 80;
			this.timer.Tick += new System.EventHandler(this.timer_Tick);
			// 
			// imageList
			// 
			this.imageList.Images.Clear();
			this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource"))));
			this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource1"))));
			this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource2"))));
			this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource3"))));
			this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource4"))));
			this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource5"))));
			this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource6"))));
			this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource7"))));
			// 
			// Animator
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.Name = "Animator";
			this.Size = new System.Drawing.Size(25, 23);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
