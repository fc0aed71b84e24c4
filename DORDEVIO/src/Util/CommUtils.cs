/*
 * Fills a rounded rectangle, optionally with a triangular tip pointing right, using one
 * top-to-bottom gradient brush.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace DORDEVIO.Util
{
    public class CommUtils
    {


        public static void Draw(Rectangle rectangle, Graphics g, int _radius, bool cusp, Color begin_color, Color end_color)
        {
            // Without a tip the body stops 2 pixels short of the right edge; with one it stops 10
            // short. For example, width 100 gives a body to x 90 and a tip from x 88 to 100,
            // spanning y+10 to y+30.
            int rightMargin = 2;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            using (LinearGradientBrush brush = new LinearGradientBrush(rectangle, begin_color, end_color, LinearGradientMode.Vertical))
            {
                if (cusp)
                {
                    rightMargin = 10;
                    PointF point1 = new PointF(rectangle.Width - 12, rectangle.Y + 10);
                    PointF point2 = new PointF(rectangle.Width - 12, rectangle.Y + 30);
                    PointF point3 = new PointF(rectangle.Width, rectangle.Y + 20);
                    PointF[] points = new PointF[] { point1, point2, point3 };
                    g.FillPolygon(brush, points);
                }
                using (GraphicsPath path = DrawRoundRect(rectangle.X, rectangle.Y, rectangle.Width - rightMargin, rectangle.Height - 1, _radius))
                {
                    g.FillPath(brush, path);
                }
            }
        }

        /// <summary>
        /// Width and height serve as the right and bottom edge coordinates, and each corner arc's
        /// box is radius on a side.
        /// </summary>
        private static GraphicsPath DrawRoundRect(int x, int y, int width, int height, int radius)
        {
            GraphicsPath path = new GraphicsPath();
            path.AddArc(x, y, radius, radius, 180f, 90f);
            path.AddArc(width - radius, y, radius, radius, 270f, 90f);
            path.AddArc(width - radius, height - radius, radius, radius, 0f, 90f);
            path.AddArc(x, height - radius, radius, radius, 90f, 90f);
            path.CloseAllFigures();
            return path;
        }
    }
}
