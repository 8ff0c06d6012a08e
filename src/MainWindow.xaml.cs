using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Microsoft.Win32;
using UISketch.Changes.Interface;
using UISketch.ItemManipulation.Changes;
using UISketch.Items;
using UISketch.Model;
using UISketch.Model.Basic;
using UISketch.Model.Serializer;
using UISketch.Model.Templates;
using UISketch.Util;

namespace UISketch
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// The main window: holds the document and joins the page canvas to the palette, the page
    /// panels, the history and the commands.
    /// </summary>
    public partial class MainWindow : Window
    {
        public static readonly RoutedUICommand UndoInSelectionCommand = new RoutedUICommand(
            "Undo in _Selection", "UndoInSelection", typeof(MainWindow),
            new InputGestureCollection { new KeyGesture(Key.Z, ModifierKeys.Control | ModifierKeys.Shift) });

        public static readonly RoutedUICommand AddPageCommand = new RoutedUICommand(
            "_Add Page", "AddPage", typeof(MainWindow),
            new InputGestureCollection { new KeyGesture(Key.M, ModifierKeys.Control) });

        public static readonly RoutedUICommand GoToPageCommand = new RoutedUICommand(
            "_Go to Page...", "GoToPage", typeof(MainWindow),
            new InputGestureCollection { new KeyGesture(Key.G, ModifierKeys.Control) });

        /// <summary>
        /// The filter for the document file dialogs
        /// </summary>
        private const string c_FileFilter = "UISketch documents (*.uisketch)|*.uisketch";

        /// <summary>
        /// The document being edited
        /// </summary>
        private ISketchDocument m_Document;

        /// <summary>
        /// The file the document was opened from or last saved to; null for a new document
        /// </summary>
        private string m_FileName;

        public MainWindow()
        {
            InitializeComponent();

            foreach (string style in new StyleFactory().AvailableStyles)
            {
                MenuItem styleItem = new MenuItem { Header = style };
                styleItem.Click += (sender, e) => SetPageStyle((string)((MenuItem)sender).Header);
                m_StyleMenu.Items.Add(styleItem);
            }

            NewDocument(this, null);
        }

        #region Document

        /// <summary>
        /// Shows a document: its first page goes on the canvas, and the panels and the finder
        /// follow it
        /// </summary>
        private void ShowDocument(ISketchDocument document)
        {
            if (m_Document != null)
            {
                m_Document.PagesChanged -= DocumentPagesChanged;
            }
            m_Document = document;
            m_Document.PagesChanged += DocumentPagesChanged;

            // The document's own pages are templates too, after the built-in ones
            m_Canvas.ItemFinder.TemplateManager = new MultiTemplateManager(new ISketchTemplateManager[] {
                new DefaultTemplateManager(), new DocumentTemplateManager(m_Document) });
            m_PageOrganiser.Document = m_Document;

            m_Canvas.CurrentPage = m_Document.Pages.FirstOrDefault() ?? m_Document.AddPage();
            ShowPages();
        }

        /// <summary>
        /// Refreshes the page panels; a current page that has left the document is replaced by the
        /// first page
        /// </summary>
        private void ShowPages()
        {
            if (!m_Document.Pages.Contains(m_Canvas.CurrentPage))
            {
                m_Canvas.CurrentPage = m_Document.Pages.FirstOrDefault() ?? m_Document.AddPage();
            }

            m_PageTree.UpdateForPage(m_Canvas.CurrentPage);
            m_PageOrganiser.Update();
            m_PopupPages.Pages = new ObservableCollection<ISketchPage>(m_Document.Pages);
        }

        private void DocumentPagesChanged(object sender, EventArgs e)
        {
            // Pages are added before the page tree gives them a parent, so the panels are refreshed
            // once the current action is over
            Dispatcher.BeginInvoke(new Action(ShowPages));
        }

        private void CurrentPageChanged(object sender, EventArgs e)
        {
            m_PagePopup.IsOpen = false;
            ShowPages();
        }

        private void OpenPage(object sender, SelectPageEventArgs e)
        {
            m_Canvas.CurrentPage = e.SelectedPage;
        }

        private void NewDocument(object sender, ExecutedRoutedEventArgs e)
        {
            ISketchDocument document = new SketchDocument();
            document.AddPage();
            m_FileName = null;
            ShowDocument(document);
        }

        private void OpenDocument(object sender, ExecutedRoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog { Filter = c_FileFilter };
            if (dialog.ShowDialog(this) != true)
            {
                return;
            }

            try
            {
                using (Stream stream = File.OpenRead(dialog.FileName))
                {
                    ShowDocument(SerialFactory.DefaultSerializer.Read(stream));
                }
                m_FileName = dialog.FileName;
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "Could not open the document", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void SaveDocument(object sender, ExecutedRoutedEventArgs e)
        {
            if (m_FileName == null)
            {
                SaveDocumentAs(sender, e);
                return;
            }

            try
            {
                using (Stream stream = File.Create(m_FileName))
                {
                    SerialFactory.DefaultSerializer.Write(stream, m_Document);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "Could not save the document", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void SaveDocumentAs(object sender, ExecutedRoutedEventArgs e)
        {
            SaveFileDialog dialog = new SaveFileDialog { Filter = c_FileFilter, FileName = m_FileName };
            if (dialog.ShowDialog(this) != true)
            {
                return;
            }

            m_FileName = dialog.FileName;
            SaveDocument(sender, e);
        }

        #endregion
        #region Editing

        private void Undo(object sender, ExecutedRoutedEventArgs e)
        {
            m_Canvas.Undo();
        }

        private void Redo(object sender, ExecutedRoutedEventArgs e)
        {
            m_Canvas.Redo();
        }

        private void UndoInSelection(object sender, ExecutedRoutedEventArgs e)
        {
            m_Canvas.UndoInSelection();
        }

        private void Copy(object sender, ExecutedRoutedEventArgs e)
        {
            new ClipboardHelper().ClipItem(ContainerHelper.TopLevelItems(m_Canvas.SelectedItems), m_Canvas.Factory);
        }

        /// <summary>
        /// The clipboard's items belong to another document: they are copied into the current page
        /// as one change, then selected
        /// </summary>
        private void Paste(object sender, ExecutedRoutedEventArgs e)
        {
            IEnumerable<ISketchItem> items = new ClipboardHelper().ItemFromClipboard();
            if (items == null)
            {
                return;
            }

            ISketchPage page = m_Canvas.CurrentPage;
            List<ISketchItem> pasted = new List<ISketchItem>();

            m_Canvas.CommitSelectionChange();
            IChange pasteChange = page.BeginChange();
            try
            {
                foreach (ISketchItem item in items)
                {
                    ISketchItem copy = item.CopyToContainer(page);
                    copy.SetPosition(item.Position());
                    pasted.Add(copy);
                }
            }
            finally
            {
                page.EndChange(pasteChange);
                page.ChangeManager.AddChange(pasteChange, "Paste");
            }

            m_Canvas.UpdateToPage(page);
            m_Canvas.SelectedItems = pasted;
        }

        /// <summary>
        /// A letter typed while no text is being edited opens the finder on the page
        /// </summary>
        private void WindowKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key < Key.A || e.Key > Key.Z || (Keyboard.Modifiers & ~ModifierKeys.Shift) != ModifierKeys.None)
            {
                return;
            }
            if (Keyboard.FocusedElement is TextBoxBase)
            {
                return;
            }

            m_Canvas.ShowFinder(e);
            e.Handled = true;
        }

        /// <summary>
        /// A double-click on a change in the history undoes it alone while it is active, and redoes
        /// it while it is undone
        /// </summary>
        private void HistoryClick(object sender, ChangeClickEventArgs e)
        {
            if (e.ClickCount != 2)
            {
                return;
            }

            ISketchPage page = m_Canvas.CurrentPage;
            IChangeManager changes = page.ChangeManager;

            m_Canvas.SelectedItems = null;
            switch (changes.StatusForChange(e.ChangeGuid))
            {
                case ChangeStatus.Active:
                case ChangeStatus.MostRecent:
                    changes.UndoOnly(e.ChangeGuid, Guid.Empty, true);
                    break;

                case ChangeStatus.Undone:
                    changes.RedoOnly(e.ChangeGuid, Guid.Empty);
                    break;
            }
            m_Canvas.UpdateToPage(page);
        }

        #endregion
        #region Pages

        private void AddNewPage(object sender, ExecutedRoutedEventArgs e)
        {
            m_Canvas.CurrentPage = m_Document.AddPage();
        }

        private void GoToPage(object sender, ExecutedRoutedEventArgs e)
        {
            m_PagePopup.IsOpen = true;
        }

        /// <summary>
        /// Sets the style of the current page; the canvas redraws it in that style
        /// </summary>
        private void SetPageStyle(string style)
        {
            ISketchPage page = m_Canvas.CurrentPage;
            page.Style = style;
            m_Canvas.UpdateToPage(page);
        }

        #endregion
    }
}
