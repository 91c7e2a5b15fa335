/*
 * Holds one annotation set (paths, arrows, regions, a single measurement and its measurement
 * items) laid out on a Width × Height surface, and moves it between XML, a WPF canvas and a
 * bitmap. Load and Deserialize fill the lists from XML, while Serialize and Save write them back,
 * optionally gzip-compressed. Draw installs every object on a canvas in Z order and keeps that
 * canvas, so GetBitmap can only run after Draw. GetBitmap rescales that canvas to render an image,
 * then restores its layout and zoom scale. ChangeOrientation remaps every stored point for an
 * orientation code from 1 to 8, and IsChanged and IsEmpty are reported through PropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.IO.Compression;
using System.IO;
using System.Xml;
using Dornebex.Noah.Lib.Serialization;
using System.Windows.Controls;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Media.Imaging;

namespace Dornebex.Noah.Lib
{
	public class AnotationsFile : ICustomXmlSerializer, INotifyPropertyChanged
	{
		public int Width { get; set; }
		public int Height { get; set; }
		public List<AnotationPath> Paths { get; set; }
		public List<AnotationArrow> Arrows { get; set; }
		public List<AnotationRegion> Regions { get; set; }
		/// <summary>
		/// Assigning a new measurement pushes it into every current measurement item, so items stay
		/// linked to it whichever of the two properties is assigned last.
		/// </summary>
		public AnotationMeasurement Measurement {
			get => measurement;
			set {
				if (measurement != value) {
					measurement = value;
					UpdateMeasurementItems();
				}
			}
		}
		/// <summary>
		/// Assigning a new list links each of its items to the current Measurement, which may be
		/// null.
		/// </summary>
		public List<AnotationMeasurementItem> MeasurementItems {
			get => measurementItems;
			set {
				if (measurementItems != value) {
					measurementItems = value;
					UpdateMeasurementItems();
				}
			}
		}

		/// <summary>
		/// Set by Draw and null until then; GetBitmap dereferences it directly.
		/// </summary>
		private Canvas Canvas { get; set; }

		public event PropertyChangedEventHandler PropertyChanged;
		protected void RaisePropertyChanged([CallerMemberName] string propertyName = null) =>
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

		/// <summary>
		/// Raises on every assignment, even an unchanged value, and also raises IsEmpty because
		/// that property is computed rather than stored.
		/// </summary>
		public bool IsChanged {
			get => isChanged;
			set {
				isChanged = value;
				RaisePropertyChanged("IsChanged");
				RaisePropertyChanged("IsEmpty");
			}
		}
		/// <summary>
		/// Recomputed on each read, so a file with only Width and Height set still counts as empty.
		/// </summary>
		public bool IsEmpty => !EnumerateObjects().Any();

		private bool isChanged;
		private AnotationMeasurement measurement;
		private List<AnotationMeasurementItem> measurementItems;

		private void UpdateMeasurementItems() {
			if (MeasurementItems != null && MeasurementItems.Count > 0) {
				foreach (var item in MeasurementItems)
					item.Measurement = Measurement;
			}
		}

		/// <summary>
		/// Yields lazily in a fixed order: paths, arrows, regions, measurement, then items. Null
		/// lists are skipped. Draw's stable sort keeps this order among objects with equal Z.
		/// </summary>
		public IEnumerable<IAnotationObject> EnumerateObjects() {
			if (Paths != null && Paths.Count > 0) {
				foreach (var item in Paths)
					yield return item;
            }
			if (Arrows != null && Arrows.Count > 0) {
				foreach (var item in Arrows)
					yield return item;
			}
			if (Regions != null && Regions.Count > 0)
			{
				foreach (var item in Regions)
					yield return item;
			}
			if (Measurement != null)
				yield return Measurement;
			if (MeasurementItems != null)
			{
				foreach (var item in MeasurementItems)
					yield return item;
			}
		}

		public void Draw(Canvas canvas) {
			Canvas = canvas;

			canvas.Children.Clear();
			// Only a positive size that differs from the canvas is applied, so 0 leaves the canvas
			// size as it was.
			if (Width > 0 && canvas.Width != Width)
                canvas.Width = Width;
			if (Height > 0 && canvas.Height != Height)
				canvas.Height = Height;

			// Lower Z objects are installed first, and measurement figures are refreshed right
			// after their own install.
			var objs = EnumerateObjects().OrderBy(x => x.Z);
			foreach (var item in objs) {
				item.Install(canvas);
				if (item is AnotationMeasurement m)
					m.UpdateFigure(true);
				else if (item is AnotationMeasurementItem mi)
					mi.UpdateFigure(true);
			}
		}
		public Bitmap GetBitmap(Bitmap background, int width, int height) {
			double? oldZoomAndPanScale = null;

			var oldLayoutTransform = Canvas.LayoutTransform;
			Canvas.LayoutTransform = null;

			// Output size over stored size, e.g. a Width of 800 rendered at width 1600 gives
			// scaleX 2.
			double scaleX = (double)width / (double)Width;
			double scaleY = (double)height / (double)Height;
			try {
				Canvas.LayoutTransform = new System.Windows.Media.ScaleTransform(scaleX, scaleY);

				var size = new System.Windows.Size(width, height);
				Canvas.Measure(size);
				Canvas.Arrange(new System.Windows.Rect(size));

				// The first zoom-and-pan scale met is remembered as the one to restore later.
				// Every such object then gets scaleX only; scaleY is not applied to them.
				foreach (var item in EnumerateObjects()) {
					if (item is IAnotationNeedZoomAndPan nzp) {
                        if (!oldZoomAndPanScale.HasValue)
                            oldZoomAndPanScale = nzp.ZoomAndPanBehavior.Scale;
						if (nzp.ZoomAndPanBehavior.Scale != scaleX)
							nzp.ZoomAndPanBehavior.Scale = scaleX;
					}
					item.Redraw();
                }

				Canvas.UpdateLayout();

				// At 96 DPI one device-independent unit is one pixel, so the image is exactly
				// width × height pixels.
				var rtb = new RenderTargetBitmap(width, height, 96, 96, System.Windows.Media.PixelFormats.Pbgra32);
				rtb.Render(Canvas);

				// The WPF bitmap goes through PNG to become a System.Drawing Bitmap. Without a
				// background the stream is left open, because a GDI+ Bitmap built from a stream
				// needs that stream for its lifetime.
				var ms = new MemoryStream();
				var pngEncoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
				pngEncoder.Frames.Add(BitmapFrame.Create(rtb));
				pngEncoder.Save(ms);
				ms.Seek(0, SeekOrigin.Begin);

				var bmp = new Bitmap(ms);

                if (background != null) {
					// The background is drawn first and the overlay on top, which is then released
					// with its stream. The 24bpp target drops alpha.
					var bmpMix = new Bitmap(width, height, PixelFormat.Format24bppRgb);

					using (var g = Graphics.FromImage(bmpMix)) {
						g.DrawImage(background, 0, 0, width, height);
						g.DrawImage(bmp, 0, 0, width, height);
						g.Flush();
					}
					bmp.Dispose();
					ms.Dispose();
					return bmpMix;
				} else {
					return bmp;
				}
			} finally {
				// Runs even if rendering throws. It lays the canvas out again at the stored size,
				// puts the saved transform back, restores the captured scale and redraws every
				// object.
				var oldSize = new System.Windows.Size(Width, Height);
				Canvas.Measure(oldSize);
				Canvas.Arrange(new System.Windows.Rect(oldSize));
				Canvas.LayoutTransform = oldLayoutTransform;

				foreach (var item in EnumerateObjects()) {
					// Skipped when no zoom-and-pan object was found during rendering.
					if (oldZoomAndPanScale.HasValue && item is IAnotationNeedZoomAndPan nzp) {
						if (nzp.ZoomAndPanBehavior.Scale != oldZoomAndPanScale)
							nzp.ZoomAndPanBehavior.Scale = (double) oldZoomAndPanScale;
					}
					item.Redraw();
				}

				Canvas.UpdateLayout();
			}
		}

		/// <summary>
		/// Returns 0 for an empty set; otherwise the largest Z, which may be negative.
		/// </summary>
		public int GetMaxZ() =>
			EnumerateObjects().Any() ? EnumerateObjects().Max(x => x.Z) : 0;

		/// <summary>
		/// Reads the whole stream as text before parsing. IsEmpty is raised only when emptiness
		/// actually flips.
		/// </summary>
		public void Load(Stream f, bool leaveOpen) {
			var old = IsEmpty;
			var xml = Tools.Files.ReadAllText(f, leaveOpen);
			var deserial = new CustomXmlDeserializer(xml);
			deserial.Deserialize(this);
			if (old != IsEmpty)
				RaisePropertyChanged("IsEmpty");
		}
		public void Serialize(CustomXmlSerializer xml) {
			// Zero or negative sizes and empty lists are left out of the XML, so reading it back
			// gives 0 and empty lists.
			if (Width > 0)
                xml.WriteAttributeInteger("width", Width);
			if (Height > 0)
				xml.WriteAttributeInteger("height", Height);
			if (Arrows != null && Arrows.Count > 0)
				xml.WriteEnumerable("arrows", Arrows,
					item => item.Serialize(xml), "arrow");
			if (Paths != null && Paths.Count > 0)
				xml.WriteEnumerable("paths", Paths,
					item => item.Serialize(xml), "path");
			if (Regions != null && Regions.Count > 0)
				xml.WriteEnumerable("regions", Regions,
					item => item.Serialize(xml), "region");
			if (Measurement != null)
				xml.WriteObject("measurement", Measurement);
			if (MeasurementItems != null && MeasurementItems.Count > 0)
				xml.WriteEnumerable("measurementItems", MeasurementItems,
					item => item.Serialize(xml), "item");
		}
		/// <summary>
		/// Missing attributes become 0 and missing lists become empty lists. Measurement is
		/// assigned before MeasurementItems, so the items setter links the new items to it.
		/// </summary>
		public void Deserialize(CustomXmlDeserializer xml, XmlNode node) {
			var old = IsEmpty;
			Width = xml.ReadAttributeInteger("width", node) ?? 0;
			Height = xml.ReadAttributeInteger("height", node) ?? 0;
			Arrows = xml.DeserializeEnumerable<AnotationArrow>("arrows", "arrow", node,
				delegate(XmlNode itemNode) {
					var item = new AnotationArrow();
					item.Deserialize(xml, itemNode);
					return item;
				}) ?? new List<AnotationArrow>();
			Paths = xml.DeserializeEnumerable<AnotationPath>("paths", "path", node,
				delegate (XmlNode itemNode) {
					var item = new AnotationPath();
					item.Deserialize(xml, itemNode);
					return item;
				}) ?? new List<AnotationPath>();
			Regions = xml.DeserializeEnumerable<AnotationRegion>("regions", "region", node,
				delegate (XmlNode itemNode) {
					var item = new AnotationRegion();
					item.Deserialize(xml, itemNode);
					return item;
				}) ?? new List<AnotationRegion>();
			Measurement = xml.ReadObject<AnotationMeasurement>("measurement", node);
			MeasurementItems = xml.DeserializeEnumerable<AnotationMeasurementItem>("measurementItems", "item", node,
				delegate (XmlNode itemNode) {
					var item = new AnotationMeasurementItem();
					item.Deserialize(xml, itemNode);
					return item;
				}) ?? new List<AnotationMeasurementItem>();
			if (old != IsEmpty)
				RaisePropertyChanged("IsEmpty");
		}

		/// <summary>
		/// FileMode.Create truncates an existing file. Any exception, including one from opening,
		/// returns false, and IsEmpty is raised either way.
		/// </summary>
		public bool Save(string path, bool compress = true) {
			try {
				using (var f = File.Open(path, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
					return Save(f, compress);
            }
			catch (Exception) {
				return false;
            } finally {
				RaisePropertyChanged("IsEmpty");
			}
		}
		public bool Save(Stream stream, bool compress = true) {
			try {
				// The root element is named "anotations", and the text is encoded as UTF-8 without
				// a byte order mark.
				var xml = new CustomXmlSerializer(true);
				xml.Serialize(this, "anotations");
				var bytes = Encoding.UTF8.GetBytes(xml.GetXml());
				if (compress) {
					// leaveOpen is true, so disposing the gzip stream writes its trailer but keeps
					// the caller's stream open.
					using (var gzip = new GZipStream(stream, CompressionLevel.Optimal, true)) {
						gzip.Write(bytes, 0, bytes.Length);
						gzip.Flush();
					}
				} else {
					stream.Write(bytes, 0, bytes.Length);
				}
				return true;
			} catch (Exception) {
				return false;
            }
		}

		/// <summary>
		/// Turns spaces and slashes into underscores and drops angle brackets, e.g. "a &lt;b&gt;/c"
		/// becomes "a_b_c".
		/// </summary>
		private static string GetRegionLabelTag(string label) =>
			label.Replace(" ", "_").
				Replace("<", "").Replace(">", "").
				Replace("\\", "_").Replace("/", "_");


		/// <summary>
		/// The mapping is built from the pre-rotation Width and Height, and an invalid code throws
		/// before IsChanged is set. Points are changed in place, and region boxes are refit from
		/// the moved points.
		/// </summary>
		public void ChangeOrientation(int orientation) {
			var convert = ChangeOrientationAnotationPoint(orientation, Width, Height);
			IsChanged = true;
			foreach (var item in EnumerateObjects()) {
				foreach (var p in item.EnumeratePoints())
				{
					var np = convert(p);
					p.Set(np.X, np.Y);
				}
				if (item is AnotationRegion region)
					region.FixBox();
			}
            // Codes 5 to 8 swap the axes, so the size swaps after the points move. For example,
            // code 6 on 800 × 600 maps (100, 50) to (550, 100) and leaves an area of 600 × 800.
            if (orientation >= 5 && orientation <= 8) {
				var tmp = Width;
				Width = Height;
				Height = tmp;
			}
            foreach (var item in EnumerateObjects())
				item.Redraw();
		}

        /// <summary>
        /// Codes 2 and 4 mirror one axis, 3 flips both, and 5 to 8 exchange X and Y with optional
        /// mirroring. Code 1 returns the same point instance unchanged.
        /// </summary>
        public static Func<AnotationPoint, AnotationPoint> ChangeOrientationAnotationPoint(int orientation, int width, int height) {
			switch (orientation) {
                case 1: return p => p;
                case 2: return p => new AnotationPoint(width - p.X, p.Y);
                case 3: return p => new AnotationPoint(width - p.X, height - p.Y);
                case 4: return p => new AnotationPoint(p.X, height - p.Y);
                case 5: return p => new AnotationPoint(p.Y, p.X);
                case 6: return p => new AnotationPoint(height - p.Y, p.X);
                case 7: return p => new AnotationPoint(height - p.Y, width - p.X);
                case 8: return p => new AnotationPoint(p.Y, width - p.X);
                default: throw new ArgumentException("Invalid orientation value");
            }
		}
	}
}
