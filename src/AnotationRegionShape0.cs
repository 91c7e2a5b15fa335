/*
 * Draws a region as a Canvas holding the outline Path at child 0 and the label TextBlock at child
 * 1, and every method looks them up by those positions. MakePath creates or reuses the two
 * children and sizes the closed figure. UpdatePath copies colours and point positions. UpdateScale
 * divides the outline thickness and the label size by the zoom scale and then places the label.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Dornebex.Noah.Lib;

namespace Dornebex.Noah.Lib
{
    public class AnotationRegionShape0 : IAnotationRegionShape
    {
        public Canvas Visual => visual;
        private Canvas visual;

        public void MakePath(AnotationRegion region)
        {
            Path path = null;
            TextBlock textBlock = null;
            // A repeat call keeps the existing children and only replaces the geometry and the
            // label text.
            if (this.visual == null)
            {
                visual = new Canvas();
                path = new Path() { UseLayoutRounding = false, SnapsToDevicePixels = false };
               visual.Children.Add(path);
                textBlock = new TextBlock();
                textBlock.UseLayoutRounding = false;
                textBlock.SnapsToDevicePixels = false;
                textBlock.FontFamily = new FontFamily("Consolas");
                textBlock.FontSize = 10;
                textBlock.Padding = new Thickness(2, 0, 2, 0);
                textBlock.HorizontalAlignment = HorizontalAlignment.Left;
                textBlock.VerticalAlignment = VerticalAlignment.Top;
                textBlock.TextAlignment = TextAlignment.Left;
                textBlock.Foreground = new SolidColorBrush(Colors.White);
                // Starts at scale 1; UpdateScale later changes ScaleX and ScaleY on this same
                // transform.
                textBlock.LayoutTransform = new ScaleTransform { CenterX = 0, CenterY = 0, ScaleX = 1, ScaleY = 1 };
                textBlock.IsHitTestVisible = false;
                this.visual.Children.Add(textBlock);
            }
            else
            {
                path = this.visual.Children[0] as Path;
                textBlock = this.visual.Children[1] as TextBlock;
            }
            path.SetValue(AnotationsDependencyProperty.AnotationObjectSourceProperty, region);
            textBlock.Text= region.Label;
            var g = new PathGeometry();
            var f = new PathFigure();
            // One segment per point after the first; closing the figure draws the last edge back
            // to point 0.
            for (int i = 1; i < region.Points.Count; i++)
            {
                f.Segments.Add(new LineSegment() { IsStroked = true });
            }
            f.IsClosed = true;
            g.Figures.Add(f);
            path.Data = g;
        }

        public virtual void UpdatePath(AnotationRegion region)
        {
            var path = this.visual.Children[0] as Path;
            path.Stroke = new SolidColorBrush(region.Stroke);
            path.Fill = new SolidColorBrush(region.Fill);
            UpdateScale(region);
            var g = path?.Data as PathGeometry;
            if (g != null)
            {
                var f = g.Figures[0];
                // Needs at least one point. Segments are added or trimmed to Points.Count minus
                // one, so points changed since MakePath are still drawn.
                f.StartPoint = region.Points[0].GetPoint();
                int index = 0;
                for (int i = 1; i < region.Points.Count; i++,index++)
                {
                    if (index >= f.Segments.Count)
                        f.Segments.Add(new LineSegment() { IsStroked = true });
                    var s = f.Segments[index]as LineSegment;
                    s.Point = region.Points[i].GetPoint();
                }
                while (index < f.Segments.Count)
                    f.Segments.RemoveAt(index);
            }
        }

        private void UpdateLabelPosition(AnotationRegion region)
        {
            var textBlock = this.visual.Children[1] as TextBlock;
            // The label background is the stroke colour at alpha 128 out of 255.
            textBlock.Background = new SolidColorBrush(Color.FromArgb(128, region.Stroke.R, region.Stroke.G, region.Stroke.B));
            var leftTop = region.Points[0];
            double strokeThickness = 1 / ((region as IAnotationNeedZoomAndPan)?.ZoomAndPanBehavior?.Scale ?? 1);
            region.GetBox(out var leftTop2, out var rightBottom2);
            // A box puts its label at its bounding-box top-left corner, and a polygon at the
            // vertex nearest that corner. For example, points (0,10),(20,0),(20,20) have their box
            // corner at (0,0) and pick (0,10).
            if (region.IsBox)
                leftTop = leftTop2;
            else
                leftTop = region.Points.OrderBy(x => Math.Abs(leftTop2.Distance(x))).FirstOrDefault();
            // The label is offset by 1/scale canvas units, e.g. 0.5 at scale 2, so the gap looks
            // the same at any zoom.
            textBlock.SetValue(Canvas.LeftProperty, leftTop.X + 1 * strokeThickness);
            textBlock.SetValue(Canvas.TopProperty, leftTop.Y + 1 * strokeThickness);
        }

        public void UpdateScale(AnotationRegion region)
        {
            var path = this.visual.Children[0] as Path;
            var textBlock = this.visual.Children[1] as TextBlock;
            // At scale 4 the outline is 0.9 × 0.25 = 0.225 canvas units thick and the label is
            // drawn at a quarter size, so both look unchanged on screen. With no behaviour the
            // scale is 1.
            double strokeThickness = 1 / ((region as IAnotationNeedZoomAndPan)?.ZoomAndPanBehavior?.Scale ?? 1);
            if (path.StrokeThickness != strokeThickness)
            {
                path.StrokeThickness = strokeThickness* 0.9;
            }
            var sc = textBlock.LayoutTransform as ScaleTransform;
            if (sc.ScaleX != strokeThickness)
            {
                sc.ScaleX = strokeThickness;
                sc.ScaleY = strokeThickness;
            }
            UpdateLabelPosition(region);
        }
    }
}
