// The host page: plays the web page that embeds FileDragDrop. Its arguments are the initParams as
// NAME=VALUE; then it reads the commands that README.md lists, one a line.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using FileDragDrop;

/// <summary>
/// Each Plugin input call runs on the application's UI thread and returns only after it, and what
/// it queued there, have run, so a command's direct effects show before the next line is read;
/// uploads go on afterwards, which is what wait is for.
/// </summary>
public static class Program
{
    /// <summary>
    /// Set by NotifyUploadComplete or by any message box. wait resets it, so each wait needs a
    /// signal of its own, though a signal that came before the wait still counts.
    /// </summary>
    private static readonly ManualResetEventSlim finished = new ManualResetEventSlim();

    public static void Main(string[] args)
    {
        // Every page function, including Eval for an unhandled error, is echoed and answered with
        // null.
        Plugin.Page = (name, values) =>
        {
            Console.WriteLine("page: {0}({1})", name, string.Join(", ", values));
            if (name == "NotifyUploadComplete")
            {
                finished.Set();
            }
            return null;
        };
        Plugin.ShowMessage = text =>
        {
            Console.WriteLine("message box: " + text);
            finished.Set();
        };
        // Each argument is split at its first '=': a=b=c gives the name a with the value b=c, and
        // an argument with no '=' gets an empty value. A name given twice makes ToDictionary throw
        // before the page starts. FindName works here because the XAML's names are registered on
        // the root page.
        FrameworkElement page = Plugin.Start<App>(args.Select(arg => arg.Split('=', 2)).ToDictionary(pair => pair[0], pair => pair.Length > 1 ? pair[1] : "")).RootVisual;
        ListBox list = (ListBox)page.FindName("listUploadFile");
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // Runs of spaces count as one. A blank line has no words, so FirstOrDefault gives null
            // and the help text is printed.
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            FileInfo[] files = words.Skip(1).Select(file => new FileInfo(file)).ToArray();
            try
            {
                switch (words.FirstOrDefault())
                {
                    case "drop":
                        Plugin.Drop(list, files);
                        break;
                    case "open":
                        // With no files, Pick(null) makes the dialog report a cancel.
                        Plugin.Pick(files.Length > 0 ? files : null);
                        Plugin.Click((Button)page.FindName("btnFileOpen"));
                        break;
                    case "check":
                        // Toggles the tick of row N, counting from 0; a missing or bad N fails in
                        // the parse or the index and is printed as an error.
                        Plugin.Check(list, int.Parse(words[1]));
                        break;
                    case "click":
                        Plugin.Click((Button)page.FindName(words[1]));
                        break;
                    case "resize":
                        // Takes four numbers: the width for list and page, then the name, size and
                        // state header cells, e.g. resize 500 150 200 80. With fewer numbers, the
                        // resizes before the missing one are already done when the index error is
                        // printed.
                        double[] widths = words.Skip(1).Select(double.Parse).ToArray();
                        Plugin.Resize(list, widths[0]);
                        Plugin.Resize(page, widths[0]);
                        Plugin.Resize((FrameworkElement)page.FindName("txtTitleName"), widths[1]);
                        Plugin.Resize((FrameworkElement)page.FindName("txtTitleSize"), widths[2]);
                        Plugin.Resize((FrameworkElement)page.FindName("txtTitleState"), widths[3]);
                        break;
                    case "call":
                        object result = Plugin.Call("UploadFile", words[1]);
                        // String arrays, such as UploadedFileName's result, are printed bracketed;
                        // a void member gives null, printed as nothing after the colon.
                        Console.WriteLine("{0}: {1}", words[1], result is string[] names ? "[" + string.Join(", ", names) + "]" : result);
                        break;
                    case "wait":
                        Console.WriteLine(finished.Wait(60000) ? "done" : "nothing came in a minute");
                        finished.Reset();
                        break;
                    case "show":
                        Show(page, list);
                        break;
                    default:
                        Console.WriteLine("commands: drop FILE..., open [FILE...], check N, click NAME, resize LIST NAME SIZE STATE, call MEMBER, wait, show");
                        break;
                }
            }
            catch (Exception exception)
            {
                // Refused input, parse errors and errors thrown by a scriptable member all end
                // here; only the message is printed, and the next line is read.
                Console.WriteLine("error: " + exception.Message);
            }
        }
    }

    private static void Show(FrameworkElement page, ListBox list)
    {
        // TextBlock for the counter labels, TextBox for the header cells; a name of another type
        // fails the cast.
        string Text(string name) => ((TextBlock)page.FindName(name)).Text;
        string Title(string name) => ((TextBox)page.FindName(name)).Text;
        Console.WriteLine("파일 개수 : {0}  최대 용량 : {1}  [{2} | {3} | {4}]", Text("txtFileNumber"), Text("txtFileSize"), Title("txtTitleName"), Title("txtTitleSize"), Title("txtTitleState"));
        // Row check boxes are looked up by index, which works because the list's rows are kept in
        // the order of its items.
        foreach (var row in list.Items.Cast<UploadFile>().Select((file, index) => (file, index)))
        {
            // An unset tick (null) counts as not ticked.
            Console.WriteLine("{0}: [{1}] {2}  {3} %  {4}  {5}", row.index, Plugin.RowCheckBox(list, row.index).IsChecked == true ? "x" : " ",
                row.file.FileName, row.file.UploadPercent, row.file.UploadingState, row.file.UploadedState);
        }
        foreach (string name in new[] { "btnFileOpen", "btnSelectDelete", "btnAllDelete" })
        {
            Console.Write("{0} {1}  ", name, ((Control)page.FindName(name)).IsEnabled ? "enabled" : "disabled");
        }
        // These are the same flags Plugin checks before it lets a drop or a row tick through.
        Console.WriteLine("list {0}, drop {1}, empty-list image {2}", list.IsEnabled ? "enabled" : "disabled", list.AllowDrop ? "allowed" : "refused",
            ((FrameworkElement)page.FindName("txtInfo")).Visibility);
    }
}
