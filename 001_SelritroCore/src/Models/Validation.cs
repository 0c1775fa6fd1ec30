/*
 * Success flag with an error message, held in plain properties.
 */
using Newtonsoft.Json;

namespace Selritro.Core.Models
{
    public class Validation
    {
        public bool Success { get; set; }
        public string Error { get; set; }
    }
}
