using System.Windows;

namespace jp.seldarix.telledex.textalk
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {
    }
}
