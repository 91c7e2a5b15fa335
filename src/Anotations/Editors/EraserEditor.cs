/*
 * Picks an element for deletion. On a left release, the first element that
 * Helpers.GetElementsUnderCoordinates reports under the cursor is stored in ToDelete, and Finished
 * is raised so that a handler can remove it. While the mouse moves, the cursor shows a hand over
 * any such element. Nothing is removed from Container here.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace Dornebex.Noah.Lib.Anotations.Editors
{
    public class EraserEditor : IEditor
    {
        #region Properties
        #region Container
        public Canvas Container { get; set; }
        #endregion
        #region ToDelete
        public FrameworkElement ToDelete { get; set; } 
        #endregion
        #endregion
        #region Events
        public event EditorFigureFinished Finished;
        #endregion
        #region MouseLeftDown
        public void MouseLeftDown(object sender, MouseButtonEventArgs e)
        {
            // Any press, whatever the button, clears the previous choice.
            this.ToDelete = null;
        }
        #endregion
        #region MouseLeftUp
        public void MouseLeftUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                var position = e.GetPosition(this.Container);

                // Only the first element returned is used. When nothing lies under the cursor,
                // ToDelete is left null and Finished is not raised.
                foreach (FrameworkElement el in Helpers.GetElementsUnderCoordinates(this.Container, position, null))
                {
                    this.ToDelete = el;
                    Finished?.Invoke(this, EventArgs.Empty);
                    return;
                }
                this.ToDelete = null;
            }
        }
        #endregion
        #region MouseRightDown
        public void MouseRightDown(object sender, MouseButtonEventArgs e)
        {

        }
        #endregion
        #region MouseRightUp
        public void MouseRightUp(object sender, MouseButtonEventArgs e)
        {

        }
        #endregion
        #region MouseMove
        public void MouseMove(object sender, MouseEventArgs e)
        {
            var position = e.GetPosition(this.Container);
            // Hover feedback is updated on every move, with no capture or button check.
            foreach (FrameworkElement el in Helpers.GetElementsUnderCoordinates(this.Container, position, null))
            {
                this.Container.Cursor = Cursors.Hand;
                return;
            }
            this.Container.Cursor = null;
        }
        #endregion
        #region IEditor
        /// <summary>
        /// This restores the default cursor and forgets the pending element.
        /// </summary>
        public void Reset()
        {
            this.Container.Cursor = null;
            this.ToDelete = null;
        }
        #endregion
    }


}
