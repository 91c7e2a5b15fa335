/*
 * Holds the drawing settings an editor UI binds to: stroke brush and thickness, arrow type and
 * size, and region-label choices, each raising change notifications through BaseModel. The numeric
 * setters round to whole numbers before comparing and storing. The constructor fills the fixed
 * brush palette and arrow list, then picks the starting values. The maximum properties are plain
 * values, and the StrokeThickness and ArrowSize setters do not compare against them.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using Dornebex.Noah.Lib.Tools;

namespace Dornebex.Noah.Lib.Anotations.Editors
{
    public class UIParameters : BaseModel
    {
        /// <summary>
        /// Pairs label text with a brush; its auto-properties raise no change notifications, so
        /// edits made after binding are not pushed to the UI.
        /// </summary>
        public class RegionLabelItem
        {
            public string Label { get; set; }
            public System.Windows.Media.Brush Stroke { get; set; }
        }

        /// <summary>
        /// Assigned only in the constructor; the list itself can still be changed in place by
        /// callers.
        /// </summary>
        public List<SolidColorBrush> AvailableStrokes { get; private set; }
        /// <summary>
        /// Filled with 0 through 3 in the constructor; the ArrowType setter accepts any int and
        /// does not check it against this list.
        /// </summary>
        public List<int> AvailableArrows { get; private set; }

        private SolidColorBrush selectedStroke;
        public SolidColorBrush SelectedStroke
        {
            get { return selectedStroke; }
            // Reference comparison: a different brush instance with the same colour still counts
            // as a change.
            set { if (selectedStroke != value) { RaisePropertyChanging(); selectedStroke = value; RaisePropertyChanged(); } }
        }

        private double strokeThickness;
        public double StrokeThickness
        {
            get { return strokeThickness; }
            // Rounds before comparing, so 5.4 is stored as 5 and raises no change when the value
            // is already 5.
            set { if (strokeThickness != Math.Round(value)) { RaisePropertyChanging(); strokeThickness = Math.Round(value); RaisePropertyChanged(); } }
        }

        private double strokeThicknessMaximum;
        public double StrokeThicknessMaximum
        {
            get { return strokeThicknessMaximum; }
            set { if (strokeThicknessMaximum != Math.Round(value)) { RaisePropertyChanging(); strokeThicknessMaximum = Math.Round(value); RaisePropertyChanged(); } }
        }

        private double arrowSize;
        public double ArrowSize
        {
            get { return arrowSize; }
            set { if (arrowSize != Math.Round(value)) { RaisePropertyChanging(); arrowSize = Math.Round(value); RaisePropertyChanged(); } }
        }

        private double arrowSizeMaximum;
        public double ArrowSizeMaximum
        {
            get { return arrowSizeMaximum; }
            set { if (arrowSizeMaximum != Math.Round(value)) { RaisePropertyChanging(); arrowSizeMaximum = Math.Round(value); RaisePropertyChanged(); } }
        }

        private int arrowType;
        public int ArrowType
        {
            get { return arrowType; }
            set { if (arrowType != value) { RaisePropertyChanging(); arrowType = value; RaisePropertyChanged(); } }
        }

        private string regionLabel;
        public string RegionLabel
        {
            get { return regionLabel; }
            // String comparison by value, so an equal text assigned again raises nothing.
            set { if (regionLabel != value) { RaisePropertyChanging(); regionLabel = value; RaisePropertyChanged(); } }
        }

        private List<RegionLabelItem> regionLabels;
        public List<RegionLabelItem> RegionLabels
        {
            get { return regionLabels; }
            // Reference comparison: replacing the list raises a change, but editing it in place
            // does not.
            set { if (regionLabels != value) { RaisePropertyChanging(); regionLabels = value; RaisePropertyChanged(); } }
        }

        private RegionLabelItem selectedRegionLabel;
        public RegionLabelItem SelectedRegionLabel
        {
            get { return selectedRegionLabel; }
            set { if (selectedRegionLabel != value) { RaisePropertyChanging(); selectedRegionLabel = value; RaisePropertyChanged(); } }
        }

        private bool useRegionLabelList;
        public bool UseRegionLabelList
        {
            get { return useRegionLabelList; }
            set { if (useRegionLabelList != value) { RaisePropertyChanging(); useRegionLabelList = value; RaisePropertyChanged(); } }
        }

        public UIParameters()
        {
            // Set through the setters, so these values go through rounding and change notification
            // too.
            StrokeThicknessMaximum = 25.0;
            ArrowSizeMaximum = 50.0;

            // Twenty-eight opaque brushes in colour groups; their order matters, because the
            // default selection below picks by index.
            AvailableStrokes = new List<SolidColorBrush>
            {

                new SolidColorBrush(Color.FromArgb(255, 255, 255, 255)), 
                new SolidColorBrush(Color.FromArgb(255, 208, 208, 208)), 
                new SolidColorBrush(Color.FromArgb(255, 128, 128, 128)),
                new SolidColorBrush(Color.FromArgb(255,  80,  80,  80)), 
                new SolidColorBrush(Color.FromArgb(255,   0,   0,   0)),

                new SolidColorBrush(Color.FromArgb(255, 255, 128, 128)),
                new SolidColorBrush(Color.FromArgb(255, 255,   0,   0)),
                new SolidColorBrush(Color.FromArgb(255, 128,   0,   0)),

                new SolidColorBrush(Color.FromArgb(255,  80, 255,  80)),
                new SolidColorBrush(Color.FromArgb(255,   0, 255,   0)),
                new SolidColorBrush(Color.FromArgb(255,   0, 128,   0)),

                new SolidColorBrush(Color.FromArgb(255,   0, 255, 255)),
                new SolidColorBrush(Color.FromArgb(255,   0, 128, 255)),
                new SolidColorBrush(Color.FromArgb(255,   0,   0, 255)),
                new SolidColorBrush(Color.FromArgb(255,   0,   0, 128)),

                new SolidColorBrush(Color.FromArgb(255, 255, 128,  80)),
                new SolidColorBrush(Color.FromArgb(255, 255, 128,   0)),
                new SolidColorBrush(Color.FromArgb(255, 128,  64,   0)),

                new SolidColorBrush(Color.FromArgb(255, 255, 255,  32)), 
                new SolidColorBrush(Color.FromArgb(255, 255, 255,   0)), 
                new SolidColorBrush(Color.FromArgb(255, 128, 128,   0)), 

                new SolidColorBrush(Color.FromArgb(255, 255, 182, 193)), 
                new SolidColorBrush(Color.FromArgb(255, 255, 192, 203)), 
                new SolidColorBrush(Color.FromArgb(255, 255, 105, 180)), 
                new SolidColorBrush(Color.FromArgb(255, 255,  20, 147)), 

                new SolidColorBrush(Color.FromArgb(255, 255, 128, 255)), 
                new SolidColorBrush(Color.FromArgb(255, 255,   0, 255)), 
                new SolidColorBrush(Color.FromArgb(255, 128,   0, 128)) 
            };

            // Index 6 is the (255, 0, 0) brush; the selected stroke is the same instance as the
            // list entry, so a reference comparison against AvailableStrokes finds it, and
            // reordering the list changes the default.
            SelectedStroke = AvailableStrokes[6];
            StrokeThickness = 5.0;

            AvailableArrows = new List<int>() { 0, 1, 2, 3 };
            ArrowType = 0;

            // Starting arrow size, well under the ArrowSizeMaximum of 50.
            ArrowSize = 16.0;
        }
    }
}
