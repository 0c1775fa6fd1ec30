/*
 * Groups authors by the kind of work they did (script, pencils, ink, color) for a grouped list,
 * and puts authors with no work data in an Others group. Initialize builds AuthorGroups and logs a
 * navigation event. The view binds to AuthorGroups and to SelectedAuthorCommand, which opens the
 * detail page for a tapped author.
 */
using System.Collections.Generic;
using Selritro.Core.Models;
using Xamarin.Forms;
using Selritro.Core.ViewModel.Base;
using Selritro.Core.Common;
using Selritro.Core.Services;
using System.Threading.Tasks;
using Selritro.Core.Providers;
using System;

namespace Selritro.Core.ViewModel
{
    public class AuthorListViewModel : ViewModelBase
    {
        private readonly IFirebaseAnalyticService firebaseAnalyticsService;

        #region PublicProperties
        /// <summary>
        /// Rebuilt from scratch on each Initialize call. Each AuthorGroup collects Author objects
        /// added one by one.
        /// </summary>
        public List<AuthorGroup> AuthorGroups { get; private set; }
        #endregion

        #region CommandProperties
        public Command<Author> SelectedAuthorCommand { get; private set; }
        #endregion

        #region Constructor
        public AuthorListViewModel()
        {
            firebaseAnalyticsService = DependencyService.Get<IFirebaseAnalyticService>();

            InitializeCommands();
        }
        #endregion

        #region PublicMethods
        public void Initialize(IEnumerable<Author> authors)
        {
            // Each group is created only when its first author arrives, so a kind of work with no
            // authors yields no group.
            AuthorGroup scriptGroup = null,
                drawGroup = null,
                inkGroup = null,
                colorGroup = null,
                otherGroup = null;

            AuthorGroups = new List<AuthorGroup>();

            foreach (Author author in authors)
            {
                // Only a null Works list sends an author to Others. An empty but non-null list
                // matches no branch, so that author appears in no group.
                if (author.Works != null)
                {
                    // An author with several works is added to each matching group. For example,
                    // Works of Script and Ink puts the same author in both the script and ink
                    // groups. Work values other than the four checked here add the author nowhere.
                    foreach (CommonEnums.AuthorWork authorWork in author.Works)
                    {
                        if (authorWork == CommonEnums.AuthorWork.Script)
                        {
                            if (scriptGroup == null)
                            {
                                scriptGroup = new AuthorGroup
                                {
                                    GroupName = Strings.Strings.Script,
                                };
                            }
                            scriptGroup.Add(author);
                        }
                        if (authorWork == CommonEnums.AuthorWork.Pencils)
                        {
                            if (drawGroup == null)
                            {
                                drawGroup = new AuthorGroup
                                {
                                    GroupName = Strings.Strings.Drawing,
                                };
                            }
                            drawGroup.Add(author);
                        }
                        if (authorWork == CommonEnums.AuthorWork.Ink)
                        {
                            if (inkGroup == null)
                            {
                                inkGroup = new AuthorGroup
                                {
                                    GroupName = Strings.Strings.Ink,
                                };
                            }
                            inkGroup.Add(author);
                        }
                        if (authorWork == CommonEnums.AuthorWork.Color)
                        {
                            if (colorGroup == null)
                            {
                                colorGroup = new AuthorGroup
                                {
                                    GroupName = Strings.Strings.Color,
                                };
                            }
                            colorGroup.Add(author);
                        }
                    }
                }
                else
                {
                    if (otherGroup == null)
                    {
                        otherGroup = new AuthorGroup
                        {
                            GroupName = Strings.Strings.Others,
                        };
                    }
                    otherGroup.Add(author);
                }
            }

            AuthorGroups = new List<AuthorGroup>();

            // Groups are appended in the fixed order script, drawing, ink, color, others, whatever
            // order the authors arrived in.
            if (scriptGroup != null)
            {
                AuthorGroups.Add(scriptGroup);
            }
            if (drawGroup != null)
            {
                AuthorGroups.Add(drawGroup);
            }
            if (inkGroup != null)
            {
                AuthorGroups.Add(inkGroup);
            }
            if (colorGroup != null)
            {
                AuthorGroups.Add(colorGroup);
            }
            if (otherGroup != null)
            {
                AuthorGroups.Add(otherGroup);
            }

            Dictionary<string, string> dicPars = new Dictionary<string, string>() {
                { FirebaseAnalyticsParams.ScreenName, FirebaseAnalyticsScreens.AuthorsList }
            };
            firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.Navigate, dicPars);
        }
        #endregion

        #region CommandDefinition
        private void InitializeCommands()
        {
            // The command parameter is the tapped Author, which is passed to
            // AuthorDetailViewModel.Initialize on the new page.
            SelectedAuthorCommand = new Command<Author>(async selectedAuthor => await SelectedAuthorCommandExecute(selectedAuthor));
        }

        private async Task SelectedAuthorCommandExecute(Author selectedAuthor)
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                // The busy flag stays set until the detail page push completes, so repeated taps
                // during navigation are ignored.
                await NavigationService.PushAsync<AuthorDetailViewModel>(vm => vm.Initialize(selectedAuthor));

                IsSilentlyBusy = false;
            }
        }
        #endregion
    }
}
