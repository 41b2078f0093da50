/*
 * Acts as a XAML markup extension that finds one of its own runtime properties by the name in
 * Property_Name, ignoring case, and returns that property's value as a Color.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;

namespace EasyCalendarControl.Renderers
{
    public class EasyCalendarControl : IMarkupExtension
    {
        private static double fontSize = 12;

        public string Property_Name { get; set; }
        
        protected static void SetPropertyField<T>(ref T field, T newValue)
        {
            // Compares with the default equality comparer for T, so an equal value leaves the
            // field untouched.
            if (!EqualityComparer<T>.Default.Equals(field, newValue))
            {
                field = newValue;
            }
        }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            // GetType covers the runtime type, so properties declared by subclasses also match.
            PropertyInfo propertyToSearch = GetType()
                .GetRuntimeProperties()
                .FirstOrDefault(p => string.Equals(p.Name, Property_Name, StringComparison.OrdinalIgnoreCase));

            return (Color)propertyToSearch?.GetValue(this);
        }

        public static double FontSize { get => fontSize; set => SetPropertyField(ref fontSize, value); }
    }
}
