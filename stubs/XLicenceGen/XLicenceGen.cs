// Stand-in for the maker's licence-file reader (XClasses.LicenceGen.XLicenceGen). It decodes
// nothing and gives no attribute, so every licence file is refused.
namespace XClasses.LicenceGen
{
    public class XLicenceGen
    {
        public XLicenceGen(string key)
        {
        }

        /// <summary>
        /// Reads nothing.
        /// </summary>
        public void LoadEncodedFromFile(string fileName)
        {
        }

        /// <summary>
        /// Decodes nothing.
        /// </summary>
        public void DecodeDoc()
        {
        }

        /// <summary>
        /// Always null: no attribute is known.
        /// </summary>
        public string GetLicenceAttribute(string name)
        {
            return null;
        }
    }
}
