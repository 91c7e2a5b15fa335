/*
 * Checks Douglas–Peucker simplification of a symmetric five-point peak.
 */
using System.Collections.Generic;
using System.Windows;
using Dornebex.Noah.Lib.Anotations.Editors;
using Xunit;

namespace Dornebex.Noah.Lib.Tests
{
    public class RegionEditorTests
    {
        [Fact]
        public void DouglasPeuckerKeepsFarPointsDropsNearOnesAndSplitPointOnce()
        {
            var points = new List<Point> { new Point(0, 0), new Point(1, 0.9), new Point(2, 2), new Point(3, 0.9), new Point(4, 0) };

            // The apex (2,2) lies 2 from the end-to-end line and is kept. Each 0.9 point lies
            // about 0.07 from its new segment, within 0.5, so it is dropped, and (2,2) appears
            // only once.
            var result = RegionEditor.PointUtils.DouglasPeuckerSimplify(points, 0.5);

            Assert.Equal(new[] { new Point(0, 0), new Point(2, 2), new Point(4, 0) }, result);
        }
    }
}
