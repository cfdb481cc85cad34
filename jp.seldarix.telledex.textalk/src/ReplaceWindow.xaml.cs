using System.Windows;

namespace jp.seldarix.telledex.textalk
{
    /// <summary>
    /// ReplaceWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class ReplaceWindow : Window
    {
        private MainWindow mainWindow;

        public ReplaceWindow(MainWindow mainWindow)
        {
            InitializeComponent();
            this.mainWindow = mainWindow;
            this.Owner = mainWindow;
        }

        private void ButtonSearch_Click(object sender, RoutedEventArgs e)
        {
            if (!TextboxKeyword.Text.Equals(""))
            {
                mainWindow.Search(TextboxKeyword.Text, CheckboxCase.IsChecked == true);
            }
        }

        private void ButtonReplace_Click(object sender, RoutedEventArgs e)
        {
            if (!TextboxKeyword.Text.Equals(""))
            {
                mainWindow.Replace(TextboxKeyword.Text, TextboxReplacement.Text, CheckboxCase.IsChecked == true);
            }
        }

        private void ButtonReplaceAll_Click(object sender, RoutedEventArgs e)
        {
            if (!TextboxKeyword.Text.Equals(""))
            {
                mainWindow.ReplaceAll(TextboxKeyword.Text, TextboxReplacement.Text, CheckboxCase.IsChecked == true);
            }
        }
    }
}
