using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;

namespace ProceduralMass.UI
{
    /// <summary>
    /// Shows a list of strings in the property grid as one comma-separated line.
    /// </summary>
    public class StringListConverter : TypeConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is List<string>)
            {
                return string.Join(", ", (List<string>)value);
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
