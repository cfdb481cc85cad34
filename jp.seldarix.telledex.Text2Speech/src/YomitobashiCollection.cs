/*
 * Holds words to skip while reading and loads them once, in the constructor, from
 * YomitobashiList.xml in the user's local data folder.
 */
using System;
using System.Collections.ObjectModel;
using System.Text;

namespace jp.seldarix.telledex.Text2Speech
{
    public class Yomitobashi
    {
        public string Word { get; set; }
    }

    public class YomitobashiCollection
    {
        /// <summary>
        /// Starts with a backslash because it is appended directly to the folder path.
        /// </summary>
        public const string FileNameYomitobashi = @"\YomitobashiList.xml";

        public ObservableCollection<Yomitobashi> YomitobashiList { get; set; }

        public YomitobashiCollection()
        {
            try
            {
                //  XMLシリアライズのクラスを作成
                System.Xml.Serialization.XmlSerializer s = new System.Xml.Serialization.XmlSerializer(typeof(ObservableCollection<Yomitobashi>));
                //読み込むXMLファイルを開く（UTF-8 BOM無し）
                using (System.IO.StreamReader sr = new System.IO.StreamReader(System.Windows.Forms.Application.LocalUserAppDataPath + FileNameYomitobashi, new System.Text.UTF8Encoding(false)))
                {
                    //XMLファイルから読み込み、逆シリアル化する
                    YomitobashiList = (ObservableCollection<Yomitobashi>)s.Deserialize(sr);
                }
            }
            catch (Exception ee)
            {
                // Any read or parse failure, including a file that does not exist yet, leaves an
                // empty list rather than null, so bindings and Add still work.
                if (ee.Source != null)
                    Console.WriteLine("Exception source: {0}", ee.Source + " > YomiganaCollection : " + ee.Message);
                YomitobashiList = new ObservableCollection<Yomitobashi>();
            }
        }

    }
}
