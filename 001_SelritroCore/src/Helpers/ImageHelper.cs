/*
 * Builds absolute image addresses from relative paths. The ImageType, either a cover size or a
 * gallery size, picks a path segment that is appended to CommonSettings.WEB_IMAGE_URI, and the
 * relative path is then appended to that. ToAbsoluteImage wraps the Uri from ToAbsoluteImageUri.
 * ToAbsoluteImageUri in turn relies on ToAbsoluteImageUrl and can substitute the sensitive cover
 * depending on pegi. An empty input yields null, except in ToAbsoluteImageUrl, which returns an
 * empty string.
 */
using System;
using Selritro.Core.Common;
using Selritro.Core.Common.CommonEnums;
using Xamarin.Forms;

namespace Selritro.Core.Helpers
{
    public static class ImageHelper
    {
		// Prefix for small cover images of comic books
		private static string PREFIX_SMALL_COVER_IMAGE
		{
			// Concatenated on each read rather than cached.
			get
			{
				return CommonSettings.WEB_IMAGE_URI + "/small";
			}
		}

		// Prefix for thumbnail images of comic books
		private static string PREFIX_THUMB_COVER_IMAGE
		{
			get
			{
				return CommonSettings.WEB_IMAGE_URI + "/thumb";
			}
		}

		// Prefix for medium images of comic books
		private static string PREFIX_MEDIUM_COVER_IMAGE
		{
			get
			{
				return CommonSettings.WEB_IMAGE_URI + "/medium";
			}
		}

		// Prefix for large images of comic books
		private static string PREFIX_LARGE_COVER_IMAGE
		{
			get
			{
				return CommonSettings.WEB_IMAGE_URI + "/large";
			}
		}

		// Prefix for thumbnail images of dedications
		private static string PREFIX_THUMB_DEDICATION_IMAGE
		{
			get
			{
				return CommonSettings.WEB_IMAGE_URI + "/gt";
			}
		}

		// Prefix for medium images of dedications
		private static string PREFIX_MEDIUM_DEDICATION_IMAGE
		{
			get
			{
				return CommonSettings.WEB_IMAGE_URI + "/gm";
			}
		}

		// Prefix for large images of dedications
		private static string PREFIX_LARGE_DEDICATION_IMAGE
		{
			get
			{
				return CommonSettings.WEB_IMAGE_URI + "/gl";
			}
		}

        public static UriImageSource ToAbsoluteImage(string url, ImageType type, int pegi = 0)
        {
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }

            return new UriImageSource() 
            { 
                Uri = ToAbsoluteImageUri(url, type, pegi)
            };
        }

        public static Uri ToAbsoluteImageUri(string url, ImageType type, int pegi = 0)
        {
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }

            // When pegi reaches CommonSettings.SensitivePegi, the given url is ignored and
            // CommonSettings.SensitiveCover is resolved with the same type instead. Callers must
            // pass one of the listed ImageType values: any other type makes ToAbsoluteImageUrl
            // return null, and new Uri rejects null with ArgumentNullException.
            return pegi >= (int)CommonSettings.SensitivePegi ?
                                 new Uri(ToAbsoluteImageUrl(CommonSettings.SensitiveCover, type)) :
                                 new Uri(ToAbsoluteImageUrl(url, type));
                    
        }

        public static string ToAbsoluteImageUrl(string url, ImageType type)
        {
            if (string.IsNullOrEmpty(url))
            {
                return string.Empty;
            }

			string prefix;

            switch (type)
            {
                case ImageType.Thumbnail:
                    prefix = PREFIX_THUMB_COVER_IMAGE;
                    break;
                case ImageType.Small:
                    prefix = PREFIX_SMALL_COVER_IMAGE;
                    break;
                case ImageType.Medium:
                    prefix = PREFIX_MEDIUM_COVER_IMAGE;
                    break;
                case ImageType.Large:
                    prefix = PREFIX_LARGE_COVER_IMAGE;
                    break;
                case ImageType.GalleryThumb:
                    prefix = PREFIX_THUMB_DEDICATION_IMAGE;
                    break;
                case ImageType.GalleryMedium:
                    prefix = PREFIX_MEDIUM_DEDICATION_IMAGE;
                    break;
                case ImageType.GalleryLarge:
                    prefix = PREFIX_LARGE_DEDICATION_IMAGE;
                    break;
                case ImageType.Avatar:
                    // Avatar paths use their own complete prefix from CommonSettings rather than
                    // one built on WEB_IMAGE_URI.
                    prefix = CommonSettings.PREFIX_AVATAR_USER_IMAGE;
                    break;
                default:
                    // Unlisted types return null, unlike the empty string returned for an empty
                    // url.
                    return null;
            }

            // The path is appended with no separator. The cover and gallery prefixes end in a
            // segment name without a slash, so the path needs its own leading slash to form a
            // separate segment.
            return prefix + url;
        }
    }
}
