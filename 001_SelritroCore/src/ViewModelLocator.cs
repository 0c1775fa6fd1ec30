/*
 * Exposes view models as instance properties so XAML can bind to them through the application
 * resource keyed "Locator". Each getter calls DependencyService.Get on every access, which by
 * default returns one global instance per type. A binding here and a page that PageFactory builds
 * for a shared name, such as DiscoverViewModel or MyBoxViewModel, therefore work on the same
 * object.
 */
using Selritro.Core.ViewModel;
using Xamarin.Forms;

namespace Selritro.Core
{
    public class ViewModelLocator
    {
        /// <summary>
        /// Reads the entry from Application.Current.Resources, so Application.Current must already
        /// be set; the as-cast gives null if that entry is not a ViewModelLocator.
        /// </summary>
        public static ViewModelLocator Instance
        {
            get
            {
                return Application.Current.Resources["Locator"] as ViewModelLocator;
            }
        }

        /// <summary>
        /// The locator holds no fields; each property is a pass-through and nothing is cached here.
        /// </summary>
        public ActiveBoxViewModel ActiveBoxViewModel
        {
            get 
            {
                return DependencyService.Get<ActiveBoxViewModel>();
            }
        }

        public ClosedBoxViewModel ClosedBoxViewModel
        {
            get
            {
                return DependencyService.Get<ClosedBoxViewModel>();
            }
        }

        public CreateBoxViewModel CreateBoxViewModel
        {
            get
            {
                return DependencyService.Get<CreateBoxViewModel>();
            }
        }

        public DiscoverViewModel DiscoverViewModel
        {
            get
            {
                return DependencyService.Get<DiscoverViewModel>();
            }
        }

        public MyBoxViewModel MyBoxViewModel
        {
            get
            {
                return DependencyService.Get<MyBoxViewModel>();
            }
        }

        public MyCollectionViewModel MyCollectionViewModel
        {
            get
            {
                return DependencyService.Get<MyCollectionViewModel>();
            }
        }

        public EditMyComicViewModel EditMyComicViewModel
        {
            get
            {
                return DependencyService.Get<EditMyComicViewModel>();
            }
        }

        public EmptyBoxViewModel EmptyBoxViewModel
        {
            get
            {
                return DependencyService.Get<EmptyBoxViewModel>();
            }
        }

        public MyDedicationsViewModel MyDedicationsViewModel
        {
            get
            {
                return DependencyService.Get<MyDedicationsViewModel>();
            }
        }

        public SubscriptionViewModel SubscriptionViewModel
        {
            get
            {
                return DependencyService.Get<SubscriptionViewModel>();
            }
        }
    }
}
