using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Xml;
using System.Xml.Serialization;
using Dornebex.Noah.Lib.Serialization;

namespace Dornebex.Noah.Lib {
    /// <summary>
    /// Measurement of distance between points.
    /// </summary>
    public class AnotationMeasurementItem : IAnotationObject, IAnotationNeedZoomAndPan, ICustomXmlSerializer {
        /// <summary>
        /// Measurement of distance between points.
        /// </summary>
        private AnotationMeasurement measurement;

        /// <summary>
        /// Measurement of distance between points.
        /// </summary>
        public AnotationMeasurement Measurement {
            // Changing the measurement moves the DistanceChanged subscription to the new object,
            // so an old measurement cannot keep redrawing this item, and then forces a redraw.
            get => this.measurement;
            set {
                if (this.measurement != value) {
                    if (this.measurement != null) {
                        this.measurement.DistanceChanged -= this.Measurement_DistanceChanged;
                    }
                    this.measurement = value;
                    if (this.measurement != null) {
                        this.measurement.DistanceChanged += this.Measurement_DistanceChanged;
                    }
                    this.UpdateFigure(true);
                }
            }
        }

        /// <summary>
        /// Label for the measurement.
        /// </summary>
        public string Label { get; set; }

        /// <summary>
        /// The coordinates of the points to be measured.
        /// </summary>
        public List<AnotationPoint> Points { get; set; } = new List<AnotationPoint>();

        /// <summary>
        /// Depth.
        /// </summary>
        public int Z { get; set; }

        /// <summary>
        /// Zoom and pan behavior object.
        /// </summary>
        private IZoomAndPanBehavior zoomAndPanBehavior;

        /// <summary>
        /// Zoom and pan behavior object.
        /// </summary>
        IZoomAndPanBehavior IAnotationNeedZoomAndPan.ZoomAndPanBehavior {
            // The subscription moves with the value. Delete sets this to null to detach the item
            // from the control's zoom events.
            get => this.zoomAndPanBehavior;
            set {
                if (this.zoomAndPanBehavior != value) {
                    if (this.zoomAndPanBehavior != null) {
                        this.zoomAndPanBehavior.PropertyChanged -= this.ZoomAndPanBehavior_PropertyChanged;
                    }
                    this.zoomAndPanBehavior = value;
                    if (this.zoomAndPanBehavior != null) {
                        this.zoomAndPanBehavior.PropertyChanged += this.ZoomAndPanBehavior_PropertyChanged;
                    }
                }
            }
        }

        private void Measurement_DistanceChanged(object sender, EventArgs e) {
            this.UpdateFigure(true);
        }

        /// <summary>
        /// Returns figure that is displaying the measurement item.
        /// </summary>
        [XmlIgnore]
        public System.Windows.Controls.Canvas Figure => this.measurementItemShape?.Figure;

        /// <summary>
        /// Shape object that draws the figure.
        /// </summary>
        IMeasurementItemShape measurementItemShape;

        /// <summary>
        /// Makes a figure that displays the measurement item.
        /// </summary>
        public System.Windows.Controls.Canvas MakeFigure() {
            if (this.measurementItemShape == null) {
                this.measurementItemShape = new AnotationMeasurementItemShape();
            }
            this.measurementItemShape.MakeFigure(this);
            this.measurementItemShape.UpdateFigure(this);
            return this.measurementItemShape.Figure;
        }

        /// <summary>
        /// Updates the figure to match the measurement item.
        /// </summary>
        /// <param name="forceUpdate">If true, then updates regardless of other settings.</param>
        public void UpdateFigure(bool forceUpdate = false) {
            if (this.measurementItemShape != null) {
                this.measurementItemShape.UpdateFigure(this, forceUpdate);
            }
        }

        /// <summary>
        /// Calculates the total distance between points in pixels.
        /// </summary>
        /// <returns>Returns the total distance in pixels.</returns>
        public double GetDistance() {
            // Without a calibrated measurement, or with NaN centimetres, the distance is 0, which
            // the label shows as " 0mm ". Fewer than two points also give 0.
            if (this.Measurement == null || double.IsNaN(this.Measurement.Centimeters)) {
                return 0;
            }
            double result = 0;
            for (int n = 1; n < Points.Count; n++) {
                result += Measurement.GetDistance(Points[n - 1], Points[n]);
            }
            return result;
        }

