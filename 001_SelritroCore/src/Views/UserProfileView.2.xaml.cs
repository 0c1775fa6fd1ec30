using System.Collections.Generic;
using Selritro.Core;
using Selritro.Core.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selritro.Core.Views
{
	public partial class UserProfileView
	{
		void UpdateNavBarOpacity(double value)
		{
			// Only the alpha changes; the existing RGB is kept, so value should run from 0 (clear)
			// to 1 (opaque).
			navBar.BackgroundColor = Color.FromRgba(navBar.BackgroundColor.R, navBar.BackgroundColor.G, navBar.BackgroundColor.B, value);
		}

		DataTemplate CreateFirstCoverTemplate()
		{
			return new DataTemplate(CreateCoverImage);
		}

		DataTemplate CreateSecondCoverTemplate()
		{
			return new DataTemplate(CreateCoverImage);
		}

		/// <summary>
		/// Runs once per tile the template builds; both cover templates share this factory.
		/// </summary>
		Image CreateCoverImage()
		{
			var image = new Image
			{
				Aspect = Aspect.AspectFill,
				BackgroundColor = (Color)GetStaticResource("CoverBackGrey")
			};
			image.SetBinding(Image.SourceProperty, new Binding("SafeImage",
				converter: (IValueConverter)GetStaticResource("ImageStringToUrlConverter"),
				converterParameter: "0"));
			return image;
		}

		/// <summary>
		/// Looks in the view's own resources first, then the application's, so a page-level key
		/// overrides an app-wide one; a key found in neither throws KeyNotFoundException.
		/// </summary>
		object GetStaticResource(string key)
		{
			object value;
			if (Resources != null && Resources.TryGetValue(key, out value))
				return value;
			if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
				return value;
			throw new KeyNotFoundException(key);
		}
	}
}
