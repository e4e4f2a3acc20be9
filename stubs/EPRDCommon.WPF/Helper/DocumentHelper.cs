// Stands in for the maker's MVVM library EPRDCommon.WPF (not available here): document helper.
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Documents;

namespace EPRDCommon.WPF.Helper
{
    public static class DocumentHelper
    {
        /// <summary>
        /// A FlowDocument holding the given RTF text.
        /// </summary>
        public static FlowDocument GetFlowDocumentForRtf(string rtf)
        {
            var doc = new FlowDocument();
            if (string.IsNullOrEmpty(rtf))
                return doc;
            var range = new TextRange(doc.ContentStart, doc.ContentEnd);
            // RTF is 8-bit text; raw non-ASCII characters are read as Windows-1252 (\ansi).
            using (var stream = new MemoryStream(Encoding.GetEncoding(1252).GetBytes(rtf)))
            {
                range.Load(stream, DataFormats.Rtf);
            }
            return doc;
        }
    }
}
