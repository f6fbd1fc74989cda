// Stands for the code that Silverlight's build generates from MainPage.xaml: a field for each
// x:Name, found after the XAML is loaded.
using System.Windows.Controls;

namespace FileDragDrop
{
    public partial class MainPage : UserControl
    {
        internal Grid LayoutRoot;
        internal StackPanel stackPanel1;
        internal Button btnFileOpen;
        internal Button btnSelectDelete;
        internal Button btnAllDelete;
        internal StackPanel stackPanel2;
        internal TextBlock textBox1;
        internal TextBlock txtFileNumber;
        internal TextBlock textBox3;
        internal TextBlock txtFileSize;
        internal Grid grid0;
        internal TextBox txtTitleName;
        internal GridSplitter gridSplitter1;
        internal TextBox txtTitleSize;
        internal GridSplitter gridSplitter2;
        internal TextBox txtTitleState;
        internal ListBox listUploadFile;
        internal Image txtInfo;

        public void InitializeComponent()
        {
            System.Windows.Application.LoadComponent(this, new System.Uri("/FileDragDrop;component/MainPage.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((Grid)(this.FindName("LayoutRoot")));
            this.stackPanel1 = ((StackPanel)(this.FindName("stackPanel1")));
            this.btnFileOpen = ((Button)(this.FindName("btnFileOpen")));
            this.btnSelectDelete = ((Button)(this.FindName("btnSelectDelete")));
            this.btnAllDelete = ((Button)(this.FindName("btnAllDelete")));
            this.stackPanel2 = ((StackPanel)(this.FindName("stackPanel2")));
            this.textBox1 = ((TextBlock)(this.FindName("textBox1")));
            this.txtFileNumber = ((TextBlock)(this.FindName("txtFileNumber")));
            this.textBox3 = ((TextBlock)(this.FindName("textBox3")));
            this.txtFileSize = ((TextBlock)(this.FindName("txtFileSize")));
            this.grid0 = ((Grid)(this.FindName("grid0")));
            this.txtTitleName = ((TextBox)(this.FindName("txtTitleName")));
            this.gridSplitter1 = ((GridSplitter)(this.FindName("gridSplitter1")));
            this.txtTitleSize = ((TextBox)(this.FindName("txtTitleSize")));
            this.gridSplitter2 = ((GridSplitter)(this.FindName("gridSplitter2")));
            this.txtTitleState = ((TextBox)(this.FindName("txtTitleState")));
            this.listUploadFile = ((ListBox)(this.FindName("listUploadFile")));
            this.txtInfo = ((Image)(this.FindName("txtInfo")));
        }
    }
}
