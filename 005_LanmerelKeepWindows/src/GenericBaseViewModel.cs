/*
 * Presents a JSON string on the wrapped info item as a typed Model object. GenericModel is built
 * once from Values, or as a new Model when Values is empty, and then cached. Generic properties
 * are read and written by name through a FastMember accessor. Each successful write serializes the
 * whole model back into Values and then raises change notification.
 */
using DevExpress.Mvvm;
using FastMember;
using Lanmerel.Keep.WebApi.Model;
using Newtonsoft.Json;
using System;
using System.Linq.Expressions;

namespace Lanmerel.Keep.Windows
{
	public abstract class GenericBaseViewModel<TInfo, Model> : BaseViewModel<TInfo>
		where TInfo : GenericInfo, new()
		where Model : new()
	{
		public Model GenericModel
		{
			get
			{
				if (GetProperty(() => GenericModel) == null)
				{
					// Deserialization runs only while the cached model is null, so later changes
					// to Values do not rebuild the cached object.
					SetProperty(() => GenericModel, !string.IsNullOrEmpty(Values) ? JsonConvert.DeserializeObject<Model>(Values) : new Model());
				}

				return GetProperty(() => GenericModel);
			}
		}

		public string TypeName
		{
			get => GetItemProperty(() => TypeName);
			set => SetItemProperty(() => TypeName, value);
		}

		public string Values
		{
			get => GetItemProperty(() => Values);
			set => SetItemProperty(() => Values, value);
		}

		protected virtual TypeAccessor GenericAccessor { get; } = TypeAccessor.Create(typeof(Model));

		protected GenericBaseViewModel(TInfo item) : base(item) {
		}

		protected T GetGenericProperty<T>(Expression<Func<T>> expression)
		{
			// The property name taken from the expression is looked up as a member of Model, so
			// the view model property and the Model member must share that name.
			return (T)GenericAccessor[GenericModel, GetPropertyName(expression)];
		}

		protected bool SetGenericProperty<T>(Expression<Func<T>> expression, T value, Action<T, T> onChangeAction = null)
		{
			var currentValue = GetGenericProperty(expression);
			// A null current value never counts as equal, so setting null over null still writes,
			// reserializes and notifies.
			if (currentValue != null && currentValue.Equals(value))
			{
				return false;
			}

			GenericAccessor[GenericModel, GetPropertyName(expression)] = value;
			// The whole model is reserialized, so Values always mirrors every member after a
			// successful set.
			Values = JsonConvert.SerializeObject(GenericModel);

			onChangeAction?.Invoke(currentValue, value);

			RaisePropertyChanged(expression);

			return true;
		}
	}
}
