/*
 * Backs a popup that shows one box announcement. The Announcement property tells bindings when it
 * is replaced, and CloseCommand pops the popup through the navigation service.
 */
using System;
using System.Threading.Tasks;
using Selritro.Core.Models;
using Selritro.Core.ViewModel.Base;
using Xamarin.Forms;

namespace Selritro.Core.ViewModel
{
    public class BoxAnnouncementPopupViewModel : ViewModelBase
    {
        /// <summary>
        /// Backing field; set it only through Announcement so the popup's bindings are told of the
        /// change.
        /// </summary>
        BoxAnnouncement announcement;
        public BoxAnnouncement Announcement
        {
            get
            {
                return announcement;
            }
            set
            {
                announcement = value;
                RaisePropertyChanged("Announcement");
            }
        }

        public BoxAnnouncementPopupViewModel() : base()
        {
            InitializeCommands();
        }

        public Command CloseCommand { get; set; }

        void InitializeCommands()
        {
            CloseCommand = new Command(async () => await CloseCommandExecute());
        }

        async Task CloseCommandExecute()
        {
            await NavigationService.PopPopupAsync();
        }
    }
}
