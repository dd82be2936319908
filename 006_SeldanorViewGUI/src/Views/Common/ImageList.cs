using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace Seldanor.View.GUI.Views.Common
{
    /// <summary>
    /// A list of images for a view to show side by side; null gives an empty list.
    /// </summary>
    public class ImageList : List<BitmapImage>
    {
        public ImageList()
        {
        }

        public ImageList(List<BitmapImage> images)
            : base(images ?? new List<BitmapImage>())
        {
        }
    }
}
