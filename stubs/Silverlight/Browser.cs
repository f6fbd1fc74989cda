// A plain stand-in for Silverlight's page bridge and UI thread: the page's functions are the host's
// (Plugin.Page), and each application runs its handlers on one thread of its own.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Threading;

namespace System.Windows.Browser
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ScriptableMemberAttribute : Attribute
    {
    }

    public static class HtmlPage
    {
        internal static readonly Dictionary<string, object> scriptable = new Dictionary<string, object>();

        public static HtmlWindow Window { get; } = new HtmlWindow();

        public static void RegisterScriptableObject(string scriptKey, object instance)
        {
            scriptable[scriptKey] = instance;
        }
    }

    public class HtmlWindow
    {
        public object Invoke(string name, params object[] args)
        {
            return Plugin.Page(name, args);
        }

        public object Eval(string code)
        {
            return Plugin.Page("Eval", new object[] { code });
        }
    }

    public static class HttpUtility
    {
        public static string UrlEncode(string url)
        {
            return WebUtility.UrlEncode(url);
        }
    }
}

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private readonly Thread thread;

        // An exception out of an action goes to Application.UnhandledException; unhandled, it ends
        // the run.
        internal Dispatcher()
        {
            thread = new Thread(() =>
            {
                foreach (Action action in queue.GetConsumingEnumerable())
                {
                    try
                    {
                        action();
                    }
                    catch (Exception exception) when (Application.RaiseUnhandled(exception))
                    {
                    }
                }
            }) { IsBackground = true };
            thread.Start();
        }

        internal bool CheckAccess()
        {
            return Thread.CurrentThread == thread;
        }

        public void BeginInvoke(Action a)
        {
            queue.Add(a);
        }

        // The host's input: runs on the UI thread, and returns when it and what it dispatched have run.
        internal void Invoke(Action a)
        {
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                BeginInvoke(() =>
                {
                    try
                    {
                        a();
                    }
                    finally
                    {
                        BeginInvoke(done.Set);
                    }
                });
                done.Wait();
            }
        }
    }
}
