/*
 * The value store behind the model properties. Each ModelProperty keeps one untyped value,
 * notifies its parent model by name when the value changes, and offers a one-way WPF binding to
 * that name. ModelProperty<T> adds a typed Value and an implicit conversion to T.
 */
using System;
using System.Threading;
using System.Windows.Data;
using GitLineCodeLens.Converters;
using GitLineCodeLens.Models;


namespace GitLineCodeLens.Properties
{
    internal abstract class ModelProperty : IModelPropertyConverter
    {
        private readonly IModel _parent;
        private readonly string _name;
        private object _value;
        /// <summary>
        /// Created at most once, even when first read from several threads at the same time.
        /// </summary>
        protected Lazy<Binding> _binding;

        public ModelProperty(IModel parent, string name)
        {
            _parent = parent;
            _name = name;
            _value = null;
            _binding = new Lazy<Binding>(GetBinding, LazyThreadSafetyMode.ExecutionAndPublication);
        }

        public Binding Binding => _binding.Value;

        /// <summary>
        /// The path is the parent's property name, so a PropertyChanged event for that name makes
        /// the one-way binding read the value again through ModelPropertyConverter.
        /// </summary>
        protected virtual Binding GetBinding()
        {
            Binding binding = new Binding(_name)
            {
                Source = _parent,
                Mode = BindingMode.OneWay,
                Converter = ModelPropertyConverter.Instance
            };

            return binding;
        }

        /// <summary>
        /// Returns default(T) when nothing is stored or the stored value is a different type. For
        /// example, a stored int read as string gives null.
        /// </summary>
        public virtual T GetValue<T>()
        {
            if (_value is T val)
            {
                return val;
            }

            return default;
        }

        /// <summary>
        /// object.Equals decides whether anything changed, so setting an equal value raises no
        /// notification. byte[] values compare by reference.
        /// </summary>
        public virtual void SetValue(object value)
        {
            if (!Equals(_value, value))
            {
                _value = value;
                _parent.Changed(_name);
            }
        }

        object IModelPropertyConverter.Convert(Type targetType)
        {
            return _value;
        }
    }

    /// <summary>
    /// Typed form: Value reads through GetValue&lt;T&gt;, so an unset property reads as default(T).
    /// </summary>
    internal class ModelProperty<T> : ModelProperty, IModelPropertyConverter
    {
        public ModelProperty(IModel parent, string name) : base(parent, name)
        {

        }

        public T Value
        {
            get => GetValue<T>();
            set => SetValue(value);
        }

        /// <summary>
        /// Lets a property be used directly where a T is expected, for example LineNumber compared
        /// with -1.
        /// </summary>
        public static implicit operator T(ModelProperty<T> val)
        {
            return val.Value;
        }

        object IModelPropertyConverter.Convert(Type targetType)
        {
            return Value;
        }
    }
}
