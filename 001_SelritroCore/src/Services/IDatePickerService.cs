/*
 * Declares an awaitable date picker that returns a nullable DateTime, with optional minimum and
 * maximum dates and default button labels.
 */
using System;
using System.Threading.Tasks;

namespace Selritro.Core.Services
{
    public interface IDatePickerService
    {
        Task<DateTime?> Show(string title, DateTime date, string okString = "Ok", string cancelString = "Cancel", DateTime? minDate = null, DateTime? maxDate = null);
    }
}
