/*
 * Plain holder for a series id and its overall, script, drawing and publishing rates, inherited by
 * SeriesRateHeader and SeriesRateResponse.
 */
namespace Selritro.Core.Models
{
    public class SeriesRateBase
    {
        public int SerieId { get; set; }

        public int Rate { get; set; }

        public int RateScript { get; set; }

        public int RateDrawing { get; set; }

        public int RatePublishing { get; set; }
    }
}
