/*
 * Holds the shared read-state fields of one comic. ComicReadHeader and ComicReadResponse extend
 * it.
 */
using System;
namespace Selritro.Core.Models
{
    public class ComicReadBase
    {
        public int ComicId { get; set; }

        public bool Readed { get; set; }

        public DateTime? ReadDate { get; set; }

        public int? Rate { get; set; }

        public ComicReadBase()
        {
        }
    }
}
