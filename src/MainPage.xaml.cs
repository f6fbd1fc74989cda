/*
 * Hosts a file list that users fill by drag-and-drop or an open-file dialog. Files are filtered by
 * extension, size, duplicate name and count limits taken from App's startup parameters. On load it
 * validates the serial key against the upload URL through SecretKey and disables input if that
 * fails. The page registers itself for script, so the host page calls StartUpload, Initialize,
 * UploadedFileName and UseUpload, while this code reports rejections and progress back by invoking
 * global JavaScript functions by name. Uploads run one file at a time, with uploadCount as the
 * shared cursor between StartUpload and the completion handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.IO;
using System.Collections.ObjectModel;
using System.Windows.Browser;


namespace FileDragDrop
{
    public partial class MainPage : UserControl
    {
        /// <summary>
        /// These limits are copied from App on load. AcceptSize is in bytes, as it is compared with
        /// FileInfo.Length, and both stay 0 when the parameters were absent.
        /// </summary>
        long AcceptSize;
        int AcceptNumber;
        string[] AcceptExtension;
        string UploadUrl;
        string UploadFolder;
        string UploadSerailKey;
        /// <summary>
        /// Static, and set by each CheckingConfirmUse pass to the latest decrypted serial and its
        /// comma-separated fields.
        /// </summary>
        static string DecryptKey;
        static string[] SperateDecrypt;


        static Random random = new Random();
        static int KEYINDEX = random.Next(0, 100);
        static string KEYPASSWORD = "SECRET_KEY_PLACEHOLDER";
        /// <summary>
        /// Holds the first decrypted field of the serial once a key matches, and stays empty until
        /// then.
        /// </summary>
        static string ExpirationDate = string.Empty;
        int uploadCount = 0;
        /// <summary>
        /// Reassigned to a fresh UploadFile for each accepted file; the instance created on load
        /// only serves fileSizeString for the size label.
        /// </summary>
        UploadFile cUploadFile;
        ObservableCollection<UploadFile> fileList;
        public delegate void UpdateProgress();
        /// <summary>
        /// Filled by Check_Select_Click, and emptied after deletions and by Initialize.
        /// </summary>
        public ObservableCollection<object> SelectedItems;
        
        public MainPage()
        {
            InitializeComponent();

            this.Loaded += new RoutedEventHandler(MainPage_Loaded);
            this.SizeChanged += new SizeChangedEventHandler(MainPage_SizeChanged);
            btnAllDelete.Click += new RoutedEventHandler(btnAllDelete_Click);
            btnFileOpen.Click += new RoutedEventHandler(btnFileOpen_Click);
            btnSelectDelete.Click += new RoutedEventHandler(btnSelectDelete_Click);
            // Dropping is enabled here and turned off again on load if the license check fails.
            listUploadFile.AllowDrop = true;
            listUploadFile.Drop += new DragEventHandler(listUploadFile_Drop);
            txtTitleName.SizeChanged += new SizeChangedEventHandler(txtTitleName_SizeChanged);
            txtTitleSize.SizeChanged += new SizeChangedEventHandler(txtTitleSize_SizeChanged);
            txtTitleState.SizeChanged += new SizeChangedEventHandler(txtTitleState_SizeChanged);
        }

        private void MainPage_Loaded(object sender, RoutedEventArgs e)
        {
            cUploadFile = new UploadFile();
            UploadSerailKey = App.paramSerialKey;
            UploadUrl = App.paramUrl;
            UploadFolder = App.paramFolder;
            AcceptSize = App.paramMaxFileSize;
            AcceptNumber = App.paramMaxFileNumber;
            // FileInfo.Extension includes the leading dot, so filter entries need it too; for
            // example ".jpg|.png" gives two entries that are compared in UploadFileAdd.
            AcceptExtension = App.paramFilter.Split('|');

            txtFileNumber.Text = string.Format("{0} / {1}", listUploadFile.Items.Count, AcceptNumber);
            txtFileSize.Text = cUploadFile.fileSizeString(AcceptSize);

            fileList = new ObservableCollection<UploadFile>();
            SelectedItems = new ObservableCollection<object>();

            // Exposes the ScriptableMember methods below to page script under the name
            // "UploadFile".
            HtmlPage.RegisterScriptableObject("UploadFile", this);

            FontInitialize();
            // Short-circuit order means the key check runs only with a non-empty serial, and
            // SecretKey.UploadUse runs only after the key matched. Any failure leaves the three
            // buttons and the list disabled.
            if (UploadSerailKey != null && UploadSerailKey.Length > 0 && CheckingConfirmUse() && SecretKey.UploadUse())
            {
                //사용가능 할 때.
            }
            else
            {
                btnAllDelete.IsEnabled = false;
                btnFileOpen.IsEnabled = false;
                btnSelectDelete.IsEnabled = false;
                listUploadFile.AllowDrop = false;
                listUploadFile.IsEnabled = false;
            }
        }

        /// <summary>
        /// Row column widths follow the header TextBlocks: with a 200-pixel size header, the
        /// progress bar gets 90 and the size text 100. The three header handlers below repeat this
        /// so rows also follow header resizes.
        /// </summary>
        private void MainPage_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            grid0.Width = listUploadFile.RenderSize.Width;
            foreach (UploadFile item in fileList)
            {
                item.NameWidth = txtTitleName.RenderSize.Width;
                item.ProgressWidth = (txtTitleSize.RenderSize.Width / 2) - 10;
                item.UploadingWidth = (txtTitleSize.RenderSize.Width / 2);
                item.StateWidth = txtTitleState.RenderSize.Width;
            }
        }

        void txtTitleState_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            grid0.Width = listUploadFile.RenderSize.Width;
            foreach (UploadFile item in fileList)
            {
                item.NameWidth = txtTitleName.RenderSize.Width;
                item.ProgressWidth = (txtTitleSize.RenderSize.Width / 2) - 10;
                item.UploadingWidth = (txtTitleSize.RenderSize.Width / 2);
                item.StateWidth = txtTitleState.RenderSize.Width;
            }
        }

        void txtTitleSize_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            grid0.Width = listUploadFile.RenderSize.Width;
            foreach (UploadFile item in fileList)
            {
                item.NameWidth = txtTitleName.RenderSize.Width;
                item.ProgressWidth = (txtTitleSize.RenderSize.Width / 2) - 10;
                item.UploadingWidth = (txtTitleSize.RenderSize.Width / 2);
                item.StateWidth = txtTitleState.RenderSize.Width;
            }
        }

        void txtTitleName_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            grid0.Width = listUploadFile.RenderSize.Width;
            foreach (UploadFile item in fileList)
            {
                item.NameWidth = txtTitleName.RenderSize.Width;
                item.ProgressWidth = (txtTitleSize.RenderSize.Width / 2) - 10;
                item.UploadingWidth = (txtTitleSize.RenderSize.Width / 2);
                item.StateWidth = txtTitleState.RenderSize.Width;
            }
        }
        /// <summary>
        /// Every FontSource wraps the same embedded resource stream; the buttons get only the
        /// family name, with no FontSource.
        /// </summary>
        private void FontInitialize()
        {
            System.Reflection.Assembly reference = this.GetType().Assembly;
            Stream fontStream = reference.GetManifestResourceStream("FileDragDrop.gulim.ttf");

            textBox1.FontSource = new System.Windows.Documents.FontSource(fontStream);
            textBox1.FontFamily = new System.Windows.Media.FontFamily("DotumChe");
            textBox3.FontSource = new System.Windows.Documents.FontSource(fontStream);
            textBox3.FontFamily = new System.Windows.Media.FontFamily("DotumChe");
            txtFileNumber.FontSource = new System.Windows.Documents.FontSource(fontStream);
            txtFileNumber.FontFamily = new System.Windows.Media.FontFamily("DotumChe");
            txtFileSize.FontSource = new System.Windows.Documents.FontSource(fontStream);
            txtFileSize.FontFamily = new System.Windows.Media.FontFamily("DotumChe");

            btnAllDelete.FontFamily = new System.Windows.Media.FontFamily("DotumChe");
            btnAllDelete.FontSize = 12;
            btnFileOpen.FontFamily = new System.Windows.Media.FontFamily("DotumChe");
            btnFileOpen.FontSize = 12;
            btnSelectDelete.FontFamily = new System.Windows.Media.FontFamily("DotumChe");
            btnSelectDelete.FontSize = 12;

            txtTitleName.FontSource = new System.Windows.Documents.FontSource(fontStream);
            txtTitleName.FontFamily = new System.Windows.Media.FontFamily("DotumChe");
            txtTitleName.FontSize = 12;
            // Header captions for the name, state and size columns.
            txtTitleName.Text = "파일명";
            txtTitleState.FontSource = new System.Windows.Documents.FontSource(fontStream);
            txtTitleState.FontFamily = new System.Windows.Media.FontFamily("DotumChe");
            txtTitleState.FontSize = 12;
            txtTitleState.Text = "상태";
            txtTitleSize.FontSource = new System.Windows.Documents.FontSource(fontStream);
            txtTitleSize.FontFamily = new System.Windows.Media.FontFamily("DotumChe");
            txtTitleSize.FontSize = 12;
            txtTitleSize.Text = "용량";
        }

        /// <summary>
        /// Returns true only when re-encrypting a decrypted serial with one of
        /// SecretKey.KeyPassword's suffixes reproduces the serial exactly. An empty UploadUrl
        /// returns false without trying.
        /// </summary>
        private bool CheckingConfirmUse()
        {
            bool flag = false;
            string DecryptPassword = string.Empty;

            KEYINDEX = random.Next(0, 100);
            string filterStr = string.Empty;
            string type = string.Empty;

            if (UploadUrl.Length > 0)
            {
                int findIndex = UploadUrl.CompareTo("http://");
                int findIndex2 = UploadUrl.CompareTo("www");
                string Url = string.Empty;

                if (findIndex > 0)
                {
                    if (findIndex2 > 0)
                        Url = UploadUrl;
                    else
                        Url = string.Format("http://www.{0}", UploadUrl.Split('/')[2]);
                }
                else
                {
                    if (findIndex2 > 0)
                        Url = string.Format("http://{0}", UploadUrl);
                    else
                        Url = string.Format("http://www.{0}", UploadUrl);
                }

                string EncryptKey = string.Empty;

                EncryptKey = Url;

                // Each KeyPassword entry is tried as a suffix to KEYPASSWORD, and the first one
                // whose round trip matches wins and stops the loop.
                for (int i = 0; i < SecretKey.KeyPassword.Length; i++)
                {
                    DecryptKey = SecretKey.Decrypt(UploadSerailKey, string.Format("{0}{1}", KEYPASSWORD, SecretKey.KeyPassword[i]));
                    SperateDecrypt = DecryptKey.Split(',');

                    // SperateDecrypt[0] is a string, so the yyyyMMdd format is not applied; the
                    // field is copied as is, followed by a comma and the normalized URL.
                    filterStr = string.Format("{0:yyyyMMdd},{1}", SperateDecrypt[0], EncryptKey);
                    type = string.Format("{0}{1}", KEYPASSWORD, SecretKey.KeyPassword[i]);
                    DecryptPassword = SecretKey.Encrypt(filterStr, type);


                    if (DecryptPassword == UploadSerailKey)
                    {
                        // Only a matching key stores the expiration, so a failed check leaves any
                        // earlier value in place.
                        ExpirationDate = SperateDecrypt[0];
                        SecretKey.UseExpiration = ExpirationDate;
                        flag = true;
                        break;
                    }
                }
            }

            return flag;
        }
        

        /// <summary>
        /// Each of these calls a global JavaScript function of the same name, which the host page
        /// must define; the page decides how to show the rejection or event.
        /// </summary>
        private void AbortItemOver()
        {
            HtmlPage.Window.Invoke("AbortItemOver");
        }
        private void AbortSizeOver()
        {
            HtmlPage.Window.Invoke("AbortSizeOver");
        }
        private void AbortExtensionNot()
        {
            HtmlPage.Window.Invoke("AbortExtensionNot");
        }
        private void AbortUploadNotFile()
        {
            HtmlPage.Window.Invoke("AbortUploadNotFile");
        }
        private void NotifyUploadComplete()
        {
            HtmlPage.Window.Invoke("NotifyUploadComplete");
        }
        private void AbortDeleteFile()
        {
            HtmlPage.Window.Invoke("AbortDeleteFile");
        }
        private void AbortDuplication()
        {
            HtmlPage.Window.Invoke("AbortDuplication");
        }
        
        /// <summary>
        /// Passes the finished file's name as the only argument.
        /// </summary>
        private void UploadFinishFileName(string filename)
        {
            HtmlPage.Window.Invoke("UploadFinishFileName", filename);
        }
        /// <summary>
        /// Adds a file only if its extension matches, its length is within AcceptSize and the page
        /// resource "uploadFile" exists. A size failure calls AbortSizeOver, while a missing
        /// resource drops the file silently.
        /// </summary>
        private void UploadFileAdd(FileInfo file)
        {
            for (int i = 0; i < AcceptExtension.Length; i++)
            {
                // The file extension is lowered and uppered, but each filter entry is used as
                // written. With filter ".jpg|.png", "a.PNG" misses at i=0 and matches ".png" at
                // i=1, while an entry like ".Png" could never match.
                if (AcceptExtension[i] == file.Extension.ToLower() || AcceptExtension[i] == file.Extension.ToUpper())
                {
                    // With AcceptSize left at 0, only empty files pass.
                    if (file.Length <= AcceptSize)
                    {
                        if (!Resources.Contains("uploadFile"))
                            break;

                        cUploadFile = new UploadFile();
                        cUploadFile.UpFileInfo = file;
                        cUploadFile.FileLength = file.Length;
                        cUploadFile.FileFolder = App.paramFolder;
                        cUploadFile.FileName = file.Name;
                        cUploadFile.UploadedState = "대기중";
                        cUploadFile.UploadingState = string.Format("{0} / {1}", cUploadFile.fileSizeString(0), cUploadFile.fileSizeString(file.Length));
                        cUploadFile.UploadPercent = 0;
                        cUploadFile.NameWidth = txtTitleName.RenderSize.Width;
                        cUploadFile.ProgressWidth = (txtTitleSize.RenderSize.Width / 2) - 10;
                        cUploadFile.UploadingWidth = (txtTitleSize.RenderSize.Width / 2);
                        cUploadFile.StateWidth = txtTitleState.RenderSize.Width;
                        // Each accepted file drives the upload chain through this completion
                        // event.
                        cUploadFile.UploadedCompleteEvent += new UploadFile.UploadComplete(cUploadFile_UploadedCompleteEvent);
                        fileList.Add(cUploadFile);
                    }
                    else
                    {
                        AbortSizeOver();
                    }
                    // Leaving after the first matching entry keeps the check below from reporting
                    // an unmatched extension.
                    break;
                }

                // Reached only when no entry matched, so AbortExtensionNot fires once per rejected
                // file.
                if (i == AcceptExtension.Length - 1)
                    AbortExtensionNot();
            }

        }

        /// <summary>
        /// uploadCount always points at the next file to send. StartUpload sends item 0 and sets it
        /// to 1, and each completion advances it by one. A failed upload, already shown in a
        /// message box, is not reported as finished, and the chain goes on with the next file.
        /// </summary>
        void cUploadFile_UploadedCompleteEvent(bool complete, string filename)
        {
            if (complete)
            {
                UploadFinishFileName(filename);
            }

            // Example with three files: completions at uploadCount 1 and 2 start items 1 and 2.
            // The third completion sees 3 > 2, resets to 0, re-enables the controls and
            // notifies the page.
            if (uploadCount <= fileList.Count - 1)
            {
                UploadFile file = fileList[uploadCount];
                file.StartFileUpload(Dispatcher, UploadUrl);
                uploadCount++;
            }
            else
            {
                uploadCount = 0;
                btnAllDelete.IsEnabled = true;
                btnFileOpen.IsEnabled = true;
                btnSelectDelete.IsEnabled = true;
                listUploadFile.AllowDrop = true;
                listUploadFile.IsEnabled = true;
                NotifyUploadComplete();
            }
        }
        /// <summary>
        /// Returns false and calls AbortDuplication on the first entry with the same FileName. The
        /// comparison is ordinal and case-sensitive, so "a.txt" and "A.txt" are both kept.
        /// </summary>
        private bool CheckDuplicate(string fileName)
        {
            bool flag = true;
            for(int i=0;i<fileList.Count;i++)
            {
                if(fileList[i].FileName==fileName)
                {
                    AbortDuplication();
                    flag = false;
                    break;
                }
            }
            return flag;
        }
        #region EventHandler
        /// <summary>
        /// Each dropped file goes through the duplicate and filter checks in turn, so one drop can
        /// raise several page notifications before the count limit is applied.
        /// </summary>
        private void listUploadFile_Drop(object sender, DragEventArgs e)
        {
            IDataObject dataObject = e.Data;
            if (dataObject.GetDataPresent(DataFormats.FileDrop))
            {
                FileInfo[] fileInfos = dataObject.GetData(DataFormats.FileDrop) as FileInfo[];     

                foreach (FileInfo file in fileInfos)
                {
                    // With an empty list the duplicate check is skipped, as it could not find
                    // anything.
                    if (fileList.Count > 0)
                    {
                        if (CheckDuplicate(file.Name))
                            UploadFileAdd(file);
                    }
                    else
                    {
                        UploadFileAdd(file);
                    }
                   
                }               

                // Files past the limit are cut from the end: with AcceptNumber 5 and seven
                // entries, indexes 6 and 5 are removed and AbortItemOver fires once. With
                // AcceptNumber 0, every entry is removed.
                if (fileList.Count > AcceptNumber)
                {
                    for (int i = fileList.Count - 1; i > AcceptNumber - 1; i--)
                    {
                        fileList.RemoveAt(i);
                    }
                    AbortItemOver();
                }

                // ItemsSource is only ever set to this same fileList, so reassigning it keeps the
                // binding in place. The hint text is hidden once the list has been filled.
                listUploadFile.ItemsSource = fileList;
                txtInfo.Visibility = Visibility.Collapsed;  
                txtFileNumber.Text = string.Format("{0} / {1}", listUploadFile.Items.Count, AcceptNumber);
            }
        }

        /// <summary>
        /// Removes each checked UploadFile by reference; with nothing checked, it only calls
        /// AbortDeleteFile.
        /// </summary>
        void btnSelectDelete_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedItems.Count > 0)
            {
                foreach (object v in SelectedItems)
                {
                    fileList.Remove(v as UploadFile);
                }
                SelectedItems.Clear();
                // The count label reads the list's bound items, which already reflect the
                // removals.
                txtFileNumber.Text = string.Format("{0} / {1}", listUploadFile.Items.Count, AcceptNumber);
            }
            else
            {
                AbortDeleteFile();
            }
        }

        /// <summary>
        /// Runs the same add, duplicate and trim steps as a drop, for the files picked in a
        /// multi-select dialog. Cancelling the dialog changes nothing.
        /// </summary>
        void btnFileOpen_Click(object sender, RoutedEventArgs e)
        {
            
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Multiselect = true;
            if (dialog.ShowDialog() == true)
            {
                IEnumerable<FileInfo> files = dialog.Files;
                foreach (FileInfo file in files)
                {
                    if (fileList.Count > 0)
                    {
                        if (CheckDuplicate(file.Name))
                            UploadFileAdd(file);                          
                    }
                    else
                    {
                        UploadFileAdd(file);
                    }
                }

                if (fileList.Count > AcceptNumber)
                {
                    for (int i = fileList.Count - 1; i > AcceptNumber - 1; i--)
                    {
                        fileList.RemoveAt(i);
                    }
                    AbortItemOver();
                }

                listUploadFile.ItemsSource = fileList;
                txtInfo.Visibility = Visibility.Collapsed;  
                txtFileNumber.Text = string.Format("{0} / {1}", listUploadFile.Items.Count, AcceptNumber);
            }
        }

        void btnAllDelete_Click(object sender, RoutedEventArgs e)
        {
            // ItemsSource and fileList are the same collection, so the second Clear finds it
            // already empty. The checked-row set is emptied so no stale rows stay selected.
            if (listUploadFile.Items.Count > 0)
            {
                (listUploadFile.ItemsSource as ObservableCollection<UploadFile>).Clear();
                fileList.Clear();
                SelectedItems.Clear();
                txtFileNumber.Text = string.Format("{0} / {1}", 0, AcceptNumber);
            }
            else
            {
                AbortDeleteFile();
            }
        }

        /// <summary>
        /// SelectedItems tracks checked rows through their bound UploadFile objects, not through list
        /// indexes.
        /// </summary>
        void Check_Select_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is nullable, so both unchecked and indeterminate fall through to removal;
            // removing an object that is not present has no effect.
            bool? b=(sender as CheckBox).IsChecked;
            
            if (b ==true)
            {
                SelectedItems.Add((sender as CheckBox).DataContext);
            }
            else
            {
                SelectedItems.Remove((sender as CheckBox).DataContext);
            }


        }

        #endregion

        #region ScriptableMemberAttribute
        /// <summary>
        /// Called from page script. It re-runs the key check before sending; if that fails, nothing
        /// starts and no notification is sent. An empty list calls AbortUploadNotFile instead.
        /// </summary>
        [ScriptableMember]
        public void StartUpload()
        {
            if (listUploadFile.Items.Count > 0)
            {
                if (CheckingConfirmUse() && SecretKey.UploadUse())
                {
                    // Only the first file is sent here. Later ones are started by the completion
                    // handler, which expects uploadCount to count from 0, as Initialize and the
                    // last completion leave it.
                    UploadFile file = fileList.First();
                    file.StartFileUpload(Dispatcher, UploadUrl);
                    // Controls are disabled until the completion handler finds no more files, so
                    // the list cannot change while uploadCount walks it.
                    uploadCount++;
                    btnAllDelete.IsEnabled = false;
                    btnFileOpen.IsEnabled = false;
                    btnSelectDelete.IsEnabled = false;
                    listUploadFile.AllowDrop = false;
                    listUploadFile.IsEnabled = false;
                }
            }
            else
            {
                AbortUploadNotFile();
            }
        }

        /// <summary>
        /// Returns the URL-encoded names of every listed file in list order, whether or not it has
        /// been uploaded. An empty list gives an empty array.
        /// </summary>
        [ScriptableMember]
        public string[] UploadedFileName()
        {
            string[] filename = new string[fileList.Count];

            for (int i = 0; i < fileList.Count; i++)
            {
                filename[i] = HttpUtility.UrlEncode(fileList[i].FileName);
            }
            return filename;
        }

        /// <summary>
        /// Returns the page to its empty state for a new batch. It shows the hint text again and
        /// resets uploadCount so the next StartUpload begins at the first file.
        /// </summary>
        [ScriptableMember]
        public void Initialize()
        {
            if (fileList.Count > 0)
            {
                fileList.Clear();
            }

            // Since ItemsSource is fileList once set, this clear is normally skipped because the
            // list was just emptied.
            if (listUploadFile.Items.Count > 0)
            {
                (listUploadFile.ItemsSource as ObservableCollection<UploadFile>).Clear();
            }
            txtFileNumber.Text = string.Format("{0} / {1}", listUploadFile.Items.Count, AcceptNumber);
            txtInfo.Visibility = Visibility.Visible;
            SelectedItems.Clear();
            uploadCount = 0;
        }

        /// <summary>
        /// Lets page script ask SecretKey.UploadUse directly, without re-running the serial check.
        /// </summary>
        [ScriptableMember]
        public bool UseUpload()
        {
            return SecretKey.UploadUse();
        }
        #endregion  
    }
}