        /// <summary>
        /// Gets the drawing figure object for the measurement.
        /// </summary>
        /// <returns>The drawing figure object for the measurement.</returns>
        public FrameworkElement GetFrameworkElement() {
            if (this.Figure == null) {
                return this.MakeFigure();
            }
            return this.Figure;
        }

        /// <summary>
        /// Serializes the anotation to an xml format.
        /// </summary>
        /// <param name="xml">An object that can be used for serializing.</param>
        public void Serialize(CustomXmlSerializer xml) {
            xml.WriteString("label", this.Label);
            // Only the label and points are written; Measurement and Z are not saved here.
            xml.WriteEnumerable<AnotationPoint>("points", this.Points, item => item.Serialize(xml), itemElementName: "p");
        }

        /// <summary>
        /// Deserializes the anotation from the xml data.
        /// </summary>
        /// <param name="xml">An object that can be used for deserializing.</param>
        /// <param name="node">Xml node with the data.</param>
        public void Deserialize(CustomXmlDeserializer xml, XmlNode node) {
            this.Label = xml.ReadString("label", node);
            this.Points = xml.DeserializeEnumerable<AnotationPoint>("points", "p", node, itemNode => {
                var point = new AnotationPoint();
                point.Deserialize(xml, itemNode);
                return point;
            }) ?? new List<AnotationPoint>();
        }

        /// <summary>
        /// Installs the anotation object to the host control.
        /// </summary>
        /// <param name="canvas">Target canvas.</param>
        /// <param name="anotations">The collection where to add the anotation.</param>
        /// <param name="canvasIndex">The index where to insert figure relative to other figures.</param>
        void IAnotationObject.Install(Canvas canvas, AnotationsFile anotations, int? canvasIndex) {
            // The figure must exist before it is inserted. The zoom behavior is read from the
            // canvas and attached before the forced update, so stroke scale is right at first
            // paint.
            if (this.Figure == null) {
                this.MakeFigure();
            }
            if (canvas != null) {
                canvas.Children.Insert(canvasIndex ?? canvas.Children.Count, this.Figure);
                ((IAnotationNeedZoomAndPan)this).ZoomAndPanBehavior = canvas.GetValue(AnotationsDependencyProperty.ZoomAndPanBehaviorProperty) as IZoomAndPanBehavior;
                this.UpdateFigure(true);
            }
            if (anotations != null) {
                if (anotations.MeasurementItems == null) {
                    anotations.MeasurementItems = new List<AnotationMeasurementItem>();
                }
                anotations.MeasurementItems.Add(this);
                this.Measurement = anotations.Measurement;
            }
        }

        /// <summary>
        /// Removes the anotation object from the anotation control.
        /// </summary>
        /// <param name="canvas">Target canvas.</param>
        /// <param name="anotations">Anotations object that belongs to the control.</param>
        void IAnotationObject.Delete(Canvas canvas, AnotationsFile anotations) {
            // A canvas is required here whenever a figure exists, unlike in Install.
            if (this.Figure != null) {
                canvas.Children.Remove(this.Figure);
            }
            if (anotations != null && anotations.MeasurementItems != null) {
                anotations.MeasurementItems.Remove(this);
            }
            ((IAnotationNeedZoomAndPan)this).ZoomAndPanBehavior = null;
            this.Measurement = null;
        }

        /// <summary>
        /// Changes of the anotations control zoom and pan behavior.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event data.</param>
        private void ZoomAndPanBehavior_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            if (sender is IZoomAndPanBehavior behavior) {
                // A null event argument is treated as "everything changed"; otherwise only Scale
                // changes trigger a redraw.
                if (e == null || e.PropertyName == nameof(IZoomAndPanBehavior.Scale)) {
                    this.UpdateFigure(true);
                }
            }
        }

        /// <summary>
        /// Re-draws the figure object.
        /// </summary>
        public void Redraw() {
            this.UpdateFigure(true);
        }

        /// <summary>
        /// Enumerates all the points in the anotation object.
        /// </summary>
        /// <returns>Returns the point enumeration.</returns>
        public IEnumerable<AnotationPoint> EnumeratePoints() {
            return this.Points;
        }

    }

}
