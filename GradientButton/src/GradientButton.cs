/*
 * Draws an elliptical clickable panel with a vertical light-to-dark gradient, a bold header line
 * and smaller details text centred in it. OnResize rebuilds the gradient brush for the new height
 * and clips the control to an ellipse through Region, so painting and mouse input outside the
 * ellipse are cut off. Mouse enter and leave flip a flag and invalidate, and OnPaint reads the
 * flag to switch the outline and text to highlight colours. Setting either text repaints only when
 * the value changes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace GradientButton
{
    public partial class GradientButton : UserControl
    {
        /// <summary>
        /// Built in OnResize and replaced on each later resize; DrawFace fills the face with it.
        /// </summary>
        private LinearGradientBrush backBrush;
        /// <summary>
        /// True between OnMouseEnter and OnMouseLeave; OnPaint uses it to pick highlight colours.
        /// </summary>
        private bool mouseInside; 
        
        /// <summary>
        /// Both fonts are created in the constructor and released in Dispose.
        /// </summary>
        private Font headerFont;
        private Font detailsFont;

        private string details = String.Empty;
        private string header = String.Empty;

        public GradientButton()
        {
            InitializeComponent();

            headerFont = new Font("Tahoma", 8F, FontStyle.Bold);
            detailsFont = new Font("Tahoma", 8F);

            header = "Header";
            details = "Enter some description here.";

            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            Cursor = Cursors.Hand;
            DoubleBuffered = true;
        }

        ~GradientButton()
        {
            if (headerFont != null)
            {
                headerFont.Dispose();
            }
            if (detailsFont != null)
            {
                detailsFont.Dispose();
            }
        }

        public string HeaderText
        {
            get{ return header; }
            set
            {
                // String.Equals skips the repaint when the text is unchanged; two nulls also count
                // as equal.
                if (!String.Equals(header, value))
                {
                    header = value;
                    Invalidate();
                }
            }
        }

        public string DetailsText
        {
            get{ return details; }
            set
            {
                if (!String.Equals(details, value))
                {
                    details = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// The gradient runs top to bottom across the client height, from light to dark. It is one
        /// pixel wide and tiles sideways. It depends on the height, so it is rebuilt on every
        /// resize; at zero height it spans one pixel, as the brush needs a non-empty rectangle.
        /// </summary>
        private void ReinitializeBackBrush()
        {
            if (backBrush != null)
            {
                backBrush.Dispose();
                backBrush = null;
            }
            backBrush = new LinearGradientBrush(
                new Rectangle(0, 0, 1, Math.Max(1, ClientSize.Height)),
                SystemColors.ControlLight, SystemColors.ControlDark, LinearGradientMode.Vertical);
        }

        protected override void OnResize(EventArgs e)
        {
            ReinitializeBackBrush();

            if (Region != null)
            {
                Region.Dispose();
            }
            Rectangle bounds = this.ClientRectangle;
            // The ellipse box then spans 0 to Width-1 and 0 to Height-1, so its right and bottom
            // edges land on the last pixel column and row rather than one past them.
            bounds.Height -= 1;
            bounds.Width -= 1;
            using (GraphicsPath path = CreatePath(bounds, 10))
            {
                Region = new Region(path);
            }
            // The brush and region are replaced before base.OnResize raises Resize, so handlers
            // and the next paint see shapes for the new size.
            base.OnResize(e);
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            mouseInside = true;
            Invalidate();

            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            mouseInside = false;
            Invalidate();

            base.OnMouseLeave(e);
        }

        /// <summary>
        /// Returns a new ellipse path inscribed in bounds; the caller owns it and disposes it.
        /// </summary>
        private GraphicsPath CreatePath(Rectangle bounds, int dim)
        {
            GraphicsPath path = new GraphicsPath();
            path.AddEllipse(bounds);
            return path;
        }

        private void DrawFace(Graphics g, Rectangle bounds, DrawItemState state)
		{
            // The same one-pixel trim as the region plus a further one-pixel inset keeps the
            // outline inside the clipped ellipse; for 65x60 the face is drawn in (1,1,62,57).
            bounds.Width -= 1;
            bounds.Height -= 1;

            bounds.Inflate(-1, -1);
            using (GraphicsPath path = CreatePath(bounds, 10))
			{
				// Anti-aliasing smooths the curved fill and outline edges.
				g.SmoothingMode = SmoothingMode.AntiAlias;

                g.FillPath(backBrush, path);
                // HotLight is tested as a flag, so other state bits set alongside it still count
                // as hovered.
                bool isHovered = (state & DrawItemState.HotLight) == DrawItemState.HotLight;
                Pen pen = isHovered ? SystemPens.Highlight : SystemPens.ControlDark;
                g.DrawPath(pen, path);

			}
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            DrawFace(e.Graphics, ClientRectangle,
                mouseInside ? DrawItemState.HotLight : DrawItemState.Default);

            Rectangle bounds = ClientRectangle;
            Graphics g = e.Graphics;
            using (StringFormat format = new StringFormat())
            {
                // For the default 65x60 size the text area becomes (5,5,55,50).
                bounds.Inflate(-5, -5);

                format.Alignment = StringAlignment.Center;
                format.LineAlignment = StringAlignment.Center;
                // LineLimit draws only lines that fit whole, so a last line that would be clipped
                // is dropped instead of cut.
                format.FormatFlags = StringFormatFlags.LineLimit;

                g.DrawString(header, headerFont,
                    mouseInside ? SystemBrushes.Highlight : SystemBrushes.ControlText, bounds, format);

                // The details start right under the centred header, inside the same bounds.
                int top = (bounds.Height + (int)g.MeasureString(header, headerFont, bounds.Width, format).Height) / 2;
                // If the header measures 14 high in a 50-high area, top is (50+14)/2 = 32, so the
                // details get y=37 and height 18.
                bounds.Y += top;
                bounds.Height -= top;
                // Details are top-aligned in the shrunk area while staying centred horizontally.
                format.LineAlignment = StringAlignment.Near;
                g.DrawString(details, detailsFont,
                    mouseInside ? SystemBrushes.Highlight : SystemBrushes.ControlText, bounds, format);
            }
        }
    }
}
