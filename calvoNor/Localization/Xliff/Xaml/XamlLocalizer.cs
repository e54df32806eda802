/*
 * Lets XAML markup show a translated string for an enum key that updates when the culture changes.
 * ProvideValue builds a XamlTranslationObject<T> from the subscription callback, localizer, key
 * and any format arguments. It then returns a one-way Binding to that object's Translation
 * property. When the culture source reports a change, the object raises PropertyChanged for
 * Translation and the binding reads it again, so the target text refreshes without creating the
 * extension anew.
 */
using Microsoft.Extensions.Localization;
using System;
using System.ComponentModel;
using System.Windows.Data;
using System.Windows.Markup;

namespace _calvoNor.Localization.Xliff.Xaml
{
    public class XamlLocalizer<T> : MarkupExtension where T : struct, Enum
    {
        /// <summary>
        /// This class never calls the callback itself; it only passes it to each created
        /// translation object, which registers its own handler with it.
        /// </summary>
        private readonly Action<PropertyChangedEventHandler> _subscribeToAppCultureChanged;
        private readonly IStringLocalizer<T> _localizer;
        private readonly T _translationKey;
        private readonly object?[]? _objects;

        public XamlLocalizer(Action<PropertyChangedEventHandler> subscribeToAppCultureChanged, IStringLocalizer<T> localizer, T translationKey, params object?[]? objects)
        {
            _subscribeToAppCultureChanged = subscribeToAppCultureChanged;
            _localizer = localizer;
            _translationKey = translationKey;
            _objects = objects;
        }

        public XamlLocalizer(Action<PropertyChangedEventHandler> subscribeToAppCultureChanged, IStringLocalizer<T> localizer, T translationKey)
        {
            _subscribeToAppCultureChanged = subscribeToAppCultureChanged;
            _localizer = localizer;
            _translationKey = translationKey;
            _objects = null;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Every ProvideValue call creates a new source object with its own subscription.
            // MakeGenericType closes the object's type over this extension's T. Format arguments
            // are passed only when at least one is present; a null or empty array selects the call
            // without them.
            Binding binding = new Binding("Translation")
            {
                Source = _objects?.Length > 0 ?
                    Activator.CreateInstance(typeof(XamlTranslationObject<>).MakeGenericType(typeof(T)), _subscribeToAppCultureChanged, _localizer, _translationKey, _objects) :
                    Activator.CreateInstance(typeof(XamlTranslationObject<>).MakeGenericType(typeof(T)), _subscribeToAppCultureChanged, _localizer, _translationKey),

                Mode = BindingMode.OneWay
            };

            if (binding.Source == null)
            {
                throw new Exception("Cannot create XamlTranslationObject<T> instance!");
            }

            // Delegating to the Binding's own ProvideValue lets WPF attach it to the target taken
            // from the service provider.
            return binding.ProvideValue(serviceProvider);
        }
    }
}
