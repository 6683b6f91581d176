/*
 * Draws a filled bar with triangular arrowheads at one or both ends, laid out along the control's
 * width or height. The Orientation and ArrowDirection properties store their value and invalidate,
 * and OnPaint reads both on each repaint; ResizeRedraw makes a resize repaint as well. OnPaint
 * shrinks the client rectangle into the bar, then hands a square at each end to the Draw*Arrow
 * helpers, which fill a triangle in it with the shared brush.
 */
using System.Drawing;
using System.Windows.Forms;

namespace GradientButton
{
    /// <summary>
    /// Picks whether the bar runs along the width (Horizontal) or the height (Vertical); OnPaint
    /// treats every value other than Horizontal as vertical.
    /// </summary>
    public enum Orientation 
    { 
        Vertical, 
        Horizontal 
    }

    /// <summary>
    /// Only Left, Right and LeftRight draw heads in horizontal mode, and only Up, Down and UpDown
    /// in vertical mode; any other value there draws the inset bar alone. None leaves the bar
    /// filling the whole client area.
    /// </summary>
    public enum ArrowDirection 
    { 
        Left, 
        Up, 
        Right, 
        Down, 
        LeftRight, 
        UpDown,
        None 
    }

    public partial class ArrowControl : UserControl
    {
        /// <summary>
        /// One brush fills both the bar and the heads; it is a shared system brush and this class
        /// never disposes it.
        /// </summary>
        private Brush arrowBrush;
        
        private Orientation orientation;
        private ArrowDirection arrowDirection;

        public ArrowControl()
        {
            InitializeComponent();
            orientation = Orientation.Horizontal;
            arrowDirection = ArrowDirection.Left;
            BackColor = Color.Transparent;
            // Every shape is derived from the client size, so the whole control must be repainted
            // after a resize.
            ResizeRedraw = true;

            arrowBrush = SystemBrushes.Control;
        }

        public Orientation Orientation
        {
            get { return orientation; }
            set
            {
                orientation = value;
                Invalidate();
            }
        }
        public ArrowDirection ArrowDirection
        {
            get { return arrowDirection; }
            set
            {
                arrowDirection = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Each helper fills a triangle whose tip touches the midpoint of one side of bounds and
        /// whose base spans the opposite side; for bounds (0,0,26,26) the left arrow is (0,13),
        /// (26,0), (26,26).
        /// </summary>
        private void DrawLeftArrow(Graphics g, Rectangle bounds)
        {
            Point[] pts = new Point[3];
            pts[0] = new Point(bounds.Left, bounds.Top + bounds.Height / 2);
            pts[1] = new Point(bounds.Right, bounds.Top);
            pts[2] = new Point(bounds.Right, bounds.Top + bounds.Height);
            g.FillPolygon(arrowBrush, pts);
        }

        private void DrawRightArrow(Graphics g, Rectangle bounds)
        {
            Point[] pts = new Point[3];
            pts[0] = new Point(bounds.Left, bounds.Top);
            pts[1] = new Point(bounds.Right, bounds.Top + bounds.Height / 2);
            pts[2] = new Point(bounds.Left, bounds.Top + bounds.Height);
            g.FillPolygon(arrowBrush, pts);
        }

        private void DrawUpArrow(Graphics g, Rectangle bounds)
        {
            Point[] pts = new Point[3];
            pts[0] = new Point(bounds.Left, bounds.Top + bounds.Height);
            pts[1] = new Point(bounds.Left + bounds.Width / 2, bounds.Top);
            pts[2] = new Point(bounds.Right, bounds.Top + bounds.Height);
            g.FillPolygon(arrowBrush, pts);
        }

        private void DrawDownArrow(Graphics g, Rectangle bounds)
        {
            Point[] pts = new Point[3];
            pts[0] = new Point(bounds.Left, bounds.Top);
            pts[1] = new Point(bounds.Right, bounds.Top);
            pts[2] = new Point(bounds.Left + bounds.Width / 2, bounds.Top + bounds.Height);
            g.FillPolygon(arrowBrush, pts);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            Rectangle clientBounds = ClientRectangle;
            Graphics g = e.Graphics;

            if (orientation == Orientation.Horizontal) // make it long
            {                
                if (arrowDirection != ArrowDirection.None)
                {
                    // For 286x26, Inflate(0,-8) leaves a bar 10 high at y=8, then Inflate(-10,0)
                    // trims 10 from each end, giving (10,8,266,10). The second step uses the
                    // already reduced height, so the order matters; the trim is the bar height,
                    // not the head width, so the bar runs on under the heads.
                    clientBounds.Inflate(0, -(clientBounds.Height / 3));
                    clientBounds.Inflate(-clientBounds.Height, 0);
                }

                // Each head gets a square as tall as the control, one at x=0 and one flush with
                // the right edge; for 286x26 the second starts at x=260.
                Rectangle first = ClientRectangle;
                first.Width = first.Height;

                Rectangle second = ClientRectangle;
                second.Width = second.Height;
                second.Offset(ClientSize.Width - second.Height, 0);

                // The bar is filled first so the heads paint over its ends.
                g.FillRectangle(arrowBrush, clientBounds);
                if (arrowDirection == ArrowDirection.Left || arrowDirection == ArrowDirection.LeftRight)
                {
                    DrawLeftArrow(g, first);
                }
                if (arrowDirection == ArrowDirection.Right || arrowDirection == ArrowDirection.LeftRight)
                {
                    DrawRightArrow(g, second);
                }
            }
            else // make it tall
            {
                if (arrowDirection != ArrowDirection.None)
                {
                    // Mirrors the horizontal case: a third of the width comes off each side, then
                    // the reduced width comes off each end. Integer division truncates toward
                    // zero, so a width of 2 removes nothing sideways.
                    clientBounds.Inflate((-clientBounds.Width / 3), 0);
                    clientBounds.Inflate(0, -clientBounds.Width);
                }

                Rectangle first = ClientRectangle;
                first.Height = first.Width;

                Rectangle second = ClientRectangle;
                second.Height = second.Width;
                second.Offset(0, ClientSize.Height -  second.Height);

                g.FillRectangle(arrowBrush, clientBounds);
                if (arrowDirection == ArrowDirection.Up || arrowDirection == ArrowDirection.UpDown)
                {
                    DrawUpArrow(g, first);
                }
                if (arrowDirection == ArrowDirection.Down || arrowDirection == ArrowDirection.UpDown)
                {
                    DrawDownArrow(g, second);
                }
            }
        }
    }
}
