/*
 * A quick filter entry with a title and a position that can be switched on and off, with a Weight
 * for ranking.
 */
using Selritro.Core.ViewModel.Base;

namespace Selritro.Core.Models
{
    /// <summary>
    ///     My comics collection quick filter.
    /// </summary>
    public class MyCollectionQuickFilter : BindableObject
    {
        #region Model Properties

        public int Id { get; set; }

        public string Title { get; set; }

        public int Order { get; set; }

        #endregion

        #region Helpers

        private bool isActive = false;

        public bool IsActive
        {
            get => isActive;
            set
            {
                // Notifies only on a real change; Weight is computed from it but raises no
                // notification of its own.
                if (isActive != value)
                {
                    isActive = value;
                    RaisePropertyChanged(nameof(IsActive));
                }
            }
        }

        public int Weight
        {
            get
            {
                // Active entries weigh Order times 100, e.g. Order 3 gives 300 when active and 3
                // when not, so with orders from 1 to 99 every active entry outweighs every
                // inactive one.
                if (isActive)
                {
                    return Order * 100;
                }

                return Order;
            }
        }

        #endregion
    }
}
