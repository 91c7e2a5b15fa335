/*
 * Holds one polyline arrow annotation, reads and writes it as XML, and turns it into a WPF Path
 * drawn by one of four arrow shape classes chosen by ArrowType. The Path is built lazily:
 * GetFrameworkElement or Install calls MakePath the first time, which creates a fresh shape
 * object, lets it build the geometry and then fills in the point positions. Redraw and
 * UpdateFigure only move the existing geometry; colour, thickness and shadow reach the Path only
 * when MakePath runs. Install and Delete keep a Canvas and the AnotationsFile arrow list in step
 * with the object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Shapes;
using Dornebex.Noah.Lib.Serialization;

namespace Dornebex.Noah.Lib
{
    public class AnotationArrow : IAnotationObject, ICustomXmlSerializer
    {
        /// <summary>
        /// Set by MakePath and null until then, so Figure and UpdateFigure give nothing before the
        /// first build.
        /// </summary>
        private IAnotationArrowShape arrowShape;
        public Color Stroke { get; set; }
        public double StrokeThickness { get; set; }
        /// <summary>
        /// End arrow symbol size
        /// </summary>
        public double ArrowSize { get; set; }

        public int ArrowType { get; set; } 
        public AnotationShadow Shadow { get; set; }
        public int Z { get; set; }

        [XmlIgnore]
        public Path Figure => arrowShape?.Figure;

        public Path MakePath()
        {
            // Any ArrowType other than 1, 2 or 3, negative values included, falls through to the
            // default shape. Each call replaces the previous shape object, so the Path it returns
            // is a new one.
            switch (ArrowType)
            {
                default:
                case 0: this.arrowShape = new AnotationArrow0Shape(); break;
                case 1: this.arrowShape = new AnotationArrow1Shape(); break;
                case 2: this.arrowShape = new AnotationArrow2Shape(); break;
                case 3: this.arrowShape = new AnotationArrow3Shape(); break;
            }
            arrowShape.MakePath(this);
            arrowShape.UpdatePath(this);
            return arrowShape.Figure;
        }

        public void UpdateFigure()
        {
            arrowShape?.UpdatePath(this);
        }

        public FrameworkElement GetFrameworkElement()
        {
            if (Figure == null)
                return MakePath();
            else
                return Figure;
        }

        #region ICustomXmlSerializer Members

        public void Serialize(CustomXmlSerializer xml)
        {
            xml.WriteColor("stroke", Stroke);
            xml.WriteDouble("strokeThickness", StrokeThickness, 2);
            xml.WriteEnumerable("points", this.Points, item => item.Serialize(xml), "p");
            xml.WriteDouble("arrowSize", ArrowSize, 2);
            xml.WriteInteger("arrowType", ArrowType);
            if (this.Shadow != null)
                xml.WriteObject("shadow", this.Shadow);
        }

        public void Deserialize(CustomXmlDeserializer xml, XmlNode node)
        {
            // Missing values fall back to black, thickness 1, arrow size 16 and type 0, and a
            // missing points list becomes an empty one, so partial XML still gives a drawable
            // arrow.
            Stroke = xml.ReadColor("stroke", node) ?? Colors.Black;
            StrokeThickness = xml.ReadDouble("strokeThickness", node) ?? 1;
            this.Points = xml.DeserializeEnumerable("points", "p", node, itemNode =>
              {
                  var item = new AnotationPoint();
                  item.Deserialize(xml, itemNode);
                  return item;
              }) ?? new List<AnotationPoint>();
            // With no stored points, the two ends are read from separate from and to elements to
            // give a two-point arrow; Serialize itself never writes those elements.
            if (Points.Count == 0)
            {
                var from = xml.ReadObject<AnotationPoint>("from", node);
                var to = xml.ReadObject<AnotationPoint>("to", node);
                this.Points = new List<AnotationPoint>() { from, to};
            }
            ArrowSize = xml.ReadDouble("arrowSize", node) ?? 16;
            ArrowType = xml.ReadInteger32("arrowType", node) ?? 0;
            Shadow = xml.ReadObject<AnotationShadow>("shadow", node);
        }
        public List<AnotationPoint> Points { get; set; } = new List<AnotationPoint>();
        #endregion

        #region AnotationObject Members

        void IAnotationObject.Install(Canvas canvas, AnotationsFile anotations, int? canvasIndex)
        {
            if (Figure == null)
                MakePath();
            // A null canvasIndex appends the Path as the last, topmost child.
            if (canvas != null)
                canvas.Children.Insert(canvasIndex ?? canvas.Children.Count, Figure);
            if (anotations != null)
                anotations.Arrows.Add(this);
        }

        void IAnotationObject.Delete(Canvas canvas, AnotationsFile anotations)
        {
            if (Figure != null)
                canvas.Children.Remove(Figure);
            anotations?.Arrows?.Remove(this);
        }

        public void Redraw()
        {
            UpdateFigure();
        }

        public IEnumerable<AnotationPoint> EnumeratePoints()
        {
            return Points;
        }
        #endregion
    }
}
