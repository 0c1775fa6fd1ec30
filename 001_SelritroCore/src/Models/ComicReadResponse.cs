/*
 * Extends the read-state base with one extra flag, ExpectFullRate.
 */
namespace Selritro.Core.Models
{
    public class ComicReadResponse : ComicReadBase
    {
        public bool ExpectFullRate { get; set; }

        public ComicReadResponse()
        {
        }
    }
}
