/*
 * Holds a postal address read from JSON: name, two street lines, province, city, zip code,
 * country, phone and notes. It builds a one-line FullAddress from the first street, the zip code
 * and the city. The setters for those three call RaisePropertyChanged for themselves and for
 * FullAddress, so a change to any of them also announces the combined value. The other properties
 * announce nothing.
 */
using Newtonsoft.Json;
using Selritro.Core.ViewModel.Base;

namespace Selritro.Core.Models
{
    public class UserAddress : BindableObject
    {
        private string zipCode;

        private string street1;

        private string city;

        #region Properties

        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "lastName")]
        public string LastName { get; set; }

        [JsonProperty(PropertyName = "street1")]
        public string Street1
        {
            get
            {
                return street1;
            }
            set
            {
                street1 = value;
                RaisePropertyChanged(nameof(Street1));
                RaisePropertyChanged(nameof(FullAddress));
            }
        }

        [JsonProperty(PropertyName = "street2")]
        public string Street2 { get; set; }

        [JsonProperty(PropertyName = "idProvince")]
        public int IdProvince { get; set; }

        [JsonProperty(PropertyName = "city")]
        public string City
        {
            get
            {
                return city;
            }
            set
            {
                city = value;
                RaisePropertyChanged(nameof(City));
                RaisePropertyChanged(nameof(FullAddress));
            }
        }

        [JsonProperty(PropertyName = "zipCode")]
        public string ZipCode
        {
            get
            {
                return zipCode;
            }
            set
            {
                zipCode = value;
                RaisePropertyChanged(nameof(ZipCode));
                RaisePropertyChanged(nameof(FullAddress));
            }
        }

        [JsonProperty(PropertyName = "idCountry")]
        public int IdCountry { get; set; }

        [JsonProperty(PropertyName = "phone")]
        public string Phone { get; set; }

        [JsonProperty(PropertyName = "notes")]
        public string Notes { get; set; }

        [JsonProperty(PropertyName = "provinceName")]
        public string ProvinceName { get; set; }

        [JsonProperty(PropertyName = "countryName")]
        public string CountryName { get; set; }

        /// <summary>
        /// Joins the parts with single spaces and no null checks, and a null part becomes empty
        /// text. For example, Street1 "Main 1", ZipCode null and City "Town" give "Main 1  Town",
        /// with two spaces. Street2, province and country are not included.
        /// </summary>
        [JsonIgnore]
        public string FullAddress => Street1 + " " + ZipCode + " " + City;
        #endregion
    }
}
