/*
 * Gives view models change notification: SetProperty stores a new value and raises PropertyChanged
 * only when it differs, and CallerMemberName supplies the calling property's name automatically.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ScreenInStyle.Views.Common
{
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged([CallerMemberName] string propName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }

        protected bool SetProperty<T>(ref T obj, T value, [CallerMemberName] string propName = null)
        {
            // Uses the type's default equality, so assigning an equal value returns false and
            // raises no event.
            if (EqualityComparer<T>.Default.Equals(obj, value))
            {
                return false;
            }

            obj = value;
            RaisePropertyChanged(propName);
            return true;
        }
    }
}
