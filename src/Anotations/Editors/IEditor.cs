/*
 * Defines the contract a canvas uses to drive an editor: reset, a finished event, and handlers for
 * mouse presses, releases and moves. It also defines how an editor receives the zoom-and-pan
 * behavior.
 */
using System;
using System.Windows.Input;

namespace Dornebex.Noah.Lib.Anotations.Editors
{
    public delegate void EditorFigureFinished(object sender, EventArgs e);

    public interface IEditor
    {
        void Reset();

        event EditorFigureFinished Finished;

        void MouseLeftDown(object sender, MouseButtonEventArgs e);

        void MouseLeftUp(object sender, MouseButtonEventArgs e);

        void MouseRightDown(object sender, MouseButtonEventArgs e);

        void MouseRightUp(object sender, MouseButtonEventArgs e);

        void MouseMove(object sender, MouseEventArgs e);
    }

    public interface IEditorNeedZoomAndPanBehavior
    {
        IZoomAndPanBehavior ZoomAndPanBehavior { get; set; }
    }
}
