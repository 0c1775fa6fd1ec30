/*
 * Adds review text to the inherited series rates.
 */
namespace Selritro.Core.Models
{
    public class SeriesRateResponse : SeriesRateBase
    {
        public string Review { get; set; }
    }
}
