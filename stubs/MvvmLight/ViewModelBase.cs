// Stand-in for GalaSoft.MvvmLight.ViewModelBase: the base of the program's view models, raising PropertyChanged by name or by property expression.
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace GalaSoft.MvvmLight
{
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public virtual void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            RaisePropertyChanged(((MemberExpression)propertyExpression.Body).Member.Name);
        }
    }
}
