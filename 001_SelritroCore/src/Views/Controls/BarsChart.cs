/*
 * Holds the data sets, labels and spacing settings for a grouped bar chart and computes where each
 * group and its label go; the shown code draws nothing. CalculateDrawingZones returns one
 * rectangle and one label anchor per group. The group count is capped by the longest data set.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    public class BarsChart : View
    {
        public const int ANTIALIAS_SPACE = 2;

        public static readonly BindableProperty DataSetsProperty = BindableProperty.Create(
            nameof(DataSets), typeof(List<BarsChartDataSet>), typeof(BarsChart), defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty LabelsProperty = BindableProperty.Create(
            nameof(Labels), typeof(List<string>), typeof(BarsChart), defaultBindingMode: BindingMode.OneWay);

        public List<BarsChartDataSet> DataSets
        {
            get => (List<BarsChartDataSet>)GetValue(DataSetsProperty);
            set => SetValue(DataSetsProperty, value);
        }

        public List<string> Labels
        {
            get => (List<string>)GetValue(LabelsProperty);
            set => SetValue(LabelsProperty, value);
        }

        public int BarSpacing { get; set; }

        public int GroupSpacing { get; set; }

        public int LabelFontSize { get; set; }

        public int BarMarginBottom { get; set; }

        public bool ShowLabels { get; set; }


        /// <summary>
        /// Example: width 300, height 200, groupWidth 40, antialiasSpace 2, groupSpacing 10 gives a
        /// canvas of (0, 2, 300, 196) and ceil(300 / 50) = 6 groups. With at most 4 values per set,
        /// it keeps 4 groups over 190 units, centered at x 55. With 6 or more values, it widens the
        /// spacing to (300 - 240) / 5 = 12 to fill the width.
        /// </summary>
        public (List<RectangleF>, List<PointF>) CalculateDrawingZones(float width, float height, float groupWidth, float antialiasSpace, float groupSpacing, float barMarginBottom, float labelLineHeight, float labelBaseLineHeight)
        {
            var canvasArea = new RectangleF(0, antialiasSpace, width, height - (antialiasSpace * 2));

            float groupsAreaWidth = canvasArea.Width;
            int maxGroups = MaxGroups(DataSets);
            int currentGroups = (int)Math.Ceiling(groupsAreaWidth / (groupWidth + groupSpacing));
            if (currentGroups > maxGroups)
            {
                currentGroups = maxGroups;
                groupsAreaWidth = currentGroups * groupWidth + (currentGroups - 1) * groupSpacing;
            }
            else
                groupSpacing = (canvasArea.Width - (currentGroups * groupWidth)) / (currentGroups - 1);

            // The label strip sits at the canvas bottom and shares the group area's left edge and
            // width; labels are drawn at its top plus labelBaseLineHeight.
            var labelArea = new RectangleF(canvasArea.Left + (canvasArea.Width - groupsAreaWidth) / 2, canvasArea.Bottom - labelLineHeight, groupsAreaWidth, labelLineHeight);
            float labelYPosition = labelArea.Top + labelBaseLineHeight;

            // Used as the height of the group area, so bars end barMarginBottom above the label
            // strip.
            float groupsYPosition = canvasArea.Height - barMarginBottom - labelArea.Height;
            var groupsArea = new RectangleF(labelArea.Left, canvasArea.Top, groupsAreaWidth, groupsYPosition);

            float groupXPosition = groupsArea.Left;
            var drawingZones = new List<RectangleF>();
            var labelsPoints = new List<PointF>();
            for (var i = 0; i < currentGroups; i++)
            {
                var currentGroupArea = new RectangleF(groupXPosition, groupsArea.Top, groupWidth, groupsArea.Height);
                drawingZones.Add(currentGroupArea);

                // Each label is anchored at the horizontal center of its group.
                var labelPoint = new PointF(groupXPosition + (groupWidth / 2), labelYPosition);
                labelsPoints.Add(labelPoint);

                groupXPosition += groupWidth + groupSpacing;
            }

            return (drawingZones, labelsPoints);
        }

        /// <summary>
        /// Returns the largest value count across all data sets, or 0 when the list is empty.
        /// </summary>
        private int MaxGroups(List<BarsChartDataSet> datasets)
        {
            int result = 0;

            foreach (BarsChartDataSet dataset in datasets)
            {
                result = Math.Max(dataset.Values.Count, result);
            }

            return result;
        }

  
    }
}
