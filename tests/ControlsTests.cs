/*
 * Renders each control into a bitmap with DrawToBitmap and checks its appearance by reading
 * pixels. A typical check paints a baseline, changes one property or simulates one mouse event,
 * paints again, and uses Changed to find where the two paintings differ. Has and Sum then check
 * the colour or brightness inside those areas. HoverButton and ClickHeader expose protected mouse
 * handlers so hover and clicks can be simulated without real input.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Xunit;
using GButton = GradientButton.GradientButton;
using GArrow = GradientButton.ArrowControl;
using D = GradientButton.ArrowDirection;

namespace Tests
{
	// The controls paint through DrawToBitmap; the runner runs under xvfb-run.
	public class ControlsTests
	{
		class HoverButton : GButton
		{
			/// <summary>
			/// Calls the protected handlers directly, so hover state changes with no window or
			/// mouse present.
			/// </summary>
			public void Enter() { OnMouseEnter(EventArgs.Empty); }
			public void Leave() { OnMouseLeave(EventArgs.Empty); }
		}

		class ClickHeader : Zenlavia.Widgets.XHeader
		{
			/// <summary>
			/// A single left click with zero wheel delta at control-relative coordinates.
			/// </summary>
			public void Click(int x, int y) { OnMouseClick(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0)); }
		}

		static Bitmap Paint(Control c)
		{
			// The bitmap matches the control's current size, so callers paint only while both
			// dimensions are positive.
			Bitmap b = new Bitmap(c.Width, c.Height);
			c.DrawToBitmap(b, new Rectangle(Point.Empty, c.Size));
			return b;
		}

		// The bounds of all pixels that differ between two paintings.
		static Rectangle Changed(Bitmap a, Bitmap b)
		{
			// Starting from Empty makes identical paintings return an empty rectangle. The first
			// differing pixel seeds a 1x1 rectangle and each later one is unioned in. For example,
			// pixels at (2,3) and (5,1) give X 2, Y 1, width 4, height 3. Only a's size is
			// scanned, so both bitmaps must be the same size.
			Rectangle r = Rectangle.Empty;
			for (int y = 0; y < a.Height; y++)
				for (int x = 0; x < a.Width; x++)
					if (a.GetPixel(x, y) != b.GetPixel(x, y))
						r = r.IsEmpty ? new Rectangle(x, y, 1, 1) : Rectangle.Union(r, new Rectangle(x, y, 1, 1));
			return r;
		}

		static bool Near(Color a, Color b, int tolerance)
		{
			// Compares each channel within the tolerance and ignores alpha, because antialiased
			// text and gradients seldom hit a system colour exactly.
			return Math.Abs(a.R - b.R) <= tolerance && Math.Abs(a.G - b.G) <= tolerance && Math.Abs(a.B - b.B) <= tolerance;
		}

		static bool Has(Bitmap b, Rectangle r, Color c)
		{
			// The rectangle is half-open: Right and Bottom are excluded. The scan stops at the
			// first pixel within 40 of the colour on every channel.
			for (int y = r.Top; y < r.Bottom; y++)
				for (int x = r.Left; x < r.Right; x++)
					if (Near(b.GetPixel(x, y), c, 40))
						return true;
			return false;
		}

		/// <summary>
		/// Channel sum used as a rough brightness, so a darker pixel has a smaller sum.
		/// </summary>
		static int Sum(Color c) { return c.R + c.G + c.B; }

		[Fact]
		public void GradientButtonFillsItsFaceWithTheGradientDrawsHeaderAboveDetailsAndHighlightsWhileHovered()
		{
			// Empty texts leave only the gradient face and border, giving a baseline that the text
			// paintings are diffed against.
			HoverButton button = new HoverButton { Size = new Size(120, 100), HeaderText = "", DetailsText = "" };
			Bitmap empty = Paint(button);
			// Down a column clear of the text the face darkens from ControlLight towards ControlDark;
			// outside the ellipse the background stays.
			Assert.True(Sum(SystemColors.ControlLight) >= Sum(empty.GetPixel(25, 14)));
			// Sampling at y 14, 50 and 85 in column 25 checks that brightness falls strictly from
			// top to bottom.
			Assert.True(Sum(empty.GetPixel(25, 14)) > Sum(empty.GetPixel(25, 50)));
			Assert.True(Sum(empty.GetPixel(25, 50)) > Sum(empty.GetPixel(25, 85)));
			Assert.True(Sum(empty.GetPixel(25, 85)) >= Sum(SystemColors.ControlDark));
			// The corner at (3,3) lies outside the ellipse and must equal BackColor exactly.
			Assert.Equal(button.BackColor.ToArgb(), empty.GetPixel(3, 3).ToArgb());

			button.HeaderText = "Header";
			Bitmap header = Paint(button);
			button.DetailsText = "Details";
			Bitmap both = Paint(button);
			// Each diff isolates one text: empty to header gives the header's pixels, and header
			// to both gives the details' pixels.
			Rectangle headerText = Changed(empty, header), detailsText = Changed(header, both);
			// The sum of Top and Bottom is twice the vertical centre, so 90 to 110 keeps the
			// header centred between y 45 and 55 of the 100-pixel height. For example, Top 40 and
			// Bottom 58 give 98.
			Assert.InRange(headerText.Top + headerText.Bottom, 90, 110);
			Assert.False(detailsText.IsEmpty);
			// The details start at most one pixel above the header's bottom and end by y 95, so
			// they sit below it inside the face.
			Assert.True(detailsText.Top >= headerText.Bottom - 1 && detailsText.Bottom <= 95);
			Assert.True(Has(both, headerText, SystemColors.ControlText) && Has(both, detailsText, SystemColors.ControlText));
			// A strip at the top centre, x 55 to 64 and y 0 to 2, samples the border, which is
			// ControlDark at rest.
			Assert.True(Has(both, new Rectangle(55, 0, 10, 3), SystemColors.ControlDark));

			button.Enter();
			Bitmap hovered = Paint(button);
			// While hovered, both texts and the border take Highlight, and no ControlText pixel
			// remains anywhere.
			Assert.True(Has(hovered, headerText, SystemColors.Highlight) && Has(hovered, detailsText, SystemColors.Highlight));
			Assert.False(Has(hovered, new Rectangle(Point.Empty, button.Size), SystemColors.ControlText));
			Assert.True(Has(hovered, new Rectangle(55, 0, 10, 3), SystemColors.Highlight));

			button.Leave();
			// Leaving must restore the resting painting pixel for pixel.
			Assert.True(Changed(both, Paint(button)).IsEmpty);

			// A parent that shrinks may leave the button no height at all; the resize must not fail.
			button.Height = 0;
			// After passing through zero height, repainting at 100 must match the earlier painting
			// exactly.
			button.Height = 100;
			Assert.True(Changed(both, Paint(button)).IsEmpty);
		}

		[Fact]
		public void GradientArrowDrawsTheHeadsItsDirectionNamesAtTheEndsOfTheBarAndNoneFillsAll()
		{
			GArrow arrow = new GArrow();
			foreach (bool horizontal in new[] { true, false })
			{
				arrow.Orientation = horizontal ? GradientButton.Orientation.Horizontal : GradientButton.Orientation.Vertical;
				// Vertical uses the transposed size, so one set of sample points serves both
				// orientations.
				arrow.Size = horizontal ? new Size(286, 26) : new Size(26, 286);
				// Heads at the first and second end; the direction of the other orientation draws none.
				foreach (var c in new[] { (D.Left, D.Up, true, false), (D.Right, D.Down, false, true),
					(D.LeftRight, D.UpDown, true, true), (D.Up, D.Left, false, false), (D.None, D.None, true, true) })
				{
					// Item1 is used when horizontal and Item2 when vertical. The (Up, Left) case
					// gives a direction of the other orientation, and it expects no heads at
					// either end.
					arrow.ArrowDirection = horizontal ? c.Item1 : c.Item2;
					Bitmap b = Paint(arrow);
					// Corner and top-centre points must show the Control colour only for None. The
					// end points follow the case's head flags, and the centre (143,13) must be
					// Control in every case.
					bool none = arrow.ArrowDirection == D.None;
					// Points as for the horizontal 286x26 case; the vertical one takes them transposed.
					foreach (var p in new[] { (143, 13, true), (3, 13, c.Item3), (24, 2, c.Item3), (3, 3, none),
						(282, 13, c.Item4), (261, 2, c.Item4), (282, 3, none), (143, 3, none) })
					{
						// Vertical paintings read the point transposed.
						Color pixel = horizontal ? b.GetPixel(p.Item1, p.Item2) : b.GetPixel(p.Item2, p.Item1);
						Assert.True(p.Item3 == (pixel.ToArgb() == SystemColors.Control.ToArgb()),
							$"{arrow.ArrowDirection} at {p.Item1},{p.Item2}: {pixel}");
					}
				}
			}
		}

		[Fact]
		public void ZenlaviaArrowDrawsALineInForeColorAcrossWithWidthFromTheCrossSize()
		{
			Zenlavia.ArrowControl arrow = new Zenlavia.ArrowControl { Size = new Size(308, 44), ForeColor = Color.Red };
			// Pen width is (44 - 2) / 2 = 21 about the middle row 22, from end to end.
			Bitmap b = Paint(arrow);
			// The pen is 21 wide about row 22, so it covers about rows 11.5 to 32.5. Rows 13 and
			// 31 fall inside and the end points at x 5 and 302 lie on the centre row.
			foreach (Point p in new[] { new Point(5, 22), new Point(154, 13), new Point(154, 31), new Point(302, 22) })
				Assert.Equal(Color.Red.ToArgb(), b.GetPixel(p.X, p.Y).ToArgb());
			// Rows 8 and 36 lie outside the band.
			Assert.NotEqual(Color.Red.ToArgb(), b.GetPixel(154, 8).ToArgb());
			Assert.NotEqual(Color.Red.ToArgb(), b.GetPixel(154, 36).ToArgb());

			arrow.Orientation = Orientation.Vertical;
			arrow.Size = new Size(24, 308);
			arrow.ForeColor = Color.Blue;
			b = Paint(arrow);
			// Width 11 about column 12.
			Assert.Equal(Color.Blue.ToArgb(), b.GetPixel(12, 5).ToArgb());
			// (24 - 2) / 2 = 11 about column 12 covers about columns 6.5 to 17.5. Columns 8 and 16
			// are inside and columns 3 and 21 are outside.
			Assert.Equal(Color.Blue.ToArgb(), b.GetPixel(8, 154).ToArgb());
			Assert.Equal(Color.Blue.ToArgb(), b.GetPixel(16, 302).ToArgb());
			Assert.NotEqual(Color.Blue.ToArgb(), b.GetPixel(3, 154).ToArgb());
			Assert.NotEqual(Color.Blue.ToArgb(), b.GetPixel(21, 154).ToArgb());
		}

		[Fact]
		public void XHeaderTogglesOnlyOnArrowClicksAndRaisesStateChangedAfterTheFlip()
		{
			// An empty title keeps the later title diff limited to the title's own pixels.
			ClickHeader header = new ClickHeader { Title = "" };
			bool? seen = null;
			int raised = 0;
			// The handler records Collapsed at the moment the event fires, which shows the state
			// has already flipped.
			header.StateChanged += (s, e) => { raised++; seen = header.Collapsed; };

			header.Click(10, 10);
			Assert.Equal(1, raised);
			// The click at (10,10) falls on the arrow, flips Collapsed to false and raises
			// StateChanged once, with the handler already seeing false.
			Assert.Equal(false, seen);
			Assert.False(header.Collapsed);

			// A click at x 100 is off the arrow and changes nothing. Setting Collapsed through the
			// property does not raise StateChanged either, so the count stays at 1.
			header.Click(100, 10);
			header.Collapsed = true;
			Assert.Equal(1, raised);
			Assert.True(header.Collapsed);

			// At 335x25 the arrow ends at x 23 and the title's bounds start at 28.
			Bitmap untitled = Paint(header);
			header.Title = "Title";
			Rectangle title = Changed(untitled, Paint(header));
			Assert.False(title.IsEmpty);
			// Every pixel the title adds must lie at x 28 or beyond, clear of the arrow.
			Assert.True(title.Left >= 28, title.ToString());
		}
	}
}
