/*
 * Window that loads a TX Text Control template from the application's resources, fills it by mail
 * merge from an XML string and prints it on demand. The constructor only stores the template name
 * and the XML. Loading and merging happen in TextControl1_Loaded, so the text control must have
 * loaded before BtnPrint_Click has merged content to print.
 */
namespace SolveVex.Views.Shared
{
    using System;
    using System.Data;
    using System.IO;
    using System.Text;
    using System.Windows;
    using System.Xml;
    using MahApps.Metro.Controls;
    using TXTextControl;
    using TXTextControl.DocumentServer;
    using static TXTextControl.DocumentServer.MailMerge;

    public partial class TCPrintDialog : MetroWindow
    {
        protected string TemplateResourceName { get; set; }
        protected string DataXml { get; set; }

        public TCPrintDialog(string templateResourceName, string dataXml)
        {
            this.InitializeComponent();

            if (System.Windows.Application.Current.MainWindow != null)
            {
                this.MaxHeight = Application.Current.MainWindow.Height;
            }

            TemplateResourceName = templateResourceName;
            DataXml = dataXml;
        }

        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            textControl1.Print("Falldatensatz", false);
        }

        private void TextControl1_Loaded(object sender, RoutedEventArgs e)
        {
            // The template is looked up by a relative URI under Resources/templates; a null result
            // throws, and then nothing is merged.
            var resource = Application.GetResourceStream(new Uri($"Resources/templates/{TemplateResourceName}", UriKind.Relative));
            if (resource is null)
            {
                throw new Exception("Fehler beim Lesen des Templates");
            }
            var length = (int)resource.Stream.Length;
            var buffer = new byte[length];
            _ = resource.Stream.Read(buffer, 0, length);
            resource.Stream.Dispose();
            var settings = new TXTextControl.LoadSettings
            {
                ApplicationFieldFormat = ApplicationFieldFormat.TXTextControl,
                LoadSubTextParts = true
            };
            // The bytes are loaded as the control's internal Unicode format, with fields kept in
            // TX Text Control format and sub-text parts included.
            this.textControl1.Load(buffer, BinaryStreamType.InternalUnicodeFormat, settings);


            MemoryStream mStrm = new MemoryStream();
            // The XML is written as UTF-8 and rewound to position 0, so the reader starts at the
            // first byte.
            byte[] bytes = Encoding.UTF8.GetBytes(DataXml);
            mStrm.Write(bytes, 0, bytes.Length);
            mStrm.Position = 0;
            XmlReader xmlReader = XmlReader.Create(mStrm);

            DataSet dataSet = new DataSet();
            dataSet.ReadXml(xmlReader);

            // Each operation row is linked to its opartikel rows where lfdnr equals
            // lfdnr_operation. The XML must yield the tables operation, opartikel and basisdaten.
            DataRelation dataRel =
                new DataRelation("opartikel", dataSet.Tables["operation"].Columns["lfdnr"],
                                              dataSet.Tables["opartikel"].Columns["lfdnr_operation"]);
            dataSet.Relations.Add(dataRel);

            MailMerge mailMerge = new MailMerge();
            mailMerge.TextComponent = this.textControl1;
            // Repeating blocks are merged from the related tables first, then the remaining fields
            // are filled from the basisdaten table.
            mailMerge.MergeBlocks(dataSet);
            mailMerge.Merge(dataSet.Tables["basisdaten"], true);
        }
    }
}
