/*
 * Extends AuthorBase with the list of roles an author has worked in. From that list it derives a
 * readable, comma-separated label that is never serialized.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using Selritro.Core.Common;
using Selritro.Core.Extensions;
using Selritro.Core.Strings;

namespace Selritro.Core.Models
{
    public class Author : AuthorBase
    {
        #region Properties

        [JsonProperty(PropertyName = "works")]
        public IEnumerable<CommonEnums.AuthorWork> Works { get; set; }

        /// <summary>
        /// Builds the label by appending ", " plus the localized name for each Script, Pencils, Ink
        /// or Color entry; other values are skipped and duplicates repeat. Null Works, or no
        /// recognized roles, give an empty string. Example: Works [Script, Ink] gives ",
        /// &lt;Script&gt;, &lt;Ink&gt;". Substring(2) then drops the leading separator, ToLower
        /// lowercases everything in the current culture, and FirstLetterToUpperCase runs last.
        /// </summary>
        [JsonIgnore]
        public string Work
        {
            get
            {
                var ret = string.Empty;
                if (Works != null)
                {
                    foreach (var work in Works)
                    {
                        switch (work)
                        {
                            case CommonEnums.AuthorWork.Script:
                                ret = $"{ret}, {Strings.Strings.Script}";
                                break;
                            case CommonEnums.AuthorWork.Pencils:
                                ret = $"{ret}, {Strings.Strings.Drawing}";
                                break;
                            case CommonEnums.AuthorWork.Ink:
                                ret = $"{ret}, {Strings.Strings.Ink}";
                                break;
                            case CommonEnums.AuthorWork.Color:
                                ret = $"{ret}, {Strings.Strings.Color}";
                                break;
                            default:
                                break;
                        }
                    }

                    if (ret.Length > 0)
                    {
                        ret = ret.Substring(2).ToLower().FirstLetterToUpperCase();
                    }
                }

                return ret;
            }
        }

        #endregion
    }
}
