/*
 * The same figure contract as for measurement items, applied to a whole AnotationMeasurement.
 */
using System.Windows.Controls;

namespace Dornebex.Noah.Lib
{
    public interface IMeasurementShape
    {
        Canvas Figure { get; }

        void MakeFigure(AnotationMeasurement measurement);
        void UpdateFigure(AnotationMeasurement measurement, bool forceUpdate = false);
    }
}
