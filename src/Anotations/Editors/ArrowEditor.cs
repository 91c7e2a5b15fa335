/*
 * Lets the user draw an arrow annotation on Container with the mouse. A left press places two
 * identical points and shows the arrow's figure. Moving the mouse while the container holds mouse
 * capture drags the last point. Each right release appends a point that becomes a bend, and the
 * left release fixes the end and finishes the stroke. Finishing drops points that lie too close
 * together, simplifies the polyline, raises Finished if at least two points remain, and removes
 * the preview. GetAnotationArrow returns a copy of the arrow, and the points stay in place until
 * the next left press clears them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Dornebex.Noah.Lib;
using Dornebex.Noah.Lib.Serialization;
using Dornebex.Noah.Lib.Tools;

namespace Dornebex.Noah.Lib.Anotations.Editors
{
    /// <summary>
    /// One AnotationArrow instance is reused for every stroke, and Container must be set before any
    /// mouse handler or Reset runs.
    /// </summary>
    public class ArrowEditor : BaseModel, IEditor, IEditorNeedZoomAndPanBehavior
    {
        #region Properties
        #region Container
        public Canvas Container { get; set; }
        #endregion
        #region Stroke
        private SolidColorBrush stroke;
        /// <summary>
        /// The setter forwards only the brush's Color to the arrow, not the brush itself.
        /// </summary>
        public SolidColorBrush Stroke
        {
            get { return stroke; }
            set
            {
                if (stroke != value)
                {
                    RaisePropertyChanging(nameof(Stroke));
                    stroke = value;
                    this.arrow.Stroke = this.stroke.Color;
                    RaisePropertyChanged(nameof(Stroke));
                }
            }
        }
        #endregion
        #region StrokeThickness
        private double strokeThickness;
        public double StrokeThickness
        {
            get { return strokeThickness; }
            set
            {
                // Values are rounded to a whole number before the comparison, so setting 2.4 when
                // the thickness is 2 raises no change, while 2.6 stores 3. Math.Round rounds
                // halves to even, so 2.5 gives 2.
                if (strokeThickness != System.Math.Round(value))
                {
                    RaisePropertyChanging(nameof(StrokeThickness));
                    strokeThickness = System.Math.Round(value);
                    this.arrow.StrokeThickness = strokeThickness;
                    RaisePropertyChanged(nameof(StrokeThickness));
                }
            }
        }
        #endregion
        #region ArrowSize
        private double arrowSize;
        public double ArrowSize
        {
            get { return arrowSize; }
            set
            {
                // This uses the same whole-number rounding as StrokeThickness: a value of 7.5 is
                // stored as 8, and 6.5 is stored as 6.
                if (arrowSize != System.Math.Round(value))
                {
                    RaisePropertyChanging(nameof(ArrowSize));
                    arrowSize = System.Math.Round(value);
                    this.arrow.ArrowSize = arrowSize;
                    RaisePropertyChanged(nameof(ArrowSize));
                }
            }
        }
        #endregion
        #region ArrowType
        private int arrowType;
        public int ArrowType
        {
            get { return arrowType; }
            set
            {
                if (arrowType != value)
                {
                    RaisePropertyChanging(nameof(ArrowType));
                    arrowType = value;
                    this.arrow.ArrowType = arrowType;
                    RaisePropertyChanged(nameof(ArrowType));
                }
            }
        }
        #endregion
        #region Arrow
        private readonly AnotationArrow arrow;
        #endregion
        #endregion
        #region Events
        public event EditorFigureFinished Finished;
        #endregion
        #region ctor
        public ArrowEditor()
        {
            this.arrow = new AnotationArrow();
        }
        #endregion
        #region Drawing
        /// <summary>
        /// This flag is true from a left press until StopDrawing or Reset. It gates MouseMove,
        /// MouseLeftUp and MouseRightUp, so they do nothing outside a stroke.
        /// </summary>
        private bool isDrawing = false;
        #endregion
        #region MouseLeftDown
        public void MouseLeftDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                e.Handled = true;
                // Reset removes the previous preview figure, if any, so that a new press does not
                // leave an old arrow on the canvas.
                this.Reset();
                var position = e.GetPosition(this.Container);
                this.arrow.Points.Clear();
                // The shadow scales with the current stroke thickness: a thickness of 6 gives a
                // blur radius of 6 and a shadow depth of 2.
                this.arrow.Shadow = new AnotationShadow() {
                    Direction = 315,
                    BlurRadius = this.arrow.StrokeThickness,
                    Color = System.Windows.Media.Colors.Black,
                    ShadowDepth = this.arrow.StrokeThickness / 3,
                    Opacity = .4,
                };
                // Two identical points are added. The first is the fixed start, and the second is
                // the moving end that MouseMove and MouseLeftUp update in place. Coordinates are
                // rounded to two decimals.
                this.arrow.Points.Add(new AnotationPoint(System.Math.Round(position.X, 2), System.Math.Round(position.Y, 2)));
                this.arrow.Points.Add(new AnotationPoint(System.Math.Round(position.X, 2), System.Math.Round(position.Y, 2)));
                this.arrow.MakePath();
                this.arrow.UpdateFigure();

                // The figure is shown only after the path has been built, and Reset later removes
                // this same Figure.
                this.Container.Children.Add(this.arrow.Figure);
                this.StartDrawing();
            }
        }
        #endregion
        #region MouseLeftUp
        public void MouseLeftUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                if (this.isDrawing)
                {
                    e.Handled = true;
                    var position = e.GetPosition(this.Container);
                    // The last point is always the moving end. After a right release, that is the
                    // newly appended point, not the original second point.
                    var point = this.arrow.Points[this.arrow.Points.Count - 1];
                    point.X = System.Math.Round(position.X, 2);
                    point.Y = System.Math.Round(position.Y, 2);

                    this.arrow.UpdateFigure();
                    StopDrawing();
                }
            }
        }
        #endregion
        #region MouseRightDown
        public void MouseRightDown(object sender, MouseButtonEventArgs e)
        {
            
        }
        #endregion
        #region MouseRightUp
        /// <summary>
        /// ChangedButton is not checked here, so any button's release during a stroke appends a
        /// point at the cursor. Later moves drag this new point, which leaves the previous end as a
        /// fixed bend.
        /// </summary>
        public void MouseRightUp(object sender, MouseButtonEventArgs e)
        {
            if (this.isDrawing)
            {
                var position = e.GetPosition(this.Container);

                this.arrow.Points.Add(new AnotationPoint(System.Math.Round(position.X, 2), System.Math.Round(position.Y, 2)));
                this.arrow.UpdateFigure();
            }
        }
        #endregion
        #region MouseMove
        public void MouseMove(object sender, MouseEventArgs e)
        {
            // Moves count only while the container holds mouse capture, which nothing in this
            // class takes.
            if (this.Container.IsMouseCaptured)
            {
                if (this.isDrawing)
                {
                    e.Handled = true;
                    var position = e.GetPosition(this.Container);
                    var point = this.arrow.Points[this.arrow.Points.Count - 1];
                    point.X = Math.Round(position.X, 2);
                    point.Y = Math.Round(position.Y, 2);

                    this.arrow.UpdateFigure();
                }
            }
        }
        #endregion
        #region Private Functions
        private void StartDrawing()
        {
            this.isDrawing = true;
        }
        private void StopDrawing()
        {
            this.isDrawing = false;
            // Any point closer than 3 to its predecessor is removed. Decrementing i compares the
            // next point with the same predecessor, so a run of close points collapses to one.
            // Removal stops at two points, so a plain click still keeps a start and an end.
            for(int i = 1; i  < this.arrow.Points.Count; i++)
            {
                if (AnotationMeasurement.GetPixelDistance(this.arrow.Points[i - 1], this.arrow.Points[i]) < 3)
                {
                    if (this.arrow.Points.Count > 2)
                    {
                        this.arrow.Points.RemoveAt(i);
                        i--;
                    }
                }
            }
            // The surviving points are simplified with a tolerance of 2 and the current zoom
            // scale, or a scale of 1 when no zoom behavior is set. The results are rounded back to
            // two decimals.
            var path = PathEditor.SimplifyPolyline(this.arrow.Points.Select(x => x.GetPoint()).ToList(), 2, ((IEditorNeedZoomAndPanBehavior)this).ZoomAndPanBehavior?.Scale ?? 1);
            this.arrow.Points.Clear();
            foreach (var p in path)
                this.arrow.Points.Add(new AnotationPoint(Math.Round(p.X, 2), Math.Round(p.Y, 2)));
            // Finished is raised only when at least two points remain. Reset then always removes
            // the preview figure.
            if (this.arrow.Points.Count >= 2)
            {
                this.Finished?.Invoke(this, EventArgs.Empty);
            }
            this.Reset();
        }
        #endregion
        #region GetAnotationArrow
        public AnotationArrow GetAnotationArrow()
        {
            // A serialize and deserialize round trip gives the caller an arrow that does not share
            // state with the editor's arrow, which the next stroke overwrites.
            var serializer = new CustomXmlSerializer(true);
            serializer.Serialize(this.arrow, "arrow");
            var deSerializer = new CustomXmlDeserializer(serializer.GetXml());
            return deSerializer.Deserialize<AnotationArrow>();
        }
        #endregion
        #region IEditor
        /// <summary>
        /// This removes the figure from Container only when one exists and ends any stroke in
        /// progress. The arrow's points are kept.
        /// </summary>
        public void Reset()
        {
            if (this.arrow.Figure != null)
                this.Container.Children.Remove(this.arrow.Figure);
            this.isDrawing = false;
        }
        #endregion
        /// <summary>
        /// This is stored but read only in StopDrawing, to supply the simplification scale.
        /// </summary>
        IZoomAndPanBehavior IEditorNeedZoomAndPanBehavior.ZoomAndPanBehavior { get; set; }
    }


}
