/*
 * Shows one shop offering a comic in a list, with a circular avatar, a bold shop name and the
 * price on the right, placed in an AbsoluteLayout. The views are built once, and on each
 * binding-context change the values are copied from a ComicOnSale instead of being bound.
 */
using System;
using Selritro.Core.Common;
using Selritro.Core.Models;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
	public class ShopViewCell : ViewCell
	{
		private readonly Image avatar;
		private readonly Label shopName;
		private readonly Label price;
		public ShopViewCell()
		{
			int sizeAvatar = 40;
			int leftMargin = 17;
			avatar = new Image{ HeightRequest = sizeAvatar, WidthRequest = sizeAvatar, BackgroundColor = (Color)Application.Current.Resources["CoverBackGrey"] };
			avatar.Effects.Add(new Selritro.Core.Effects.CircleEffect());
			// X and size are absolute while Y is proportional, so 0.5 centers the 40-unit avatar
			// vertically with its left edge at 17.
			AbsoluteLayout.SetLayoutBounds(avatar, new Rectangle(leftMargin, .5, sizeAvatar, sizeAvatar));
			AbsoluteLayout.SetLayoutFlags(avatar, AbsoluteLayoutFlags.YProportional);
			// The 73-unit left margin clears the avatar (17 + 40 = 57) with a 16-unit gap, and a
			// single truncated line keeps long names from wrapping.
			shopName = new Label{ FontSize = 16, TextColor = (Color) Application.Current.Resources["DefaultText"], FontAttributes = FontAttributes.Bold, Margin = new Thickness(73, 0, 56, 0), MaxLines = 1, LineBreakMode = LineBreakMode.TailTruncation };
			AbsoluteLayout.SetLayoutBounds(shopName, new Rectangle(0, .5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
			AbsoluteLayout.SetLayoutFlags(shopName, AbsoluteLayoutFlags.YProportional);
			price = new Label{ FontSize = 16, TextColor = Color.FromHex("#6eb734"), Margin = new Thickness(0, 0, 10, 0)};
			AbsoluteLayout.SetLayoutBounds(price, new Rectangle(1, .5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
			AbsoluteLayout.SetLayoutFlags(price, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.XProportional);
			var absoluteLayout = new AbsoluteLayout();
			absoluteLayout.Children.Add(avatar);
			absoluteLayout.Children.Add(shopName);
			absoluteLayout.Children.Add(price);
			View = absoluteLayout;
		}
		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			var comicOnSale = BindingContext as ComicOnSale;
			// Any other context, null included, leaves the previous text and image in place.
			if (comicOnSale != null)
			{
				shopName.Text = comicOnSale.ShopName;
				price.Text = comicOnSale.DisplayPrice;
				// The prefix plus ShopAvatar must form an absolute URI, or the Uri constructor
				// throws.
				avatar.Source = new UriImageSource{ Uri = new Uri(CommonSettings.PREFIX_AVATAR_USER_IMAGE + comicOnSale.ShopAvatar) };
			}
		}
	}
}
