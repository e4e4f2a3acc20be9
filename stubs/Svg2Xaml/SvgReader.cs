// Stand-in for Svg2Xaml (third-party SVG loader): renders nothing, gives a blank image.
using System.IO;
using System.Windows.Media;

namespace Svg2Xaml
{
    public static class SvgReader
    {
        /// <summary>
        /// Returns a blank DrawingImage; the SVG in the stream is not read.
        /// </summary>
        public static DrawingImage Load(Stream stream)
        {
            DrawingImage image = new DrawingImage(new DrawingGroup());
            image.Freeze();
            return image;
        }
    }
}
