using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using Seldanor.View.Domain.Session;
using System.Windows.Media;

namespace Seldanor.View.GUI.Converters
{
    /// <summary>
    /// Binding values are expected in order: the session controller first, then the image key.
    /// Conversion is one-way only.
    /// </summary>
    public sealed class ImageToBitmapImageConverter : IMultiValueConverter
    {
        /// <summary>
        /// Shared by every instance and built lazily on first use, so all missing images reuse one
        /// transparent bitmap.
        /// </summary>
        private static BitmapSource emptyBitmapSource;

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (emptyBitmapSource == null)
            {
                // Create the minimum possible bitmap - since its not possible to create anything smaller.
                // Use the indexed 1 bit pixelformat to the make the object as small as possible.
                // Make it totally transparent to make it look empty.
                emptyBitmapSource = BitmapSource.Create(2, 2, 96, 96, PixelFormats.Indexed1, new BitmapPalette(new List<Color> { Colors.Transparent }), new byte[4], 1);
            }

            var sessionController = values[0] as SessionController;
            // This runs before the null check on the controller, so a null key value yields a null
            // key here even when the controller is missing.
            var imageKey = values[1]?.ToString();

            if (sessionController == null)
            {
                // A null result leaves the image target without a source until the controller
                // binding resolves.
                return null;
            }

            var bitmapImage = imageKey == null ? null : sessionController.Session.GetDetectorBitMapImage(imageKey);

            // Return the bitmapimage if it exists in Session. Otherwise return an empty bitmapimage.
            return bitmapImage ?? emptyBitmapSource;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter,
            CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
