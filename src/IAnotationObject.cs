/*
 * Common contract for annotations on a Canvas: a Z order, a root element, installing into and
 * deleting from a canvas and annotations file, redrawing, and enumerating its points.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Dornebex.Noah.Lib
{
    public interface IAnotationObject 
    {
        int Z { get; set; }

        FrameworkElement GetFrameworkElement();
        void Install(Canvas canvas, AnotationsFile anotations = null, int? canvasIndex = null);      
        void Delete(Canvas canvas, AnotationsFile anotations);
        void Redraw();
        IEnumerable<AnotationPoint> EnumeratePoints();
    }
}
