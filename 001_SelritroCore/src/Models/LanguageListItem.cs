/*
 * Extends ComicLanguage with an IsSelected flag for pick lists; setting it notifies bound views.
 * It has no JSON key mapping.
 */
namespace Selritro.Core.Models
{
    public class LanguageListItem : ComicLanguage
    {
        private bool isSelected;
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                RaisePropertyChanged("IsSelected");
            }
        }

        public LanguageListItem()
        {
        }
    }
}
