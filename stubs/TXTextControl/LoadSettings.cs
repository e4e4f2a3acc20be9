// Stand-in for TX Text Control (third-party word-processing control): load options and formats.
namespace TXTextControl
{
    public enum ApplicationFieldFormat
    {
        TXTextControl
    }

    public enum BinaryStreamType
    {
        InternalUnicodeFormat
    }

    public class LoadSettings
    {
        public ApplicationFieldFormat ApplicationFieldFormat { get; set; }

        public bool LoadSubTextParts { get; set; }
    }
}
