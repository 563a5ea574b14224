/*
 * A base class raises PropertyChanged with the calling member's name, which the compiler supplies;
 * an extension stores a new value into a backing field and, only when it differs, passes the
 * property's name to an optional callback such as that raiser.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace TellaLor.Core
{
    public class NotifyPropertyChangedBase : INotifyPropertyChanged
    {
        public NotifyPropertyChangedBase()
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public static class NotifyPropertyChangedExtensions
    {
        /// <summary>
        /// Stores the value and, when it differs from the field, calls onChanged with the property's
        /// name. Returns whether it changed.
        /// </summary>
        public static bool SetProperty<T>(this INotifyPropertyChanged source, ref T field, T value, Action<string> onChanged = null, [CallerMemberName] string propertyName = null)
        {
            // Default equality: null equals null, and a reference type without its own Equals
            // counts as changed whenever the instance differs.
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            onChanged?.Invoke(propertyName);
            return true;
        }
    }
}
