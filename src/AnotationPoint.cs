using System.ComponentModel;
using System.Xml;
using Dornebex.Noah.Lib.Serialization;

namespace Dornebex.Noah.Lib
{
    /// <summary>
    /// A point of an annotation. X and Y raise PropertyChanged under their own names, and only on
    /// a real change; a move as a whole is raised under the name "this".
    /// </summary>
    public class AnotationPoint : INotifyPropertyChanged, ICustomXmlSerializer
    {
        private double x;
        private double y;

        public event PropertyChangedEventHandler PropertyChanged;

        public AnotationPoint()
        {
        }

        public AnotationPoint(double x, double y)
        {
            this.x = x;
            this.y = y;
        }

        public double X
        {
            get => x;
            set { if (x != value) { x = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(X))); } }
        }

        public double Y
        {
            get => y;
            set { if (y != value) { y = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Y))); } }
        }

        public void NotifyChanged()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("this"));
        }

        /// <summary>
        /// Writes both coordinates without the per-axis notifications, then raises "this" once, so
        /// listeners never see a half-moved point.
        /// </summary>
        public void Set(double x, double y)
        {
            this.x = x;
            this.y = y;
            NotifyChanged();
        }

        public System.Windows.Point GetPoint() => new System.Windows.Point(X, Y);

        public double Distance(AnotationPoint other) => AnotationMeasurement.GetPixelDistance(this, other);

        public override bool Equals(object obj) => obj is AnotationPoint other && other.X == X && other.Y == Y;

        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397);

        /// <summary>
        /// x and y are attributes of the element the point is written into.
        /// </summary>
        public void Serialize(CustomXmlSerializer xml)
        {
            xml.WriteAttributeDouble("x", X);
            xml.WriteAttributeDouble("y", Y);
        }

        public void Deserialize(CustomXmlDeserializer xml, XmlNode node)
        {
            X = xml.ReadAttributeDouble("x", node) ?? 0;
            Y = xml.ReadAttributeDouble("y", node) ?? 0;
        }
    }
}
