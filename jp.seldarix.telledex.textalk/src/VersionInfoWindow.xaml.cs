using System.Reflection;
using System.Windows;

namespace jp.seldarix.telledex.textalk
{
    /// <summary>
    /// VersionInfoWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class VersionInfoWindow : Window
    {
        public VersionInfoWindow()
        {
            InitializeComponent();

            Assembly assembly = Assembly.GetExecutingAssembly();
            LabelProductName.Content = assembly.GetCustomAttribute<AssemblyProductAttribute>().Product;
            LabelVersion.Content = "バージョン " + assembly.GetName().Version;
            LabelCopyright.Content = assembly.GetCustomAttribute<AssemblyCopyrightAttribute>().Copyright;
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
