/*
 * Declares a page teardown hook; clearContext defaults to false.
 */
namespace Selritro.Core.Views.Base
{
    public interface IContentPageLifeCicle
    {
        void OnDestroyed(bool clearContext = false);
    }
}
