/*
 * Turns card details typed by the user into a Stripe payment method and validates each card field.
 * TokenizeCard strips non-digits from the expiry and reads the month from the first two digits and
 * the year from the next two. It then points Stripe at the configured key and API base, creates a
 * card payment method and wraps its id in a NewUserPayment. A bad expiry or any failure during the
 * Stripe call returns null. The Validate methods return a Validation with Success and, on failure,
 * a localized error text; their showEmptyError flag only decides whether empty input carries that
 * text.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections;
using Selritro.Core.Common.Exceptions;
using Selritro.Core.Models;
using Stripe;
using Selritro.Core.Common;
using System.Threading.Tasks;

[assembly: Xamarin.Forms.Dependency(typeof(Selritro.Core.Services.CardService))]

namespace Selritro.Core.Services
{
    public class CardService : ICardService
    {
        public async Task<NewUserPayment> TokenizeCard(string name, string number, string expiry, string cvc)
        {
            NewUserPayment newPayment;
            long? expYear = null;
            long? expMonth = null;

            // For example, "12/27" becomes "1227", giving month 12 and year 27. Substring needs at
            // least four digits here and is outside the try, so callers are expected to have
            // passed ValidateExpiry first.
            string numericExpiry = Regex.Replace(expiry, "[^0-9]", "");

            if (long.TryParse(numericExpiry.Substring(0, 2), out long m))
            {
                expMonth = m;
            }

            // ExpYear receives the two-digit value exactly as parsed, for example 27.
            if (long.TryParse(numericExpiry.Substring(2, 2), out long y))
            {
                expYear = y;
            }

            if (expMonth != null && expYear != null)
            {
                try
                {
                    // Sets both the global key and a client bound to the configured API base on
                    // every call; the PaymentMethodService created below takes the global client
                    // because none is passed to it.
                    StripeConfiguration.ApiKey = CommonSettings.STRIPE_API_KEY;
                    StripeConfiguration.StripeClient = new StripeClient(CommonSettings.STRIPE_API_KEY, apiBase: CommonSettings.STRIPE_API_BASE);

                    // Spaces are removed from the number so formatted input like "4242 4242 4242
                    // 4242" is sent as digits, and the name is trimmed.
                    var options = new PaymentMethodCreateOptions()
                    {
                        Type = "card",
                        Card = new PaymentMethodCardOptions()
                        {
                            Number = number.Replace(" ", ""),
                            ExpYear = expYear,
                            ExpMonth = expMonth,
                            Cvc = cvc
                        },
                        BillingDetails = new PaymentMethodBillingDetailsOptions()
                        {
                            Name = name.Trim()
                        }
                    };

                    var service = new PaymentMethodService();
                    PaymentMethod paymentMethod = await service.CreateAsync(options);
                    newPayment = new NewUserPayment() { IdMode = 3, Token = paymentMethod.Id };
                }
                catch (Exception ex)
                {
                    ErrorLog.RegisterInAppCenter(ex);

                    // Returning null here looks the same to callers as an unparsable expiry; the
                    // exception itself goes only to App Center.
                    return null;
                }

            }
            else
            {
                newPayment = null;
            }

            return newPayment;
        }

        #region Validations helpers

        public Validation ValidateName(string name, bool showEmptyError)
        {
            if (!string.IsNullOrWhiteSpace(name))
            {
                // Anchored only at the start, the pattern needs a first word of letters,
                // apostrophes or hyphens, one or more spaces, then a letter starting a second
                // word. For example, "Ana" fails and "Ana Gil" passes.
                var nameOk = Regex.IsMatch(name.Trim(), @"^[A-Za-zñÑ]([A-Za-z\'\-ñÑ])*[\ ]+[A-Za-zñÑ]+([A-Za-z\ \'\-ñÑ])*");
                if (nameOk)
                {
                    return new Validation() { Success = true };
                }
                else
                {
                    return new Validation() { Success = false, Error = Strings.Strings.CardNameIncorrect };
                }
            }
            else
            {
                // With showEmptyError false, Error is null (the default for string), so blank
                // input fails without showing a message.
                return new Validation() { Success = false, Error = showEmptyError ? Strings.Strings.CardNameIncomplete : default };
            }
        }

        public Validation ValidateExpiry(string expiry, bool showEmptyError)
        {
            if (string.IsNullOrEmpty(expiry))
                return new Validation() { Success = false, Error = showEmptyError ? Strings.Strings.CardExpiryIncomplete : default };

            var formatedExpiry = Regex.Replace(expiry, "[^0-9]", "");
            // Expiries with fewer than four digits, such as "12/2", are reported as incomplete
            // rather than invalid.
            if (formatedExpiry.Length >= 4)
            {
                var validFormat = int.TryParse(formatedExpiry.Substring(0, 2), out int month);
                // The year is parsed even if the month failed, and both results are combined so
                // that either failure marks the format invalid.
                validFormat = int.TryParse(formatedExpiry.Substring(2, 2), out int year) && validFormat;

                if (validFormat)
                {
                    if (month <= 12 && month >= 1)
                    {
                        // Two-digit years are read as 20xx, for example 27 becomes 2027.
                        var fullYear = year + 2000;
                        if(fullYear >= DateTime.UtcNow.Year)
                        {
                            var lastDayMonth = DateTime.DaysInMonth(fullYear, month);
                            // The card counts as valid through the last second of its expiry
                            // month. For example, 02/28 becomes 2028-02-29 23:59:59 because 2028
                            // is a leap year.
                            var date = new DateTime(fullYear, month, lastDayMonth, 23, 59, 59);
                            if (date >= DateTime.Now)
                            {
                                // Rejects dates more than 50 years ahead of now.
                                if(date <= DateTime.Now.AddYears(50))
                                {
                                    return new Validation() { Success = true };
                                }
                                else
                                {
                                    return new Validation() { Success = false, Error = Strings.Strings.CardExpiryInvalid };
                                }
                            }
                            else
                            {
                                return new Validation() { Success = false, Error = Strings.Strings.CardExpiryPast };
                            }
                        }
                        else
                        {
                            return new Validation() { Success = false, Error = Strings.Strings.CardExpiryPast };
                        }
                    }
                    else
                    {
                        return new Validation() { Success = false, Error = Strings.Strings.CardExpiryInvalid };
                    }
                }
                else
                {
                    return new Validation() { Success = false, Error = Strings.Strings.CardExpiryInvalid };
                }
            }
            else
            {
                return new Validation() { Success = false, Error = Strings.Strings.CardExpiryIncomplete };
            }
        }

        public Validation ValidateCvc(string cvc, bool showEmptyError)
        {
            if (!string.IsNullOrEmpty(cvc))
            {
                // Any length other than exactly 3 characters, including 4, fails with
                // CcvIncomplete.
                if (cvc.Length == 3)
                {
                    return new Validation() { Success = true };
                }
                else
                {
                    return new Validation() { Success = false, Error = Strings.Strings.CcvIncomplete };
                }
            }
            else
            {
                return new Validation() { Success = false, Error = showEmptyError ? Strings.Strings.CcvIncomplete : default };
            }
        }

        public Validation ValidateNumber(string number, bool showEmptyError)
        {
            if (!string.IsNullOrEmpty(number))
            {
                try
                {
                    // The card type only sets the minimum length: 15 characters for numbers
                    // starting 34 or 37, and 16 for all others. Longer input is not rejected here.
                    var isAmericanExpress = IsAmericanExpress(number);

                    if (isAmericanExpress && number.Length < 15)
                    {
                        return new Validation() { Success = false, Error = Strings.Strings.CardNumberIncomplete };
                    }
                    else if (!isAmericanExpress && number.Length < 16)
                    {
                        return new Validation() { Success = false, Error = Strings.Strings.CardNumberIncomplete };
                    }
                    else
                    {
                        var doublesOddDigits = new ArrayList();

                        // Get a list of the doubles
                        int length = number.Length;
                        // Luhn check: starting from the second-to-last digit and moving left,
                        // every other digit is doubled. Any non-digit character, such as a space,
                        // makes int.Parse throw, and the catch below reports that as
                        // CardNumberInvalid.
                        for (int i = length - 2; i >= 0; i -= 2)
                        {
                            doublesOddDigits.Add(int.Parse(number[i].ToString()) * 2);
                        }

                        // Sum up digits in numbers of the previous numbers list
                        int sumOddPositions;
                        int sum = 0;

                        for (int i = 0; i <= doublesOddDigits.Count - 1; i++)
                        {
                            int current = 0;
                            // A doubled digit is at most 18, so its digits are summed; for
                            // example, 8 doubled is 16, which counts as 1 + 6 = 7.
                            if ((int)doublesOddDigits[i] > 9)
                            {
                                // if the number has more than 1 digit... (11, 12, 13...)
                                int countOfDigits = doublesOddDigits[i].ToString().Length;
                                // sum every digit, and save in current
                                for (int j = 0; j < countOfDigits; j++)
                                {
                                    current += int.Parse(doublesOddDigits[i].ToString()[j].ToString());
                                }
                            }
                            else
                            {
                                current = (int)doublesOddDigits[i];
                            }
                            sum += current;
                        }

                        // Sum the original numbers
                        sumOddPositions = 0;
                        // Adds the undoubled digits, starting with the last one and moving left in
                        // steps of two.
                        for (int i = length - 1; i >= 0; i -= 2)
                        {
                            sumOddPositions += int.Parse(number[i].ToString());
                        }

                        // Worked example: "4242424242424242" doubles eight 4s to 8s for 64 and
                        // adds eight 2s for 16. The total of 80 is divisible by 10, so the number
                        // is valid.
                        if ((sumOddPositions + sum) % 10 == 0)
                        {
                            return new Validation() { Success = true };
                        }
                        else
                        {
                            return new Validation() { Success = false, Error = Strings.Strings.CardNumberInvalid };
                        }
                    }
                }
                catch
                {
                    return new Validation() { Success = false, Error = Strings.Strings.CardNumberInvalid };
                }
            }
            else
            {
                return new Validation() { Success = false, Error = showEmptyError ? Strings.Strings.CardNumberIncomplete : default };
            }
        }

        /// <summary>
        /// Visa is recognized by a leading 4 only.
        /// </summary>
        private static bool IsVisa(string cardNumber) => cardNumber.StartsWith("4");

        private static bool IsMasterCard(string cardNumber)
        {
            if (cardNumber.Length >= 2)
            {
                if (int.TryParse(cardNumber[0].ToString(), out int firstDigit))
                {
                    if (int.TryParse(cardNumber[1].ToString(), out int secondDigit))
                    {
                        if (firstDigit == 5)
                        {
                            return secondDigit >= 1 && secondDigit <= 5;
                        }
                        else
                        {
                            // Mastercard is recognized by prefixes 51–55 or 22–27; only the first
                            // two digits are checked.
                            return firstDigit == 2 && (secondDigit >= 2 && secondDigit <= 7);
                        }
                    }
                }

                return false;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// American Express is recognized by the prefixes 34 and 37.
        /// </summary>
        private static bool IsAmericanExpress(string cardNumber) => cardNumber.StartsWith("34") || cardNumber.StartsWith("37");

        #endregion
    }
}
