/*
 * Lets the user draw a multi-point measurement polyline tied to the Measurement of the current
 * AnotationsFile. A left press starts a fresh point list with two identical points. Moving the
 * mouse while the container holds capture drags the last point, each right release adds a bend,
 * and the left release fixes the end. Finishing drops points that lie too close together and
 * simplifies the line. A stroke that collapses to two equal points is discarded, and otherwise
 * Finished is raised when at least two points remain. GetAnotationMeasurementItem returns a copy
 * that carries the file's measurement and the editor's zoom-and-pan behavior.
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
    public class MeasurementItemEditor : BaseModel, IEditor, IEditorNeedZoomAndPanBehavior
    {
        #region Properties
        #region Container
        public Canvas Container { get; set; }
        #endregion
        #region Measurement
        private readonly AnotationMeasurementItem measurementItem;
        #endregion
        #region Anotations
        /// <summary>
        /// This must be set before a left press, because MouseLeftDown reads its Measurement
        /// without a null check.
        /// </summary>
        private AnotationsFile anotations = null;
        public AnotationsFile Anotations {
            get { return this.anotations; }
            set { this.anotations = value; }
        }
        #endregion
        #endregion
        #region Events
        public event EditorFigureFinished Finished;
        #endregion
        #region ctor
        public MeasurementItemEditor()
        {
            this.measurementItem = new AnotationMeasurementItem();
        }
        #endregion
        #region Drawing
        private bool isDrawing = false;
        #endregion
        #region MouseLeftDown
        public void MouseLeftDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
            e.Handled = true;
            this.Reset();
            var position = e.GetPosition(this.Container);
            // The item takes the file's measurement at the start of each stroke, and a new Points
            // list replaces the previous one.
            this.measurementItem.Measurement = this.Anotations.Measurement;
            this.measurementItem.Points = new List<AnotationPoint>();
            this.measurementItem.Points.Add(new AnotationPoint(System.Math.Round(position.X, 2), System.Math.Round(position.Y, 2)));
            this.measurementItem.Points.Add(new AnotationPoint(System.Math.Round(position.X, 2), System.Math.Round(position.Y, 2)));
            this.measurementItem.MakeFigure();
            this.measurementItem.UpdateFigure(false);
            // The figure is added after it is built, and Reset removes this same Figure.
            this.Container.Children.Add(this.measurementItem.Figure);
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
                    // The last point is the moving end, whether it is the original second point or
                    // one appended by a right release.
                    var point = this.measurementItem.Points[this.measurementItem.Points.Count - 1];
                    point.X = System.Math.Round(position.X, 2);
                    point.Y = System.Math.Round(position.Y, 2);
                    this.measurementItem.UpdateFigure(false);
                    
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
        /// ChangedButton is not checked, so any button's release during a stroke appends a point.
        /// The figure is then rebuilt with MakeFigure rather than just updated.
        /// </summary>
        public void MouseRightUp(object sender, MouseButtonEventArgs e)
        {
            if (this.isDrawing)
            {
                var position = e.GetPosition(this.Container);
                
                this.measurementItem.Points.Add(new AnotationPoint(System.Math.Round(position.X, 2), System.Math.Round(position.Y, 2)));
                this.measurementItem.MakeFigure();
            }
        }
        #endregion
        #region MouseMove
        public void MouseMove(object sender, MouseEventArgs e)
        {
            // Dragging counts only while the container holds capture and a stroke is in progress.
            if (this.Container.IsMouseCaptured)
            {
                if (this.isDrawing)
                {
                    e.Handled = true;
                    var position = e.GetPosition(this.Container);
                    var point = this.measurementItem.Points[this.measurementItem.Points.Count - 1];
                    point.X = Math.Round(position.X, 2);
                    point.Y = Math.Round(position.Y, 2);
                    
                    this.measurementItem.UpdateFigure(false);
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

            // A point closer than 3 to its predecessor is removed, and decrementing i re-checks
            // the same position. The list is never reduced below two points.
            for(int i = 1; i  < this.measurementItem.Points.Count; i++)
            {
                if (AnotationMeasurement.GetPixelDistance(this.measurementItem.Points[i-1], this.measurementItem.Points[i]) < 3 )
                {
                    if (this.measurementItem.Points.Count > 2)
                    {
                        this.measurementItem.Points.RemoveAt(i);
                        i--;
                    }
                }
            }
            
            // The tolerance is 0.5 and the scale is fixed at 1, so the current zoom does not
            // affect simplification here.
            var path = PathEditor.SimplifyPolyline(this.measurementItem.Points.Select(x => x.GetPoint()).ToList(), .5,1);
            this.measurementItem.Points.Clear();
            foreach (var p in path)
                this.measurementItem.Points.Add(new AnotationPoint(Math.Round(p.X, 2), Math.Round(p.Y, 2)));

            // A click without movement leaves two equal points. That stroke is discarded without
            // raising Finished.
            if (this.measurementItem.Points.Count == 2 &&
                this.measurementItem.Points[0].Equals(this.measurementItem.Points[1]))
            {
                this.Reset();
                return;
            }

            if (this.measurementItem.Points.Count >= 2)
            {
                this.Finished?.Invoke(this, EventArgs.Empty);
            }
            this.Reset();
        }
        #endregion
        #region GetAnotationMeasurementItem
        public AnotationMeasurementItem GetAnotationMeasurementItem()
        {
            var serializer = new CustomXmlSerializer(true);
            serializer.Serialize(this.measurementItem, "measurementItem");
            var deSerializer = new CustomXmlDeserializer(serializer.GetXml());
            var result = deSerializer.Deserialize<AnotationMeasurementItem>();
            
            // The measurement is taken again from Anotations and is null when no file is set. The
            // editor's zoom-and-pan behavior is then attached to the copy.
            result.Measurement = this.Anotations?.Measurement;
            ((IAnotationNeedZoomAndPan)result).ZoomAndPanBehavior = ((IEditorNeedZoomAndPanBehavior)this).ZoomAndPanBehavior;
            return result;
           
        }
        #endregion
        #region IEditor
        /// <summary>
        /// This removes the preview figure if one exists and ends the stroke.
        /// </summary>
        public void Reset()
        {
            if (this.measurementItem.Figure != null)
                this.Container.Children.Remove(this.measurementItem.Figure);
            this.isDrawing = false;
        }
        #endregion
        /// <summary>
        /// The behavior lives on the editor's item, so the preview and the copies returned use the
        /// same instance.
        /// </summary>
        IZoomAndPanBehavior IEditorNeedZoomAndPanBehavior.ZoomAndPanBehavior {
            get { return ((IAnotationNeedZoomAndPan)this.measurementItem).ZoomAndPanBehavior; }
            set { ((IAnotationNeedZoomAndPan)this.measurementItem).ZoomAndPanBehavior = value; }
        }
    }


}
