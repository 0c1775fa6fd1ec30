/*
 * Declares card handling: four validators returning Validation, each with a flag for empty-input
 * errors, and a tokenizer that builds a NewUserPayment.
 */
using System.Threading.Tasks;
using Selritro.Core.Models;

namespace Selritro.Core.Services
{
    public interface ICardService
    {
        Task<NewUserPayment> TokenizeCard(string name, string number, string expiry, string cvc);
        Validation ValidateName(string name, bool showEmptyError);
        Validation ValidateNumber(string number, bool showEmptyError);
        Validation ValidateExpiry(string expiry, bool showEmptyError);
        Validation ValidateCvc(string cvc, bool showEmptyError);
    }
}
