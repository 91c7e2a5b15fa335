/*
 * Registers two dependency properties, owned by Visual and defaulting to null, that link WPF
 * elements to library objects.
 */
using System.Windows;
using System.Windows.Media;

namespace Dornebex.Noah.Lib
{
    /// <summary>
    /// Depenecy property identifiers needed by the library.
    /// </summary>
    public static class AnotationsDependencyProperty
    {

        public static readonly DependencyProperty AnotationObjectSourceProperty = DependencyProperty.Register("AnotationObjectSource", typeof(IAnotationObject), typeof(Visual), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Read from the host canvas on install to give a measurement item its zoom and pan
        /// behavior.
        /// </summary>
        public static readonly DependencyProperty ZoomAndPanBehaviorProperty = DependencyProperty.Register("IZoomAndPanBehavior", typeof(IZoomAndPanBehavior), typeof(Visual), new FrameworkPropertyMetadata(null));

    }

}
