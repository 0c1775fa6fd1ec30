/*
 * Payment method bound to the UI, deserialized from the JSON fields id, idMode and description.
 * FormattedDescription derives a display label from IdMode and Description, so both setters also
 * raise its change notification; the label itself is excluded from JSON.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Selritro.Core.Common.CommonEnums;
using Selritro.Core.Strings;
using Selritro.Core.ViewModel.Base;
using System.Text.RegularExpressions;
using System.Linq.Expressions;

namespace Selritro.Core.Models
{
    public class UserPayment : BindableObject
    {
        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; }

        private PaymentMode idMode;
        [JsonProperty(PropertyName = "idMode")]
        public PaymentMode IdMode
        {
            get => idMode;
            set
            {
                idMode = value;
                RaisePropertyChanged(nameof(IdMode));
                RaisePropertyChanged(nameof(FormattedDescription));
            }
        }

        private string description;
        [JsonProperty(PropertyName = "description")]
        public string Description
        {
            get => description;
            set
            {
                description = value;
                RaisePropertyChanged(nameof(Description));
                RaisePropertyChanged(nameof(FormattedDescription));
            }
        }

        [JsonIgnore]
        public string FormattedDescription 
        { 
            // PayPal returns its localized name. Otherwise, a non-empty description gives the
            // localized card word, then the first brand string it contains (Visa, MasterCard and
            // American Express, checked in that order), then its first run of four digits. A
            // description with neither a brand nor digits yields just the card word, and an empty
            // description returns null.
            get 
            { 
                if (idMode == PaymentMode.Paypal)
                {
                    return Strings.Strings.Paypal;
                }
                else if (!string.IsNullOrEmpty(description))
                {
                    string type = Strings.Strings.Card + " ";

                    if (description.Contains(Strings.Strings.Visa))
                    { 
                        type += Strings.Strings.Visa;
                    }
                    else if (description.Contains(Strings.Strings.MasterCard))
                    {
                        type += Strings.Strings.MasterCard;
                    }
                    else if (description.Contains(Strings.Strings.AmericanExpress))
                    {
                        type += Strings.Strings.AmericanExpress;
                    }

                    // Regex.Match returns only the first match, so the description "123456"
                    // contributes "1234", the first four digits of the longer number.
                    Match results = Regex.Match(description, @"[0-9]{4}");

                    for (int i = 0; i < results.Captures.Count; i++)
                    {
                        if (results.Captures[i].Length == 4)
                        {
                            type += " " + results.Captures[i].Value;
                            break;
                        }
                    }
                    return type;
                }

                return null;
            } 
        }
    }
}
