/*
 * Lets an annotation receive the shared zoom-and-pan behavior that supplies its current scale.
 */
namespace Dornebex.Noah.Lib
{
    public interface IAnotationNeedZoomAndPan
    {
        IZoomAndPanBehavior ZoomAndPanBehavior { get; set; }
    }
}
