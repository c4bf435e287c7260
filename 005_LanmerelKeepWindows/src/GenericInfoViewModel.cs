using Lanmerel.Keep.WebApi.Model;
using FastMember;
using Newtonsoft.Json;
using System;
using System.Linq.Expressions;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// View model for linking generic info classes to the list item viewmodel.
    /// </summary>
    public abstract class GenericInfoViewModel<TInfo, Model> : InfoViewModel<TInfo>
        where TInfo : GenericInfo, new()
        where Model : new()
    {
        /// <summary>
        /// Represents the generic model accessor for the class.
        /// the child class is expected to override this property to provide custom functionality.
        /// </summary>
        protected virtual TypeAccessor GenericAccessor { get; } = TypeAccessor.Create(typeof(Model));

        protected GenericInfoViewModel(TInfo item) : base(item)
        {
        }

        /// <summary>
        /// Gets the generic model for the class.
        /// If the property is null, it is created from the value of the "Values" property.
        /// </summary>
        public Model GenericModel
        {
            get
            {
                // The model is built once from Values and then cached; later edits to Values
                // through other paths are not re-read here. An empty or null Values yields a
                // default Model.
                if (GetProperty(() => GenericModel) == null)
                {
                    SetProperty(() => GenericModel, !string.IsNullOrEmpty(Values) ? JsonConvert.DeserializeObject<Model>(Values) : new Model());
                }
                return GetProperty(() => GenericModel);
            }
        }

        /// <summary>
        /// The caller should provide a way to save these values to the server.
        /// </summary>
        public string Values
        {
            get { return GetItemProperty(() => Values); }
            set { SetItemProperty(() => Values, value); }
        }

        /// <summary>
        /// Gets the value of the specified property in a generic class.
        /// </summary>
        /// <typeparam name="T">The type of the property value.</typeparam>
        /// <param name="expression">The expression representing the property.</param>
        /// <returns>The value of the property.</returns>
        protected T GetGenericProperty<T>(Expression<Func<T>> expression)
        {
            // The cast assumes the named member on Model has type T; a mismatch throws
            // InvalidCastException.
            return (T)GenericAccessor[GenericModel, GetPropertyName(expression)];
        }

        /// <summary>
        /// Sets the value of a generic property in a class.
        /// </summary>
        /// <typeparam name="T">The type of the property.</typeparam>
        /// <param name="expression">The expression representing the property to be set.</param>
        /// <param name="value">The value to be set for the property.</param>
        /// <param name="onChangeAction">An optional action to be performed when the property value is changed.</param>
        /// <returns>True if the property value was successfully set; otherwise, false.</returns>
        protected bool SetGenericProperty<T>(Expression<Func<T>> expression, T value, Action<T, T> onChangeAction = null)
        {
            var currentValue = GetGenericProperty(expression);
            // A null current value is always treated as changed, so setting null over null still
            // writes and notifies.
            if (currentValue != null && currentValue.Equals(value))
            {
                return false;
            }
            GenericAccessor[GenericModel, GetPropertyName(expression)] = value;
            // Values is re-serialized after every change so the item always holds the JSON of the
            // whole model, not just the changed member.
            Values = JsonConvert.SerializeObject(GenericModel);
            if (onChangeAction != null)
                { onChangeAction.Invoke(currentValue, value); }
            RaisePropertyChanged(expression);
            return true;
        }
    }
}
