/*
 * Draws a closed three-point triangle head; an offset of ArrowSize stops the polyline at the base,
 * e.g. 18 back for size 16 and thickness 2.
 */
using Dornebex.Noah.Lib;
using System.Windows;
using System.Windows.Controls;

namespace Dornebex.Noah.Lib
{
    public class AnotationArrow2Shape : AnotationArrow0Shape
    {
        protected override double GetEndPointOffset(AnotationArrow arrow)
        {
            return arrow.ArrowSize;
        }

        protected override int GetPointsInArrow()
        {
            return 3;
        }

        protected override bool GetArrowClosed()
        {
            return true;
        }
    }
}
