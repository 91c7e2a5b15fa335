/*
 * Builds and updates the WPF geometry of the basic arrow: a polyline plus a separate arrowhead
 * figure at its last point. MakePath creates the Path, copies the arrow's stroke, thickness and
 * shadow onto it and sets up the two figures. UpdatePath then asks GetArrowPoints for positions
 * and writes them into those figures, resizing the polyline to the current point count. The
 * derived shapes change only three virtual hooks: the line end offset, the number of head points
 * and whether the head is closed.
 */
using System;
using System.Linq;
using Dornebex.Noah.Lib;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Dornebex.Noah.Lib
{
    public class AnotationArrow0Shape : IAnotationArrowShape
    {
        public Path Figure => path;
        private Path path;
        public void MakePath(AnotationArrow arrow)
        {
            if (path == null)
                path = new Path
                {
                    StrokeLineJoin = PenLineJoin.Round,
                    StrokeStartLineCap = PenLineCap.Round,
                    StrokeEndLineCap = PenLineCap.Round
                };
            // Links the Path back to its arrow through this attached property, so the annotation
            // can be found from the visual.
            path.SetValue(AnotationsDependencyProperty.AnotationObjectSourceProperty, arrow);
            path.Stroke = new SolidColorBrush(arrow.Stroke);
            path.StrokeThickness = arrow.StrokeThickness;
            path.Effect = arrow.Shadow?.GetShadow(arrow.Stroke);
            // Figure 0 is the polyline and figure 1 the head, and UpdatePath depends on that
            // order. The head gets one segment fewer than its point count, e.g. two segments for
            // three points.
            var g = new PathGeometry();
            // Path for the polyline
            var pf1 = new PathFigure();
            var ps1 = new LineSegment { IsStroked = true };
            pf1.Segments.Add(ps1);
            // Path for the arrow
            var pf2 = new PathFigure();
            for (int i = 1; i < GetPointsInArrow(); i++)
                pf2.Segments.Add(new LineSegment { IsStroked = true });
            pf2.IsClosed = GetArrowClosed();
            g.Figures.Add(pf1);
            g.Figures.Add(pf2);
            path.Data = g;
        }

        protected virtual double GetEndPointOffset(AnotationArrow arrow)
        {
            // Distance by which the polyline stops short of the last point, e.g. size 16 and
            // thickness 2 give 11.6, so the line ends inside the head rather than at the tip.
            return arrow.ArrowSize * 0.6 + arrow.StrokeThickness;
        }

        protected virtual int GetPointsInArrow()
        {
            return 3;
        }

        protected virtual bool GetArrowClosed()
        {
            return false;
        }

        public virtual void UpdatePath(AnotationArrow arrow)
        {
            var pathGeometry = path?.Data as PathGeometry;
            if (pathGeometry != null)
            {
                Point[] linePoints;
                Point arrowPointTangent1, arrowPoint, arrowPointTangent2;
                // The stroke thickness is passed as the head offset, so the tip sits that far back
                // from the last point.
                GetArrowPoints(arrow, GetEndPointOffset(arrow),
                    arrow.StrokeThickness, out linePoints,
                    out arrowPointTangent1, out arrowPoint, out arrowPointTangent2);
                // Update the polyline
                var polylineFigure = pathGeometry.Figures[0];
                if(polylineFigure!=null)
                {
                    
                    polylineFigure.StartPoint = linePoints[0];
                    // Keeps one segment per point after the first, so points added or removed
                    // since MakePath are still drawn.
                    SetPathFigureLength(polylineFigure, linePoints.Length);
                    for (int i = 1; i < linePoints.Length; i++)
                        (polylineFigure.Segments[i - 1] as LineSegment).Point = linePoints[i];
                }
                // Update the arrow
                var arrowFigure = pathGeometry.Figures[1];
                if (arrowFigure != null)
                {
                    // Three points draw tangent, tip, tangent; four also run on to the shortened
                    // line end, which turns the closed head into a notched shape.
                    switch (GetPointsInArrow())
                    {
                        case 3:
                            arrowFigure.StartPoint = arrowPointTangent1;
                            (arrowFigure.Segments[0] as LineSegment).Point = arrowPoint;
                            (arrowFigure.Segments[1] as LineSegment).Point = arrowPointTangent2;
                            break;
                        case 4:
                            arrowFigure.StartPoint = arrowPointTangent1;
                            (arrowFigure.Segments[0] as LineSegment).Point = arrowPoint;
                            (arrowFigure.Segments[1] as LineSegment).Point = arrowPointTangent2;
                            (arrowFigure.Segments[2] as LineSegment).Point = linePoints[linePoints.Length - 1];
                            break;
                    }
                }
            }
        }

        private void SetPathFigureLength(PathFigure figure, int length)
        {
            // Trims from the end, or appends smooth-joined segments, until there are length minus
            // one segments; the caller then sets their points.
            while (figure.Segments.Count > length - 1)
                figure.Segments.RemoveAt(figure.Segments.Count - 1);
            while (figure.Segments.Count < length - 1)
                figure.Segments.Add(new LineSegment { IsSmoothJoin = true });
        }

        /// <summary>
        /// Needs at least two points, since the direction comes from the last two. A point equal to
        /// the stored previous point is nudged by 0.01 in X so that no segment has zero length,
        /// e.g. (5,5),(5,5) becomes (5,5),(5.01,5).
        /// </summary>
        public static void GetArrowPoints(AnotationArrow arrow, double endPointOffset, double arrowHeadOffset, out Point[] linePoints, out Point arrowPointTangent1, out Point arrowPoint, out Point arrowPointTangent2)
        {
            Point? previousPoint = null;
            // Calculate the points for the polyline
            linePoints = new Point[arrow.Points.Count];
            for (int i = 0; i < arrow.Points.Count; i++)
            {
                var point = arrow.Points[i].GetPoint();
                if (previousPoint.HasValue && previousPoint.Value != point)
                    linePoints[i] = point;
                else
                {
                    if (previousPoint.HasValue)
                        linePoints[i] = new Point(point.X + 0.01, point.Y);
                    else
                        linePoints[i] = point;
                }
                previousPoint = linePoints[i]; //保存上一个点
            }
            // Calculate the direction vector
            var lastPoint = linePoints[linePoints.Length - 2];
            var endPoint = linePoints[linePoints.Length - 1];
            if (lastPoint == endPoint && linePoints.Length > 2)
                lastPoint = linePoints[linePoints.Length - 3];
            var vector = endPoint - lastPoint;
            // If the X component is NaN, a rightward vector is used instead; Normalize then gives
            // the direction unit length.
            if(Double.IsNaN(vector.X))
                vector = new Vector(0.1,0);
            vector.Normalize();
            // Calculate the arrow points
            arrowPoint = endPoint - vector * arrowHeadOffset;
            // Example: last points (0,0) and (100,0), size 16, thickness 2, offset 11.6 give a tip
            // at (98,0), a base at (82,0), tangents at (82,8) and (82,-8), and a line end moved to
            // (86.4,0). The head is ArrowSize long and ArrowSize wide.
            var arrowBase = endPoint - vector * (arrow.ArrowSize + arrowHeadOffset);
            linePoints[linePoints.Length - 1] = endPoint - vector * (endPointOffset + arrowHeadOffset);
            var normal = new Vector(-vector.Y, vector.X);
            arrowPointTangent1 = arrowBase + normal * (arrow.ArrowSize / 2);
            arrowPointTangent2 = arrowBase - normal * (arrow.ArrowSize / 2);
        }
    }
}
