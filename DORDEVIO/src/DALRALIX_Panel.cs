/*
 * Panel that paints its client area with an angled linear gradient and clips itself to a rounded
 * rectangle with a drawn border. Every custom property setter stores the value and invalidates.
 * The next OnPaint therefore rebuilds the gradient, the outline from GetFigurePath and the
 * control's Region from that outline. Radious also raises MinimumSize, so the control cannot
 * shrink below one corner box.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace DORDEVIO
{
    [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands"), SuppressMessage("Microsoft.Security", "CA2123:OverrideLinkDemandsShouldBeIdenticalToBase")]
    [Description("边框圆角"), ToolboxBitmap(typeof(Panel))]
    public class DALRALIX_Panel : Panel
    {

        private Color startColor = Color.Lime;
        [Description("渐变填充起始颜色")]
        [Category("_自定属性")]
        public Color StartColor
        {
            set
            {
                this.startColor = value;
                base.Invalidate();
            }
            get
            {
                return this.startColor;
            }
        }

        private Color endColor = Color.Blue;
        [Description("渐变填充结束颜色")]
        [Category("_自定属性")]
        public Color EndColor
        {
            set
            {
                this.endColor = value;
                base.Invalidate();
            }
            get
            {
                return this.endColor;
            }
        }

        /// <summary>
        /// Passed to LinearGradientBrush in degrees, measured clockwise from the x-axis; 45 runs
        /// the gradient toward the bottom-right.
        /// </summary>
        private float angle = 45f;
        [Description("渐变填充角度")]
        [Category("_自定属性")]
        public float Angle
        {
            set
            {
                this.angle = value;
                base.Invalidate();
            }
            get
            {
                return this.angle;
            }
        }

        /// <summary>
        /// Hidden from the designer because OnPaint fills the whole client area with the gradient,
        /// which covers the background.
        /// </summary>
        [Browsable(false)]
        public override Color BackColor
        {
            set
            {
                base.BackColor = value;
            }
            get
            {
                return base.BackColor;
            }
        }

        private Color borderColor = Color.Black;
        [Description("边框颜色")]
        [Category("_自定属性")]
        public Color BorderColor
        {
            get
            {
                return this.borderColor;
            }
            set
            {
                this.borderColor = value;
                base.Invalidate();
            }
        }

        private int borderSize = 2;
        [Category("_自定属性")]
        [Description("边框粗细(1-3)")]
        public int BorderSize
        {
            get
            {
                return this.borderSize;
            }
            set
            {
                // Out-of-range values are clamped, not rejected: 0 becomes 1 and 5 becomes 3. The
                // stored value is the pen width of the border.
                if (value < 1)
                {
                    value = 1;
                }
                if (value > 3)
                {
                    value = 3;
                }
                this.borderSize = value;
                base.Invalidate();
            }
        }

        private int radious = 40;
        [Description("圆角弧度,1-90；控制着控件的最小大小")]
        [Category("_自定属性")]
        public int Radious
        {
            get
            {
                return this.radious;
            }
            set
            {
                // Clamped to 1..90, so 120 is stored as 90 and MinimumSize becomes 90x90. The
                // value is the side of each corner's arc box, so the visible corner radius is half
                // of it.
                if (value < 1)
                {
                    value = 1;
                }
                if (value > 90)
                {
                    value = 90;
                }
                this.radious = value;
                this.MinimumSize = new Size(this.radious, this.radious);
                base.Invalidate();
            }
        }

        /// <summary>
        /// Font, like ForeColor below, is overridden only to move the inherited property into the
        /// custom designer category; the base behaviour is unchanged.
        /// </summary>
        [Category("_自定属性"), Description("内部字体")]
        public override Font Font
        {
            get
            {
                return base.Font;
            }
            set
            {
                base.Font = value;
            }
        }

        [Category("_自定属性"), Description("内部字体颜色")]
        public override Color ForeColor
        {
            get
            {
                return base.ForeColor;
            }
            set
            {
                base.ForeColor = value;
            }
        }

        public DALRALIX_Panel()
        {
            // Double buffering draws into an off-screen buffer, which avoids flicker when the
            // gradient and border repaint after each invalidate.
            DoubleBuffered = true;
        }

        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands"), SuppressMessage("Microsoft.Security", "CA2123:OverrideLinkDemandsShouldBeIdenticalToBase")]
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            using (LinearGradientBrush brush = new LinearGradientBrush(ClientRectangle, this.startColor, this.endColor, this.angle))
            {
                e.Graphics.FillRectangle(brush, ClientRectangle);
            }
            // Inset by half a pixel and shrunk by 1.5 so the outline falls on pixel centres inside
            // Width and Height; a 200x100 panel gives (0.5, 0.5, 198.5, 98.5).
            RectangleF rectF = new RectangleF(0.5f, 0.5f, Width - 1.5f, Height - 1.5f);
            using (GraphicsPath path = this.GetFigurePath(rectF, this.radious))
            {
                using (Pen pen = new Pen(this.borderColor, this.borderSize))
                {
                    // The region clips the control, including its children and mouse hits, to the
                    // rounded outline; the part of the border outside the path is clipped too. The
                    // region of the previous paint is released.
                    Region oldRegion = Region;
                    Region = new Region(path);
                    if (oldRegion != null)
                    {
                        oldRegion.Dispose();
                    }
                    e.Graphics.DrawPath(pen, path);
                }
            }
        }

        /// <summary>
        /// Builds a closed outline from four quarter arcs, going clockwise from the top-left, each
        /// in a radious-by-radious box; AddArc joins consecutive arcs with straight lines. The
        /// right and bottom arcs sit at Width minus radious and Height minus radious. With 200x100
        /// and radious 40 the top-right box starts at x 158.5 and the bottom-right box at (158.5,
        /// 58.5). The caller disposes the returned path.
        /// </summary>
        private GraphicsPath GetFigurePath(RectangleF rect, float radious)
        {
            GraphicsPath path = new GraphicsPath();
            path.StartFigure();
            path.AddArc(rect.X, rect.Y, radious, radious, 180f, 90f);
            path.AddArc(rect.Width - radious, rect.Y, radious, radious, 270f, 90f);
            path.AddArc(rect.Width - radious, rect.Height - radious, radious, radious, 0f, 90f);
            path.AddArc(rect.X, rect.Height - radious, radious, radious, 90f, 90f);
            path.CloseFigure();
            return path;
        }
    }
}
