/*
 * Wraps one enum translation key and optional format arguments as a bindable source. Translation
 * is looked up on every read, so it follows the localizer's current culture. The constructor hands
 * the change handler to the supplied subscription callback, and each notification then raises
 * PropertyChanged for Translation.
 */
using Microsoft.Extensions.Localization;
using System;
using System.ComponentModel;

namespace _calvoNor.Localization.Xliff.Xaml
{
    public class XamlTranslationObject<T> : INotifyPropertyChanged where T : struct, Enum
    {
        private readonly IStringLocalizer<T> _localizer;
        private readonly T _translationKey;
        private readonly object?[]? _objects;

        public XamlTranslationObject(Action<PropertyChangedEventHandler> subscribeToAppCultureChanged, IStringLocalizer<T> localizer, T translationKey, params object?[]? objects)
        {
            _localizer = localizer;
            _translationKey = translationKey;
            _objects = objects;

            subscribeToAppCultureChanged(App_AppCultureOverridePropertyChanged);
        }

        private void App_AppCultureOverridePropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Any change reported by the culture source re-raises Translation, whichever property
            // it names.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Translation)));
        }

        /// <summary>
        /// The enum value's ToString() is the resource name, so a member Save looks up "Save". An
        /// undefined value yields its number instead. The result is formatted with _objects only
        /// when at least one argument was given.
        /// </summary>
        public string Translation => _objects?.Length > 0 ? _localizer.GetString(_translationKey.ToString()!, _objects) : _localizer.GetString(_translationKey.ToString()!);

        public T Key => _translationKey;

        public event PropertyChangedEventHandler? PropertyChanged;

        public override string ToString()
        {
            return Translation;
        }

        public static implicit operator string(XamlTranslationObject<T> translation)
        {
            return translation.Translation;
        }
    }
}
