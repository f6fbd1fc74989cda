// A plain stand-in for Silverlight's controls, fonts and file dialog: only what FileDragDrop calls
// or its XAML needs.
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows.Documents;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public class Control : FrameworkElement
    {
        public bool IsEnabled { get; set; } = true;
        public FontFamily FontFamily { get; set; }
        public double FontSize { get; set; }
    }

    public class UserControl : Control
    {
        public object Content { get; set; }
    }

    public class Panel : FrameworkElement
    {
        public List<FrameworkElement> Children { get; } = new List<FrameworkElement>();
    }

    public class Grid : Panel
    {
    }

    public class StackPanel : Panel
    {
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
        public FontSource FontSource { get; set; }
        public FontFamily FontFamily { get; set; }
    }

    public class TextBox : Control
    {
        public string Text { get; set; }
        public FontSource FontSource { get; set; }
    }

    public class ButtonBase : Control
    {
        public object Content { get; set; }

        public event RoutedEventHandler Click;

        internal void RaiseClick()
        {
            Click?.Invoke(this, new RoutedEventArgs());
        }
    }

    public class Button : ButtonBase
    {
    }

    public class CheckBox : ButtonBase
    {
        public bool? IsChecked { get; set; }
    }

    public class ProgressBar : Control
    {
    }

    public class GridSplitter : Control
    {
    }

    public class Image : FrameworkElement
    {
    }

    // Makes a row from ItemTemplate for each item of ItemsSource, and keeps it while the item stays.
    public class ListBox : Control
    {
        private IEnumerable itemsSource;
        internal List<FrameworkElement> rows = new List<FrameworkElement>();

        public DataTemplate ItemTemplate { get; set; }

        public List<object> Items
        {
            // A new list is made on each get, so changes made to it are lost; in Silverlight,
            // Items is the control's own ItemCollection.
            get { return itemsSource == null ? new List<object>() : itemsSource.Cast<object>().ToList(); }
        }

        public IEnumerable ItemsSource
        {
            get { return itemsSource; }
            set
            {
                if (itemsSource is INotifyCollectionChanged old)
                {
                    old.CollectionChanged -= MakeRows;
                }
                itemsSource = value;
                if (itemsSource is INotifyCollectionChanged changing)
                {
                    changing.CollectionChanged += MakeRows;
                }
                MakeRows(null, null);
            }
        }

        private void MakeRows(object sender, NotifyCollectionChangedEventArgs e)
        {
            rows = Items.Select(item => rows.FirstOrDefault(row => row.DataContext == item) ?? ItemTemplate.Create(item)).ToList();
        }
    }

    public class OpenFileDialog
    {
        public bool Multiselect { get; set; }
        public IEnumerable<FileInfo> Files { get; private set; }

        // The user picks what the host has given Plugin.Pick; nothing picked is a cancel.
        public bool? ShowDialog()
        {
            Files = Plugin.picked;
            Plugin.picked = null;
            return Files != null;
        }
    }
}

namespace System.Windows.Media
{
    public class FontFamily
    {
        /// <summary>
        /// The family name is dropped here; Silverlight keeps it as Source.
        /// </summary>
        public FontFamily(string familyName)
        {
        }
    }
}

namespace System.Windows.Documents
{
    public class FontSource
    {
        /// <summary>
        /// The stream is not read here; Silverlight loads the font from it.
        /// </summary>
        public FontSource(Stream stream)
        {
        }
    }
}
