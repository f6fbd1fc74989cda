// A plain stand-in for Silverlight's System.Windows: only what FileDragDrop calls or its XAML needs.
// No rendering and no layout; a size is what the host sets (see Plugin).
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using System.Windows.Threading;

namespace System.Windows
{
    public class Application
    {
        public Application()
        {
            Current = this;
        }

        public static Application Current { get; private set; }

        public FrameworkElement RootVisual { get; set; }

        public event EventHandler<StartupEventArgs> Startup;
        public event EventHandler Exit;
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        internal void RaiseStartup(IDictionary<string, string> initParams)
        {
            Startup?.Invoke(this, new StartupEventArgs { InitParams = initParams });
        }

        // Tells whether the application marked the exception handled.
        internal static bool RaiseUnhandled(Exception exception)
        {
            ApplicationUnhandledExceptionEventArgs args = new ApplicationUnhandledExceptionEventArgs { ExceptionObject = exception };
            Current?.UnhandledException?.Invoke(Current, args);
            return args.Handled;
        }

        // Reads the XAML that the component's assembly embeds as "Assembly.Path.xaml".
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            string[] parts = resourceLocator.OriginalString.TrimStart('/').Split(";component/");
            using (Stream stream = component.GetType().Assembly.GetManifestResourceStream(parts[0] + "." + parts[1].Replace('/', '.')))
            {
                Xaml.Fill(component, XElement.Load(stream), component, component as FrameworkElement);
            }
        }
    }

    public class StartupEventArgs : EventArgs
    {
        public IDictionary<string, string> InitParams { get; internal set; }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public Exception ExceptionObject { get; internal set; }
        public bool Handled { get; set; }
    }

    public class Deployment
    {
        public static Deployment Current { get; } = new Deployment();

        public Dispatcher Dispatcher { get; internal set; }
    }

    public class DependencyObject
    {
        /// <summary>
        /// Each object keeps the dispatcher that was current when it was made: one made before any
        /// Plugin.Start gets null, and one made before a later Start keeps the old thread. In
        /// Silverlight, every object gets the one UI thread's dispatcher.
        /// </summary>
        public Dispatcher Dispatcher { get; } = Deployment.Current.Dispatcher;
    }

    public enum Visibility
    {
        Visible,
        Collapsed
    }

    public struct Size
    {
        public double Width { get; set; }
    }

    public class FrameworkElement : DependencyObject
    {
        internal readonly Dictionary<string, object> names = new Dictionary<string, object>();
        private object dataContext;

        public event RoutedEventHandler Loaded;
        public event SizeChangedEventHandler SizeChanged;
        public event DragEventHandler Drop;

        public FrameworkElement Parent { get; internal set; }
        public ResourceDictionary Resources { get; } = new ResourceDictionary();
        public Visibility Visibility { get; set; }
        public Size RenderSize { get; internal set; }
        /// <summary>
        /// Starts at 0 here; in Silverlight, an unset Width is NaN.
        /// </summary>
        public double Width { get; set; }
        public bool AllowDrop { get; set; }

        // A row made from a DataTemplate passes its item on to the elements inside it.
        public object DataContext
        {
            get { return dataContext ?? Parent?.DataContext; }
            set { dataContext = value; }
        }

        /// <summary>
        /// Looks only at names the XAML registered on this element, which is the loaded root; on
        /// any other element it gives null, whereas Silverlight searches the namescope the element
        /// belongs to.
        /// </summary>
        public object FindName(string name)
        {
            return names.TryGetValue(name, out object found) ? found : null;
        }

        internal void RaiseLoaded()
        {
            Loaded?.Invoke(this, new RoutedEventArgs());
        }

        internal void RaiseSizeChanged()
        {
            SizeChanged?.Invoke(this, new SizeChangedEventArgs());
        }

        internal void RaiseDrop(IDataObject data)
        {
            Drop?.Invoke(this, new DragEventArgs { Data = data });
        }
    }

    public class ResourceDictionary : Dictionary<object, object>
    {
        public bool Contains(object key)
        {
            return ContainsKey(key);
        }
    }

    // Keeps its XAML and makes one row from it for each list item.
    public class DataTemplate : DependencyObject
    {
        internal XElement content;
        internal object component;

        internal FrameworkElement Create(object item)
        {
            FrameworkElement row = (FrameworkElement)Xaml.Create(content, component, null);
            row.DataContext = item;
            return row;
        }
    }

    public class RoutedEventArgs : EventArgs
    {
    }

    public class SizeChangedEventArgs : RoutedEventArgs
    {
    }

    public class DragEventArgs : RoutedEventArgs
    {
        public IDataObject Data { get; internal set; }
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public delegate void SizeChangedEventHandler(object sender, SizeChangedEventArgs e);

    public delegate void DragEventHandler(object sender, DragEventArgs e);

    public interface IDataObject
    {
        bool GetDataPresent(string format);
        object GetData(string format);
    }

    public static class DataFormats
    {
        public const string FileDrop = "FileDrop";
    }

    // Like every UI call of the plug-in, a message box is refused off the UI thread.
    public static class MessageBox
    {
        public static void Show(string messageText)
        {
            if (!Deployment.Current.Dispatcher.CheckAccess())
            {
                throw new UnauthorizedAccessException("MessageBox.Show off the UI thread");
            }
            Plugin.ShowMessage?.Invoke(messageText);
        }
    }
}
