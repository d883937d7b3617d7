// Stand-in for the maker's tools library array converter: an array edited in the grid element
// by element, or as one comma-separated text.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace PasSpectrometerLibraryDemo
{
    public class ArrayConverter<T> : ArrayConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string text = value as string;
            if (text == null)
            {
                return base.ConvertFrom(context, culture, value);
            }

            TypeConverter converter = TypeDescriptor.GetConverter(typeof(T));

            return text.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                       .Select(el => (T)converter.ConvertFromString(context, culture, el.Trim()))
                       .ToArray();
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            T[] array = value as T[];
            if (destinationType == typeof(string) && array != null)
            {
                TypeConverter converter = TypeDescriptor.GetConverter(typeof(T));

                return string.Join(", ", array.Select(el => converter.ConvertToString(context, culture, el)));
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
