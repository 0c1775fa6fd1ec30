/*
 * Supporting types for a flow list view: a tiny double tolerance constant, column-expansion modes,
 * and a cell interface with a single OnTapped method.
 */
namespace DLToolkit.Forms.Controls
{
    internal struct Epsilon
    {
        public const double DoubleValue = 2.22044604925031e-16;
    }

    public enum FlowColumnExpand
    {
        None = 0,
        First,
        Last,
        Proportional,
        ProportionalFirst,
        ProportionalLast
    }

    public interface IFlowViewCell
    {
        void OnTapped();
    }
}
