/*
 * Stores property values in a dictionary keyed by property name and raises PropertyChanged through
 * a replaceable delegate. By default each change is raised at once. Lock swaps in a ChangeLocker
 * that only records the names. Disposing the locker restores direct raising and then raises each
 * recorded name once. This lets a batch of updates produce one notification per property.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace Belvoto.Plugins.ImportPlugin
{
    public abstract class BasePropertyChange : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Every notification goes through this delegate, so swapping it is enough to switch
        /// between raising at once and collecting names.
        /// </summary>
        private Action<string> InvokePropertyChange;

        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public BasePropertyChange()
        {
            SetDefaultInvoker();
        }


        public IDisposable Lock()
        {
            var changeLocker = new ChangeLocker(this);
            // From here until Dispose, SetValue and OnPropertyChanged only record names.
            InvokePropertyChange = changeLocker.Invoke;
            return changeLocker;
        }

        internal void SetDefaultInvoker()
        {
            InvokePropertyChange = (propertyName) => { (this.PropertyChanged)?.Invoke(this, new PropertyChangedEventArgs(propertyName)); };
        }


        /// <summary>
        /// The notification is raised even when the new value equals the stored one.
        /// </summary>
        protected void SetValue<T>(T value, [CallerMemberName] string propertyName = null)
        {
            if (_values.ContainsKey(propertyName))
            {
                _values[propertyName] = value;
            }
            else
            {
                _values.Add(propertyName, value);
            }


            InvokePropertyChange.Invoke(propertyName);
        }
        protected T GetValue<T>(T defaultValue = default(T), [CallerMemberName] string propertyName = null)
        {
            object returnValue;
            if (_values.TryGetValue(propertyName, out returnValue))
            {
                // Throws InvalidCastException if the stored value is not a T.
                return (T)returnValue;
            }

            return defaultValue;
        }


        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            InvokePropertyChange.Invoke(propertyName);
        }

        protected class ChangeLocker : IDisposable
        {
            private readonly BasePropertyChange _parent;
            private readonly HashSet<string> _invoked = new HashSet<string>();

            public ChangeLocker(BasePropertyChange parent)
            {
                this._parent = parent;
            }

            public void Invoke(string arg)
            {
                // The set merges duplicates, so a property set three times while locked is raised
                // once on Dispose.
                _invoked.Add(arg);
            }

            public void Dispose()
            {
                // The default must be restored first, or the replayed names would be collected
                // again instead of raised.
                _parent.SetDefaultInvoker();
                foreach (var s in _invoked)
                {
                    _parent.InvokePropertyChange.Invoke(s);
                }
            }
        }
    }
}
