/*
 * Holds the profile fields of an Apple sign-in account as settable strings and builds a display
 * name from the given name and surname.
 */
namespace Selritro.Core.Services
{
    public class AppleAccount
    {
        public string Email { get; set; }

        public string Name { get; set; }

        public string Surname { get; set; }

        public string Token { get; set; }

        public string RealUserStatus { get; set; }

        public string UserId { get; set; }

        /// <summary>
        /// Joins Name and Surname with one space only when both are non-null; otherwise returns
        /// Name alone, so a missing Name gives null.
        /// </summary>
        public string FullName
        {
            get
            {
                if(Name != null && Surname != null)
                {
                    return Name + " " + Surname;
                }

                return Name;
            }
        }
    }

}
