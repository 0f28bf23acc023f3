using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Zendanix.Belmerel.XF.Controls
{
    /// <summary>
    /// Layout that places its visible children in a grid of equally wide cells, left to right, and
    /// wraps to a new row when a row is full. Invisible children take no cell.
    /// </summary>
    public class WrapGridLayout : Layout<View>
    {
        public WrapGridLayout()
        {
        }

        public static readonly BindableProperty ColumnSpacingProperty = BindableProperty.Create(nameof(ColumnSpacing), typeof(double), typeof(WrapGridLayout), (double)0,
            propertyChanged: (obj, oldvalue, newvalue) => ((WrapGridLayout)obj).InvalidateLayout());

        public static readonly BindableProperty RowSpacingProperty = BindableProperty.Create(nameof(RowSpacing), typeof(double), typeof(WrapGridLayout), (double)0,
            propertyChanged: (obj, oldvalue, newvalue) => ((WrapGridLayout)obj).InvalidateLayout());

        /// <summary>
        /// Null means as many columns as the width allows, each as wide as the widest child.
        /// </summary>
        public static readonly BindableProperty FixedColumnCountProperty = BindableProperty.Create(nameof(FixedColumnCount), typeof(int?), typeof(WrapGridLayout), null,
            propertyChanged: (obj, oldvalue, newvalue) => ((WrapGridLayout)obj).InvalidateLayout());

        /// <summary>
        /// Cell height divided by cell width; null means each row is as tall as its tallest child.
        /// </summary>
        public static readonly BindableProperty FixedCellAspectRatioProperty = BindableProperty.Create(nameof(FixedCellAspectRatio), typeof(double?), typeof(WrapGridLayout), null,
            propertyChanged: (obj, oldvalue, newvalue) => ((WrapGridLayout)obj).InvalidateLayout());

        public double ColumnSpacing
        {
            get { return (double)GetValue(ColumnSpacingProperty); }
            set { SetValue(ColumnSpacingProperty, value); }
        }

        public double RowSpacing
        {
            get { return (double)GetValue(RowSpacingProperty); }
            set { SetValue(RowSpacingProperty, value); }
        }

        public int? FixedColumnCount
        {
            get { return (int?)GetValue(FixedColumnCountProperty); }
            set { SetValue(FixedColumnCountProperty, value); }
        }

        public double? FixedCellAspectRatio
        {
            get { return (double?)GetValue(FixedCellAspectRatioProperty); }
            set { SetValue(FixedCellAspectRatioProperty, value); }
        }

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            List<View> visible = Children.Where(c => c.IsVisible).ToList();
            if (visible.Count == 0)
                return new SizeRequest(new Size(0, 0));

            double cellwidth;
            int columns = GetColumns(visible, widthConstraint, out cellwidth);
            double[] rowheights = GetRowHeights(visible, columns, cellwidth);

            double width = columns * cellwidth + (columns - 1) * ColumnSpacing;
            double height = rowheights.Sum() + (rowheights.Length - 1) * RowSpacing;
            return new SizeRequest(new Size(width, height));
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            List<View> visible = Children.Where(c => c.IsVisible).ToList();
            if (visible.Count == 0)
                return;

            double cellwidth;
            int columns = GetColumns(visible, width, out cellwidth);
            double[] rowheights = GetRowHeights(visible, columns, cellwidth);

            // Children are placed in order, so child i goes to row i / columns and column
            // i % columns; rowtop advances by the finished row's height plus the row spacing.
            double rowtop = y;
            for (int i = 0; i < visible.Count; i++)
            {
                int row = i / columns;
                int column = i % columns;
                if (column == 0 && row > 0)
                    rowtop += rowheights[row - 1] + RowSpacing;

                double left = x + column * (cellwidth + ColumnSpacing);
                LayoutChildIntoBoundingRegion(visible[i], new Rectangle(left, rowtop, cellwidth, rowheights[row]));
            }
        }

        /// <summary>
        /// Returns the column count and the cell width for the given width. Without a finite
        /// width every cell is as wide as the widest child, and automatic columns put all
        /// children into one row, as they do when the widest child and the spacing add up to no
        /// positive width.
        /// </summary>
        private int GetColumns(List<View> visible, double width, out double cellwidth)
        {
            int columns;
            double widestchild = 0;

            if (FixedColumnCount == null || double.IsInfinity(width))
            {
                foreach (View child in visible)
                    widestchild = Math.Max(widestchild, child.Measure(width, double.PositiveInfinity, MeasureFlags.IncludeMargins).Request.Width);
            }

            if (FixedColumnCount != null)
                columns = Math.Max(1, FixedColumnCount.Value);
            else if (double.IsInfinity(width) || widestchild + ColumnSpacing <= 0)
                columns = visible.Count;
            else
                columns = Math.Max(1, (int)Math.Floor((width + ColumnSpacing) / (widestchild + ColumnSpacing)));

            if (double.IsInfinity(width))
                cellwidth = widestchild;
            else
                cellwidth = Math.Max(0, (width - (columns - 1) * ColumnSpacing) / columns);

            return columns;
        }

        private double[] GetRowHeights(List<View> visible, int columns, double cellwidth)
        {
            double[] rowheights = new double[(visible.Count + columns - 1) / columns];
            for (int i = 0; i < visible.Count; i++)
            {
                double cellheight = FixedCellAspectRatio.HasValue
                    ? cellwidth * FixedCellAspectRatio.Value
                    : visible[i].Measure(cellwidth, double.PositiveInfinity, MeasureFlags.IncludeMargins).Request.Height;
                rowheights[i / columns] = Math.Max(rowheights[i / columns], cellheight);
            }

            return rowheights;
        }
    }
}
