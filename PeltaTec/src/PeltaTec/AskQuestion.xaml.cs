using System.Windows;

namespace PeltaTec
{
    public partial class AskQuestion
    {
        public bool runPumpCommand;

        public string Answer => txtAnswer.Text;

        /// <summary>
        /// The default answer is placed in the text box and becomes the Answer unless the operator
        /// edits it.
        /// </summary>
        public AskQuestion(string question, string defaultAnswer = "")
        {
            InitializeComponent();
            lblQuestion.Content = question;
            txtAnswer.Text = defaultAnswer;
        }

        private void btnDialogOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        /// <summary>
        /// Selecting all the text first means typing replaces the default answer rather than
        /// appending to it.
        /// </summary>
        private void Window_ContentRendered(object sender, System.EventArgs e)
        {
            // When the content is displayed, the focus must be set to the answer text area
            // and the existing text in the area selected.
            txtAnswer.SelectAll();
            txtAnswer.Focus();
        }
    }
}
