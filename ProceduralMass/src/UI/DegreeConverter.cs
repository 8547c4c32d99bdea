using System;
using System.ComponentModel;
using System.Globalization;
using ProceduralMass.Utility;

namespace ProceduralMass.UI
{
    /// <summary>
    /// Shows an angle held in radians as degrees in the property grid, and reads degrees back as
    /// radians, rounded as a shape keeps its angles (Mono's grid reports a change only when the
    /// value read back equals the one it set).
    /// </summary>
    public class DegreeConverter : SingleConverter
    {
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string)
            {
                return NumericUtility.RoundAngle((float)(float.Parse((string)value, culture) * Math.PI / 180.0));
            }
            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is float)
            {
                return ((float)((float)value * 180.0 / Math.PI)).ToString(culture);
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
