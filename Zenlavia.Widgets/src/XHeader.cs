/*
 * Draws a header strip with a vertical gradient background, an expand/collapse arrow in a square
 * at its left edge and a caption to the right. OnResize computes the arrow and text rectangles
 * that OnPaint, the click test and the drawing helpers all read, so those rectangles stay empty
 * until the first resize. Mouse enter and leave set the hot flag that picks the styled arrow's hot
 * look. A click inside the arrow square flips the collapsed state, raises StateChanged and
 * repaints.
 */
using System;
using System.Windows.Forms;
using VisualStyles = System.Windows.Forms.VisualStyles;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;

namespace Zenlavia.Widgets
{
	public class XHeader : System.Windows.Forms.UserControl
	{
		LinearGradientBrush backBrush;
		bool isHot;
		private string title = "";
		/// <summary>
		/// Starts collapsed, so the arrow first shows its expand glyph.
		/// </summary>
		private bool isCollapsed = true;
		/// <summary>
		/// Cached by OnResize rather than recomputed on every paint.
		/// </summary>
		Rectangle textBounds;
		Rectangle arrowBounds;
		public event EventHandler StateChanged;

		public XHeader() : base()
		{
			InitializeComponent();
			this.DoubleBuffered = true;
			Font = new Font("Arial", 12, FontStyle.Bold);
			ForeColor = SystemColors.ControlText;
		}

		/// <summary>
		/// A square as tall as the control, inset by 2. With the default 335x25 size this gives
		/// (2,2,21,21), whose Right is 23.
		/// </summary>
		Rectangle GetArrowBounds()
		{
			Rectangle r = ClientRectangle;
			r.Width = r.Height;
			r.Inflate(-2, -2);
			return r;
		}

		protected override void OnMouseEnter(EventArgs e)
		{
			isHot = true;
			Invalidate();

			base.OnMouseEnter (e);
		}

		protected override void OnResize(EventArgs e)
		{
			if(backBrush != null)
				backBrush.Dispose();

			backBrush = new LinearGradientBrush(new Rectangle(0, 0, 1, 4),
				SystemColors.Control, SystemColors.ControlDark, LinearGradientMode.Vertical);

			arrowBounds = GetArrowBounds();

			// The caption takes the width right of the arrow, inset by 5. With the default size:
			// width 335-23=312, shifted to x=23, then inflated to (28,5,302,15).
			textBounds = ClientRectangle;
			textBounds.Width -= arrowBounds.Right;
			textBounds.Offset(arrowBounds.Right, 0);
			textBounds.Inflate(-5, -5);

			Invalidate();

			base.OnResize (e);
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			isHot = false;
			Invalidate();

			base.OnMouseLeave (e);
		}

		protected override void OnMouseClick(MouseEventArgs e)
		{
			// Clicks on the caption area are passed to the base handler without toggling.
			if(arrowBounds.Contains(e.Location))
			{
				isCollapsed = !isCollapsed;
				// Raised only by a user click; setting Collapsed in code does not raise it.
				if(StateChanged != null)
					StateChanged(this, EventArgs.Empty);
				Invalidate();
			}

			base.OnMouseClick (e);
		}

		protected override void OnMouseHover(EventArgs e)
		{
			Invalidate();
			
			base.OnMouseHover (e);
		}

		void DrawRegularArrow(Graphics g, Rectangle bounds, bool isCollapsed, bool isHot)
		{
			// Shrinks the glyph well inside the arrow square, so the default 21x21 square becomes
			// 5x5 at (10,10).
			bounds.Inflate(-8, -8);

			ControlPaint.DrawScrollButton(g, bounds,
				isCollapsed ? ScrollButton.Down : ScrollButton.Left,
				ButtonState.Flat);
		}

		void DrawStyleArrow(Graphics g, Rectangle bounds, bool isCollapsed, bool isHot)
		{
			if(Application.RenderWithVisualStyles)
			{
				VisualStyles.VisualStyleElement e = null;
				// An expanded header shows the collapse glyph and a collapsed one shows the expand
				// glyph.
				if(!isCollapsed)
				{
					if(isHot)
					{
						e = VisualStyles.VisualStyleElement.ExplorerBar.NormalGroupCollapse.Hot;
					}
					else
					{
						e = VisualStyles.VisualStyleElement.ExplorerBar.NormalGroupCollapse.Normal;
					}
				}
				else
				{
					if(isHot)
					{
						e = VisualStyles.VisualStyleElement.ExplorerBar.NormalGroupExpand.Hot;
					}
					else
					{
						e = VisualStyles.VisualStyleElement.ExplorerBar.NormalGroupExpand.Normal;
					}
				}

				VisualStyles.VisualStyleRenderer r = new VisualStyles.VisualStyleRenderer(e);

				r.DrawBackground(g, bounds);
			}
		}

		void DrawCaption(Graphics g, string text, Rectangle bounds)
		{
			StringFormat f = new StringFormat();
			using(f)
			{
				f.Alignment = StringAlignment.Near;
				f.LineAlignment = StringAlignment.Center;

				using(SolidBrush brush = new SolidBrush(ForeColor))
					g.DrawString(text, Font, brush, bounds, f);
			}
		}
		
		[Browsable(true)]
		public string Title
		{
			get { return title; }
			set
			{
				title = value;
				Invalidate();
			}
		}


		/// <summary>
		/// Repaints but does not raise StateChanged.
		/// </summary>
		public bool Collapsed
		{
			get { return isCollapsed; }
			set
			{
				isCollapsed = value;
				Invalidate();
			}
		}
		

		protected override void OnPaint (PaintEventArgs e)
		{
			base.OnPaint (e);

			using(LinearGradientBrush brush = new LinearGradientBrush(new Rectangle(0, 0, 1, Height),
					   SystemColors.ControlLight, SystemColors.ControlDark, LinearGradientMode.Vertical))
			{
				// The blend peaks at 10% of the height at 95% toward ControlDark, so a light band
				// near the top fades down to a darker bottom.
				brush.SetBlendTriangularShape(0.1f, 0.95f);
				e.Graphics.FillRectangle(brush, ClientRectangle);
			}

			// The styled helper repeats this check, so with visual styles off it would draw
			// nothing.
			if(Application.RenderWithVisualStyles)
			{
				DrawStyleArrow(e.Graphics, arrowBounds, isCollapsed, isHot);
			}
			else
			{
				DrawRegularArrow(e.Graphics, arrowBounds, isCollapsed, isHot);
			}

			DrawCaption(e.Graphics, title, textBounds);
		}

		#region Component Designer generated code
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
				// The brush is recreated and disposed on each resize; this releases the last one.
				if(backBrush != null)
					backBrush.Dispose();
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.SuspendLayout();
			// 
			// XHeader
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Name = "XHeader";
			this.Size = new System.Drawing.Size(335, 25);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
