/*
 * Turns a command's bitmap into a 16 by 16 Image element for a menu item. When the converter
 * parameter names the Disabled state, the image is grayed out instead of shown as is.
 */
using System;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows.Controls;

namespace MSDPDGen1p6Dashboard.Converters
{
    public class MenuImageConverter : IValueConverter
    {
        [Flags]
        public enum ImageState { Normal = 0x0, Disabled = 0x1 }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            BitmapSource imageSource = value as BitmapSource;
            Image image = new Image();
            // A command without an image has nothing to gray out.
            if (parameter == null || imageSource == null)
            {
                image.Source = imageSource;
            }
            else
            {
                // The parameter must name an ImageState member or its number, otherwise Enum.Parse
                // throws.
                ImageState state = (ImageState)Enum.Parse(typeof(ImageState), parameter.ToString());
                switch (state)
                {
                    case ImageState.Disabled:
                        // Converting to the gray float format drops the alpha channel. The opacity
                        // mask built from the original bitmap keeps its transparent areas
                        // transparent, and half opacity dims the result further.
                        image.Source = new FormatConvertedBitmap(imageSource, PixelFormats.Gray32Float, null, 0);
                        image.OpacityMask = new ImageBrush(imageSource);
                        image.Opacity = 0.5;
                        break;
                    default:
                        image.Source = imageSource;
                        break;
                }
            }
            // Every menu image gets this size, whatever the bitmap's own dimensions.
            image.Width = 16;
            image.Height = 16;
            return image;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
