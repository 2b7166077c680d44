using System.Threading;
using System.Windows;
using Serilog;

namespace Flex.Revit.Addin.Dialogs
{
    /// <summary>
    /// Modeless progress window of message creation: a main and a sub message, and a Cancel button
    /// that cancels the token it was given.
    /// </summary>
    public partial class FlexProgressDialog : Window
    {
        private readonly CancellationTokenSource cancellationTokenSource;

        public FlexProgressDialog(CancellationTokenSource cancellationTokenSource, ILogger logger)
        {
            InitializeComponent();
            this.cancellationTokenSource = cancellationTokenSource;
            MessageLogger = logger;
        }

        /// <summary>
        /// The logger of the message being created.
        /// </summary>
        public ILogger MessageLogger { get; set; }

        public string PanelMainMessage
        {
            get { return mainMessage.Text; }
            set { mainMessage.Text = value; }
        }

        public string PanelSubMessage
        {
            get { return subMessage.Text; }
            set { subMessage.Text = value; }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            cancellationTokenSource.Cancel();
        }
    }
}
