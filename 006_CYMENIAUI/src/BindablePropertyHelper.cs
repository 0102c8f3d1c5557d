/*
 * Creates Xamarin.Forms BindableProperty objects whose callbacks take the declaring class and
 * value type instead of object. Create wraps each typed delegate in an untyped one that casts its
 * arguments. It then passes everything to BindableProperty.Create, with typeof(TDeclarer) as the
 * owner and typeof(TValue) as the value type.
 */
using Xamarin.Forms;

namespace CYMENIA.UI
{
    public static class BindablePropertyHelper
    {
        /// <summary>
        /// These delegates mirror the signatures of BindableProperty's own callback delegates, but
        /// with typed parameters.
        /// </summary>
        public delegate void BindingPropertyChangedDelegate<in TDeclarer, in TValue>(TDeclarer bindable, TValue oldValue, TValue newValue)
            where TDeclarer : BindableObject;

        public delegate void BindingPropertyChangingDelegate<in TDeclarer, in TValue>(TDeclarer bindable, TValue oldValue, TValue newValue)
            where TDeclarer : BindableObject;

        public delegate object CoerceValueDelegate<in TDeclarer, in TValue>(TDeclarer bindable, TValue value)
            where TDeclarer : BindableObject;

        public delegate object CreateDefaultValueDelegate<in TDeclarer>(TDeclarer bindable)
            where TDeclarer : BindableObject;

        public delegate bool ValidateValueDelegate<in TDeclarer, in TValue>(TDeclarer bindable, TValue value)
            where TDeclarer : BindableObject;

        /// <summary>
        /// An omitted defaultValue becomes default(TValue), for example 0 for int or null for a
        /// reference type.
        /// </summary>
        public static BindableProperty Create<TDeclarer, TValue>(string propertyName,
                                                          TValue defaultValue = default,
                                                          BindingMode defaultBindingMode = BindingMode.OneWay,
                                                          BindingPropertyChangedDelegate<TDeclarer, TValue> propertyChanged = null,
                                                          BindingPropertyChangingDelegate<TDeclarer, TValue> propertyChanging = null,
                                                          ValidateValueDelegate<TDeclarer, TValue> validateValue = null,
                                                          CoerceValueDelegate<TDeclarer, TValue> coerceValue = null,
                                                          CreateDefaultValueDelegate<TDeclarer> defaultValueCreator = null)
            where TDeclarer : BindableObject
        {
            var declarerType = typeof(TDeclarer);
            var valueType = typeof(TValue);

            // Unlike the others, this handler is always created; when no propertyChanged is given,
            // the ?. makes it do nothing.
            var propertyChangedHandler = new BindableProperty.BindingPropertyChangedDelegate((bindable, oldValue, newValue) => propertyChanged?.Invoke((TDeclarer)bindable, (TValue)oldValue, (TValue)newValue));
            BindableProperty.BindingPropertyChangingDelegate propertyChangingHandler = null;
            // The remaining handlers stay null when no delegate is supplied, so
            // BindableProperty.Create receives no callback for them.
            if (propertyChanging != null)
            {
                // Each wrapper casts its object arguments to TDeclarer and TValue, so a value that
                // is not a TValue raises InvalidCastException inside the callback.
                propertyChangingHandler = (bindable, oldValue, newValue) => propertyChanging.Invoke((TDeclarer)bindable, (TValue)oldValue, (TValue)newValue);
            }
            BindableProperty.CoerceValueDelegate coerceValueHandler = null;
            if (coerceValue != null)
            {
                // The coerced result stays typed as object and goes back to Xamarin.Forms as is.
                coerceValueHandler = (bindable, value) => coerceValue.Invoke((TDeclarer)bindable, (TValue)value);
            }
            BindableProperty.ValidateValueDelegate validateValueHandler = null;
            if (validateValue != null)
            {
                validateValueHandler = (bindable, value) => validateValue.Invoke((TDeclarer)bindable, (TValue)value);
            }
            BindableProperty.CreateDefaultValueDelegate defaultValueCreatorHandler = null;
            if (defaultValueCreator != null)
            {
                defaultValueCreatorHandler = (bindable) => defaultValueCreator.Invoke((TDeclarer)bindable);
            }
            // The argument order follows BindableProperty.Create: validate comes before changed,
            // changing, coerce and the default creator.
            var property = BindableProperty.Create(propertyName, valueType, declarerType, defaultValue, defaultBindingMode, validateValueHandler, propertyChangedHandler, propertyChangingHandler, coerceValueHandler, defaultValueCreatorHandler);
            return property;
        }
    }
}
