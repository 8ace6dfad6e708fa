/*
 * Shows a FlowDocument in DocumentReader and lets the user print it or save it as an XPS file.
 * Printing and saving both copy the shown content into a new FlowDocument through a XAML round
 * trip and paginate that copy. Printing uses the dialog's printable area less a small margin.
 * Saving wraps the paginator in DocumentPaginatorWrapper, which sets a fixed page size and margin
 * and adds a grey panel and a page number to each page. The save command is bound once for the
 * whole class in the static constructor, and print or save errors are shown in a message box and
 * logged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Xps.Packaging;
using System.IO.Packaging;
using System.Windows.Xps.Serialization;
using System.Windows.Input;
using VDT.ApplicationFramework;
using System.Security.Permissions;
using Microsoft.Win32;
using System.IO;
using CallaRel.VDTMessageBox;

namespace CallaRel.PlugIns
{
    /// <summary>
    /// Interaction logic for VDTFlowDocument.xaml
    /// </summary>
    public partial class VDTFlowDocument : VDTPage
    {
        /// <summary>
        /// Assigned once by the static constructor; TheSave only returns it, so both names refer to
        /// the same command object.
        /// </summary>
        public static RoutedCommand TheSaveCommand;

        public static RoutedCommand TheSave
        {
            get { return TheSaveCommand; }
        }

        /// <summary>
        /// Runs once for the type, before any instance exists. The class binding applies to every
        /// VDTFlowDocument, and the lambdas cast the sender to the page the command was routed to
        /// so that page's own SaveHandler methods run.
        /// </summary>
        static VDTFlowDocument()
        {

            // Initialize the command.
            TheSaveCommand = new RoutedCommand("TheSave", typeof(VDTFlowDocument));

            // Register the CommandBinding to the command manager.
            CommandManager.RegisterClassCommandBinding(typeof(VDTFlowDocument), new CommandBinding(
                TheSave, new ExecutedRoutedEventHandler(
                (s, e) => ((VDTFlowDocument)s).SaveHandler_Executed(s, e)),
                new CanExecuteRoutedEventHandler((s, ce) => ((VDTFlowDocument)s).SaveHandler_CanExecute(s, ce))));
        }


        #region -- Declaration --
        /// <summary>
        /// Used as the suggested file name in the save dialog and appended to the window title. It
        /// starts empty, so the title then ends with a trailing space.
        /// </summary>
        public string strDocumentTitle = "";
        #endregion -- Declaration --

        #region -- Initialization --

        public VDTFlowDocument()
        {
            InitializeComponent();
            SetCommandBindings();

        }
        public VDTFlowDocument(FlowDocument document)
        {
            InitializeComponent();
            SetCommandBindings();
            // Set after InitializeComponent because DocumentReader only exists once the XAML has
            // been loaded.
            this.DocumentReader.Document = document;
        }

        public VDTFlowDocument(FlowDocument document, string DocumentTitle)
        {
            InitializeComponent();
            SetCommandBindings();
            this.DocumentReader.Document = document;
            this.strDocumentTitle = DocumentTitle;
        }

        private void SetCommandBindings()
        {
        }


        #endregion  -- Initialization --


        private void VDTPage_Loaded(object sender, RoutedEventArgs e)
        {
            objGlobalDPLink.WindowTitle = objAppInfo.ApplicationName + " - " + this.Title;
            // A routed command starts at the focused element and bubbles up, so focus must be
            // inside this page before the class binding for TheSave can be reached.
            this.DocumentReader.Focus();        // only for shortcut binding to work
        }


        private void PrintHandler_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void PrintHandler_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
        }

        private void SaveHandler_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            SaveFunction();
            // Marking the event handled stops the command from routing any further once the save
            // has run.
            e.Handled = true;
        }

        private void SaveHandler_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Keeps the current strDocumentTitle. For example, with ApplicationName "App", Title
        /// "Viewer" and strDocumentTitle "Report", the title becomes "App - Viewer Report".
        /// </summary>
        public void SetDocument(FlowDocument document)
        {
            this.DocumentReader.Document = document;
            objGlobalDPLink.WindowTitle = objAppInfo.ApplicationName + " - " + this.Title + " " + this.strDocumentTitle;
        }

        public void SetDocument(FlowDocument document, string DocumentTitle)
        {
            this.DocumentReader.Document = document;
            this.strDocumentTitle = DocumentTitle;
            objGlobalDPLink.WindowTitle = objAppInfo.ApplicationName + " - " + this.Title + " " + this.strDocumentTitle;
        }

        private void PrintButton_Click(object sender, RoutedEventArgs e)
        {
            PrintFunction();
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            SaveFunction();
        }


        private void PrintFunction()
        {
            try
            {

                PrintDialog dlg = new PrintDialog();
                if (dlg.ShowDialog() == true)
                {
                    // The margin is taken from both sides. A printable area of 816 x 1056 gives a
                    // page size of 806 x 1046.
                    int margin = 5;
                    Size pageSize = new Size(dlg.PrintableAreaWidth - margin * 2, dlg.PrintableAreaHeight - margin * 2);

                    // If no document is set, srcDoc.ContentStart throws, and the catch below shows
                    // and logs the error.
                    FlowDocument srcDoc = DocumentReader.Document;
                    MemoryStream mem = new MemoryStream();
                    TextRange srcDocRange = new TextRange(srcDoc.ContentStart, srcDoc.ContentEnd);
                    srcDocRange.Save(mem, DataFormats.Xaml);
                    // The stream must be rewound to the start after Save, or Load would begin at
                    // the end and read no content.
                    mem.Position = 0;
                    FlowDocument newDoc = new FlowDocument();
                    TextRange newDocRange = new TextRange(newDoc.ContentStart, newDoc.ContentEnd);
                    newDocRange.Load(mem, DataFormats.Xaml);
                    IDocumentPaginatorSource idpSource = newDoc;
                    // The page size is set on the copy's paginator, so paginating for print works
                    // on the copy and not on the document the reader shows.
                    idpSource.DocumentPaginator.PageSize = pageSize;
                    dlg.PrintDocument(idpSource.DocumentPaginator, "Print output");
                }
            }
            catch (System.Exception exc)
            {
                ShowExceptionMessageBox(exc);
                objLogger.Log(exc);
            }

        }

        private void ShowExceptionMessageBox(System.Exception ex)
        {
            // The caption and text come from the localization resources. The same Flow_PrintError
            // text is shown for both print and save failures.
            System.Resources.ResourceManager lgRM = new System.Resources.ResourceManager("VDT.Localization.Resources.Resources", typeof(VDT.Localization.Resources.Resources).Assembly);

            string strCaption = lgRM.GetString("Flow_Viewer");

            string strText = lgRM.GetString("Flow_PrintError");

            // The details box holds both the exception message and its stack trace.
            string strSecond = ex.Message.ToString() + Environment.NewLine + ex.StackTrace.ToString();

            VDTMessageBox.VDTMessageBox.Show(strCaption, strText, strSecond, VDTMessageBoxButtons.OK, VDTMessageBoxImage.Error);
        }

        /// <summary>
        /// Nothing happens if the user cancels the dialog. The copy is built the same way as in
        /// PrintFunction, so the wrapper changes the copy's page size and not the shown document's.
        /// The return value of SaveAsXps is not checked.
        /// </summary>
        private void SaveFunction()
        {
            try
            {
                SaveFileDialog dlg = new SaveFileDialog();
                dlg.DefaultExt = ".xps";
                dlg.Filter = "XPS documents (.xps)|*.xps";
                dlg.FileName = this.strDocumentTitle;
                if (dlg.ShowDialog() == true)
                {
                    FlowDocument srcDoc = DocumentReader.Document;
                    MemoryStream mem = new MemoryStream();
                    TextRange srcDocRange = new TextRange(srcDoc.ContentStart, srcDoc.ContentEnd);
                    srcDocRange.Save(mem, DataFormats.Xaml);
                    mem.Position = 0;
                    FlowDocument newDoc = new FlowDocument();
                    TextRange newDocRange = new TextRange(newDoc.ContentStart, newDoc.ContentEnd);
                    newDocRange.Load(mem, DataFormats.Xaml);
                    SaveAsXps(dlg.FileName, newDoc);
                }
            }
            catch (System.Exception exc)
            {
                ShowExceptionMessageBox(exc);
                objLogger.Log(exc);
            }

        }

        /// <summary>
        /// Saves the specified FlowDocument as an XPS document (must be a .xps file).
        /// </summary>
        public static int SaveAsXps(string fileName, FlowDocument document)
        {
            // Returns -1 without creating the file when the document is null. Otherwise
            // FileMode.Create creates the file or overwrites an existing one. Exceptions from
            // packaging or serialization reach the caller, and 0 means the pages were written.
            if (document == null)
                return -1;

            // Create a package from the specified filename
            using (Package package = Package.Open(fileName, FileMode.Create))
            {
                // Create the XPS document from the package
                using (XpsDocument xpsDocument = new XpsDocument(package, CompressionOption.Maximum))
                {
                    // Create the serialization manager with the package 
                    XpsSerializationManager serializationManager = new XpsSerializationManager(new XpsPackagingPolicy(xpsDocument), false);

                    // Get the paginator from the flow document
                    DocumentPaginator paginator = ((IDocumentPaginatorSource)document).DocumentPaginator;


                    // Wrap the paginator with our paginator wrapper so we can set custom
                    // page sizes and margins (the visual shown on the paginated page)
                    paginator = new DocumentPaginatorWrapper(paginator, new Size(800, 600), new Size(48, 48));

                    // Call save as xaml on the serialization manager, passing it the wrapped
                    // paginator
                    serializationManager.SaveAsXaml(paginator);

                }
            }

            return 0;
        }



        #region -- Potential DocumentPaginatorWrapper --

        /// <summary>
        /// Decorates another paginator. Each page it returns is the inner page placed inside a
        /// margin of a larger outer page, and page count, validity and source are passed through
        /// unchanged.
        /// </summary>
        public class DocumentPaginatorWrapper : DocumentPaginator
        {

            private Size m_PageSize;
            private Size m_Margin;
            private DocumentPaginator m_Paginator;
            private Typeface m_Typeface;


            public DocumentPaginatorWrapper(DocumentPaginator paginator, Size pageSize, Size margin)
            {
                this.m_PageSize = pageSize;
                this.m_Margin = margin;
                this.m_Paginator = paginator;
                // Changes the wrapped paginator itself. For an 800 x 600 page with a 48 margin,
                // the inner page size becomes 704 x 504.
                this.m_Paginator.PageSize = new Size(m_PageSize.Width - (margin.Width * 2.0), m_PageSize.Height - (margin.Height * 2.0));
            }

            /// <summary>
            /// Offsets the given rect by the margin, used to convert rects from inner space to outer space.
            /// </summary>

            private Rect Move(Rect rect)
            {
                // Rect.Empty has infinite position and negative infinite size, and building a new
                // Rect from a negative width throws, so an empty box is returned unchanged.
                if (rect.IsEmpty)
                {
                    return rect;
                }
                return new Rect(rect.Left + this.m_Margin.Width, rect.Top + this.m_Margin.Height, rect.Width, rect.Height);
            }

            /// <summary>
            /// Gets the DocumentPage for the given page number.
            /// </summary>
            public override DocumentPage GetPage(int pageNumber)
            {
                // Builds the page in layers from bottom to top: a grey rectangle over the content
                // box, the inner page visual, and the page number text. The whole stack is then
                // shifted by the margin.
                DocumentPage page1 = this.m_Paginator.GetPage(pageNumber);
                ContainerVisual visual = new ContainerVisual();
                DrawingVisual visual2 = new DrawingVisual();
                using (DrawingContext context1 = visual2.RenderOpen())
                {
                    if (this.m_Typeface == null)
                    {
                        // Created on the first GetPage call and reused for every later page.
                        this.m_Typeface = new Typeface("Tahoma");
                    }
                    // pageNumber is zero-based, so the first page is labelled "Page 1".
                    FormattedText text1 = new FormattedText("Page " + (pageNumber + 1), System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, m_Typeface, 14, Brushes.Black);
                    // The text is drawn 24 units above the origin. After the margin shift it lands
                    // 24 units down inside a 48-unit top margin.
                    context1.DrawText(text1, new Point(0.0, -24.0));
                }
                DrawingVisual visual3 = new DrawingVisual();
                using (DrawingContext context2 = visual3.RenderOpen())
                {
                    context2.DrawRectangle(new SolidColorBrush(Color.FromRgb(0xcc, 0xcc, 0xcc)), null, page1.ContentBox);
                }
                visual.Children.Add(visual3);
                ContainerVisual child = new ContainerVisual();
                child.Children.Add(page1.Visual);
                // The content is scaled to 95% and shifted by 2.5% of the content box, which
                // centres it in the grey box. For a 704-wide box, the offset is 17.6 and the
                // scaled width is 668.8, leaving 17.6 on each side.
                child.Transform = new MatrixTransform(0.95, 0.0, 0.0, 0.95, 0.025 * page1.ContentBox.Width, 0.025 * page1.ContentBox.Height);
                visual.Children.Add(child);
                visual.Children.Add(visual2);
                visual.Transform = new TranslateTransform(this.m_Margin.Width, this.m_Margin.Height);
                // The page reports the full outer size, and its bleed and content boxes are moved
                // by the margin into outer coordinates.
                return new DocumentPage(visual, this.m_PageSize, this.Move(page1.BleedBox), this.Move(page1.ContentBox));
            }

            /// <summary>
            /// Specifies whether the IsPageCountValid value of the wrapped DocumentPaginator is valdi.
            /// </summary>
            public override bool IsPageCountValid
            {
                get
                {
                    return this.m_Paginator.IsPageCountValid;
                }
            }

            /// <summary>
            /// Specifies the page count on the wrapped DocumentPaginator.
            /// </summary>
            public override int PageCount
            {
                get
                {
                    return this.m_Paginator.PageCount;
                }
            }

            /// <summary>
            /// Gets or sets the page size.
            /// </summary>
            public override Size PageSize
            {
                get
                {
                    // Reports the inner paginator's size, which is the page less twice the margin,
                    // not m_PageSize. Setting it resizes the inner pages only.
                    return this.m_Paginator.PageSize;
                }
                set
                {
                    this.m_Paginator.PageSize = value;
                }
            }

            /// <summary>
            /// Gets the source IDocumentPaginatorSource of the wrapped DocumentPaginator.
            /// </summary>
            public override IDocumentPaginatorSource Source
            {
                get
                {
                    return this.m_Paginator.Source;
                }
            }

        }
        #endregion

        #region -- Events --

        private void VDTPage_Loaded_1(object sender, RoutedEventArgs e)
        {
            // Unlike VDTPage_Loaded, this also appends strDocumentTitle to the window title.
            objGlobalDPLink.WindowTitle = objAppInfo.ApplicationName + " - " + this.Title + " " + this.strDocumentTitle;
        }

        private void Image_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
        }

        private void NavigateHome_Click(object sender, RoutedEventArgs e)
        {
            objGlobalDPLink.NavigateHome();
        }
        #endregion -- Events --


    }
}
