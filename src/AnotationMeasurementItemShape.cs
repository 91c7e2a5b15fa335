/*
 * Draws a measurement item as a canvas holding five stacked copies of one drawing, each made of a
 * dashed line through the item's points, a short tick across the line at every point, and a
 * distance label. MakeFigure must run before UpdateFigure, because it builds the children and path
 * segments that UpdateFigure only repositions by index. Four translucent white copies are shifted
 * up, right, down and left, and the black copy, added last, sits centred on top of them. Line
 * widths, tick lengths and shifts are divided by the zoom scale of the item's zoom and pan
 * behavior.
 */
using System;
using System.Globalization;
using System.Xml.Serialization;
using Dornebex.Noah.Lib.Serialization;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows;

namespace Dornebex.Noah.Lib {
    /// <summary>
    /// Draws the shape of a measurement item.
    /// </summary>
    public class AnotationMeasurementItemShape : IMeasurementItemShape {

        /// <summary>
        /// Shape object.
        /// </summary>
        Canvas figure;

        /// <summary>
        /// Shape object.
        /// </summary>
        public Canvas Figure => this.figure;
        
        /// <summary>
        /// Makes the figure for the measurement item.
        /// </summary>
        /// <param name="measurementItem">The measurement item for the shape.</param>
        public void MakeFigure(AnotationMeasurementItem measurementItem) {

            if (this.figure == null) {
                this.figure = new Canvas();
            }
            // Tags the canvas with its measurement item, so code holding only the visual element
            // can reach the item it draws.
            this.figure.SetValue(AnotationsDependencyProperty.AnotationObjectSourceProperty, measurementItem);

            SolidColorBrush lightBrush = new SolidColorBrush(Color.FromArgb(150, 255, 255, 255));

            // Copy n owns children 3n, 3n+1 and 3n+2, so the order of these calls fixes the
            // indexes that UpdateFigure reads.
            this.MakeFigureCopy(measurementItem, this.figure, 0, lightBrush);
            this.MakeFigureCopy(measurementItem, this.figure, 1, lightBrush);
            this.MakeFigureCopy(measurementItem, this.figure, 2, lightBrush);
            this.MakeFigureCopy(measurementItem, this.figure, 3, lightBrush);
            this.MakeFigureCopy(measurementItem, this.figure, 4, Brushes.Black);

        }

        /// <summary>
        /// Makes one copy of the lines and the label in the figure.
        /// </summary>
        /// <param name="measurementItem">The measurement item for the shape.</param>
        /// <param name="container">The canvas that holds the copies.</param>
        /// <param name="copyIndex">The index of the copy.</param>
        /// <param name="color">The color of the copy.</param>
        public void MakeFigureCopy(AnotationMeasurementItem measurementItem, Canvas container, int copyIndex, Brush color) {

            Path linePath = null;
            Path perpendicularPath = null;
            TextBlock label = null;

            // Creates the three children only when they are missing: on a fresh canvas the counts
            // before copies 0 to 4 are 0, 3, 6, 9 and 12, each below 3n+2, while a later
            // MakeFigure call finds 15 children and reuses them.
            if (container.Children.Count < copyIndex * 3 + 2) {
                linePath = new Path {
                    StrokeDashArray = new System.Windows.Media.DoubleCollection(new double[] { 2, 3 })

                };
                container.Children.Add(linePath);
                perpendicularPath = new Path();
                container.Children.Add(perpendicularPath);
                // The transforms apply in the order translate, rotate, scale, and UpdateFigure
                // finds each one by type; because scaling comes last, the label's shift shrinks
                // with the zoom like the path shifts.
                var labelTransform = new TransformGroup();
                labelTransform.Children.Add(new TranslateTransform() { });
                labelTransform.Children.Add(new RotateTransform() { });
                labelTransform.Children.Add(new ScaleTransform() { });
                // A background with alpha 1 is nearly invisible, but being non-null it lets the
                // whole text box, not only its glyphs, take mouse hits.
                label = new TextBlock() {
                    Text = "",
                    FontSize = 14,
                    FontWeight = FontWeights.Bold,
                    Foreground = color,
                    Background = new SolidColorBrush(Color.FromArgb(1, 0, 0, 0)),
                    TextAlignment = TextAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                    RenderTransform =  labelTransform
                };
                container.Children.Add(label);
            }

            linePath = figure.Children[copyIndex * 3] as Path;
            perpendicularPath = figure.Children[copyIndex * 3 + 1] as Path;
            label = figure.Children[copyIndex * 3 + 2] as TextBlock;

            linePath.Stroke = color;
            PathGeometry linePathGeometry = new PathGeometry();
            PathFigure linePathFigure = new PathFigure();

            // One segment per point after the first, so three points give two segments; their end
            // points stay unset until UpdateFigure, which expects exactly this count, so a change
            // in the number of points needs MakeFigure again.
            for (int n = 1; n < measurementItem.Points.Count; n++) {
                linePathFigure.Segments.Add(new LineSegment { IsStroked = true, IsSmoothJoin = true });
            }

            linePathGeometry.Figures.Add(linePathFigure);
            linePath.Data = linePathGeometry;

            perpendicularPath.Stroke = color;
            PathGeometry perpendicularPathGeometry = new PathGeometry();
            PathFigure perpendicularPathFigure = new PathFigure();

            // Each point gets a drawn segment for its tick, and every tick after the first is
            // preceded by an undrawn segment that moves the pen; three points give five segments.
            for (int n = 0; n < measurementItem.Points.Count; n++) {
                if (n > 0) {
                    perpendicularPathFigure.Segments.Add(new LineSegment { IsStroked = false });
                }
                perpendicularPathFigure.Segments.Add(new LineSegment { IsStroked = true });
            }

            perpendicularPathGeometry.Figures.Add(perpendicularPathFigure);
            perpendicularPath.Data = perpendicularPathGeometry;

        }

