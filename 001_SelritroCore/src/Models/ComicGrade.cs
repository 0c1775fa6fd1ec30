/*
 * Pairs a grade enum value with a display name. It has no JSON key mapping.
 */
using Newtonsoft.Json;
using Selritro.Core.Common;

namespace Selritro.Core.Models
{
    public class ComicGrade
    {
        public CommonEnums.ComicGrades Grade { get; set; }

        public string Name { get; set; }

        public ComicGrade()
        {
        }
    }
}
