/*
 * A generic label and value pair with no JSON mapping.
 */
namespace Selritro.Core.Models
{
    public class ChartEntry<L, V>
    {
        #region Properties

        public L Label { get; set; }

        public V Value { get; set; }

        #endregion
    }
}
