/*
 * Three small modal dialogs, each tied to an owner window, whose button captions are looked up
 * through StringDB.GetMessage by key. The input box gives back typed text through Answer, the
 * message box gives only an acknowledgement, and the yes/no box gives a true or false
 * DialogResult. Setting DialogResult closes a window opened with ShowDialog and becomes that
 * call's return value.
 */
namespace TorveDor.Controls
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for CustomInputBox.xaml
    /// </summary>
    public partial class CustomInputBox : Window
    {
        /// <summary>
        /// Setting Owner keeps the dialog above its caller and minimised with it; defaultAnswer
        /// prefills the text box, and the empty default leaves it blank.
        /// </summary>
        public CustomInputBox(Window owner, string question, string defaultAnswer = "")
        {
            InitializeComponent();
            this.Owner = owner;
            this.lblQuestion.Content = question;
            this.txtAnswer.Text = defaultAnswer;
            customInputDialogAcceptButton.Content = StringDB.GetMessage("customInputDialogAcceptButton");
            customInputDialogCancelButton.Content = StringDB.GetMessage("customInputDialogCancelButton");
        }

        private void customInputDialogAcceptButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        /// <summary>
        /// This runs after the first render, so selection and focus land on a visible text box;
        /// selecting everything lets the first keystroke replace the default answer.
        /// </summary>
        private void Window_ContentRendered(object sender, System.EventArgs e)
        {
            this.txtAnswer.SelectAll();
            this.txtAnswer.Focus();
        }

        /// <summary>
        /// Answer reads the text box live, so it returns the current text whether or not the dialog
        /// was accepted; callers check the ShowDialog result first.
        /// </summary>
        public string Answer
        {
            get { return this.txtAnswer.Text; }
        }
    }

    /// <summary>
    /// Interaction logic for CustomMessageBox.xaml
    /// </summary>
    public partial class CustomMessageBox : Window
    {
        public CustomMessageBox(Window owner, string message)
        {
            InitializeComponent();
            this.Owner = owner;
            customMessageDialogTextBlock.Text = message;
            customMessageDialogOkButton.Content = StringDB.GetMessage("customMessageDialogOkButton");
        }
        private void customMessageDialogOkButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }

    /// <summary>
    /// Interaction logic for CustomYesNoBox.xaml
    /// </summary>
    public partial class CustomYesNoBox : Window
    {
        public CustomYesNoBox(Window owner, string question)
        {
            InitializeComponent();
            this.Owner = owner;
            this.customYesNoDialogLabel.Text = question;
            this.customYesNoDialogYesButton.Content = StringDB.GetMessage("customYesNoDialogYesButton");
            this.customYesNoDialogNoButton.Content = StringDB.GetMessage("customYesNoDialogNoButton");
        }

        /// <summary>
        /// Yes and No both end the dialog through DialogResult, true and false respectively.
        /// </summary>
        private void customYesNoDialogYesButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void customYesNoDialogNoButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
