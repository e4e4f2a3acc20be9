// Stands in for the maker's helper library xprocs (not available here): unit conversion.
namespace xprocs
{
    public static class NumFunctions
    {
        /// <summary>
        /// Centimetres to WPF device-independent pixels (96 per inch).
        /// </summary>
        public static double PxFromCm(double cm)
        {
            return cm / 2.54 * 96.0;
        }
    }
}
