/*
 * Contract for building an arrow's WPF Path from an AnotationArrow and later refreshing it.
 */
using System.Windows.Shapes;

namespace Dornebex.Noah.Lib
{
    public interface IAnotationArrowShape
    {
        Path Figure { get; }

        void MakePath(AnotationArrow arrow);
        void UpdatePath(AnotationArrow arrow);
    }
}
