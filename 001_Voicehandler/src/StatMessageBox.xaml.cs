/*
 * Displays a text message in a new StatMessageBox: the static Show creates one instance per call,
 * puts the text into its label, then opens it.
 */
using System.Windows;


namespace Voicehandler
{
    public partial class StatMessageBox 
    {
        public StatMessageBox()
        {
            InitializeComponent();
        }

        private void SetContent(string asContent)
        {
            this.mText.Content = asContent;
        }

        public static void Show(string asContent)
        {
            StatMessageBox lMsgBox = new StatMessageBox();
            lMsgBox.SetContent(asContent);
            // Calls the parameterless instance Show, not this string-taking static overload.
            lMsgBox.Show();
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

    }
}
