/*
 * Base class for view models that raises property change notifications and keeps a list of error
 * messages per property for INotifyDataErrorInfo. AddError appends to a property's list and
 * RemoveError clears it, and each raises ErrorsChanged for that property so a bound control asks
 * GetErrors again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Dornebex.Noah.Lib.Tools
{
    /// <summary>
    /// Base of the view models: change notifications, and per-property error messages that reach
    /// a bound control through INotifyDataErrorInfo.
    /// </summary>
    public class BaseModel : INotifyPropertyChanging, INotifyPropertyChanged, INotifyDataErrorInfo
    {
        /// <summary>
        /// Maps a property name to its messages. An entry exists only while it holds at least one
        /// message, because AddError always adds one and RemoveError drops the whole entry.
        /// </summary>
        private readonly Dictionary<string, List<string>> errors = new Dictionary<string, List<string>>();

        public event PropertyChangingEventHandler PropertyChanging;
        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// True while any property has a message.
        /// </summary>
        public bool HasErrors => errors.Count > 0;

        protected void RaisePropertyChanging([CallerMemberName] string propertyName = null) =>
            PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        public void AddError(string propertyName, string message)
        {
            // Duplicate messages are kept, so adding the same text twice lists it twice.
            if (!errors.TryGetValue(propertyName, out var messages))
            {
                messages = new List<string>();
                errors.Add(propertyName, messages);
            }
            messages.Add(message);
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Drops every message of the property.
        /// </summary>
        public void RemoveError(string propertyName)
        {
            // ErrorsChanged is raised only when the property had messages, so clearing an
            // error-free property raises nothing.
            if (errors.Remove(propertyName))
            {
                ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
            }
        }

        public IEnumerable GetErrors(string propertyName)
        {
            // A null name looks up the entry under the empty string. The list is copied, so a
            // caller holding the result sees no later additions.
            return errors.TryGetValue(propertyName ?? string.Empty, out var messages) ? messages.ToList() : new List<string>();
        }
    }
}
