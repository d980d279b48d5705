/*
 * Main window of the tool: the Link and Unlink buttons pass the two path text boxes to a new
 * LibraryLinker each time, and the window serves as its logger, showing messages in a label.
 */
namespace CybeVik
{
    using System.Windows;

    public interface ILogger
    {
        void Log(string message);
    }

    public partial class MainWindow : Window, ILogger
    {
        public MainWindow()
        {
            InitializeComponent();
        }
        public void Log(string message)
        {
            // Messages are appended with no separator; the button handlers clear the label before
            // each run.
            lblErrorMessage.Text += message;
        }

        private void btnLink_Click(object sender, RoutedEventArgs e)
        {
            lblErrorMessage.Text = "";
            LibraryLinker ll = new LibraryLinker(this);
            ll.Link(tbxSourcePath.Text, txbTargetPath.Text);
        }

        private void btnUnlink_Click(object sender, RoutedEventArgs e)
        {
            lblErrorMessage.Text = "";
            LibraryLinker ll = new LibraryLinker(this);
            ll.UnLink(tbxSourcePath.Text, txbTargetPath.Text);
        }
    }
}
