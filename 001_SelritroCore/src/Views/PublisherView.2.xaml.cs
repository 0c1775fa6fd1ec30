using Selritro.Core.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selritro.Core.Views
{
    public partial class PublisherView
    {
        /// <summary>
        /// Loads the page's XAML first, then resolves each named element. The lookups must follow
        /// LoadFromXaml because the names exist only once the markup has been parsed.
        /// </summary>
        void __InitComponentRuntime()
        {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml((global::Xamarin.Forms.BindableObject)this, typeof(global::Selritro.Core.Views.PublisherView));
            // A name missing from the XAML leaves its field null rather than throwing, so renaming
            // an x:Name in markup means updating the matching string here.
            contentPage = this.FindByName<global::Selritro.Core.Views.Base.ContentPageBase<global::Selritro.Core.ViewModel.PublisherViewModel>>("contentPage");
            imageCover = this.FindByName<global::Selritro.Core.Views.Controls.BlurImage>("imageCover");
            contentScroll = this.FindByName<global::Xamarin.Forms.ScrollView>("contentScroll");
            headerInfo = this.FindByName<global::Xamarin.Forms.StackLayout>("headerInfo");
            publisher = this.FindByName<global::Xamarin.Forms.Label>("publisher");
            publisherComics = this.FindByName<global::Xamarin.Forms.Button>("publisherComics");
            newestSeriesTitle = this.FindByName<global::Xamarin.Forms.Label>("newestSeriesTitle");
            newestSeriesSubtitle = this.FindByName<global::Xamarin.Forms.Label>("newestSeriesSubtitle");
            newestSeriesGrid = this.FindByName<global::Selritro.Core.Views.Controls.AutoExpandableGridView>("newestSeriesGrid");
            seeMoreNewSeries = this.FindByName<global::Xamarin.Forms.Button>("seeMoreNewSeries");
            newestOneShotsTitle = this.FindByName<global::Xamarin.Forms.Label>("newestOneShotsTitle");
            newestOneShotsSubtitle = this.FindByName<global::Xamarin.Forms.Label>("newestOneShotsSubtitle");
            newestOneShotsGrid = this.FindByName<global::Selritro.Core.Views.Controls.AutoExpandableGridView>("newestOneShotsGrid");
            seeMoreNewOneShots = this.FindByName<global::Xamarin.Forms.Button>("seeMoreNewOneShots");
            nextReleasesTitle = this.FindByName<global::Xamarin.Forms.Label>("nextReleasesTitle");
            nextReleasesSubtitle = this.FindByName<global::Xamarin.Forms.Label>("nextReleasesSubtitle");
            nextReleasesGrid = this.FindByName<global::Selritro.Core.Views.Controls.AutoExpandableGridView>("nextReleasesGrid");
            seeMoreNextReleases = this.FindByName<global::Xamarin.Forms.Button>("seeMoreNextReleases");
            ongoingSeriesTitle = this.FindByName<global::Xamarin.Forms.Label>("ongoingSeriesTitle");
            ongoingSeriesSubitle = this.FindByName<global::Xamarin.Forms.Label>("ongoingSeriesSubitle");
            ongoingSeriesGrid = this.FindByName<global::Selritro.Core.Views.Controls.AutoExpandableGridView>("ongoingSeriesGrid");
            seeMoreOngoingSeries = this.FindByName<global::Xamarin.Forms.Button>("seeMoreOngoingSeries");
            bestSeriesSeparator = this.FindByName<global::Xamarin.Forms.BoxView>("bestSeriesSeparator");
            bestSeriesTitle = this.FindByName<global::Xamarin.Forms.Label>("bestSeriesTitle");
            bestSeriesSubtitle = this.FindByName<global::Xamarin.Forms.Label>("bestSeriesSubtitle");
            bestSeriesGrid = this.FindByName<global::Selritro.Core.Views.Controls.AutoExpandableGridView>("bestSeriesGrid");
            navBar = this.FindByName<global::Selritro.Core.Views.Controls.CustomNavBar>("navBar");
        }

        // Grid item: a cover image filling its cell over a grey placeholder.
        DataTemplate CreateCoverItemTemplate()
        {
            // The factory runs once per grid item, so every cell gets its own Image and resources
            // are looked up again for each item.
            return new DataTemplate(() =>
            {
                var cover = new Image
                {
                    Aspect = Aspect.AspectFill,
                    BackgroundColor = FindResource<Color>("CoverBackGrey")
                };
                // Binds to the item's SafeImage property; the converter turns that string into an
                // image source, with "0" passed as its parameter.
                cover.SetBinding(Image.SourceProperty, new Binding("SafeImage",
                    converter: FindResource<IValueConverter>("ImageStringToUrlConverter"),
                    converterParameter: "0"));
                return cover;
            });
        }

        /// <summary>
        /// Page resources take precedence over application resources for the same key. A missing
        /// key returns default(T): a null converter, or the default Color for the background. A
        /// value of another type makes the cast throw InvalidCastException.
        /// </summary>
        T FindResource<T>(string key)
        {
            object value;
            if (Resources != null && Resources.TryGetValue(key, out value))
                return (T)value;
            // Reached only when the page has no entry for the key, so the application dictionary
            // acts as the fallback.
            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return (T)value;
            return default(T);
        }
    }
}
