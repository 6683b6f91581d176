/*
 * Draws one thick line across the control, horizontal or vertical, with a chosen cap at each end.
 * A cached pen is shared between the setters and painting. Its width is half the inner thickness.
 * It is rebuilt whenever orientation, caps, colours or size change, and the control is then
 * invalidated so that OnPaint redraws with the new pen.
 */
namespace Zenlavia
{
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;
	using System.Drawing.Drawing2D;

	public partial class ArrowControl : UserControl
	{
		private LineCap startCap  = LineCap.ArrowAnchor;
		private LineCap endCap    = LineCap.ArrowAnchor;
		private Orientation orientation;
		/// <summary>
		/// Owned by this control and disposed in RecreatePen before each replacement.
		/// </summary>
		private Pen usedPen;

		public ArrowControl()
		{
			InitializeComponent();
			orientation = Orientation.Horizontal;
			RecreatePen();
		}

		[DefaultValue(typeof(Orientation), "Horizontal")]
		public Orientation Orientation
		{
			get { return orientation; }
			set
			{
				if (value != orientation)
				{
					orientation = value;
					RecreatePen();
					this.Invalidate();
				}
			}
		}

		public LineCap StartCap
		{
			get { return startCap; }
			set
			{
				if (startCap != value)
				{
					startCap = value;
					RecreatePen();
					this.Invalidate();
				}
			}
		}

		public LineCap EndCap
		{
			get { return endCap; }
			set
			{
				if (endCap != value)
				{
					endCap = value;
					RecreatePen();
					this.Invalidate();
				}
			}
		}

		/// <summary>
		/// Width uses integer division on the client area shrunk by one pixel per side: a 308x24
		/// control gives 22/2 = 11 for a horizontal line.
		/// </summary>
		private void RecreatePen()
		{
			Rectangle bounds = this.ClientRectangle;
			bounds.Inflate(-1, -1);
			if (usedPen != null)
			{
				usedPen.Dispose();
			}
			if (orientation == Orientation.Horizontal)
			{
				usedPen = new Pen(this.ForeColor, bounds.Height / 2);
			}
			else
			{
				usedPen = new Pen(this.ForeColor, bounds.Width / 2);
			}
			usedPen.DashStyle = DashStyle.Solid;
			usedPen.EndCap    = endCap;
			usedPen.StartCap  = startCap;
		}

		private void DoPaintArrow(Graphics g, Rectangle bounds)
		{
			// Adjust the bounds a bit
			bounds.Inflate(-1, -1);

			switch (orientation)
			{
				case Orientation.Horizontal:
					// These caps reach past the line's end point, so the line is shortened by half
					// the inner height and its start is moved inward. With a 306x22 inner area at
					// x=1 and a Round start cap, the width becomes 295 and the left edge 12.
					if (startCap == LineCap.Round ||
						startCap == LineCap.RoundAnchor ||
						startCap == LineCap.Triangle ||
						startCap == LineCap.DiamondAnchor ||
						startCap == LineCap.SquareAnchor)
					{
						bounds.Width -= bounds.Height/2;
						bounds.Offset(bounds.Height/2, 0);
					}

					if (endCap == LineCap.Round ||
						endCap == LineCap.RoundAnchor ||
						endCap == LineCap.Triangle ||
						endCap == LineCap.DiamondAnchor ||
						endCap == LineCap.SquareAnchor)
					{
						bounds.Width -= bounds.Height/2;
					}

					g.DrawLine(usedPen, new Point(bounds.Left, bounds.Top + bounds.Size.Height/2),
						new Point(bounds.Right, bounds.Top + bounds.Size.Height/2));
					break;

				// The vertical line runs from bottom to top, so the end cap sits at the top and
				// moves the top down, while the start cap trims the bottom.
				case Orientation.Vertical:
					if (endCap == LineCap.Round ||
						endCap == LineCap.RoundAnchor ||
						endCap == LineCap.Triangle ||
						endCap == LineCap.DiamondAnchor ||
						endCap == LineCap.SquareAnchor)
					{
						bounds.Height -= bounds.Width/2;
						bounds.Offset(0, bounds.Width/2);
					}

					if (startCap == LineCap.Round ||
						startCap == LineCap.RoundAnchor ||
						startCap == LineCap.Triangle ||
						startCap == LineCap.DiamondAnchor ||
						startCap == LineCap.SquareAnchor)
					{
						bounds.Height -= bounds.Width/2;
					}
					g.DrawLine(usedPen, new Point(bounds.Left + bounds.Size.Width/2, bounds.Bottom),
						new Point(bounds.Left + bounds.Size.Width/2, bounds.Top));
					break;

				// Returns without drawing for any value other than the two orientations.
				default:
					return;
			} // end of switch
		}

		protected override void OnForeColorChanged(EventArgs e)
		{
			RecreatePen();
			this.Invalidate();
			base.OnForeColorChanged(e);
		}

		protected override void OnBackColorChanged(EventArgs e)
		{
			RecreatePen();
			this.Invalidate();
			base.OnBackColorChanged(e);
		}

		/// <summary>
		/// The pen width depends on the client size, so resizing rebuilds it before the repaint.
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			RecreatePen();
			this.Invalidate();
			base.OnResize(e);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
			DoPaintArrow(e.Graphics, this.ClientRectangle);
		}
	} // class ArrowControl
} // ns: Zenlavia
