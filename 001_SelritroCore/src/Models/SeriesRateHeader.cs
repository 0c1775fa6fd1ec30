/*
 * Extends the series rates with a comic id, series title, image and reviewed flag.
 */
namespace Selritro.Core.Models
{
    public class SeriesRateHeader : SeriesRateBase
    {
        public int ComicId { get; set; }

        public string SerieTitle { get; set; }

        public string Image { get; set; }

        public bool IsReviewed { get; set; }
    }
}
