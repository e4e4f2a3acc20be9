/*
 * Print-preview dialog that shows a page and sends that page's printable element to a printer.
 * Show binds the element to the given data and opens the dialog modally. Print_Click passes the
 * element to PrintFixedDoc, which moves it into a one-page fixed document sized to the printer's
 * printable area, prints it and restores the screen layout. Failures are reported through the
 * application's error handler and do not escape the click.
 */
namespace SolveVex.Views.Shared
{
    using SolveVex.ViewModels;
    using MahApps.Metro.Controls;
    using System;
    using System.Windows;
    using System.Windows.Controls;

    public partial class DialogPrint : MetroWindow
    {
        public DialogPrint()
        {
            this.InitializeComponent();
            // Caps the dialog's height at the main window's height. The cap is skipped when no
            // main window is set.
            if (System.Windows.Application.Current.MainWindow != null)
            {
                this.MaxHeight = Application.Current.MainWindow.Height;
            }
        }

        public Page ActivePage { get; set; }
        public MainVM MainVMInstance { get; } = MainVM.Instance;
        public object DocDataContext { get; set; }

        public static void Show(System.Windows.Window owner, System.Windows.Controls.Page page, object dataContext)
        {
            DialogPrint dlg = new DialogPrint();
            dlg.ActivePage = page;
            dlg.DocDataContext = dataContext;
            // The dialog is its own data context, so its bindings reach ActivePage and
            // MainVMInstance, while the document data travels in DocDataContext.
            dlg.DataContext = dlg;

            // Only pages implementing IPrintableElement get the data on their printable element;
            // other pages receive no data context here.
            var printable = page as SolveVex.Models.Shared.IPrintableElement;
            if (printable is not null)
            {
                ((FrameworkElement)printable.PrintableElement).DataContext = dataContext;
            }

            if (owner is not null)
            {
                dlg.Owner = owner;
            }

            dlg.ShowDialog();
        }

        private void Print_Click(object sender, RoutedEventArgs e)
        {
            var printable = ActivePage as SolveVex.Models.Shared.IPrintableElement;
            if (printable is not null)
            {
                PrintFixedDoc(printable.PrintableElement);
            }
        }

        private void PrintFixedDoc(System.Windows.Media.Visual v)
        {
            try
            {
                // Parent is needed below, which only a FrameworkElement has; any other visual is
                // ignored.
                if (v is not FrameworkElement el)
                {
                    return;
                }

                System.Windows.Controls.PrintDialog printDialog = new();
                // Cancelling the printer dialog prints nothing and changes no layout.
                if (printDialog.ShowDialog() == true)
                {
                    System.Windows.Documents.FixedDocument fixedDoc = new();
                    System.Windows.Size size = new(printDialog.PrintableAreaWidth, printDialog.PrintableAreaHeight);
                    fixedDoc.DocumentPaginator.PageSize = size;

                    System.Windows.Documents.FixedPage fixedPage = new()
                    {
                        Width = fixedDoc.DocumentPaginator.PageSize.Width,
                        Height = fixedDoc.DocumentPaginator.PageSize.Height
                    };

                    // Both lookups search under the element's parent by name, so the layout must
                    // contain a Grid named PrintElement with a Border named PageBorder.
                    System.Windows.Controls.Grid printGrid = MahApps.Metro.Controls.TreeHelper.FindChild<Grid>(el.Parent, "PrintElement");
                    System.Windows.Controls.Grid parent = el.Parent as Grid;
                    Border printGridBorder = MahApps.Metro.Controls.TreeHelper.FindChild<Border>(printGrid, "PageBorder");

                    printGridBorder.Visibility = Visibility.Collapsed;
                    // The element is taken out of the window's tree before it goes on the fixed
                    // page, since a WPF element can belong to only one tree at a time.
                    parent.Children.Remove(printGrid);
                    fixedPage.Children.Add(el);
                    System.Windows.Documents.PageContent pageContent = new();
                    ((System.Windows.Markup.IAddChild)pageContent).AddChild(fixedPage);
                    // A FixedDocument holds pages only through PageContent, so the single
                    // FixedPage is wrapped first.
                    fixedDoc.Pages.Add(pageContent);

                    try
                    {
                        printDialog.PrintDocument(fixedDoc.DocumentPaginator, "BRALADOR Implantatpass");
                    }
                    finally
                    {
                        // Reverse order restores the screen layout, also when printing throws.
                        fixedPage.Children.Remove(el);
                        printGridBorder.Visibility = Visibility.Visible;
                        parent.Children.Add(printGrid);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a missing named element, goes to MainModel's error
                // handler instead of the click handler's caller.
                SolveVex.Models.MainModel.Instance.HandleError("Fehler beim Drucken eines Implantatpasses.", ex);
            }
        }

    }
}