        /// <summary>
        /// Updates the figure for the measurement item.
        /// </summary>
        /// <param name="measurementItem">The measurement item for the shape.</param>
        /// <param name="forceUpdate">Updates regardless of other settings.</param>
        public virtual void UpdateFigure(AnotationMeasurementItem measurementItem, bool forceUpdate = false) {
            
            if(this.figure != null) {

                double offset = 1.25;

                double distance = measurementItem.GetDistance();
                string labelText = string.Empty;
                // Values above 1 show as centimetres and the rest as millimetres: 2.5 gives "
                // 2.5cm ", 0.37 gives " 3.7mm ", exactly 1 gives " 10mm ", and 1234.5 gives "
                // 1,234.5cm " whatever the system culture.
                if (distance > 1) {
                    labelText = " " + distance.ToString("#,##0.##", CultureInfo.InvariantCulture).TrimEnd('.') + "cm ";
                } else {
                    labelText = " " + (distance * 10).ToString("#,##0.##", CultureInfo.InvariantCulture).TrimEnd('.') + "mm ";
                }
                // Copies 0 to 3 are shifted 1.25 up, right, down and left; copy 4 stays centred,
                // and all five show the same text.
                this.UpdateFigure(measurementItem, labelText, 0, 0, -offset, forceUpdate);
                this.UpdateFigure(measurementItem, labelText, 1, offset, 0, forceUpdate);
                this.UpdateFigure(measurementItem, labelText, 2, 0, offset, forceUpdate);
                this.UpdateFigure(measurementItem, labelText, 3, -offset, 0, forceUpdate);
                this.UpdateFigure(measurementItem, labelText, 4, 0, 0, forceUpdate);

            }
        }

        /// <summary>
        /// Updates one copy of the figure for the measurement item.
        /// </summary>
        /// <param name="measurementItem">The measurement item for the shape.</param>
        /// <param name="forceUpdate">Updates regardless of other settings.</param>
        public virtual void UpdateFigure(AnotationMeasurementItem measurementItem, string labelText, int copyIndex, double offsetX, double offsetY, bool forceUpdate = false) {

            if(this.figure != null) {

                var linePath = this.figure.Children[copyIndex * 3] as Path;
                var perpendicularPath = this.figure.Children[copyIndex * 3 + 1] as Path;
                var label = this.figure.Children[copyIndex * 3 + 2] as TextBlock;
                
                // Text and tooltips are rewritten only when the text changes or the update is
                // forced, and layout runs at once so the label's size follows the new text.
                if(labelText != label.Text || forceUpdate) {
                    linePath.ToolTip = labelText;
                    perpendicularPath.ToolTip = labelText;
                    label.ToolTip = labelText;
                    label.Text = labelText;
                    label.InvalidateMeasure();
                    label.UpdateLayout();
                }

                // With Scale 2 the multiplier is 0.5, giving strokes of 0.65 and ticks of 2.5 each
                // side, which look like 1.3 and 5 after a twofold zoom; with no behavior the
                // multiplier is 1.
                double strokeThicknessMultipler = 1 / (((IAnotationNeedZoomAndPan)measurementItem)?.ZoomAndPanBehavior?.Scale ?? 1);
                linePath.StrokeThickness = 1.3 * strokeThicknessMultipler;
                perpendicularPath.StrokeThickness = 1.3 * strokeThicknessMultipler;
                Point point;
                Point[] linePoints;
                Tuple<Point, Point>[] perpendicularLines;
                AnotationMeasurementItemShape.GetMeasurementPoints(measurementItem, 5 * strokeThicknessMultipler, out point, out linePoints, out perpendicularLines);
                var pt1 = linePoints[0];
                var pt2 = linePoints[1];
                // Turns the label to the first segment's angle in degrees, for example 45 from
                // (0,0) to (10,10); this needs at least two points.
                double labelRotation = Math.Atan2(pt2.Y - pt1.Y, pt2.X - pt1.X) / Math.PI * 180;

                if (linePath?.Data is PathGeometry linePathGeometry) {
                    var linePathFigure = linePathGeometry.Figures[0];
                    if (linePathFigure != null) {
                        linePathFigure.StartPoint = linePoints[0];
                        for (int n = 1; n < linePoints.Length; n++) {
                            (linePathFigure.Segments[n - 1] as LineSegment).Point = linePoints[n];
                        }
                    }
                }

                if (perpendicularPath?.Data is PathGeometry perpendicularPathGeometry) {
                    var perpendicularPathFigure = perpendicularPathGeometry.Figures[0];
                    if (perpendicularPathFigure != null) {
                        // Fills segments in the order MakeFigureCopy laid them out: start at the
                        // first tick's one end, draw to its other end, then for each later tick
                        // move without drawing to one end and draw to the other.
                        perpendicularPathFigure.StartPoint = perpendicularLines[0].Item1;
                        int segmentIndex = 0;
                        for (int n = 0; n < perpendicularLines.Length; n++) {
                            if (n > 0) {
                                (perpendicularPathFigure.Segments[segmentIndex] as LineSegment).Point = perpendicularLines[n].Item1;
                                segmentIndex++;
                            }
                            (perpendicularPathFigure.Segments[segmentIndex] as LineSegment).Point = perpendicularLines[n].Item2;
                            segmentIndex++;
                        }
                    }
                }

                // The label's top-left corner sits on the first point, and its render transform
                // shifts, turns and scales it around that corner.
                Canvas.SetLeft(label, point.X);
                Canvas.SetTop(label, point.Y);
                if (label.RenderTransform is TransformGroup transformGroup) {
                    foreach (var transform in transformGroup.Children) {
                        if (transform is TranslateTransform transformTranslate) {
                            transformTranslate.X = offsetX;
                            transformTranslate.Y = offsetY;
                        } else if(transform is ScaleTransform transformScale) {
                            transformScale.ScaleX = 1 * strokeThicknessMultipler;
                            transformScale.ScaleY = 1 * strokeThicknessMultipler;
                        } else if (transform is RotateTransform transformRotate) {
                            transformRotate.Angle = labelRotation;
                        }
                    }
                }
                // The paths are shifted by the offset times the multiplier, matching the label's
                // shift after its ScaleTransform.
                Canvas.SetLeft(linePath, offsetX * strokeThicknessMultipler);
                Canvas.SetTop(linePath, offsetY * strokeThicknessMultipler);
                Canvas.SetLeft(perpendicularPath, offsetX * strokeThicknessMultipler);
                Canvas.SetTop(perpendicularPath, offsetY * strokeThicknessMultipler);
            }

        }

