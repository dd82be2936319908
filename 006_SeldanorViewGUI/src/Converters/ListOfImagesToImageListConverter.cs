/*
 * Wraps a list of bitmap images in an ImageList for binding, and hands the list back unchanged on
 * the way back.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using Seldanor.View.GUI.Views.Common;

namespace Seldanor.View.GUI.Converters
{
    public sealed class ListOfImagesToImageListConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return new ImageList(value as List<BitmapImage>);
        }
        /// <summary>
        /// Returns the value only when it is already a List&lt;BitmapImage&gt;; any other value
        /// yields null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value as List<BitmapImage>;
        }
    }
}
