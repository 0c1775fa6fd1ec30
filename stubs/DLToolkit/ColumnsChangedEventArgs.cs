// Stand-in for the DLToolkit FlowListView fork that was compiled into Selritro.Core, whose source is lost: the
// arguments of FlowListView.FlowColumnSizeChanged.
using System;

namespace DLToolkit.Forms.Controls
{
    /// <summary>
    /// Column size of a <see cref="FlowListView"/>; a handler may set the row height from it.
    /// </summary>
    public class ColumnsChangedEventArgs : EventArgs
    {
        public ColumnsChangedEventArgs(double columnWidth)
        {
            ColumnWidth = columnWidth;
        }

        /// <summary>
        /// Width an item gets, after spacing and FlowItemMargin.
        /// </summary>
        public double ColumnWidth { get; }

        /// <summary>
        /// Item height to use for every row; 0 leaves the row height alone.
        /// </summary>
        public double FixedHeight { get; set; }
    }
}
