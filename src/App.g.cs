// Stands for the code that Silverlight's build generates from App.xaml.
namespace FileDragDrop
{
    public partial class App : System.Windows.Application
    {
        public void InitializeComponent()
        {
            System.Windows.Application.LoadComponent(this, new System.Uri("/FileDragDrop;component/App.xaml", System.UriKind.Relative));
        }
    }
}
