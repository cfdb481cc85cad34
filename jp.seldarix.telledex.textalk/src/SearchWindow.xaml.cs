using System.Windows;

namespace jp.seldarix.telledex.textalk
{
    /// <summary>
    /// SearchWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class SearchWindow : Window
    {
        private MainWindow mainWindow;

        public SearchWindow(MainWindow mainWindow)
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
    }
}
