/*
 * Builds the Canvas figure for one measurement item and updates it; forceUpdate defaults to false.
 */
using System.Windows.Controls;

namespace Dornebex.Noah.Lib
{
    public interface IMeasurementItemShape
    {
        Canvas Figure { get; }

        void MakeFigure(AnotationMeasurementItem measurementItem);
        void UpdateFigure(AnotationMeasurementItem measurementItem, bool forceUpdate = false);
    }
}
