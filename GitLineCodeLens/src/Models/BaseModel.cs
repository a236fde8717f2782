/*
 * Base for view models whose properties are ModelProperty objects, each created on first access
 * and cached by property name. A property's SetValue reports back through IModel.Changed, which
 * raises PropertyChanged so bindings refresh.
 */
using GitLineCodeLens.Properties;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace GitLineCodeLens.Models
{
    internal abstract class BaseModel : INotifyPropertyChanged, IModel
    {
        private readonly Dictionary<string, ModelProperty> _properties = new Dictionary<string, ModelProperty>();

        public event PropertyChangedEventHandler PropertyChanged;

        void IModel.Changed(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// The name defaults to the calling property, so each getter gets its own slot. T needs a
        /// constructor taking (IModel, string) for Activator. If a name is cached with a different
        /// type, `as T` returns null.
        /// </summary>
        protected T GetProperty<T>([CallerMemberName] string name = null) where T : ModelProperty
        {
            if (_properties.TryGetValue(name, out ModelProperty value))
                return value as T;

            value = Activator.CreateInstance(typeof(T), this, name) as T;

            _properties[name] = value;

            return value as T;
        }
    }
}
