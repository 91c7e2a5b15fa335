/*
 * Holds a labelled polygon or axis-aligned rectangle annotation, reads and writes it as XML, and
 * builds its visual through AnotationRegionShape0. When four points form a rectangle, IsBox is set
 * and point change handlers keep it a rectangle, moving neighbouring corners along; it is then
 * saved in a compact box form. Install places the visual on a Canvas and takes the zoom behaviour
 * attached to that Canvas. Scale changes from that behaviour flow to the shape, so the outline and
 * the label keep their size on screen. Delete undoes both steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dornebex.Noah.Lib.Serialization;
using Dornebex.Noah.Lib;
using System.Xml;
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows.Controls;

namespace Dornebex.Noah.Lib
{
    public class AnotationRegion : IAnotationObject, IAnotationNeedZoomAndPan, ICustomXmlSerializer
    {
        /// <summary>
        /// Recreated by each MakePath call and null before the first, so Visual and UpdateFigure
        /// give nothing until then.
        /// </summary>
        private IAnotationRegionShape regionShape;
        public Color Stroke { get; set; }
        public Color Fill { get; set; }
        public string Label { get; set; }
        public bool IsBox { get; private set; }
        public int RegionType { get; set; }
        public int Z { get; set; }

        [XmlIgnore]
        public Canvas Visual => regionShape?.Visual;

        IZoomAndPanBehavior IAnotationNeedZoomAndPan.ZoomAndPanBehavior
        {
            get => zoomAndPanBehavior;
            // Unhooks the old behaviour before taking the new one, so the region answers to only
            // one scale. The shape is rescaled at once against the new behaviour, or against scale
            // 1 when the new value is null.
            set
            {
                if (zoomAndPanBehavior != value)
                {
                    if (zoomAndPanBehavior != null)
                        zoomAndPanBehavior.PropertyChanged -= ZoomAndPanBehavior_PropertyChanged;
                    zoomAndPanBehavior = value;
                    if (regionShape != null)
                        regionShape.UpdateScale(this);
                    if (zoomAndPanBehavior != null)
                        zoomAndPanBehavior.PropertyChanged += ZoomAndPanBehavior_PropertyChanged;
                }
            }
        }
        private IZoomAndPanBehavior zoomAndPanBehavior;

        public Canvas MakePath()
        {
            // IsBox is refreshed first because the shape uses it to place the label.
            UpdateIsBox();
            switch (RegionType)
            {
                // Every RegionType value uses the same shape class.
                default:
                    regionShape = new AnotationRegionShape0();
                    break;
            }
            regionShape.MakePath(this);
            regionShape.UpdatePath(this);
            return regionShape.Visual;
        }

        private void ZoomAndPanBehavior_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Scale changes matter here; null event args are taken to mean that everything
            // changed.
            if (sender is IZoomAndPanBehavior behavior)
                if (e == null || e.PropertyName == nameof(IZoomAndPanBehavior.Scale))
                {
                    regionShape?.UpdateScale(this);
                }
        }

        public void UpdateFigure()
        {
            regionShape?.UpdatePath(this);
        }

        public FrameworkElement GetFrameworkElement()
        {
            if (Visual == null)
                return MakePath();
            else
                return Visual;
        }

        #region ICustomXmlSerializer Members

        public void Serialize(CustomXmlSerializer xml)
        {
            xml.WriteColor("stroke", Stroke);
            xml.WriteColor("fill", Fill);
            xml.WriteString("label", Label);
            // A box is stored as the x, y, width and height of its bounding box instead of as a
            // point list.
            if (IsBox)
            {
                GetBox(out var leftTop, out var rightBottom);
                xml.WriteStartElement("box");
                xml.WriteAttributeDouble("x", leftTop.X);
                xml.WriteAttributeDouble("y", leftTop.Y);
                xml.WriteAttributeDouble("width", rightBottom.X - leftTop.X);
                xml.WriteAttributeDouble("height", rightBottom.Y - leftTop.Y);
                xml.WriteEndElement();
            }
            else
                xml.WriteEnumerable("points", this.Points, item => item.Serialize(xml), "p");
            xml.WriteInteger("regionType", this.RegionType);
        }

        public void Deserialize(CustomXmlDeserializer xml, XmlNode node)
        {
            Stroke = xml.ReadColor("stroke", node) ?? Colors.Black;
            Fill = xml.ReadColor("fill", node) ?? Colors.Transparent;
            Label = xml.ReadString("label", node);
            // A box element takes priority over a points list. Its corners come out in the order
            // UpdateIsBox accepts, e.g. x 10, y 20, width 30 and height 40 give (10,20), (40,20),
            // (40,60), (10,60), so the region becomes a box again.
            var box = node.SelectSingleNode("box");
            if (box != null)
            {
                var x = xml.ReadAttributeDouble("x", box) ?? 0;
                var y = xml.ReadAttributeDouble("y", box) ?? 0;
                var w = xml.ReadAttributeDouble("width", box) ?? 0;
                var h = xml.ReadAttributeDouble("height", box) ?? 0;
                this.Points = new List<AnotationPoint>()
                {
                    new AnotationPoint(x,y),
                    new AnotationPoint(x+w,y),
                    new AnotationPoint(x+w,y+h),
                    new AnotationPoint(x,y+h),
                };
            }
            else
                this.Points = xml.DeserializeEnumerable("points", "p", node, itemNode =>
                {
                    var item = new AnotationPoint();
                    item.Deserialize(xml, itemNode);
                    return item;
                }) ?? new List<AnotationPoint>();
            UpdateIsBox();
            RegionType = xml.ReadInteger32("regionType", node) ?? 0;
        }

        public List<AnotationPoint> Points { get; set; } = new List<AnotationPoint>();

        /// <summary>
        /// Unhooks the current points first so that repeated calls never subscribe a point twice. A
        /// box needs points 0 and 1 and points 3 and 2 to share Y, and points 0 and 3 and points 1
        /// and 2 to share X; any other shape or count leaves IsBox false.
        /// </summary>
        private void UpdateIsBox()
        {
            foreach (var p in Points)
                p.PropertyChanged -= AnotationRegion_Box_PropertyChanged;
            IsBox = false;
            if (Points.Count == 4)
            {
                if (Points[0].Y == Points[1].Y &&
                    Points[3].Y == Points[2].Y &&
                    Points[0].X == Points[3].X &&
                    Points[1].X == Points[2].X)
                {
                    IsBox = true;
                    Points[0].PropertyChanged += AnotationRegion_Box_PropertyChanged;
                    Points[1].PropertyChanged += AnotationRegion_Box_PropertyChanged;
                    Points[2].PropertyChanged += AnotationRegion_Box_PropertyChanged;
                    Points[3].PropertyChanged += AnotationRegion_Box_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// Copies a changed coordinate to the corner that shares it: an X change goes to the corner
        /// on the same vertical edge, a Y change to the corner on the same horizontal edge. For
        /// example, moving point 0 to X 5 also sets point 3's X to 5.
        /// </summary>
        private void AnotationRegion_Box_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var point = sender as AnotationPoint;
            var index = Points.IndexOf(point);
            if (e.PropertyName == nameof(AnotationPoint.X))
            {
                switch (index)
                {
                    case 0: Points[3].X = point.X; break;
                    case 1: Points[2].X = point.X; break;
                    case 2: Points[1].X = point.X; break;
                    case 3: Points[0].X = point.X; break;
                }
            }
            if (e.PropertyName == nameof(AnotationPoint.Y))
            {
                switch (index)
                {
                    case 0: Points[1].Y = point.Y; break;
                    case 1: Points[0].Y = point.Y; break;
                    case 2: Points[3].Y = point.Y; break;
                    case 3: Points[2].Y = point.Y; break;
                }
            }
        }
        #endregion

        #region AnotationObject Members

        void IAnotationObject.Install(Canvas canvas, AnotationsFile anotations, int? canvasIndex)
        {
            if (Visual == null)
                MakePath();
            // The visual is inserted first and the zoom behaviour is read from the canvas
            // afterwards, so the setter can rescale the existing shape at once.
            if (canvas != null)
            {
                // Both -1 and null append the visual; any other index is capped at the child
                // count.
                if (canvasIndex == -1)
                    canvas.Children.Add(Visual);
                else
                    canvas.Children.Insert(Math.Min(canvas.Children.Count, canvasIndex ?? canvas.Children.Count), Visual);
                (this as IAnotationNeedZoomAndPan).ZoomAndPanBehavior = canvas.GetValue(AnotationsDependencyProperty.ZoomAndPanBehaviorProperty) as IZoomAndPanBehavior;
            }
            if (anotations != null)
                anotations.Regions.Add(this);
        }

        void IAnotationObject.Delete(Canvas canvas, AnotationsFile anotations)
        {
            if (Visual != null)
                canvas.Children.Remove(Visual);
            // Clearing the behaviour afterwards unhooks its change handler, so a deleted region is
            // no longer rescaled.
            anotations?.Regions?.Remove(this);
            (this as IAnotationNeedZoomAndPan).ZoomAndPanBehavior = null;
        }

        public void Redraw()
        {
            UpdateFigure();
        }

        public IEnumerable<AnotationPoint> EnumeratePoints()
        {
            return Points;
        }

        /// <summary>
        /// Returns the bounding box as new point objects, not references into Points. With no
        /// points the corners stay at double.MaxValue and double.MinValue.
        /// </summary>
        public void GetBox(out AnotationPoint leftTop, out AnotationPoint rightBottom)
        {
            leftTop = new AnotationPoint { X = double.MaxValue, Y = double.MaxValue };
            rightBottom = new AnotationPoint { X = double.MinValue, Y = double.MinValue };
            foreach (var p in this.EnumeratePoints())
            {
                if (p.X < leftTop.X) leftTop.X = p.X;
                if (p.Y < leftTop.Y) leftTop.Y = p.Y;
                if (p.X > rightBottom.X) rightBottom.X = p.X;
                if (p.Y > rightBottom.Y) rightBottom.Y = p.Y;
            }
        }
        #endregion

        /// <summary>
        /// Point 0 gets the minimum X and Y, point 1 the maximum X and minimum Y, and so on round
        /// the rectangle, e.g. (40,20),(10,20),(10,60),(40,60) become
        /// (10,20),(40,20),(40,60),(10,60). Each mirrored update these assignments set off copies a
        /// value that matches its final corner.
        /// </summary>
        internal void FixBox()
        {
            if (IsBox)
            {
                GetBox(out var leftTop, out var rightBottom);
                Points[0].X = leftTop.X; Points[0].Y = leftTop.Y;
                Points[1].X = rightBottom.X; Points[1].Y = leftTop.Y;
                Points[2].X = rightBottom.X; Points[2].Y = rightBottom.Y;
                Points[3].X = leftTop.X; Points[3].Y = rightBottom.Y;
            }
        }
    }
}
