// A plain stand-in for what the Silverlight plug-in does for the page that embeds a control: start
// it, deliver the user's input, pass calls between the page's script and the control, and read XAML.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Xml.Linq;

namespace System.Windows
{
    public static class Plugin
    {
        internal static FileInfo[] picked;

        // The page's script functions, by name with their arguments ("Eval" for HtmlWindow.Eval).
        public static Func<string, object[], object> Page { get; set; }

        public static Action<string> ShowMessage { get; set; }

        // Creates the application on a UI thread of its own, raises Startup, then RootVisual's Loaded.
        public static Application Start<TApplication>(IDictionary<string, string> initParams) where TApplication : Application, new()
        {
            Application application = null;
            Deployment.Current.Dispatcher = new Threading.Dispatcher();
            Deployment.Current.Dispatcher.Invoke(() =>
            {
                application = new TApplication();
                application.RaiseStartup(initParams);
                application.RootVisual.RaiseLoaded();
            });
            return application;
        }

        // The page calls a [ScriptableMember] of a registered object; its error comes back to the page.
        public static object Call(string scriptKey, string member)
        {
            object scriptable = HtmlPage.scriptable[scriptKey];
            MethodInfo method = scriptable.GetType().GetMethod(member);
            if (method?.GetCustomAttribute<ScriptableMemberAttribute>() == null)
            {
                throw new MissingMethodException(scriptKey, member);
            }
            object result = null;
            Exception error = null;
            Deployment.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    result = method.Invoke(scriptable, null);
                }
                catch (TargetInvocationException exception)
                {
                    error = exception.InnerException;
                }
            });
            return error == null ? result : throw error;
        }

        public static void Click(ButtonBase button)
        {
            Refuse(!button.IsEnabled, "a disabled button");
            // A disabled control makes this throw; in Silverlight, such input simply does not
            // reach the control.
            Deployment.Current.Dispatcher.Invoke(button.RaiseClick);
        }

        // Ticks or unticks the check box of a list's row.
        public static void Check(ListBox list, int row)
        {
            Refuse(!list.IsEnabled, "a row of a disabled list");
            CheckBox box = RowCheckBox(list, row);
            Deployment.Current.Dispatcher.Invoke(() =>
            {
                box.IsChecked = box.IsChecked != true;
                box.RaiseClick();
            });
        }

        public static CheckBox RowCheckBox(ListBox list, int row)
        {
            return ((Panel)list.rows[row]).Children.OfType<CheckBox>().First();
        }

        public static void Drop(FrameworkElement target, params FileInfo[] files)
        {
            Refuse(!target.AllowDrop, "a drop where dropping is not allowed");
            Deployment.Current.Dispatcher.Invoke(() => target.RaiseDrop(new FileDrop { files = files }));
        }

        // What the user picks in the next OpenFileDialog; null cancels it.
        public static void Pick(params FileInfo[] files)
        {
            picked = files;
        }

        public static void Resize(FrameworkElement element, double width)
        {
            Deployment.Current.Dispatcher.Invoke(() =>
            {
                element.RenderSize = new Size { Width = width };
                element.RaiseSizeChanged();
            });
        }

        private static void Refuse(bool refused, string what)
        {
            if (refused)
            {
                throw new InvalidOperationException("refused: input to " + what);
            }
        }

        private class FileDrop : IDataObject
        {
            internal FileInfo[] files;

            public bool GetDataPresent(string format)
            {
                return format == DataFormats.FileDrop;
            }

            public object GetData(string format)
            {
                return GetDataPresent(format) ? files : null;
            }
        }
    }

    // Reads the two XAML files: elements, x:Name, keyed resources, event and text attributes, and
    // DataTemplates kept for ListBox rows. Bindings, layout and styling are left out.
    internal static class Xaml
    {
        private static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";

        internal static object Create(XElement element, object component, FrameworkElement scope)
        {
            string clr = element.Name.NamespaceName.StartsWith("clr-namespace:") ? element.Name.NamespaceName.Substring(14) : null;
            Type type = clr != null ? component.GetType().Assembly.GetType(clr + "." + element.Name.LocalName)
                : typeof(Xaml).Assembly.GetTypes().First(t => t.Name == element.Name.LocalName && t.IsPublic);
            object target = Activator.CreateInstance(type);
            if (target is DataTemplate template)
            {
                template.content = element.Elements().Single();
                template.component = component;
                return template;
            }
            Fill(target, element, component, scope);
            return target;
        }

        internal static void Fill(object target, XElement element, object component, FrameworkElement scope)
        {
            foreach (XAttribute attribute in element.Attributes())
            {
                string name = attribute.Name.LocalName;
                if (attribute.Name == X + "Name" && scope != null)
                {
                    scope.names[attribute.Value] = target;
                }
                // Attributes starting with "{" are markup extensions, and only properties that
                // take a string are set. Silverlight applies extensions and converts text such as
                // Width="100" or IsEnabled="False" to the property's type, so those attributes
                // have no effect here.
                if (attribute.IsNamespaceDeclaration || attribute.Name.Namespace != XNamespace.None || attribute.Value.StartsWith("{"))
                {
                    continue;
                }
                EventInfo handler = target.GetType().GetEvent(name);
                PropertyInfo property = target.GetType().GetProperty(name);
                if (handler != null)
                {
                    handler.AddEventHandler(target, Delegate.CreateDelegate(handler.EventHandlerType, component, attribute.Value));
                }
                else if (property != null && property.CanWrite && property.PropertyType.IsAssignableFrom(typeof(string)))
                {
                    property.SetValue(target, attribute.Value);
                }
            }
            foreach (XElement child in element.Elements())
            {
                string[] propertyName = child.Name.LocalName.Split('.');
                PropertyInfo property = target.GetType().GetProperty(propertyName.Last());
                if (propertyName.Length == 2 && property?.GetValue(target) is ResourceDictionary resources)
                {
                    foreach (XElement resource in child.Elements())
                    {
                        resources.Add(resource.Attribute(X + "Key").Value, Create(resource, component, scope));
                    }
                }
                else if (propertyName.Length == 2 && property != null)
                {
                    property.SetValue(target, Create(child.Elements().Single(), component, scope));
                }
                else if (propertyName.Length == 1)
                {
                    FrameworkElement content = (FrameworkElement)Create(child, component, scope);
                    content.Parent = (FrameworkElement)target;
                    if (target is Panel panel)
                    {
                        panel.Children.Add(content);
                    }
                    else
                    {
                        target.GetType().GetProperty("Content").SetValue(target, content);
                    }
                }
            }
        }
    }
}
