/*
 * Builds a region's Canvas visual and refreshes it when the region's shape or scale changes.
 */
using System.Windows.Controls;

namespace Dornebex.Noah.Lib
{
    public interface IAnotationRegionShape
    {
        Canvas Visual { get; }

        void MakePath(AnotationRegion region);
        void UpdatePath(AnotationRegion region);
        void UpdateScale(AnotationRegion region);
    }
}
