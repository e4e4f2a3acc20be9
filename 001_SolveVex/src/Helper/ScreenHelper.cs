/*
 * Converts WPF's device-independent primary screen size into physical pixels, using the DPI scale
 * of the application's main window.
 */
using System.Windows;
using System.Windows.Media;

namespace SolveVex.Helper
{
    public class ScreenHelper
    {
        public static Size GetPrimScreenRes()
        {
            // M11 and M22 are the horizontal and vertical DPI scale factors, for example 1.5 at
            // 150%, which turns 1280 units into 1920 pixels. A main window must already exist and
            // be shown for this call to succeed.
            Matrix m = PresentationSource.FromVisual(System.Windows.Application.Current.MainWindow).CompositionTarget.TransformToDevice;
            double dpiFactorX = m.M11;
            double dpiFactorY = m.M22;

            double width = SystemParameters.PrimaryScreenWidth * dpiFactorX;
            double height = SystemParameters.PrimaryScreenHeight * dpiFactorY;

            return new Size(width, height);
        }
    }
}
