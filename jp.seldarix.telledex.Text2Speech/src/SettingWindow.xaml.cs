/*
 * Edits the two reading lists in a settings window and writes each one back to its XML file
 * whenever the list changes. The field initializers load both lists from disk before the
 * constructor runs. The constructor then binds each list to its DataGrid and subscribes to
 * CollectionChanged, so every add or remove rewrites the whole file at once. Editing a cell
 * changes an item's property but not the collection itself, so Window_Closing saves both lists
 * once more to keep those edits.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace jp.seldarix.telledex.Text2Speech
{
    /// <summary>
    /// SettingWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class SettingWindow : Window
    {
        /// <summary>
        /// Each constructor reads its list from the local data folder and falls back to an empty
        /// list if reading fails, so the grids always get a non-null collection.
        /// </summary>
        private YomiganaCollection yomiganaCollection = new YomiganaCollection();
        private YomitobashiCollection yomitobashiCollection = new YomitobashiCollection();

        public SettingWindow()
        {
            InitializeComponent();
            
            //  DataGrid にバインド
            DataGridYomigana.ItemsSource = yomiganaCollection.YomiganaList;
            // Subscribing after the load means the load itself triggers no save; only later adds
            // and removes do.
            yomiganaCollection.YomiganaList.CollectionChanged += YomiganaList_CollectionChanged;

            DataGridYomitobashi.ItemsSource = yomitobashiCollection.YomitobashiList;
            yomitobashiCollection.YomitobashiList.CollectionChanged += YomitobasiList_CollectionChanged;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            saveYomigana();
            saveYomitobashi();
        }

        private void ButtonYomiganaAdd_Click(object sender, RoutedEventArgs e)
        {
            // Both boxes must be non-empty; a pair with only one side filled is ignored, and the
            // boxes keep their text so it can be completed.
            if (!TextboxYomiganaBefore.Text.Equals("") && !TextboxYomiganaAfter.Text.Equals(""))
            {
                // Add raises CollectionChanged, which saves the file before the boxes are cleared.
                yomiganaCollection.YomiganaList.Add(new Yomigana { Before = TextboxYomiganaBefore.Text, After = TextboxYomiganaAfter.Text });
                TextboxYomiganaBefore.Text = "";
                TextboxYomiganaAfter.Text = "";
            }
        }

        private void ButtonYomitobashiAdd_Click(object sender, RoutedEventArgs e)
        {
            if (!TextboxYomitobashiBefore.Text.Equals(""))
            {
                yomitobashiCollection.YomitobashiList.Add(new Yomitobashi { Word = TextboxYomitobashiBefore.Text });
                TextboxYomitobashiBefore.Text = "";
            }
        }

        private void YomiganaList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            saveYomigana();
        }

        private void YomitobasiList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            saveYomitobashi();
        }

        private void DataGridYomiganaDeleteButton_Click(object sender, RoutedEventArgs e)
        {
            // SelectedIndex is -1 when no row is selected, so the click then removes nothing;
            // otherwise the row at the grid's current selection is removed, which raises
            // CollectionChanged and saves.
            if (DataGridYomigana.SelectedIndex >= 0)
            {
                yomiganaCollection.YomiganaList.Remove((Yomigana)DataGridYomigana.SelectedItem);
            }
        }

        private void DataGridYomitobashiDeleteButton_Click(object sender, RoutedEventArgs e)
        {
            if (DataGridYomitobashi.SelectedIndex >= 0)
            {
                yomitobashiCollection.YomitobashiList.Remove((Yomitobashi)DataGridYomitobashi.SelectedItem);
            }
        }

        /// <summary>
        /// Serializes the entire list and overwrites YomiganaList.xml, since append is false, in
        /// UTF-8 without a byte order mark to match the reader in YomiganaCollection; errors are
        /// only written to the console and the in-memory list stays as it is.
        /// </summary>
        private void saveYomigana()
        {
            try
            {
                //  XMLシリアライズのクラスを作成
                System.Xml.Serialization.XmlSerializer s = new System.Xml.Serialization.XmlSerializer(typeof(ObservableCollection<Yomigana>));
                //書き込むファイルを開く（UTF-8 BOM無し）
                System.IO.StreamWriter sw = new System.IO.StreamWriter(System.Windows.Forms.Application.LocalUserAppDataPath + @"\YomiganaList.xml", false, new System.Text.UTF8Encoding(false));
                //シリアル化し、XMLファイルに保存する
                s.Serialize(sw, yomiganaCollection.YomiganaList);
                //ファイルを閉じる
                sw.Close();
            }
            catch (Exception ee)
            {
                if (ee.Source != null)
                {
                    Console.WriteLine("Exception source: {0}", ee.Source + " > YomiganaList_CollectionChanged : " + ee.Message);
                }
            }
        }
        /// <summary>
        /// Same steps as saveYomigana for the skip-word list, writing YomitobashiList.xml in the
        /// format YomitobashiCollection reads back.
        /// </summary>
        private void saveYomitobashi()
        {
            try
            {
                //  XMLシリアライズのクラスを作成
                System.Xml.Serialization.XmlSerializer s = new System.Xml.Serialization.XmlSerializer(typeof(ObservableCollection<Yomitobashi>));
                //書き込むファイルを開く（UTF-8 BOM無し）
                System.IO.StreamWriter sw = new System.IO.StreamWriter(System.Windows.Forms.Application.LocalUserAppDataPath + @"\YomitobashiList.xml", false, new System.Text.UTF8Encoding(false));
                //シリアル化し、XMLファイルに保存する
                s.Serialize(sw, yomitobashiCollection.YomitobashiList);
                //ファイルを閉じる
                sw.Close();
            }
            catch (Exception ee)
            {
                if (ee.Source != null)
                {
                    Console.WriteLine("Exception source: {0}", ee.Source + " > YomiganaList_CollectionChanged : " + ee.Message);
                }
            }
        }
    }
}
