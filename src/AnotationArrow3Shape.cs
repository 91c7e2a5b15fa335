/*
 * Draws a closed four-point head whose last point is the shortened line end, 12 back against a
 * base at 18 for size 16 and thickness 2, which forms a notch.
 */
using Dornebex.Noah.Lib;
using System.Windows;
using System.Windows.Controls;

namespace Dornebex.Noah.Lib
{
    public class AnotationArrow3Shape : AnotationArrow0Shape
    {
        protected override double GetEndPointOffset(AnotationArrow arrow)
        {
            return arrow.ArrowSize *0.5+arrow.StrokeThickness;
        }

        protected override int GetPointsInArrow()
        {
            return 4;
        }

        protected override bool GetArrowClosed()
        {
            return true;
        }
    }
}
