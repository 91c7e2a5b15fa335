/*
 * Zoom and pan state with change notification: scale and its minimum, zoom and drag switches,
 * scale changes that may be anchored at a mouse position, and reset.
 */
using System.ComponentModel;
using System.Windows;

namespace Dornebex.Noah.Lib
{
    public interface IZoomAndPanBehavior : INotifyPropertyChanged
    {
        void ChangeScale(Point? mousePosition, double newScale);

        double Scale { get; set; }
        double MinimumScale { get; }
        bool AllowZoom { get; set; }
        bool AllowDrag { get; set; }

        void Reset();
    }

}
