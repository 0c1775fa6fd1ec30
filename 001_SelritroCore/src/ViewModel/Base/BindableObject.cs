/*
 * Implements INotifyPropertyChanged for view models. Both overloads end in the string overload,
 * which fills in the calling member's name when no name is passed and invokes PropertyChanged only
 * if a handler is attached.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace Selritro.Core.ViewModel.Base
{
    public class BindableObject : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;
        public void RaisePropertyChanged([CallerMemberName] string propertyName = "")
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

        /// <summary>
        /// Raises PropertyChanged for the property that the expression names.
        /// </summary>
        public void RaisePropertyChanged<T>(Expression<Func<T>> property)
		{
			// A lambda such as () => Title yields "Title". A body that is not a member access,
			// such as a constant or a method call, passes null as the property name.
			RaisePropertyChanged((property.Body as MemberExpression)?.Member.Name);
		}
	}
}
