using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Xml;
using System.Xml.Serialization;
using Dornebex.Noah.Lib.Serialization;

namespace Dornebex.Noah.Lib {

    /// <summary>
    /// Anotation path. A path is a shape on a flat surface consisting of a series of line and curve segments.
    /// </summary>
    public class AnotationPath : IAnotationObject, ICustomXmlSerializer {

        /// <summary>
        /// The path figure object.
        /// </summary>
        private System.Windows.Shapes.Path path;

        /// <summary>
        /// The stroke color of the path.
        /// </summary>
        public Color Stroke { get; set; }

        /// <summary>
        /// The thickness of the stroke in pixels.
        /// </summary>
        public double StrokeThickness { get; set; }

        /// <summary>
        /// The coordinates to draw the figure segments.
        /// </summary>
        public List<AnotationPoint> Points { get; set; }

        /// <summary>
        /// Depth.
        /// </summary>
        public int Z { get; set; }

        /// <summary>
        /// The path figure object.
        /// </summary>
        [XmlIgnore]
        public System.Windows.Shapes.Path Path {
            get => this.path;
            private set {
                this.path = value;
            }
        }

        /// <summary>
        /// Makes the path.
        /// </summary>
        /// <returns>Returns the path for this object.</returns>
        public System.Windows.Shapes.Path MakePath() {

            // The Path element is reused across redraws, so a figure already on a canvas keeps its
            // place while its geometry and brush are replaced.
            if (this.path == null) {
                this.path = new System.Windows.Shapes.Path() {
                    StrokeLineJoin = PenLineJoin.Round,
                    StrokeStartLineCap = PenLineCap.Round,
                    StrokeEndLineCap = PenLineCap.Round
                };
            }

            this.path.SetValue(AnotationsDependencyProperty.AnotationObjectSourceProperty, this);

            this.path.Stroke = new SolidColorBrush(Stroke);
            this.path.StrokeThickness = StrokeThickness;

            // An empty list, which deserialization can produce, draws nothing. Stroke thickness is
            // not scaled by zoom, unlike measurement items.
            if (Points.Count == 0) {
                this.path.Data = Geometry.Empty;
                return path;
            }
            var figure = new PathFigure() {
                StartPoint = Points[0].GetPoint(),
                IsClosed = false,
                IsFilled = false,
            };
            var polySegment = new PolyLineSegment(Points.Skip(1).Select(x => x.GetPoint()), true) {
                IsSmoothJoin = true
            };
            figure.Segments.Add(polySegment);

            this.path.Data = new PathGeometry(new List<PathFigure> { figure });

            this.Path = path;

            return path;

        }

        /// <summary>
        /// Gets the drawing figure object for the path.
        /// </summary>
        /// <returns>The drawing figure object for the path.</returns>
        public FrameworkElement GetFrameworkElement() {
            if (this.Path == null) {
                return this.MakePath();
            }
            return this.Path;
        }

        /// <summary>
        /// Serializes the anotation to an xml format.
        /// </summary>
        /// <param name="xml">An object that can be used for serializing.</param>
        public void Serialize(CustomXmlSerializer xml) {
            xml.WriteColor("stroke", this.Stroke);
            xml.WriteDouble("strokeThickness", this.StrokeThickness);
            xml.WriteEnumerable<AnotationPoint>("points", this.Points, item => item.Serialize(xml), itemElementName: "p");
        }

        /// <summary>
        /// Deserializes the anotation from the xml data.
        /// </summary>
        /// <param name="xml">An object that can be used for deserializing.</param>
        /// <param name="node">Xml node with the data.</param>
        public void Deserialize(CustomXmlDeserializer xml, XmlNode node) {
            // Missing stroke attributes default to black and a thickness of 1.
            this.Stroke = xml.ReadColor("stroke", node) ?? Colors.Black;
            this.StrokeThickness = xml.ReadDouble("strokeThickness", node) ?? 1;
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
            if (this.Path == null) {
                this.MakePath();
            }
            if (canvas != null) {
                canvas.Children.Insert(canvasIndex ?? canvas.Children.Count, this.Path);
            }
            if (anotations != null) {
                // Unlike measurement items, this assumes anotations.Paths already exists.
                anotations.Paths.Add(this);
            }
        }

        /// <summary>
        /// Removes the anotation object from the anotation control.
        /// </summary>
        /// <param name="canvas">Target canvas.</param>
        /// <param name="anotations">Anotations object that belongs to the control.</param>
        void IAnotationObject.Delete(Canvas canvas, AnotationsFile anotations) {
            if (this.Path != null) {
                canvas.Children.Remove(this.Path);
            }
            if (anotations != null && anotations.Paths != null) {
                anotations.Paths.Remove(this);
            }
        }

        /// <summary>
        /// Re-draws the figure object.
        /// </summary>
        public void Redraw() {
            // Redraw rebuilds the geometry from the current Points and Stroke settings on the same
            // Path element.
            this.MakePath();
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
