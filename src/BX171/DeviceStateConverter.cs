/*
 * Turns a DeviceState value into the text a WPF binding displays for it, one way only.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace BX171
{
    public class DeviceStateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DeviceState deviceState)
            {
                switch (deviceState)
                {
                    case DeviceState.无警报:
                        return "Нет тревоги";
                    case DeviceState.高报:
                        return "Верхний порог тревоги";
                    case DeviceState.低报:
                        return "Нижний порог тревоги";
                    case DeviceState.Twa:
                        return "Twa";
                    case DeviceState.Stel:
                        return "Stel";
                    case DeviceState.Ol:
                        return "Ol";
                    default:
                        // A byte cast to DeviceState that matches none of the six named values
                        // throws here instead of showing text.
                        throw new ArgumentOutOfRangeException();
                }
            }
            else
            {
                // Null or a value of any other type shows as an empty string.
                return "";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Text cannot be turned back into a state, so this converter suits one-way bindings
            // only.
            throw new NotSupportedException();
        }
    }
}
