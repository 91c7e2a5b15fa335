/*
 * Lets the user draw a labelled region on a WPF canvas, either as an axis-aligned box dragged from
 * one corner or as a freehand outline traced with the mouse. A left press seeds the region's
 * points and adds its visual to the container. Mouse moves then reshape or extend the point list
 * while drawing. A left release rounds, prunes and simplifies the points, and raises Finished when
 * at least three remain. The style and label setters write through to the owned region, and
 * GetAnotationRegion hands out a copy made by an XML round trip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Dornebex.Noah.Lib.Serialization;
using Dornebex.Noah.Lib.Tools;
using Point = System.Windows.Point;

namespace Dornebex.Noah.Lib.Anotations.Editors
{
	public class RegionEditor : BaseModel, IEditor, IEditorNeedZoomAndPanBehavior
	{
		#region Properties

		private System.Windows.Media.Brush stroke;
		private System.Windows.Media.Brush fill;
		private bool isBox;
		private int regionType;
		private string label;

		public Canvas Container { get; set; }
		/// <summary>
		/// The region that every setter and mouse handler changes; it is created first in the
		/// constructor so it exists before the Stroke and Fill setters write to it.
		/// </summary>
		private readonly AnotationRegion region;

		public event EditorFigureFinished Finished;

		public System.Windows.Media.Brush Stroke
		{
			get => stroke;
			set
			{
				if (stroke != value)
				{
					RaisePropertyChanging("Stroke");
					stroke = value;
					// Only solid brushes carry a color to the region; any other brush is kept on
					// the editor and leaves the region's color as it was.
					if (stroke is System.Windows.Media.SolidColorBrush color)
					{
						this.region.Stroke = color.Color;
					}
					RaisePropertyChanged("Stroke");
				}
			}
		}

		public System.Windows.Media.Brush Fill
		{
			get => fill;
			set
			{
				if (fill != value)
				{
					RaisePropertyChanging("Fill");
					fill = value;
					if (fill is System.Windows.Media.SolidColorBrush color)
					{
						this.region.Fill = color.Color;
					}
					RaisePropertyChanged("Fill");
				}
			}
		}

		public bool IsBox
		{
			get => isBox;
			set
			{
				if (isBox != value)
				{
					RaisePropertyChanging("IsBox");
					isBox = value;
					RaisePropertyChanged("IsBox");
				}
			}
		}

		public int RegionType
		{
			get => regionType;
			set
			{
				if (regionType != value)
				{
					RaisePropertyChanging("RegionType");
					regionType = value;
					region.RegionType = regionType;
					RaisePropertyChanged("RegionType");
				}
			}
		}

		public string Label
		{
			get => label;
			set
			{
				if (label != value)
				{
					RaisePropertyChanging("Label");
					label = value;
					region.Label = label;
					RaisePropertyChanged("Label");
				}
			}
		}

		IZoomAndPanBehavior IEditorNeedZoomAndPanBehavior.ZoomAndPanBehavior
		{
			// The zoom and pan behavior lives on the region; StopDrawing reads its Scale back
			// through this property and falls back to 1.0 when none is set.
			get => ((IAnotationNeedZoomAndPan)region).ZoomAndPanBehavior;
			set => ((IAnotationNeedZoomAndPan)region).ZoomAndPanBehavior = value;
		}

		#endregion

		public RegionEditor()
		{
			region = new AnotationRegion();
			// The defaults are an opaque black stroke and a white fill with alpha 0x10, so the
			// interior stays mostly see-through.
			Stroke = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0xFF, 0x00, 0x00, 0x00));
			Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0x10, 0xFF, 0xFF, 0xFF));
		}

		#region Mouse Behavior

		public void MouseLeftDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
			{
				e.Handled = true;
				// Drawing requires a label. Without one, the cursor shows No for 200 ms and
				// nothing is drawn; the cursor is restored through the dispatcher because the
				// delay resumes off the UI thread.
				if (string.IsNullOrEmpty(Label))
				{
					System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.No;
					Task.Run(async () =>
					{
						await Task.Delay(200);
						Container.Dispatcher.Invoke(() =>
						{
							System.Windows.Input.Mouse.OverrideCursor = null;
						});
					});
				}
				else
				{
					Reset();
					Point start = e.GetPosition(Container);
					region.Points.Clear();
					// A box starts as four coincident corners, and MouseMove later moves corners 1
					// to 3. A freehand path starts with two points, and the last of them follows
					// the cursor.
					if (IsBox)
					{
						region.Points.Add(new(Math.Round(start.X, 2), Math.Round(start.Y, 2)));
						region.Points.Add(new(Math.Round(start.X, 2), Math.Round(start.Y, 2)));
						region.Points.Add(new(Math.Round(start.X, 2), Math.Round(start.Y, 2)));
						region.Points.Add(new(Math.Round(start.X, 2), Math.Round(start.Y, 2)));
					}
					else
					{
						region.Points.Add(new(Math.Round(start.X, 2), Math.Round(start.Y, 2)));
						region.Points.Add(new(Math.Round(start.X, 2), Math.Round(start.Y, 2)));
					}
					region.MakePath();
					region.UpdateFigure();
					Container.Children.Add(region.Visual);
					StartDrawing();
				}
			}
		}

		public void MouseLeftUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
			{
				if (isDrawing)
				{
					e.Handled = true;
					this.StopDrawing();
				}
			}
		}

		public void MouseRightDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
		}

		public void MouseRightUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
		}

		public void MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
		{
			// Moves are ignored unless a drawing is in progress and the container holds mouse
			// capture.
			if (this.Container.IsMouseCaptured && isDrawing)
			{
				e.Handled = true;
				Point cursor = e.GetPosition(Container);
				if (IsBox)
				{
					// Corner 0 stays at the press point and corner 2 follows the cursor, while
					// corners 1 and 3 each take one coordinate from the cursor. For example, a
					// press at (10,10) and a cursor at (50,30) give
					// (10,10),(50,10),(50,30),(10,30).
					region.Points[1].X = Math.Round(cursor.X, 4);
					region.Points[2].X = Math.Round(cursor.X, 4);
					region.Points[2].Y = Math.Round(cursor.Y, 4);
					region.Points[3].Y = Math.Round(cursor.Y, 4);
				}
				else
				{
					// The trailing point is pinned at the cursor and a copy of it is appended.
					// Each move therefore commits one vertex and leaves a new trailing point.
					AnotationPoint point = region.Points[region.Points.Count - 1];
					point.X = Math.Round(cursor.X, 4);
					point.Y = Math.Round(cursor.Y, 4);
					region.Points.Add(new AnotationPoint
					{
						X = point.X,
						Y = point.Y
					});
				}
				region.UpdateFigure();
			}
		}

		#endregion

		#region Methods

		private bool isDrawing = false;

		private void StartDrawing()
		{
			isDrawing = true;
		}

		private void StopDrawing()
		{
			isDrawing = false;
			if (region.Points != null)
			{
				foreach (AnotationPoint o in region.Points)
				{
					// Every point is rounded to whole pixels before the pruning below.
					o.X = Math.Round(o.X, 0);
					o.Y = Math.Round(o.Y, 0);
				}
			}
			if (this.IsBox)
			{
				region.FixBox();
			}
			else
			{
				// A point closer than 1.5 pixels to its predecessor is removed, and i steps back
				// so the next point is compared with the same predecessor. The Count > 2 check
				// keeps at least two points.
				for (int i = 1; i < this.region.Points.Count; i++)
				{
					double distance = AnotationMeasurement.GetPixelDistance(this.region.Points[i - 1], this.region.Points[i]);
					if (distance < 1.5)
					{
						if (this.region.Points.Count > 2)
						{
							this.region.Points.RemoveAt(i);
							i--;
						}
					}
				}
				// A coarse pass with tolerance 2.0 at the current zoom scale comes first, then a
				// Douglas-Peucker pass at 0.01 drops points that lie almost exactly on a line.
				var reduced = PathEditor.SimplifyPolyline(this.region.Points.Select(x => x.GetPoint()).ToList(), 2.0, ((IEditorNeedZoomAndPanBehavior)this).ZoomAndPanBehavior?.Scale ?? 1.0);

				var innerTolerance = 0.01;
				List<Point> finalPoints = PointUtils.DouglasPeuckerSimplify(reduced, innerTolerance);
				this.region.Points.Clear();
				foreach (Point sPoint in finalPoints)
				{
					region.Points.Add(new(Math.Round(sPoint.X, 2), Math.Round(sPoint.Y, 2)));
				}
			}
			// Fewer than three points cannot enclose an area, so Finished is not raised. In either
			// case Reset removes the visual that was in progress.
			if (region.Points.Count >= 3)
			{
				Finished?.Invoke(this, EventArgs.Empty);
			}
			Reset();

		}

		public static class PointUtils
		{
			// Simplify a list of points using the Douglas-Peucker algorithm
			public static List<Point> DouglasPeuckerSimplify(List<Point> points, double tolerance)
			{
				// Lists with fewer than three points have nothing to drop and are returned as the
				// same instance.
				if (points == null || points.Count < 3)
				{
					return points;
				}

				// Find the point with the maximum distance from the line through the end points
				double maxDistance = 0;
				int index = 0;
				int end = points.Count - 1;

				for (int i = 1; i < end; i++)
				{
					double distance = PerpendicularDistance(points[i], points[0], points[end]);
					if (distance > maxDistance)
					{
						maxDistance = distance;
						index = i;
					}
				}

				// If the maximum distance is greater than the tolerance, simplify recursively
				List<Point> result = new();
				if (maxDistance > tolerance)
				{
					// Both halves include the split point at index. That point is skipped at the
					// start of the second half when it equals the last point already kept, so it
					// appears once.
					List<Point> recResults1 = DouglasPeuckerSimplify(points.GetRange(0, index + 1), tolerance);
					List<Point> recResults2 = DouglasPeuckerSimplify(points.GetRange(index, points.Count - index), tolerance);

					result.AddRange(recResults1);

					if (recResults2.Count > 1 && !result[result.Count - 1].Equals(recResults2[0]))
					{
						result.Add(recResults2[0]);
					}
					result.AddRange(recResults2.GetRange(1, recResults2.Count - 1));
				}
				else
				{
					// All interior points lie within tolerance, so only the two endpoints survive.
					result.Add(points[0]);
					result.Add(points[end]);
				}

				return result;
			}

			// Calculate the perpendicular distance from a point to a line
			private static double PerpendicularDistance(Point point, Point lineStart, Point lineEnd)
			{
				// Using the area of the triangle formed by the three points
				double x = point.X;
				double y = point.Y;
				double x1 = lineStart.X;
				double y1 = lineStart.Y;
				double x2 = lineEnd.X;
				double y2 = lineEnd.Y;

				// This is twice the triangle's area from a cross product, and dividing it by the
				// base length gives the height. For example, point (0,1) against the line
				// (0,0)-(2,0) gives an area of 2 and a length of 2, so the distance is 1.
				double area = Math.Abs((y2 - y1) * x - (x2 - x1) * y + x2 * y1 - y2 * x1);
				double lineLength = Math.Sqrt(Math.Pow(y2 - y1, 2) + Math.Pow(x2 - x1, 2));

				// Coincident endpoints define no line, so the straight distance to that point is
				// returned instead of dividing by zero.
				if (lineLength == 0)
				{
					return Math.Sqrt(Math.Pow(x - x1, 2) + Math.Pow(y - y1, 2));
				}

				return area / lineLength;
			}
		}

		public AnotationRegion GetAnotationRegion()
		{
			// The region goes through an XML round trip, so the caller gets a newly deserialized
			// object rather than the editor's own instance.
			CustomXmlSerializer customXmlSerializer = new(true);
			customXmlSerializer.Serialize(region, "region");
			CustomXmlDeserializer customXmlDeserializer = new(customXmlSerializer.GetXml());
			return customXmlDeserializer.Deserialize<AnotationRegion>();
		}

		public void Reset()
		{
			// This removes the current visual from the container, so a new press does not leave
			// the previous shape on the canvas.
			if (region.Visual != null)
			{
				Container.Children.Remove(region.Visual);
			}
			isDrawing = false;
		}

		#endregion
	}
}