        /// <summary>
        /// Gets the positions of the points in the measurement shape.
        /// </summary>
        /// <param name="measurementItem">The measurement item to use.</param>
        /// <param name="labelPoint">Point for the label text.</param>
        /// <param name="linePoints">Points to draw the line.</param>
        /// <param name="perpendicularLines">Coordinates to draw the perpendicular lines.</param>
        public static void GetMeasurementPoints(AnotationMeasurementItem measurementItem, double perpendicularOffset, out Point labelPoint, out Point[] linePoints, out Tuple<Point, Point>[] perpendicularLines) {

            linePoints = new Point[measurementItem.Points.Count];
            for (int n = 0; n < measurementItem.Points.Count; n++) {
                linePoints[n] = measurementItem.Points[n].GetPoint();
            }

            labelPoint = linePoints[0];

            perpendicularLines = new Tuple<Point, Point>[measurementItem.Points.Count];
            for (int n = 0; n < linePoints.Length; n++) {
                // An end point has only one neighbour, so the first point treats point 1 as its
                // previous point and the last point treats the one before it as its next.
                var prev = linePoints[n == 0 ? 1 : n - 1];
                var curr = linePoints[n];
                var next = linePoints[n >= linePoints.Length - 1 ? n - 1 : n + 1];
                var toPrevVector = curr - prev;
                var toNextVector = next - curr;
                toPrevVector.Normalize();
                toNextVector.Normalize();
                // Normalizing a zero-length vector, as two equal neighbouring points produce,
                // yields NaN; a zero vector stands in so the tick collapses onto its point.
                if (double.IsNaN(toPrevVector.X)) {
                    toPrevVector = new Vector(0, 0);
                }
                if (double.IsNaN(toNextVector.X)) {
                    toNextVector = new Vector(0, 0);
                }
                // End points turn their one direction by 90 degrees; inner points turn the average
                // of both directions, bisecting the corner: for (0,0), (10,0), (10,10) the middle
                // gives (-0.5, 0.5), about (-0.71, 0.71) once normalized.
                var perpendicularVector = n == 0 || n == linePoints.Length - 1 ? new Vector(-toPrevVector.Y, toPrevVector.X) : new Vector(-(toPrevVector.Y + toNextVector.Y) / 2, (toPrevVector.X + toNextVector.X) / 2);
                perpendicularVector.Normalize();
                if (double.IsNaN(perpendicularVector.X)) {
                    perpendicularVector = new Vector(0, 0);
                }
                // Each tick reaches the offset to both sides: with offset 5, point (0,0) of a line
                // to (10,0) gets the tick from (0,-5) to (0,5).
                perpendicularLines[n] = new Tuple<Point, Point>(curr + perpendicularVector * perpendicularOffset, curr - perpendicularVector * perpendicularOffset);
             }
        }

    }

}
