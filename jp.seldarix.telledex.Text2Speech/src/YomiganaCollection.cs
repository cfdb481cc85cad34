/*
 * Holds reading substitutions as Before/After pairs and loads them once, in the constructor, from
 * YomiganaList.xml in the user's local data folder.
 */
using System;
using System.Collections.ObjectModel;
using System.Text;

namespace jp.seldarix.telledex.Text2Speech
{
    public class Yomigana
    {
        public string Before { get; set; }
        public string After { get; set; }
    }

    public class YomiganaCollection
    {
        /// <summary>
        /// Starts with a backslash because it is appended directly to the folder path.
        /// </summary>
        public const string FileNameYomigana = @"\YomiganaList.xml";

        public ObservableCollection<Yomigana> YomiganaList { get; set; }

        public YomiganaCollection()
        {
            try
            {
                //  XMLシリアライズのクラスを作成
                System.Xml.Serialization.XmlSerializer s = new System.Xml.Serialization.XmlSerializer(typeof(ObservableCollection<Yomigana>));
                //読み込むXMLファイルを開く（UTF-8 BOM無し）
                using (System.IO.StreamReader sr = new System.IO.StreamReader(System.Windows.Forms.Application.LocalUserAppDataPath + FileNameYomigana, new System.Text.UTF8Encoding(false)))
                {
                    //XMLファイルから読み込み、逆シリアル化する
                    YomiganaList = (ObservableCollection<Yomigana>)s.Deserialize(sr);
                }
            }
            catch (Exception ee)
            {
                // A missing, unreadable or malformed file ends up here, for example on first run
                // before anything was saved. The list then starts empty instead of null, so
                // bindings and Add still work.
                if (ee.Source != null)
                    Console.WriteLine("Exception source: {0}", ee.Source + " > YomiganaCollection : " + ee.Message);
                YomiganaList = new ObservableCollection<Yomigana>();
            }
        }

    }
}
