/*
 * Draws the plain open arrow: with a zero offset the polyline runs up to the tip, and the head is
 * an open three-point V.
 */
using Dornebex.Noah.Lib;
using System.Windows;
using System.Windows.Controls;

namespace Dornebex.Noah.Lib
{
    public class AnotationArrow1Shape : AnotationArrow0Shape
    {
        protected override double GetEndPointOffset(AnotationArrow arrow)
        {
            return 0;
        }

        protected override int GetPointsInArrow()
        {
            return 3;
        }

        protected override bool GetArrowClosed()
        {
            return false;
        }
    }
}
