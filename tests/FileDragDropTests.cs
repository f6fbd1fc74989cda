/*
 * Drives MainPage through the Silverlight stubs the way a hosting page and its user would. Start
 * gives App its initParams and keeps the root page, and Enable opens the controls that the missing
 * licence keeps shut. Plugin's Drop, Pick, Click, Check and Resize deliver input on the
 * application's UI thread, while Plugin.Call plays the page's script calling UploadFile members.
 * Every script function the application calls, and every message box it shows, lands in one shared
 * list, so most assertions compare that list, in order, with what the page should have heard.
 * Upload tests start the stub upload handler on a free loopback port and poll the list until
 * NotifyUploadComplete arrives.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using FileDragDrop;
using Xunit;

// App's parameters and the page bridge are static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class FileDragDropTests
{
    /// <summary>
    /// MainPage's private upload counter, read and set by reflection; the tests expect it back at 0
    /// once an upload run ends or Initialize is called.
    /// </summary>
    private static readonly FieldInfo UploadCount = typeof(MainPage).GetField("uploadCount", BindingFlags.NonPublic | BindingFlags.Instance);
    /// <summary>
    /// Script calls are kept as "Name(arg, ...)". The list may be written from another thread while
    /// the test thread reads it, hence the lock in both places.
    /// </summary>
    private readonly List<string> calls = new List<string>();
    /// <summary>
    /// A new temporary folder for each test instance (xUnit makes one per test), so inputs and
    /// uploaded files of different tests never share paths.
    /// </summary>
    private readonly string folder = Directory.CreateTempSubdirectory().FullName;
    private MainPage page;

    public FileDragDropTests()
    {
        // Replaced for every test because Plugin.Page is static; each call is answered with null.
        Plugin.Page = (name, args) =>
        {
            lock (calls)
            {
                calls.Add(name + "(" + string.Join(", ", args) + ")");
            }
            return null;
        };
        // Message boxes go into the same list as "MessageBox(text)", keeping their order among the
        // page calls.
        Plugin.ShowMessage = text => Plugin.Page("MessageBox", new object[] { text });
    }

    private T Find<T>(string name)
    {
        return (T)page.FindName(name);
    }

    private ListBox List => Find<ListBox>("listUploadFile");

    private UploadFile[] Rows => List.Items.Cast<UploadFile>().ToArray();

    private string[] Calls()
    {
        lock (calls)
        {
            return calls.ToArray();
        }
    }

    /// <summary>
    /// Defaults are an upload URL on port 1, a .txt filter, 100 bytes per file and 3 files. A null
    /// filter leaves paramFilter out of initParams altogether rather than sending it empty.
    /// </summary>
    private void Start(string url = "http://127.0.0.1:1/upload", string filter = ".txt", string size = "100", string number = "3")
    {
        var initParams = new Dictionary<string, string> { ["paramUrl"] = url, ["paramFolder"] = "docs", ["paramMaxFileSize"] = size, ["paramMaxFileNumber"] = number };
        if (filter != null)
        {
            initParams["paramFilter"] = filter;
        }
        // Each call builds a new App and page on a fresh UI thread. App's parameters are static,
        // so values from an earlier Start in the same test can remain.
        page = (MainPage)Plugin.Start<App>(initParams).RootVisual;
    }

    // The test's own call behind the licence check, or what StartUpload does after it.
    private void Enable(bool enabled)
    {
        // Opens the three buttons and the list and allows drops; these are exactly the flags
        // Plugin's refusals check before any input gets through.
        foreach (string name in new[] { "btnFileOpen", "btnSelectDelete", "btnAllDelete", "listUploadFile" })
        {
            Find<Control>(name).IsEnabled = enabled;
        }
        List.AllowDrop = enabled;
    }

    private FileInfo NewFile(string name, int size, string subfolder = "")
    {
        string path = Path.Combine(folder, "in", subfolder, name);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        // Bytes i*7 wrap at 256, so the content is not uniform, and a shifted or damaged upload
        // shows up in the byte comparison.
        File.WriteAllBytes(path, Enumerable.Range(0, size).Select(i => (byte)(i * 7)).ToArray());
        return new FileInfo(path);
    }

    private void Drop(params FileInfo[] files)
    {
        Plugin.Drop(List, files);
    }

    private void StartUploadBehindTheCheck()
    {
        // Row 0 starts uploading directly, skipping the serial check inside StartUpload. The
        // counter is then set to 1 with the first row already started, and the controls are shut
        // as during an upload; the upload tests expect the run's end to open them again.
        Rows[0].StartFileUpload(page.Dispatcher, App.paramUrl);
        UploadCount.SetValue(page, 1);
        Enable(false);
    }

    private void WaitFor(string call)
    {
        // Polls the recorded calls for up to 20 seconds for one starting with the given name.
        Assert.True(SpinWait.SpinUntil(() => Calls().Any(c => c.StartsWith(call)), 20000), call + " never came");
    }

    private static int FreePort()
    {
        // Port 0 lets the system choose a free loopback port. The listener is stopped before
        // returning, so the port is only known to have been free at that moment.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// 2048 bytes shows as 2.0 Kb, and the count starts at 0 of the limit of 2. Before any file,
    /// UploadedFileName gives an empty array, not null.
    /// </summary>
    [Fact]
    public void Start_ShowsTheLabelsAndHeadersAndRegistersWithThePage()
    {
        Start(size: "2048", number: "2");

        Assert.Equal("0 / 2", Find<TextBlock>("txtFileNumber").Text);
        Assert.Equal("2.0 Kb", Find<TextBlock>("txtFileSize").Text);
        Assert.Equal(new[] { "파일명", "용량", "상태" }, new[] { "txtTitleName", "txtTitleSize", "txtTitleState" }.Select(n => Find<TextBox>(n).Text));
        Assert.Empty((string[])Plugin.Call("UploadFile", "UploadedFileName"));
    }

    [Fact]
    public void Start_MissingEmptyBadOrNonPositiveParametersKeepTheEarlierValue()
    {
        Start(size: "2048", number: "2");
        // An empty url, a missing filter, a non-numeric size and a zero count each leave the
        // values from the first Start. A negative size in the third Start is ignored too.
        Start(url: "", filter: null, size: "abc", number: "0");

        Assert.Equal("0 / 2", Find<TextBlock>("txtFileNumber").Text);
        Assert.Equal("2.0 Kb", Find<TextBlock>("txtFileSize").Text);
        Assert.Equal(".txt", App.paramFilter);
        Assert.Equal("http://127.0.0.1:1/upload", App.paramUrl);
        Start(size: "-5");
        Assert.Equal(2048, App.paramMaxFileSize);
    }

    [Fact]
    public void Licence_WithoutASerialDisablesEveryControlAndRefusesInput()
    {
        // Start alone leaves the licence unchecked. Each refusal is thrown by Plugin before the UI
        // thread sees the input, so the page hears nothing and no row appears; Check fails on the
        // disabled list before row 0 is looked up.
        Start();

        Assert.All(new[] { "btnFileOpen", "btnSelectDelete", "btnAllDelete", "listUploadFile" }, n => Assert.False(Find<Control>(n).IsEnabled));
        Assert.False(List.AllowDrop);
        Assert.Throws<InvalidOperationException>(() => Plugin.Click(Find<Button>("btnAllDelete")));
        Assert.Throws<InvalidOperationException>(() => Drop(NewFile("a.txt", 1)));
        Assert.Throws<InvalidOperationException>(() => Plugin.Check(List, 0));
        Assert.Empty(Calls());
        Assert.Empty(Rows);
    }

    [Fact]
    public void Drop_KeepsTheFilesThatPassAndTellsThePageOfTheOthers()
    {
        Start();
        Enable(true);

        // With 100 bytes and 3 files allowed: b.png fails the filter, c.txt (200 bytes) fails the
        // size, and the second a.txt only repeats a listed name. d.txt and e.txt fill the list to
        // 3, and f.txt is one too many. Each refused file gives one page call, in drop order.
        Drop(NewFile("a.txt", 10), NewFile("b.png", 10), NewFile("c.txt", 200), NewFile("a.txt", 20, "other"),
            NewFile("d.txt", 30), NewFile("e.txt", 40), NewFile("f.txt", 50));

        Assert.Equal(new[] { "AbortExtensionNot()", "AbortSizeOver()", "AbortDuplication()", "AbortItemOver()" }, Calls());
        Assert.Equal(new[] { "a.txt", "d.txt", "e.txt" }, Rows.Select(r => r.FileName));
        // A waiting row shows sent and total, here 0.0 bytes / 10.0 bytes.
        Assert.Equal("0.0 bytes / 10.0 bytes", Rows[0].UploadingState);
        Assert.All(Rows, r => Assert.Equal("대기중", r.UploadedState));
        Assert.Equal("3 / 3", Find<TextBlock>("txtFileNumber").Text);
        // The empty-list image is hidden once the list has rows.
        Assert.Equal(Visibility.Collapsed, Find<Image>("txtInfo").Visibility);
    }

    [Fact]
    public void Drop_FilterMatchesAllLowerOrAllUpperCaseAndTheSizeLimitIsInclusive()
    {
        Start(filter: ".txt|.Jpg", number: "10");
        Enable(true);

        // x.TXT is kept at exactly the 100-byte limit, while v.txt at 101 bytes is refused for its
        // size.
        Drop(NewFile("x.TXT", 100), NewFile("y.txt", 1), NewFile("z.jpg", 1), NewFile("w.JPG", 1), NewFile("v.txt", 101));

        Assert.Equal(new[] { "x.TXT", "y.txt" }, Rows.Select(r => r.FileName));
        Assert.Equal(new[] { "AbortExtensionNot()", "AbortExtensionNot()", "AbortSizeOver()" }, Calls());
    }

    [Fact]
    public void Open_AddsThePickedFilesByTheSameRulesAndACancelAddsNothing()
    {
        Start(number: "1");
        Enable(true);
        Button open = Find<Button>("btnFileOpen");

        // With one file allowed, a.txt fills the list, b.png is refused for its extension and
        // c.txt for the count. Pick(null) makes the dialog cancel, which adds nothing and tells
        // the page nothing. The last pick is refused as a duplicate although the list is also
        // full, so the name check shows before the count check here.
        Plugin.Pick(NewFile("a.txt", 5), NewFile("b.png", 5), NewFile("c.txt", 5));
        Plugin.Click(open);
        Plugin.Pick(null);
        Plugin.Click(open);
        Plugin.Pick(NewFile("a.txt", 5, "other"));
        Plugin.Click(open);

        Assert.Equal(new[] { "a.txt" }, Rows.Select(r => r.FileName));
        Assert.Equal(new[] { "AbortExtensionNot()", "AbortItemOver()", "AbortDuplication()" }, Calls());
        Assert.Equal("1 / 1", Find<TextBlock>("txtFileNumber").Text);
    }

    [Fact]
    public void SelectDelete_RemovesTheTickedRowsAndNothingTickedIsReported()
    {
        Start();
        Enable(true);
        Drop(NewFile("a.txt", 1), NewFile("b.txt", 1), NewFile("c.txt", 1));
        Button selectDelete = Find<Button>("btnSelectDelete");

        // The first click has nothing ticked. Row 1 is ticked and then unticked, so rows 0 and 2
        // go and b.txt stays, and the count shows 1 of 3.
        Plugin.Click(selectDelete);
        Plugin.Check(List, 0);
        Plugin.Check(List, 1);
        Plugin.Check(List, 1);
        Plugin.Check(List, 2);
        Plugin.Click(selectDelete);

        Assert.Equal(new[] { "AbortDeleteFile()" }, Calls());
        Assert.Equal(new[] { "b.txt" }, Rows.Select(r => r.FileName));
        Assert.Equal("1 / 3", Find<TextBlock>("txtFileNumber").Text);
    }

    [Fact]
    public void AllDelete_EmptiesTheListAndAnEmptyListIsReported()
    {
        Start();
        Enable(true);
        Drop(NewFile("a.txt", 1), NewFile("b.txt", 1));
        Button allDelete = Find<Button>("btnAllDelete");

        // A list with rows is emptied without a page call; only a click on the already empty list
        // is reported.
        Plugin.Click(allDelete);
        Assert.Empty(Rows);
        Assert.Equal("0 / 3", Find<TextBlock>("txtFileNumber").Text);
        Assert.Empty(Calls());
        Plugin.Click(allDelete);
        Assert.Equal(new[] { "AbortDeleteFile()" }, Calls());
    }

    [Fact]
    public void Resize_RowWidthsFollowTheHeaderCells()
    {
        Start();
        Enable(true);
        Drop(NewFile("a.txt", 1));

        // The resizes follow the example host's order: list and page first, then the three header
        // cells. grid0 follows the 500 width. The row dropped before the resizes and the one
        // dropped after take the same widths, and the header widths 150 and 80 carry over
        // unchanged to name and state.
        Plugin.Resize(List, 500);
        Plugin.Resize(page, 500);
        Plugin.Resize(Find<TextBox>("txtTitleName"), 150);
        Plugin.Resize(Find<TextBox>("txtTitleSize"), 200);
        Plugin.Resize(Find<TextBox>("txtTitleState"), 80);
        Drop(NewFile("b.txt", 1));

        Assert.Equal(500, Find<Grid>("grid0").Width);
        Assert.All(Rows, r => Assert.Equal(new[] { 150.0, 90, 100, 80 }, new[] { r.NameWidth, r.ProgressWidth, r.UploadingWidth, r.StateWidth }));
    }

    [Fact]
    public void StartUpload_WithNoFilesTellsThePageAndWithoutASerialSendsNothing()
    {
        Start();
        // With no files, the page is told even though the controls are still disabled. With a file
        // but no serial, Plugin.Call rethrows the member's error, the row stays waiting, and the
        // counter stays at 0.
        Plugin.Call("UploadFile", "StartUpload");
        Assert.Equal(new[] { "AbortUploadNotFile()" }, Calls());

        Enable(true);
        Drop(NewFile("a.txt", 1));
        Assert.ThrowsAny<Exception>(() => Plugin.Call("UploadFile", "StartUpload"));
        Assert.Equal("대기중", Rows[0].UploadedState);
        Assert.Equal(0, UploadCount.GetValue(page));
    }

    [Fact]
    public void Upload_SendsEachFileInTurnAndTellsThePage()
    {
        // Files of 10, 9000 and 30000 bytes all fit under the 100000-byte limit. The handler
        // answers the stored path docs/NAME, which the page is told for each file in list order
        // before NotifyUploadComplete.
        int port = FreePort();
        UploadHandler.Start(port, Path.Combine(folder, "out"));
        Start(url: "http://127.0.0.1:" + port + "/upload", size: "100000");
        Enable(true);
        FileInfo[] files = { NewFile("a.txt", 10), NewFile("b.txt", 9000), NewFile("c.txt", 30000) };
        Drop(files);
        UploadFile second = Rows[1];
        List<string> states = new List<string>();
        // Records the second row's UploadedState at each change; changes to other properties add
        // null, which is filtered out below.
        second.PropertyChanged += (sender, e) => states.Add(e.PropertyName == "UploadedState" ? second.UploadedState : null);

        StartUploadBehindTheCheck();
        WaitFor("NotifyUploadComplete");

        Assert.Equal(new[] { "UploadFinishFileName(docs/a.txt)", "UploadFinishFileName(docs/b.txt)", "UploadFinishFileName(docs/c.txt)", "NotifyUploadComplete()" }, Calls());
        // Each uploaded file must match its source byte for byte under out/docs.
        Assert.All(files, f => Assert.Equal(File.ReadAllBytes(f.FullName), File.ReadAllBytes(Path.Combine(folder, "out", "docs", f.Name))));
        Assert.All(Rows, r => Assert.Equal((100, "완료"), (r.UploadPercent, r.UploadedState)));
        Assert.Equal(new[] { "업로드 중", "완료" }, states.Where(s => s != null).Distinct());
        // 30000 / 1024 = 29.296875, shown as 29.3 Kb for both sent and total.
        Assert.Equal("29.3 Kb / 29.3 Kb", Rows[2].UploadingState);
        Assert.True(Find<Button>("btnFileOpen").IsEnabled && List.IsEnabled && List.AllowDrop);
        Assert.Equal(0, UploadCount.GetValue(page));
    }

    [Fact]
    public void Upload_ToAHandlerThatIsNotThereShowsEachErrorAndGoesOnToTheEnd()
    {
        // The port was free when picked, so no handler answers. Each of the two files shows a
        // message box, and the run still ends with NotifyUploadComplete and the controls open
        // again.
        Start(url: "http://127.0.0.1:" + FreePort() + "/upload");
        Enable(true);
        Drop(NewFile("a.txt", 10), NewFile("b.txt", 10));

        StartUploadBehindTheCheck();
        WaitFor("NotifyUploadComplete");

        // Message texts vary, so for message boxes only the name before "(" is compared.
        Assert.Equal(new[] { "MessageBox", "MessageBox", "NotifyUploadComplete()" }, Calls().Select(c => c.Split('(')[0] == "MessageBox" ? "MessageBox" : c));
        Assert.True(Find<Button>("btnFileOpen").IsEnabled && List.IsEnabled && List.AllowDrop);
        Assert.Equal(0, UploadCount.GetValue(page));
    }

    [Fact]
    public void UploadedFileName_GivesTheNamesUrlEncoded()
    {
        Start();
        Enable(true);
        Drop(NewFile("my file.txt", 1), NewFile("사진.txt", 1));

        // Names come URL-encoded: the space becomes +, and non-ASCII characters become
        // percent-encoded UTF-8 bytes.
        Assert.Equal(new[] { "my+file.txt", "%EC%82%AC%EC%A7%84.txt" }, (string[])Plugin.Call("UploadFile", "UploadedFileName"));
    }

    [Fact]
    public void Initialize_EmptiesTheListAndStartsTheNextUploadFromTheFirstFile()
    {
        Start();
        Enable(true);
        Drop(NewFile("a.txt", 1), NewFile("b.txt", 1));
        // The counter is forced to 2 so the test can see Initialize put it back to 0.
        UploadCount.SetValue(page, 2);

        Plugin.Call("UploadFile", "Initialize");

        Assert.Empty(Rows);
        Assert.Equal("0 / 3", Find<TextBlock>("txtFileNumber").Text);
        Assert.Equal(Visibility.Visible, Find<Image>("txtInfo").Visibility);
        Assert.Equal(0, UploadCount.GetValue(page));
    }

    [Fact]
    public void UseUpload_FollowsTheExpiryDate()
    {
        Start();
        try
        {
            // The expiry is given as yyyyMMdd: yesterday's date refuses uploads and tomorrow's
            // allows them. The finally block clears it so later tests do not inherit it.
            SecretKey.UseExpiration = DateTime.Now.AddDays(-1).ToString("yyyyMMdd");
            Assert.False((bool)Plugin.Call("UploadFile", "UseUpload"));
            SecretKey.UseExpiration = DateTime.Now.AddDays(1).ToString("yyyyMMdd");
            Assert.True((bool)Plugin.Call("UploadFile", "UseUpload"));
        }
        finally
        {
            SecretKey.UseExpiration = null;
        }
    }

    [Fact]
    public void UnhandledError_IsThrownInThePagesScript()
    {
        // App.paramFilter is static and a missing parameter keeps the earlier value, so it is
        // cleared first. With no filter, MainPage_Loaded hits a null reference, and the unhandled
        // error reaches the page as a single Eval of a throw statement naming that method.
        App.paramFilter = null;
        Start(filter: null);

        string eval = Assert.Single(Calls());
        Assert.StartsWith("Eval(throw new Error(\"Unhandled Error in Silverlight Application Object reference not set", eval);
        Assert.Contains("MainPage_Loaded", eval);
    }

    [Fact]
    public void FileSizeString_ChangesUnitAboveEachBoundary()
    {
        UploadFile file = new UploadFile();

        // A unit changes only above 1024 of the smaller one: 1024 stays 1024.0 bytes and 1025
        // becomes 1.0 Kb, and likewise at 2^20 and 2^30.
        Assert.Equal(new[] { "1024.0 bytes", "1.0 Kb", "1024.0 Kb", "1.0 Mb", "1024.0 Mb", "1.0 Gb" },
            new long[] { 1024, 1025, 1 << 20, (1 << 20) + 1, 1 << 30, (1L << 30) + 1 }.Select(file.fileSizeString));
    }

    [Fact]
    public void SecretKey_DecryptGivesBackWhatEncryptMade()
    {
        // Decrypting with the same password gives the text back, while another password gives a
        // different cipher text.
        string secret = SecretKey.Encrypt("20991231,http://www.test", "a test's own password");

        Assert.Equal("20991231,http://www.test", SecretKey.Decrypt(secret, "a test's own password"));
        Assert.NotEqual(secret, SecretKey.Encrypt("20991231,http://www.test", "another password"));
    }
}
