/*
 * Lets the user move the points of one annotation object by dragging small gizmo elements placed
 * on a canvas. Edit, or TryEdit on a right click over an element that carries an annotation
 * object, clears the old gizmos and adds one ContentPresenter per point. Each gizmo sits at its
 * point's coordinates and is counter-scaled by the zoom behavior's Scale, so it keeps its screen
 * size. A left press on a gizmo starts a drag, mouse moves write rounded coordinates into the
 * point and redraw the object, and the left release ends the drag. The Points list is shared by
 * the hit tests, the scale handler and the point change handler, and Reset empties it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Dornebex.Noah.Lib.Anotations.Editors
{
    public class AnotationPointEditor : IEditor, IEditorNeedZoomAndPanBehavior
    {
        /// <summary>
        /// Set only through the explicit interface property, which moves the PropertyChanged
        /// subscription from the old instance to the new one.
        /// </summary>
        private IZoomAndPanBehavior zoomAndPanBehavior;
        /// <summary>
        /// True from a left press on a gizmo until the left release; MouseMove only moves points
        /// while it is set, and MouseRightUp ignores right clicks while it is set.
        /// </summary>
        private bool isDraging;
        private AnotationsFile anotations;

        public Canvas Container { get; set; }

        public IAnotationObject AnotationObject { get; set; }
        public FrameworkElement DragGizmo { get; set; }
        public AnotationPoint DragPoint { get; set; }

        public DataTemplate GizmoTemplate { get; set; }

        /// <summary>
        /// Pairs each gizmo with the point it shows; Edit fills it and Reset empties it.
        /// </summary>
        public List<Tuple<FrameworkElement, AnotationPoint>> Points { get; private set; } = new List<Tuple<FrameworkElement, AnotationPoint>>();



        IZoomAndPanBehavior IEditorNeedZoomAndPanBehavior.ZoomAndPanBehavior { 
            get { return zoomAndPanBehavior; }
            set
            {
                // Comparing first means assigning the same instance does not unsubscribe and
                // resubscribe.
                if(zoomAndPanBehavior != value)
                {
                    if(zoomAndPanBehavior != null)
                    {
                        zoomAndPanBehavior.PropertyChanged -= ZoomAndPanBehavior_PropertyChanged;

                    }
                    zoomAndPanBehavior = value;
                    if (zoomAndPanBehavior != null)
                    {
                        zoomAndPanBehavior.PropertyChanged += ZoomAndPanBehavior_PropertyChanged;
                    }
                }
            }
        }

        private void ZoomAndPanBehavior_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var zp = sender as IZoomAndPanBehavior;
            if(zp != null)
            {
                // A null argument counts as a Scale change. Gizmos get the inverse scale: at Scale
                // 2 each gets ScaleX = ScaleY = 0.5, so it looks the same size while the canvas is
                // magnified.
                if(e == null || e.PropertyName == nameof(zp.Scale))
                {
                    var scale = ((IEditorNeedZoomAndPanBehavior)this).ZoomAndPanBehavior.Scale;
                    foreach(var p in Points)
                    {
                        ScaleTransform st = p.Item1.LayoutTransform as ScaleTransform;
                        st.ScaleX = st.ScaleY = 1 / scale;
                    }

                }
            }
        }

        public event EditorFigureFinished Finished;
        public AnotationsFile Anotations { 
            get
            {
                return anotations;
            }
            set
            {
                anotations = value;
            }
        }

        public void MouseLeftDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                var position = e.GetPosition(Container);

                // Cleared before the hit test so that a press that misses every gizmo leaves no
                // drag running.
                DragGizmo = null;
                DragPoint = null;
                isDraging = false;
                // start drag gizmo
                foreach (var gizmo in Helpers.GetElementsUnderCoordinates(Container, position, (fe)=> Points.Any(x=> x.Item1 == fe)))
                {
                    if (gizmo is ContentPresenter cp)
                    {
                        if(cp.Content is AnotationPoint anotationPoint)
                        {
                            e.Handled = true;
                            isDraging = true;
                            var data = Points.FirstOrDefault(x => x.Item1 == gizmo);
                            DragGizmo = data.Item1;
                            DragPoint = data.Item2;
                            break;
                        }
                    }
                }
            }
        }

        public void MouseLeftUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                if(isDraging)
                {
                    e.Handled = true;
                    isDraging = false;
                    // Redraws once more when the drag ends.
                    AnotationObject.Redraw();
                }
            }
        }

        public void MouseRightDown(object sender, MouseButtonEventArgs e)
        {
        }

        public void MouseRightUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Right)
            {
                // A right release during a drag is ignored. Otherwise it selects the object under
                // the cursor, and if there is none it removes all gizmos.
                if (isDraging == false)
                {
                    var position = e.GetPosition(Container);
                    if (TryEdit(position))
                    {
                        e.Handled = true;
                    }
                    else
                    {
                        Reset();
                    }
                }
            }
        }

        public void MouseMove(object sender, MouseEventArgs e)
        {
            if (Container.IsMouseCaptured)
            {
                if (isDraging)
                {
                    if (DragGizmo != null && DragPoint != null)
                    {
                        e.Handled = true;
                        var newPos = e.GetPosition(Container);
                        // Rounds to two decimals, so 12.3456 is stored as 12.35. Moves that leave
                        // both rounded values unchanged skip the redraw.
                        var newX = Math.Round(newPos.X, 2);
                        var newY = Math.Round(newPos.Y, 2);
                        if ((DragPoint.X != newX || DragPoint.Y != newY))
                        {
                            DragPoint.X = newX;
                            DragPoint.Y = newY;
                            // The flag is only ever set here, never cleared.
                            if (!Anotations.IsChanged)
                            {
                                Anotations.IsChanged = true;
                            }
                            AnotationObject.Redraw();
                            // Point_PropertyChanged moves the gizmo when change notifications for
                            // X or Y arrive.
                            DragPoint.NotifyChanged();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Puts the gizmo's top-left corner at the point's coordinates. Does nothing if either
        /// argument is null.
        /// </summary>
        private void UpdateGizmo(FrameworkElement gizmo, AnotationPoint point)
        {
            if(gizmo != null && point != null)
            {
                Canvas.SetLeft(gizmo, point.X);
                Canvas.SetTop(gizmo, point.Y);
            }
        }

        /// <summary>
        /// Unsubscribes from every point before removing its gizmo, so old points no longer move
        /// gizmos after a new Edit.
        /// </summary>
        public void Reset()
        {
            isDraging = false;
            DragGizmo = null;
            DragPoint = null;
            foreach (var p in Points)
            {
                p.Item2.PropertyChanged -= Point_PropertyChanged;
                Container.Children.Remove(p.Item1);
            }
            Points.Clear();

        }

        /// <summary>
        /// Reset runs first, so only the new object's points get gizmos. A null object leaves the
        /// editor empty with AnotationObject null.
        /// </summary>
        public void Edit(IAnotationObject anotationObject)
        {
            Reset();

            AnotationObject = anotationObject;
            if (anotationObject != null)
            {
                foreach (var point in anotationObject.EnumeratePoints())
                {
                    AddPoint(point);
                }
            }
        }

        private void AddPoint(AnotationPoint point)
        {
            // Reads the Scale of the zoom behavior, so that behavior must be assigned before Edit
            // adds points.
            var scale = ((IEditorNeedZoomAndPanBehavior)this).ZoomAndPanBehavior.Scale;
            // The point is the content, and MouseLeftDown checks for this to recognise a gizmo.
            var g = new ContentPresenter()
            {
                ContentTemplate = GizmoTemplate,
                Content = point,
                LayoutTransform = new ScaleTransform()
                {
                    CenterX = 0.5,
                    CenterY = 0.5,
                    ScaleX = 1 / scale,
                    ScaleY = 1 / scale
                }
            };
            UpdateGizmo(g, point);
            Container.Children.Add(g);
            // Subscribing means changes made to the point outside a drag still move the gizmo.
            point.PropertyChanged += Point_PropertyChanged;
            Points.Add(new Tuple<FrameworkElement, AnotationPoint>(g, point));
        }

        private void Point_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is AnotationPoint point)
            {
                var data = Points.FirstOrDefault(x => x.Item2 == point);
                if (e.PropertyName == nameof(point.X) || e.PropertyName == nameof(point.Y))
                {
                    UpdateGizmo(data.Item1, data.Item2);
                }
            }
        }

        public bool TryEdit(System.Windows.Point position)
        {
            // Takes the first element under the position whose AnotationObjectSourceProperty holds
            // an IAnotationObject.
            foreach(var fe in Helpers.GetElementsUnderCoordinates(Container, position))
            {
                if(fe.GetValue(AnotationsDependencyProperty.AnotationObjectSourceProperty) is IAnotationObject anotationObject)
                {
                    Edit(anotationObject);
                    return true;
                }
            }
            return false;
        }
    }
}
