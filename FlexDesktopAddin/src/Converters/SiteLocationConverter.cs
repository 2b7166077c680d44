using System;
using System.Globalization;
using System.Windows.Data;
using Autodesk.Revit.DB;

namespace Flex.Desktop.Addin.Converters
{
    /// <summary>
    /// One-way converter for showing a site location in the building info.
    /// </summary>
    public class SiteLocationConverter : IValueConverter
    {
        /// <summary>
        /// Gets the postcode / location name which is displayed in the add-in's building info.
        /// </summary>
        /// <param name="value">Revit SiteLocation</param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var location = value as SiteLocation;
            // Any value that is not a SiteLocation, including null, shows "Edit" instead of a
            // place name.
            return location != null ? location.PlaceName : "Edit";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Display only; writing back through a binding throws.
            throw new InvalidOperationException();
        }
    }
}
