/*
 * Reads the host page's startup parameters into static fields that MainPage copies when it loads,
 * then shows MainPage as the root visual. Outside a debugger, unhandled exceptions are marked
 * handled and rethrown as a JavaScript Error in the hosting page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Browser;

namespace FileDragDrop
{
    public partial class App : Application
    {
        /// <summary>
        /// Each param field keeps its default (null, or 0 for numbers) unless Application_Startup
        /// finds its key with a non-empty value. The numeric fields also need the value to parse to
        /// a positive number.
        /// </summary>
        public static string paramSerialKey;
        public static string paramUrl;
        public static string paramFolder;
        public static string paramFilter;
        public static long paramMaxFileSize;
        public static int paramMaxFileNumber;
        
        public static int paramControlWidth;
        public static int paramControlHeight;
        public App()
        {
            this.Startup += this.Application_Startup;
            this.Exit += this.Application_Exit;
            this.UnhandledException += this.Application_UnhandledException;

            InitializeComponent();
        }

        // 응용 프로그램이 시작할 때 실행됩니다(예: 프로그램을 두 번 누른 경우.)
        // 특정 응용 프로그램을 실행하도록 매개 변수를 사용할 수 있습니다.
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            if (e.InitParams.ContainsKey("paramSerialKey") && !string.IsNullOrEmpty(e.InitParams["paramSerialKey"]))
            {
                paramSerialKey = e.InitParams["paramSerialKey"];
            }
            if (e.InitParams.ContainsKey("paramUrl") && !string.IsNullOrEmpty(e.InitParams["paramUrl"]))
            {
                paramUrl = e.InitParams["paramUrl"];
            }
            if (e.InitParams.ContainsKey("paramFolder") && !string.IsNullOrEmpty(e.InitParams["paramFolder"]))
            {
                paramFolder = e.InitParams["paramFolder"];
            }
            if (e.InitParams.ContainsKey("paramFilter") && !string.IsNullOrEmpty(e.InitParams["paramFilter"]))
            {
                paramFilter = e.InitParams["paramFilter"];
            }
            if (e.InitParams.ContainsKey("paramMaxFileSize") && !string.IsNullOrEmpty(e.InitParams["paramMaxFileSize"]))
            {
                long paramSize = 0;
                // For example, "0", "-5" or "10MB" fail this test and paramMaxFileSize stays 0,
                // while "1048576" is stored.
                if (long.TryParse(e.InitParams["paramMaxFileSize"], out paramSize) && paramSize > 0)
                {
                    paramMaxFileSize = paramSize;
                }
            }
            if (e.InitParams.ContainsKey("paramMaxFileNumber") && !string.IsNullOrEmpty(e.InitParams["paramMaxFileNumber"]))
            {
                int paramNumber = 0;
                if (int.TryParse(e.InitParams["paramMaxFileNumber"], out paramNumber) && paramNumber > 0)
                {
                    paramMaxFileNumber = paramNumber;
                }
            }
            // The host page must pass the width under the key "prarmControlWidth", exactly as
            // written here.
            if (e.InitParams.ContainsKey("prarmControlWidth") && !string.IsNullOrEmpty(e.InitParams["prarmControlWidth"]))
            {
                int paramWidth = 0;
                if (int.TryParse(e.InitParams["prarmControlWidth"], out paramWidth) && paramWidth > 0)
                {
                    paramControlWidth = paramWidth;
                }
            }
            if (e.InitParams.ContainsKey("paramControlHeight") && !string.IsNullOrEmpty(e.InitParams["paramControlHeight"]))
            {
                int paramHeight = 0;
                if (int.TryParse(e.InitParams["paramControlHeight"], out paramHeight) && paramHeight > 0)
                {
                    paramControlHeight = paramHeight;
                }
            }
            // RootVisual is set last, so MainPage's Loaded handler sees every parameter already
            // stored.
            this.RootVisual = new MainPage();
        }

        // 응용 프로그램이 종료될 때(예: Firefox를 닫은 경우)에는 이 코드가 실행됩니다.
        // 이 코드는 명시적 닫기가 발생할 때는 실행되지 **않습니다**.
        // 즉, 로그오프 또는 다른 사용자에 대해 셧다운이 발생할 경우 이 코드는 실행되지 않습니다.
        private void Application_Exit(object sender, EventArgs e)
        {

        }

        // 처리되지 않은 예외가 발생하는 경우 이 코드를 실행합니다.
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // 디버거가 연결되어 있지 않은 경우 응용 프로그램 VM을 중지시킵니다.
            if (!System.Diagnostics.Debugger.IsAttached)
            {
                // 예외가 처리된 것으로 표시합니다. 따라서 VM이 중지되지 않습니다.
                e.Handled = true;
                // The report is queued on the dispatcher rather than run inside the handler. With
                // a debugger attached, Handled stays false and the exception is left to the
                // runtime.
                Deployment.Current.Dispatcher.BeginInvoke(delegate { ReportErrorToDOM(e); });
            }
        }

        private void ReportErrorToDOM(ApplicationUnhandledExceptionEventArgs e)
        {
            try
            {
                // Message and stack trace are joined with no separator.
                string errorMsg = e.ExceptionObject.Message + e.ExceptionObject.StackTrace;
                // Double quotes become single quotes, and CRLF pairs become the two characters
                // backslash-n, so the text can sit inside the double-quoted JavaScript string
                // built below.
                errorMsg = errorMsg.Replace('"', '\'').Replace("\r\n", @"\n");

                // Whatever Eval or the string building throws is caught and dropped below.
                System.Windows.Browser.HtmlPage.Window.Eval("throw new Error(\"Unhandled Error in Silverlight Application " + errorMsg + "\");");
            }
            catch (Exception)
            {
            }
        }
    }
}
