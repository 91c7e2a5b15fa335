/*
 * Models a distance annotation between two points and draws it on a WPF canvas.
 * AnotationMeasurement holds the From and To points plus the real length in centimeters that the
 * From–To segment stands for. It uses that ratio to turn any pixel distance into centimeters,
 * caching the ratio and clearing it whenever an endpoint changes. Drawing goes through an
 * IMeasurementShape: MakeFigure builds its Canvas, and UpdateFigure repositions lines, end ticks
 * and a centimeter or millimeter label. The zoom behaviour read from the host canvas supplies a
 * scale whose inverse keeps strokes, ticks and text the same size on screen, and a scale change
 * forces a redraw.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Xml;
using System.Xml.Serialization;
using Dornebex.Noah.Lib.Serialization;

namespace Dornebex.Noah.Lib
{
    /// <summary>
    /// Install attaches an instance as the one measurement of an AnotationsFile, replacing any
    /// previous one. The From and To setters rewire change notifications so the cached scale stays
    /// in step with the endpoints.
    /// </summary>
    public class AnotationMeasurement : IAnotationObject, IAnotationNeedZoomAndPan, ICustomXmlSerializer
    {
        // made of a start point and an end point
        private AnotationPoint from;
        /// <summary>
        /// Endpoint handlers are subscribed only through the From and To setters. Assign through
        /// those properties, not these fields, or point changes will no longer reset the cached
        /// scale.
        /// </summary>
        private AnotationPoint to;

        public AnotationPoint From
        {
            get { return from; }
            // Unsubscribes from the old point before subscribing to the new one, so a replaced
            // point no longer affects this measurement. Null is allowed, and the scale is always
            // reset because the reference segment changed.
            set
            {
                if (from != null)
                {
                    from.PropertyChanged -= Points_PropertyChanged;
                }
                from = value;
                if (from != null)
                {
                    from.PropertyChanged += Points_PropertyChanged;
                }
                measurementScale = Double.NaN;
            }
        }

        public AnotationPoint To
        {
            get { return to; }
            // Same rewiring as From. Without the unsubscribe, edits to a replaced point would
            // still clear the scale and raise DistanceChanged.
            set
            {
                if (to != null)
                {
                    to.PropertyChanged -= Points_PropertyChanged;
                }
                to = value;
                if (to != null)
                {
                    to.PropertyChanged += Points_PropertyChanged;
                }
                measurementScale = Double.NaN;
            }
        }

        /// <summary>
        /// Real-world length of the From–To segment. GetDistance divides it by the segment's pixel
        /// length, and a value of zero or less leaves the label empty.
        /// </summary>
        public double Centimeters { get; set; } = 0;

        /// <summary>
        /// Raised when an endpoint reports a property named "this". It is not raised by the From
        /// and To setters or by a change to Centimeters.
        /// </summary>
        public event EventHandler DistanceChanged;

        /// <summary>
        /// Cached pixel length of From–To. NaN means unknown and makes GetDistance recompute it on
        /// its next call.
        /// </summary>
        private double measurementScale = Double.NaN;

        private IZoomAndPanBehavior zoomAndPanBehavior;

        IZoomAndPanBehavior IAnotationNeedZoomAndPan.ZoomAndPanBehavior
        {
            get { return zoomAndPanBehavior; }
            // Swaps the subscription only when a different instance is set, so assigning the same
            // behaviour twice adds no duplicate handler. Setting null detaches the handler, as
            // Delete does.
            set
            {
                if (!Object.ReferenceEquals(zoomAndPanBehavior, value))
                {
                    if (zoomAndPanBehavior != null)
                    {
                        zoomAndPanBehavior.PropertyChanged -= ZoomAndPanBehavior_PropertyChanged;
                    }
                    zoomAndPanBehavior = value;
                    if (zoomAndPanBehavior != null)
                    {
                        zoomAndPanBehavior.PropertyChanged += ZoomAndPanBehavior_PropertyChanged;
                    }
                }
            }
        }

        public int Z { get; set; }

        private void Points_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only the whole-point notification named "this" counts here; other property names are
            // ignored.
            if (e.PropertyName == "this")
            {
                measurementScale = double.NaN;
                DistanceChanged?.Invoke(this, e);
            }
        }

        /// <summary>
        /// Renderer created by MakeFigure. Until then it is null, which makes Figure null and
        /// UpdateFigure do nothing.
        /// </summary>
        private IMeasurementShape measurementShape;

        /// <summary>
        /// Kept out of XmlSerializer output; the canvas is built from the points on demand by
        /// GetFrameworkElement or Install.
        /// </summary>
        [XmlIgnore]
        public Canvas Figure => measurementShape?.Figure;

        /// <summary>
        /// Each call builds a fresh AnotationMeasurementShape1 and Canvas and replaces the previous
        /// renderer, so Figure then refers to the new canvas. Install and GetFrameworkElement call
        /// it only while Figure is null. The new figure is laid out at once from the current points
        /// and label.
        /// </summary>
        public Canvas MakeFigure()
        {
            measurementShape = new AnotationMeasurementShape1();
            measurementShape.MakeFigure(this);
            measurementShape.UpdateFigure(this);
            return measurementShape.Figure;
        }

        public void UpdateFigure(bool forceUpdate = false)
        {
            measurementShape?.UpdateFigure(this, forceUpdate);
        }

        /// <summary>
        /// Creates the figure on first request and returns the same canvas afterwards.
        /// </summary>
        public FrameworkElement GetFrameworkElement()
        {
            if (Figure == null)
            {
                return MakeFigure();
            }
            else
            {
                return Figure;
            }
        }

        /// <summary>
        /// Writes the two points and the centimeter value under the element names that Deserialize
        /// reads back. The zoom behaviour and the figure are not written.
        /// </summary>
        public void Serialize(CustomXmlSerializer xml)
        {
            xml.WriteObject("from", From);
            xml.WriteObject("to", To);
            xml.WriteDouble("centimeters", Centimeters);
        }

        public void Deserialize(CustomXmlDeserializer xml, XmlNode node)
        {
            // Goes through the property setters, so point handlers are attached and the cached
            // scale is reset. A missing centimeters value becomes 0, which leaves the label empty.
            From = xml.ReadObject<AnotationPoint>("from", node);
            To = xml.ReadObject<AnotationPoint>("to", node);
            Centimeters = xml.ReadDouble("centimeters", node).GetValueOrDefault();
        }

        /// <summary>
        /// Euclidean distance in canvas units; for a=(0,0) and b=(30,40) it returns 50. Both points
        /// must be non-null.
        /// </summary>
        public static double GetPixelDistance(AnotationPoint a, AnotationPoint b)
        {
            double c = Math.Sqrt(
                Math.Pow(b.X - a.X, 2) +
                Math.Pow(b.Y - a.Y, 2)
            );
            return c;
        }

        /// <summary>
        /// Converts the pixel distance a–b into centimeters, using the From–To segment as the
        /// reference. Example: From (0,0), To (100,0) and Centimeters 5 give a scale of 100 px, so
        /// an a–b distance of 40 px yields 40 × 5 / 100 = 2 cm.
        /// </summary>
        public double GetDistance(AnotationPoint a, AnotationPoint b)
        {
            // is is measurement scale known?
            if (Double.IsNaN(measurementScale))
            {
                // Computed lazily and kept until an endpoint changes; From and To must both be set
                // by this point.
                measurementScale = GetPixelDistance(From, To);
            }

            // A zero-length reference, with From equal to To, gives 0, and the method then returns
            // NaN instead of dividing by zero.
            if (measurementScale > 0)
            {
                double aToBPixel = GetPixelDistance(a, b);
                double aToBCentimeter = aToBPixel * Centimeters / measurementScale;
                return aToBCentimeter;
            }

            return Double.NaN;
        }

        /// <summary>
        /// Order matters here. The figure must exist before it is inserted. The zoom behaviour must
        /// be attached before the forced update, so strokes and text use the canvas's current
        /// scale. The file's previous measurement is deleted before this one takes its place.
        /// </summary>
        void IAnotationObject.Install(
            System.Windows.Controls.Canvas canvas,
            AnotationsFile anotations,
            int? canvasIndex
        )
        {
            if (Figure == null)
            {
                MakeFigure();
            }
            if (canvas != null)
            {
                // A null canvasIndex appends the figure after all existing children, which draws
                // it above them. An index beyond the count makes Insert throw.
                canvas.Children.Insert(canvasIndex ?? canvas.Children.Count, Figure);

                (this as IAnotationNeedZoomAndPan).ZoomAndPanBehavior = canvas.GetValue(AnotationsDependencyProperty.ZoomAndPanBehaviorProperty) as IZoomAndPanBehavior;

                UpdateFigure(forceUpdate: true);
            }
            // Deleting the previous measurement also removes its figure from the same canvas and
            // detaches its zoom behaviour.
            if (anotations != null)
            {
                ((IAnotationObject)anotations.Measurement)?.Delete(canvas, anotations);
                anotations.Measurement = this;
            }
        }

        /// <summary>
        /// Removes the figure from the canvas when both exist and clears the file's Measurement
        /// slot, whatever object it holds. It then sets the zoom behaviour to null so this object
        /// stops reacting to scale changes. The figure itself is kept, so a later Install can reuse
        /// it.
        /// </summary>
        void IAnotationObject.Delete(
            System.Windows.Controls.Canvas canvas,
            AnotationsFile anotations
        )
        {
            if (Figure != null)
            {
                canvas?.Children.Remove(Figure);
            }
            if (anotations?.Measurement != null)
            {
                anotations.Measurement = null;
            }
            (this as IAnotationNeedZoomAndPan).ZoomAndPanBehavior = null;
        }

        private void ZoomAndPanBehavior_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (sender is IZoomAndPanBehavior zoomAndPan)
            {
                // Only a Scale change or a null argument forces a redraw, since f, the inverse of
                // Scale, sets stroke thickness, tick length and label size.
                if (e == null || e.PropertyName == "Scale")
                {
                    UpdateFigure(forceUpdate: true);
                }
            }
        }

        /// <summary>
        /// The forced update refreshes geometry and re-measures the label even when its text is
        /// unchanged.
        /// </summary>
        public void Redraw()
        {
            UpdateFigure(forceUpdate: true);
        }

        /// <summary>
        /// Yields From, then To; either may be null if it was never set.
        /// </summary>
        public IEnumerable<AnotationPoint> EnumeratePoints()
        {
            yield return From;
            yield return To;
        }
    }

    /// <summary>
    /// Alternative renderer: one black path holding the main line and two end ticks, plus a label
    /// shifted to one side of the midpoint and a white drop shadow. Its Canvas has the path at
    /// child index 0 and the label at index 1, and UpdateFigure relies on that order.
    /// </summary>
    public class AnotationMeasurementShape : IMeasurementShape
    {
        private Canvas figure;

        public Canvas Figure => figure;

        public void MakeFigure(AnotationMeasurement measurement)
        {
            Path path = null;
            TextBlock label = null;

            double f = 1 / ((measurement as IAnotationNeedZoomAndPan)?.ZoomAndPanBehavior?.Scale ?? 1);

            // Children are created only on the first call. Later calls reuse them and rebuild only
            // the path geometry.
            if (figure == null)
            {
                figure = new Canvas();

                path = new Path
                {
                    StrokeLineJoin = PenLineJoin.Bevel,
                    StrokeStartLineCap = PenLineCap.Triangle,
                    StrokeEndLineCap = PenLineCap.Triangle,
                };
                figure.Children.Add(path);

                // UpdateFigure finds each transform by type. Applied in this order, they centre
                // the label, then rotate it with the line, then size it by the zoom factor.
                TransformGroup transforms = new TransformGroup();
                transforms.Children.Add(new TranslateTransform());
                transforms.Children.Add(new RotateTransform());
                transforms.Children.Add(new ScaleTransform());

                label = new TextBlock
                {
                    Text = "",
                    FontSize = 12,
                    Background = Brushes.White,
                    TextAlignment = TextAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                    RenderTransform = transforms,
                };

                figure.Children.Add(label);
            }

            // Tags the canvas with the measurement it draws, through the attached property, on
            // every call.
            figure.SetValue(AnotationsDependencyProperty.AnotationObjectSourceProperty, measurement);

            path = figure.Children[0] as Path;
            path.Stroke = new SolidColorBrush(Colors.Black);
            // Three figures in a fixed order: the main line, the tick at From, then the tick at
            // To. Each has one stroked segment whose points UpdateFigure fills in.
            PathGeometry pathData = new PathGeometry();
            PathFigure pathFigure = new PathFigure();
            LineSegment lineSegment = new LineSegment
            {
                IsStroked = true,
            };
            pathFigure.Segments.Add(lineSegment);
            PathFigure perpendicularsFigure = new PathFigure();
            perpendicularsFigure.Segments.Add(new LineSegment() { IsStroked = true });
            PathFigure perpendicularsFigure2 = new PathFigure();
            perpendicularsFigure2.Segments.Add(new LineSegment() { IsStroked = true });
            pathData.Figures.Add(pathFigure);
            pathData.Figures.Add(perpendicularsFigure);
            pathData.Figures.Add(perpendicularsFigure2);
            path.Data = pathData;
        }

        /// <summary>
        /// Rewrites the label only when its text differs or forceUpdate is set. It then always
        /// repositions the line, ticks, label and shadow from the current points and zoom.
        /// </summary>
        public virtual void UpdateFigure(AnotationMeasurement measurement, bool forceUpdate = false)
        {
            if (figure != null)
            {
                Path path = figure.Children[0] as Path;
                TextBlock label = figure.Children[1] as TextBlock;

                // label

                string labelStr = String.Empty;
                // Above 1 cm the label shows centimeters, otherwise millimeters, with grouping and
                // up to two decimals in invariant culture. Examples: 1234.5 gives " 1,234.5cm ",
                // 0.25 gives " 2.5mm " and exactly 1 gives " 10mm ". Zero or less gives an empty
                // label.
                if (measurement.Centimeters > 0)
                {
                    if (measurement.Centimeters > 1)
                    {
                        labelStr = " " + measurement.Centimeters.ToString("#,##0.##", System.Globalization.CultureInfo.InvariantCulture).TrimEnd('.') + "cm ";
                    }
                    else
                    {
                        labelStr = " " + (measurement.Centimeters * 10).ToString("#,##0.##", System.Globalization.CultureInfo.InvariantCulture).TrimEnd('.') + "mm ";
                    }
                }

                // UI update 
                if (labelStr != label.Text || forceUpdate)
                {
                    // UpdateLayout refreshes DesiredSize, which the centering transform below
                    // reads. Without it the label would be centred using the previous text's size.
                    path.ToolTip = labelStr;
                    label.ToolTip = labelStr;
                    label.Text = labelStr;
                    label.InvalidateMeasure();
                    label.UpdateLayout();
                }

                // geometry update

                PathGeometry pathGeometry = path?.Data as PathGeometry;

                if (pathGeometry != null)
                {
                    // f is the inverse of the view scale. At zoom 2 it is 0.5, so a thickness of
                    // 1.3 becomes 0.65 canvas units and still shows as 1.3 pixels.
                    double f = 1 / ((measurement as IAnotationNeedZoomAndPan)?.ZoomAndPanBehavior?.Scale ?? 1);
                    path.StrokeThickness = 1.3 * f;
                    // The shadow is created once; afterwards only its size and direction are
                    // updated.
                    if (figure.Effect == null)
                    {
                        // see https://learn.microsoft.com/en-us/dotnet/api/system.windows.media.effects.dropshadoweffect?view=windowsdesktop-7.0
                        figure.Effect = new System.Windows.Media.Effects.DropShadowEffect
                        {
                            Color = Colors.White,
                            Opacity = 1,
                            RenderingBias = System.Windows.Media.Effects.RenderingBias.Quality,
                        };
                    }

                    // Ticks reach 4·f on each side and the label sits 9·f from the midpoint, so
                    // both keep a constant size on screen.
                    GetMeasurementPoints(measurement, perpendicularOffset: 4 * f, labelOffset: 9 * f, out Point startPoint, out Point endPoint, out Point labelPoint, out Tuple<Point, Point>[] perpendicularLines);

                    // Angle of the line in degrees from the x axis, with y pointing down; From
                    // (0,0) to (0,100) gives 90.
                    double angle = Math.Atan2(endPoint.Y - startPoint.Y, endPoint.X - startPoint.X) * (180.0 / Math.PI);

                    // Negating the line angle turns the shadow with the line, plus a fixed 50°
                    // offset. Blur and depth scale with f.
                    if (figure.Effect is System.Windows.Media.Effects.DropShadowEffect dropShadowSffect)
                    {
                        dropShadowSffect.BlurRadius = 3 * f;
                        dropShadowSffect.ShadowDepth = 1 * f;
                        dropShadowSffect.Direction = (0 - angle) - 50;
                    }

                    // The main line always occupies figure 0, as set up by MakeFigure.
                    PathFigure mainLineFigure = pathGeometry.Figures[0];
                    if (mainLineFigure != null)
                    {
                        mainLineFigure.StartPoint = startPoint;
                        (mainLineFigure.Segments[0] as LineSegment).Point = endPoint;
                    }

                    // Figures 1 and 2 receive ticks 0 and 1; the loop stops when either collection
                    // runs out.
                    for (int i = 0, j = 1; i < perpendicularLines.Length && j < pathGeometry.Figures.Count; i++, j++)
                    {
                        PathFigure perpendicularLineFigure = pathGeometry.Figures[j];
                        if (perpendicularLineFigure != null)
                        {
                            perpendicularLineFigure.StartPoint = perpendicularLines[i].Item1;
                            (perpendicularLineFigure.Segments[0] as LineSegment).Point = perpendicularLines[i].Item2;
                        }
                    }

                    // SetLeft and SetTop place the label's corner at labelPoint. The translate
                    // then shifts the label by half its size, so its centre lands on labelPoint
                    // and the rotation turns about that centre.
                    Canvas.SetLeft(label, labelPoint.X);
                    Canvas.SetTop(label, labelPoint.Y);

                    TransformGroup transformGroup = label.RenderTransform as TransformGroup;
                    if (transformGroup != null)
                    {
                        foreach (var transform in transformGroup.Children)
                        {
                            if (transform is TranslateTransform translateTransform)
                            {
                                translateTransform.X = -(label.DesiredSize.Width / 2);
                                translateTransform.Y = -(label.DesiredSize.Height / 2);
                            }
                            else if (transform is ScaleTransform scaleTransform)
                            {
                                scaleTransform.ScaleX = 1 * f;
                                scaleTransform.ScaleY = 1 * f;
                            }
                            else if (transform is RotateTransform rotateTransform)
                            {
                                rotateTransform.Angle = angle;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Example with From (0,0), To (100,0) and offsets 4 and 9: ab is (1,0) and its normal is
        /// (0,1). The ticks run from (0,4) to (0,-4) and from (100,4) to (100,-4), and the label
        /// point is (50,-9), above the line because y grows downward.
        /// </summary>
        public static void GetMeasurementPoints(AnotationMeasurement measurement, double perpendicularOffset, double labelOffset, out Point startPoint, out Point endPoint, out Point labelPoint, out Tuple<Point, Point>[] perpendicularLines)
        {
            Point a = measurement.From.GetPoint();
            Point b = measurement.To.GetPoint();

            startPoint = a;
            endPoint = b;

            Vector ab = b - a;
            double length = ab.Length;
            ab.Normalize();
            // Normalizing a zero vector, when From equals To, yields NaN components. The zero
            // vector is used instead, so every point collapses onto From rather than becoming NaN.
            if (Double.IsNaN(ab.X))
            {
                ab = new Vector(0, 0);
            }
            // The normal is ab rotated a quarter turn; each tick spans perpendicularOffset on both
            // sides of its endpoint.
            Vector normalAB = new Vector(-ab.Y, ab.X); // Perpendicular vector to AB

            perpendicularLines = new Tuple<Point, Point>[]
            {
                new Tuple<Point, Point> (
                    a + normalAB * perpendicularOffset,
                    a - normalAB * perpendicularOffset
                ),
                new Tuple<Point, Point> (
                    b + normalAB * perpendicularOffset,
                    b - normalAB * perpendicularOffset
                ),
            };

            labelPoint = a + ab * (length / 2);

            // a point above the segment
            labelPoint = labelPoint - normalAB * labelOffset;
        }
    }

    /// <summary>
    /// Default renderer, used by AnotationMeasurement.MakeFigure. It draws five copies of the same
    /// line, ticks and label: four semi-transparent white copies shifted up, right, down and left,
    /// then a black copy on top, which leaves a white outline around the black drawing. Each copy
    /// owns three consecutive children: path A, the line broken where the label sits; path B, the
    /// two end ticks; and the label. They sit at indices copyIndex·3, +1 and +2.
    /// </summary>
    public class AnotationMeasurementShape1 : IMeasurementShape
    {
        private Canvas figure;

        public Canvas Figure => figure;

        public void MakeFigure(AnotationMeasurement measurement)
        {
            double f = 1 / ((measurement as IAnotationNeedZoomAndPan)?.ZoomAndPanBehavior?.Scale ?? 1);

            if (figure == null)
            {
                figure = new Canvas();
            }

            figure.SetValue(AnotationsDependencyProperty.AnotationObjectSourceProperty, measurement);

            SolidColorBrush color = new SolidColorBrush(Color.FromArgb(150, 255, 255, 255)); // Example: Semi-transparent white

            // Copies must be made in index order, because MakeFigureCopy appends children and then
            // addresses them by index. Copy 4 is added last, so it is drawn above the outline
            // copies.
            MakeFigureCopy(measurement, figure, 0, color);
            MakeFigureCopy(measurement, figure, 1, color);
            MakeFigureCopy(measurement, figure, 2, color);
            MakeFigureCopy(measurement, figure, 3, color);
            MakeFigureCopy(measurement, figure, 4, Brushes.Black);
        }

        /// <summary>
        /// Adds a copy's three children only when the canvas does not yet hold them, then always
        /// installs fresh geometry. The count test works because copies are created in order: copy
        /// 0 needs fewer than 2 children, copy 1 fewer than 5, and so on.
        /// </summary>
        public void MakeFigureCopy(AnotationMeasurement measurement, Canvas container, int copyIndex, Brush color)
        {
            Path pathA = null;
            Path pathB = null;
            TextBlock label = null;

            if (container.Children.Count < copyIndex * 3 + 2)
            {
                pathA = new Path();
                container.Children.Add(pathA);
                pathB = new Path();
                container.Children.Add(pathB);

                TransformGroup transforms = new TransformGroup();
                transforms.Children.Add(new TranslateTransform());
                transforms.Children.Add(new RotateTransform());
                transforms.Children.Add(new ScaleTransform());

                // The almost invisible background is a non-null brush, so the label's whole box,
                // not just its glyphs, takes part in hit testing.
                label = new TextBlock
                {
                    Text = "",
                    FontSize = 14,
                    FontWeight = FontWeights.Bold,
                    Foreground = color,
                    Background = new SolidColorBrush(Color.FromArgb(1, 0, 0, 0)),
                    TextAlignment = TextAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                    RenderTransform = transforms,
                };

                container.Children.Add(label);
            }

            // Children are always fetched by index, so copies created on an earlier call are
            // reused.
            pathA = figure.Children[copyIndex * 3] as Path;
            pathB = figure.Children[copyIndex * 3 + 1] as Path;
            label = figure.Children[copyIndex * 3 + 2] as TextBlock;

            pathA.Stroke = color;
            // Path A is one figure with three segments: stroked to the label's left edge, an
            // unstroked jump across the label, then stroked on to the end.
            PathGeometry pathData = new PathGeometry();
            PathFigure pathFigure = new PathFigure();
            LineSegment lineSegmentA = new LineSegment
            {
                IsStroked = true,
            };
            LineSegment lineSegmentB = new LineSegment
            {
                IsStroked = false,
            };
            LineSegment lineSegmentC = new LineSegment
            {
                IsStroked = true,
            };
            pathFigure.Segments.Add(lineSegmentA);
            pathFigure.Segments.Add(lineSegmentB);
            pathFigure.Segments.Add(lineSegmentC);
            pathData.Figures.Add(pathFigure);
            pathA.Data = pathData;


            pathB.Stroke = color;
            // Path B follows the same pattern for the ticks: stroked across the tick at From, an
            // unstroked move to the tick at To, then stroked across it.
            pathData = new PathGeometry();
            pathFigure = new PathFigure();
            LineSegment lineSegmentD = new LineSegment
            {
                IsStroked = true,
            };
            LineSegment lineSegmentE = new LineSegment
            {
                IsStroked = false,
            };
            LineSegment lineSegmentF = new LineSegment
            {
                IsStroked = true,
            };
            pathFigure.Segments.Add(lineSegmentD);
            pathFigure.Segments.Add(lineSegmentE);
            pathFigure.Segments.Add(lineSegmentF);
            pathData.Figures.Add(pathFigure);
            pathB.Data = pathData;
        }

        /// <summary>
        /// Updates the copies in the order they were created. The outline shift d of 1.25 moves the
        /// paths by d·f canvas units and moves the labels by d in their own rotated and scaled
        /// frame.
        /// </summary>
        public virtual void UpdateFigure(AnotationMeasurement measurement, bool forceUpdate = false)
        {
            if (figure != null)
            {
                double d = 1.25;
                UpdateFigure(measurement, 0, 0, -d, forceUpdate);
                UpdateFigure(measurement, 1, d, 0, forceUpdate);
                UpdateFigure(measurement, 2, 0, d, forceUpdate);
                UpdateFigure(measurement, 3, -d, 0, forceUpdate);
                UpdateFigure(measurement, 4, 0, 0, forceUpdate);
            }
        }

        /// <summary>
        /// Updates one copy. Unlike AnotationMeasurementShape, it sets no tooltip, shadow or side
        /// offset for the label, which sits on the line inside path A's gap.
        /// </summary>
        public virtual void UpdateFigure(AnotationMeasurement measurement, int copyIndex, double offsetX, double offsetY, bool forceUpdate = false)
        {
            if (figure != null)
            {
                Path pathA = figure.Children[copyIndex * 3] as Path;
                Path pathB = figure.Children[copyIndex * 3 + 1] as Path;
                TextBlock label = figure.Children[copyIndex * 3 + 2] as TextBlock;

                // label

                string labelStr = String.Empty;
                // Same label format as AnotationMeasurementShape: 2.5 cm shows " 2.5cm " and 0.5
                // cm shows " 5mm ".
                if (measurement.Centimeters > 0)
                {
                    if (measurement.Centimeters > 1)
                    {
                        labelStr = " " + measurement.Centimeters.ToString("#,##0.##", System.Globalization.CultureInfo.InvariantCulture).TrimEnd('.') + "cm ";
                    }
                    else
                    {
                        labelStr = " " + (measurement.Centimeters * 10).ToString("#,##0.##", System.Globalization.CultureInfo.InvariantCulture).TrimEnd('.') + "mm ";
                    }
                }

                // UI update 
                if (labelStr != label.Text || forceUpdate)
                {
                    // UpdateLayout refreshes DesiredSize, which sets both the gap width and the
                    // label centering below.
                    label.Text = labelStr;
                    label.InvalidateMeasure();
                    label.UpdateLayout();
                }

                // geometry update

                double labelWidth = label.DesiredSize.Width;

                // The label's measured width is in unscaled text units. Multiplying it by f gives
                // its size on the canvas after the ScaleTransform, so the gap matches the text at
                // any zoom.
                double f = 1 / ((measurement as IAnotationNeedZoomAndPan)?.ZoomAndPanBehavior?.Scale ?? 1);
                pathA.StrokeThickness = 1.3 * f;
                pathB.StrokeThickness = 1.3 * f;
                GetMeasurementPoints(measurement, perpendicularOffset: 5 * f, labelWidth: labelWidth * f,
                    out Point lineAStart, out Point labelLeft, out Point labelRight, out Point lineBEnd, out Point labelCenter, out Tuple<Point, Point>[] perpendicularLines);

                // Angle of the whole From–To line in degrees; the label rotates by it to follow
                // the line.
                double angle = Math.Atan2(
                    lineBEnd.Y - lineAStart.Y,
                    lineBEnd.X - lineAStart.X) * (180.0 / Math.PI);


                PathGeometry geometryPathA = pathA?.Data as PathGeometry;
                if (geometryPathA != null)
                {
                    PathFigure pathFigureA = geometryPathA.Figures[0];
                    if (pathFigureA != null)
                    {
                        pathFigureA.StartPoint = lineAStart;
                        (pathFigureA.Segments[0] as LineSegment).Point = labelLeft;
                        (pathFigureA.Segments[1] as LineSegment).Point = labelRight;
                        (pathFigureA.Segments[2] as LineSegment).Point = lineBEnd;
                    }
                }

                PathGeometry geometryPathB = pathB?.Data as PathGeometry;
                // Tick endpoints come from perpendicularLines: item 0 is the tick at From, item 1
                // the tick at To.
                if (geometryPathB != null && geometryPathB.Figures[0] is PathFigure pathFigureB)
                {
                    pathFigureB.StartPoint = perpendicularLines[0].Item1;
                    (pathFigureB.Segments[0] as LineSegment).Point = perpendicularLines[0].Item2;
                    (pathFigureB.Segments[1] as LineSegment).Point = perpendicularLines[1].Item1;
                    (pathFigureB.Segments[2] as LineSegment).Point = perpendicularLines[1].Item2;
                }

                Canvas.SetLeft(label, labelCenter.X);
                Canvas.SetTop(label, labelCenter.Y);

                TransformGroup transformGroup = label.RenderTransform as TransformGroup;
                if (transformGroup != null)
                {
                    foreach (var transform in transformGroup.Children)
                    {
                        if (transform is TranslateTransform translateTransform)
                        {
                            // The offsets are added before rotation and scaling, so the outline
                            // shift follows the label's own orientation and zoom.
                            translateTransform.X = -(label.DesiredSize.Width / 2) + offsetX;
                            translateTransform.Y = -(label.DesiredSize.Height / 2) + offsetY;
                        }
                        else if (transform is ScaleTransform scaleTransform)
                        {
                            scaleTransform.ScaleX = 1 * f;
                            scaleTransform.ScaleY = 1 * f;
                        }
                        else if (transform is RotateTransform rotateTransform)
                        {
                            rotateTransform.Angle = angle;
                        }
                    }
                }

                // Moves the whole path by the copy's offset. For copy 4 the offset is zero, so the
                // black drawing stays exactly on the points.
                Canvas.SetLeft(pathA, offsetX * f);
                Canvas.SetTop(pathA, offsetY * f);
                Canvas.SetLeft(pathB, offsetX * f);
                Canvas.SetTop(pathB, offsetY * f);
            }
        }

        /// <summary>
        /// Splits the segment around its midpoint, leaving a gap of labelWidth for the label.
        /// Example: From (0,0), To (100,0) and labelWidth 20 give lineAEnd (40,0), labelPoint
        /// (50,0) and lineBStart (60,0). With perpendicularOffset 5, the ticks run from (0,5) to
        /// (0,-5) and from (100,5) to (100,-5). If labelWidth exceeds the length, the gap ends fall
        /// beyond From and To.
        /// </summary>
        public static void GetMeasurementPoints(AnotationMeasurement measurement, double perpendicularOffset, double labelWidth, out Point lineAStart, out Point lineAEnd, out Point lineBStart, out Point lineBEnd, out Point labelPoint, out Tuple<Point, Point>[] perpendicularLines)
        {
            // To calculate the measurement points
            Point a = measurement.From.GetPoint();
            Point b = measurement.To.GetPoint();

            Vector ab = b - a;
            double length = ab.Length;
            ab.Normalize();
            // For a zero-length segment Normalize gives NaN, so the zero vector is used and all
            // points and ticks collapse onto From.
            if (Double.IsNaN(ab.X))
            {
                ab = new Vector(0, 0);
            }
            double t = length / 2;

            // Point1 = First point of the segment
            // Point2 = Left corner of the label
            // Point3 = Right corner of the label
            // Point4 = Last point of the segment

            lineAStart = a;
            lineAEnd = a + ab * (t - labelWidth / 2);
            labelPoint = a + ab * t;
            lineBStart = a + ab * (t + labelWidth / 2);
            lineBEnd = b;

            // to calculate the perpendicular lines positions
            Vector normalAB = new Vector(-ab.Y, ab.X); // Perpendicular vector to AB

            // The normal is ab rotated a quarter turn; each tick reaches perpendicularOffset on
            // both sides of its endpoint.
            perpendicularLines = new Tuple<Point, Point>[]
            {
                new Tuple<Point, Point> (
                    a + normalAB * perpendicularOffset,
                    a - normalAB * perpendicularOffset
                ),
                new Tuple<Point, Point> (
                    b + normalAB * perpendicularOffset,
                    b - normalAB * perpendicularOffset
                ),
            };
        }
    }
}
