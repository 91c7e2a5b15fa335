/*
 * Lets the user draw a freehand stroke on a WPF Canvas and turn it into a reduced list of points
 * for an annotation. A left press builds a Path whose geometry holds one PathFigure with one
 * PolyLineSegment and adds it to Container. Mouse moves append points while the container has
 * mouse capture, and the left release adds the final point, clears the drawing flag and raises
 * Finished. GetAnotationPath then gathers the start point and segment points, rounds them and
 * simplifies them with a recursive split whose tolerance is SimplifyLineFactor measured at the
 * current zoom scale. Reset removes the drawn Path and clears this shared state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Dornebex.Noah.Lib.Tools;

namespace Dornebex.Noah.Lib.Anotations.Editors
{
    public class PathEditor : BaseModel, IEditor, IEditorNeedZoomAndPanBehavior
    {
        public Canvas Container { get; set; }

        /// <summary>
        /// Created together in MouseLeftDown and read by ContinueDrawing, GetPathPoints and Reset;
        /// they are null before the first press and after Reset.
        /// </summary>
        private PathFigure currentPathFigure;
        private PolyLineSegment currentPolyLineSegment;
        private Path currentPath;

        private SolidColorBrush stroke;
        public SolidColorBrush Stroke
        {
            get { return stroke; }
            set { if (stroke != value) { RaisePropertyChanging(); stroke = value; RaisePropertyChanged(); } }
        }

        private double strokeThickness;
        public double StrokeThickness
        {
            get { return strokeThickness; }
            // The value is rounded before both the comparison and the store, so 4.6 becomes 5, and
            // setting 4.6 while it is already 5 raises no change.
            set { if (strokeThickness != Math.Round(value)) { RaisePropertyChanging(); strokeThickness = Math.Round(value); RaisePropertyChanged(); } }
        }

        /// <summary>
        /// Tolerance for SimplifyPolyline in scaled units: interior points no farther than this
        /// from the chord are dropped.
        /// </summary>
        public double SimplifyLineFactor { get; set; } = 1.5;

        public event EditorFigureFinished Finished;

        private IZoomAndPanBehavior zoomAndPanBehavior;
        /// <summary>
        /// GetPathPoints reads Scale from this, so the host must assign it before GetAnotationPath
        /// is called.
        /// </summary>
        IZoomAndPanBehavior IEditorNeedZoomAndPanBehavior.ZoomAndPanBehavior { get => zoomAndPanBehavior; set => zoomAndPanBehavior = value; }


        /// <summary>
        /// True only between a left press and the matching left release.
        /// </summary>
        private bool isDrawing = false;

        public PathEditor()
        {
        }

        public void MouseLeftDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                // Marks the routed event handled so later handlers that skip handled events do not
                // also react to this press.
                e.Handled = true;
                StartDrawing();

                var point = e.GetPosition(Container);

                currentPathFigure = new PathFigure { StartPoint = point };
                currentPolyLineSegment = new PolyLineSegment();
                currentPathFigure.Segments.Add(currentPolyLineSegment);
                currentPath = new Path
                {
                    Stroke = this.Stroke,
                    StrokeThickness = this.StrokeThickness,
                    StrokeLineJoin = PenLineJoin.Round,
                    StrokeStartLineCap = PenLineCap.Round,
                    StrokeEndLineCap = PenLineCap.Round,
                    Data = new PathGeometry(new List<PathFigure> { currentPathFigure })
                };

                // Adding the Path now makes the stroke visible while it is still being drawn.
                Container.Children.Add(currentPath);
            }
        }

        public void MouseLeftUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                if (isDrawing)
                {
                    e.Handled = true;
                    // Appends the release point so the stroke ends exactly where the button came
                    // up.
                    ContinueDrawing(e.GetPosition(Container));
                    StopDrawing();
                }
            }
        }

        public void MouseRightDown(object sender, MouseButtonEventArgs e)
        {
        }

        public void MouseRightUp(object sender, MouseButtonEventArgs e)
        {
        }

        public void MouseMove(object sender, MouseEventArgs e)
        {
            // Points are recorded only while the container holds mouse capture and a stroke is in
            // progress.
            if (Container.IsMouseCaptured && isDrawing)
            {
                e.Handled = true;
                ContinueDrawing(e.GetPosition(Container));
            }
        }

        private void StartDrawing()
        {
            isDrawing = true;
        }

        private void ContinueDrawing(Point point)
        {
            if (isDrawing)
            {
                currentPolyLineSegment.Points.Add(point);
            }
        }

        private void StopDrawing()
        {
            isDrawing = false;
            Finished?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Recursive split: finds the interior point farthest from the first-to-last chord; if that
        /// distance exceeds epsilon it simplifies both halves, which share the split point,
        /// otherwise it keeps only the two endpoints. Lists of two or fewer points are returned
        /// unchanged. Example with epsilon 1.5: (0,0),(5,1),(10,0) at scale 1 gives distance 1, so
        /// only (0,0),(10,0) remain; at scale 2 the distance is 2, so all three points are kept.
        /// </summary>
        public static List<Point> SimplifyPolyline(List<Point> polyline, double epsilon, double scale)
        {
            if (polyline.Count <= 2)
            {
                return polyline;
            }
            else
            {
                double maxDistance = 0.0;
                int index = 0;

                // Only interior points are measured, and the strict comparison keeps the first of
                // several equal maxima.
                for (int i = 1; i < polyline.Count - 1; i++)
                {
                    double distance = PerpendicularDistance(polyline[i], polyline[0], polyline[polyline.Count - 1], scale);
                    if (distance > maxDistance)
                    {
                        index = i;
                        maxDistance = distance;
                    }
                }

                if (maxDistance > epsilon)
                {
                    var recursiveResults1 = SimplifyPolyline(polyline.GetRange(0, index + 1), epsilon, scale);
                    var recursiveResults2 = SimplifyPolyline(polyline.GetRange(index, polyline.Count - index), epsilon, scale);

                    var results = new List<Point>(recursiveResults1);
                    // The split point ends the first half and also starts the second, so it is
                    // removed here to avoid a duplicate.
                    results.RemoveAt(results.Count - 1);
                    results.AddRange(recursiveResults2);

                    return results;
                }
                else
                {
                    return new List<Point> { polyline[0], polyline[polyline.Count - 1] };
                }
            }
        }

        /// <summary>
        /// Distance from point to the infinite line through start and end, from the cross-product
        /// formula. Scaling all three points multiplies the distance by scale, which makes epsilon
        /// a screen-space tolerance. When start equals end, the denominator is zero and the plain
        /// distance to start is used instead, as for a stroke that closes on itself.
        /// </summary>
        static double PerpendicularDistance(Point point, Point start, Point end, double scale)
        {
            if(scale != 1)
            {
                point = new Point(point.X * scale, point.Y * scale);
                start = new Point(start.X * scale , start.Y * scale); 
                end = new Point(end.X * scale, end.Y * scale);
            }

            double numerator = Math.Abs((end.Y - start.Y) * point.X - (end.X - start.X) * point.Y + end.X * start.Y - end.Y * start.X);
            double denominator = Math.Sqrt(Math.Pow(end.Y - start.Y, 2) + Math.Pow(end.X - start.X, 2));

            if (denominator == 0)
            {
                return Math.Sqrt(Math.Pow(point.Y - start.Y, 2) + Math.Pow(point.X - start.X, 2));
            }

            return numerator / denominator;
        }

        /// <summary>
        /// Requires a stroke started by MouseLeftDown; points are rounded to one decimal before
        /// simplification.
        /// </summary>
        private List<Point> GetPathPoints()
        {
            var polyline = new List<Point>();
            polyline.Add(currentPathFigure.StartPoint);
            foreach (var point in currentPolyLineSegment.Points)
            {
                polyline.Add(point);
            }

            var results = SimplifyPolyline(
                            polyline.Select(x => new Point(Math.Round(x.X, 1), Math.Round(x.Y, 1))).ToList(),
                            SimplifyLineFactor,
                            zoomAndPanBehavior.Scale);

            return results;
        }

        /// <summary>
        /// Stroke must be set, because its Color is read here.
        /// </summary>
        public AnotationPath GetAnotationPath()
        {
            var path = new AnotationPath
            {
                Stroke = Stroke.Color,
                StrokeThickness = StrokeThickness,
                Points = GetPathPoints().Select(i => new AnotationPoint(Math.Round(i.X, 2), Math.Round(i.Y, 2))).ToList()
            };

            return path;
        }

        /// <summary>
        /// Clears the per-stroke state so the next left press starts a new figure.
        /// </summary>
        public void Reset()
        {
            Container.Children.Remove(currentPath);
            currentPathFigure = null;
            currentPolyLineSegment = null;
            currentPath = null;
            isDrawing = false;
        }

    }
}
