/*
 * Lets the user drag out a straight two-point measurement on Container. A left press sets From and
 * To at the cursor and shows the figure. Moving the mouse while the container holds capture drags
 * To, and the left release fixes To. Finished is raised only when the distance between the
 * endpoints is greater than 10, and the preview is removed either way. GetAnotationMeasurement
 * returns a copy with its endpoints ordered from left to right and with the editor's zoom-and-pan
 * behavior attached, which is stored on the editor's own measurement.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Dornebex.Noah.Lib;
using Dornebex.Noah.Lib.Serialization;
using Dornebex.Noah.Lib.Tools;

namespace Dornebex.Noah.Lib.Anotations.Editors
{
    public class MeasurementEditor : BaseModel, IEditor, IEditorNeedZoomAndPanBehavior
    {
        #region Properties
        #region Container
        public Canvas Container { get; set; }
        #endregion
        #region Measurement
        private readonly AnotationMeasurement measurement;
        #endregion
        #endregion
        #region Events
        public event EditorFigureFinished Finished;
        #endregion
        #region ctor
        public MeasurementEditor() {
            this.measurement = new AnotationMeasurement();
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
                // Reset removes any earlier preview before a new stroke begins.
                this.Reset();
                var position = e.GetPosition(this.Container);
                // From and To are separate instances, so moving To later leaves From fixed.
                this.measurement.From = new AnotationPoint(System.Math.Round(position.X, 2), System.Math.Round(position.Y, 2));
                this.measurement.To = new AnotationPoint(System.Math.Round(position.X, 2), System.Math.Round(position.Y, 2));

                // The figure is built and updated before being added, and Reset removes this same
                // Figure.
                this.measurement.MakeFigure();
                this.measurement.UpdateFigure(false);

                this.Container.Children.Add(this.measurement.Figure);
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
                    this.measurement.To.X = System.Math.Round(position.X, 2);
                    this.measurement.To.Y = System.Math.Round(position.Y, 2);
                    this.measurement.UpdateFigure(false);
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
        public void MouseRightUp(object sender, MouseButtonEventArgs e)
        {

        }
        #endregion
        #region MouseMove
        public void MouseMove(object sender, MouseEventArgs e)
        {
            // Dragging counts only while the container holds mouse capture and a stroke is in
            // progress.
            if (this.Container.IsMouseCaptured)
            {
                if (this.isDrawing)
                {
                    e.Handled = true;
                    var position = e.GetPosition(this.Container);
                    this.measurement.To.X = Math.Round(position.X, 2);
                    this.measurement.To.Y = Math.Round(position.Y, 2);
                    this.measurement.UpdateFigure(false);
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
            var distance = AnotationMeasurement.GetPixelDistance(measurement.From, measurement.To);
            // The check is strict, so a drag of exactly 10 is discarded without raising Finished.
            if (distance > 10)
            {
                this.Finished?.Invoke(this, EventArgs.Empty);
            }
            this.Reset();
        }
        #endregion
        #region GetAnotationMeasurement
        /// <summary>
        /// The editor's measurement is reused for each stroke, so the caller gets a serialized and
        /// deserialized copy. The editor's zoom-and-pan behavior is then assigned to that copy.
        /// </summary>
        public AnotationMeasurement GetAnotationMeasurement()
        {
            var serializer = new CustomXmlSerializer(true);
            serializer.Serialize(this.measurement, "measurement");
            var deSerializer = new CustomXmlDeserializer(serializer.GetXml());
            var result = deSerializer.Deserialize<AnotationMeasurement>();
            // The endpoints are swapped so that From.X is never greater than To.X. From at X 50
            // with To at X 20 becomes From at 20 and To at 50, and equal X values are left as they
            // are.
            if (result.From.X > result.To.X)
            {
                var tmp = result.From;
                result.From = result.To;
                result.To = tmp;
            }
            ((IAnotationNeedZoomAndPan)result).ZoomAndPanBehavior = ((IEditorNeedZoomAndPanBehavior)this).ZoomAndPanBehavior;
            return result;
        }
        #endregion
        #region IEditor
        /// <summary>
        /// This removes the preview figure if one exists and ends the stroke. From and To are kept
        /// until the next press.
        /// </summary>
        public void Reset()
        {
            if (this.measurement.Figure != null)
                this.Container.Children.Remove(this.measurement.Figure);
            this.isDrawing = false;
        }
        #endregion
        /// <summary>
        /// The behavior is read from and written to the editor's measurement, so the preview figure
        /// and the copies returned share it.
        /// </summary>
        IZoomAndPanBehavior IEditorNeedZoomAndPanBehavior.ZoomAndPanBehavior {
            get { return ((IAnotationNeedZoomAndPan)this.measurement).ZoomAndPanBehavior; }
            set { ((IAnotationNeedZoomAndPan)this.measurement).ZoomAndPanBehavior = value; }
        }
    }


}
