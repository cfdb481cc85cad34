/*
 * Runs a text-to-speech reader window: text is typed, opened or dropped into a rich text box,
 * split into one paragraph per line or sentence end, and read aloud one paragraph at a time
 * through the Text2Speech engine. Button_Play rebuilds the paragraphs, highlights the first one
 * and hands its text to the engine. The engine's status events go to Text2SpeechStateChange, whose
 * play-end case calls playNext to move the highlight and speak the next paragraph until none
 * remain. The fields tts, block, voiceKey and the three switch flags are shared by these methods,
 * and ChangeStatus sets which controls are enabled in each mode. The window also handles text file
 * open/save, find and replace, export of speech to a file, and a help browser.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Media.Animation;
using jp.seldarix.telledex.Text2Speech;
using System.Reflection;

namespace jp.seldarix.telledex.textalk
{
    using Text2Speech = global::jp.seldarix.telledex.Text2Speech.Text2Speech;

    public partial class MainWindow : System.Windows.Window
    {
        /// <summary>
        /// Speech engine, set to null by Button_Stop and at the end of reading, then recreated when
        /// needed by Button_Play and ButtonSettings_Click, and always recreated by
        /// ButtonSaveFile_Click; each new instance gets Text2SpeechStateChange subscribed.
        /// </summary>
        private Text2Speech tts;
        /// <summary>
        /// Voices keyed by voice key, filled once from the engine; indexing it with a key that is
        /// not present throws KeyNotFoundException, which Button_Play turns into an error status.
        /// </summary>
        private Dictionary<string, Voice> voices;
        /// <summary>
        /// Paragraph currently being read and highlighted; playNext removes its highlight and moves
        /// to the next one.
        /// </summary>
        private Block block;
        private int blockCnt;
        /// <summary>
        /// Captured when reading starts and reused by playNext for every later paragraph, so the
        /// voice stays the same for the whole run.
        /// </summary>
        private string voiceKey;

        /// <summary>
        /// Temp path plus product name; DeleteTempFolder removes this folder recursively when the
        /// window closes.
        /// </summary>
        private string path_tmpFolder;
        /// <summary>
        /// Brush that marks the paragraph being read, running from white at the top to a pale tint
        /// at the bottom.
        /// </summary>
        private LinearGradientBrush myVerticalGradient;
        /// <summary>
        /// Find/replace state over the document; recreated on every Find or Replace command, after
        /// a failed search and after ReplaceAll, so the next search starts over.
        /// </summary>
        private FindAndReplaceManager frm;
        /// <summary>
        /// Empty means no file is bound; Save_CmdCanExecute disables Save until Save As or a file
        /// read sets it.
        /// </summary>
        private string OpenFileName = String.Empty;
        /// <summary>
        /// Set by Button_Stop and cleared by Button_Play; playNext checks it so a play-end event
        /// arriving after Stop does not start the next paragraph.
        /// </summary>
        private bool switchStop;
        /// <summary>
        /// True between Pause and the next Play; makes Button_Play resume the engine instead of
        /// rebuilding and restarting from the first paragraph.
        /// </summary>
        private bool switchPause;
        /// <summary>
        /// True when the program was started with a file argument; playNext then closes the window
        /// after the last paragraph. Button_Stop clears it, so a manual stop keeps the window open.
        /// </summary>
        private bool switchCommandExecuted;

        /// <summary>
        /// The order matters: controls must exist before initializer reads the sliders, and the
        /// engine and voice list must exist before ini_CommandLine can start reading.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            initializer();
            ini_CommandLine();
        }

        private void ini_CommandLine()
        {
            // Element 0 is the program itself, so cla[1] is the first user argument; for example,
            // starting with notes.txt loads that file and begins reading at once.
            string[] cla = Environment.GetCommandLineArgs();
            if (cla.Length > 1)
            {
                readTextFile(cla[1]);
                switchCommandExecuted = true;
                // If the file could not be read the document stays empty and Button_Play returns
                // without doing anything.
                Button_Play(this, new RoutedEventArgs());
            }

        }
        private void initializer()
        {
            // Starts with an empty document so Blocks.Count is 0 until text arrives, which the
            // CanExecute handlers use to enable commands.
            this.SpeechText.Document.Blocks.Clear();

            // Plain string concatenation; GetTempPath ends with a separator, so this names a
            // folder directly under the temp directory.
            path_tmpFolder = System.IO.Path.GetTempPath() + System.Windows.Forms.Application.ProductName;

            tts = new Text2Speech();
            tts.Text2SpeechStatus += new Text2Speech.Text2SpeechStatusEventHandler(Text2SpeechStateChange);
            // Slider values are restored from the saved settings before the voice list is filled.
            ini_settings();
            ini_VoiceSelect();

            myVerticalGradient = new LinearGradientBrush();
            myVerticalGradient.StartPoint = new Point(0.5, 0.0);
            myVerticalGradient.EndPoint = new Point(0.5, 1.0);
            myVerticalGradient.GradientStops.Add(new GradientStop(Colors.White, 0.0));
            myVerticalGradient.GradientStops.Add(new GradientStop((Color)ColorConverter.ConvertFromString("#FFEEFFFF"), 1.0));

            // Registered with handledEventsToo set to true so these handlers still run when the
            // rich text box marks the drag events as handled itself.
            this.SpeechText.AddHandler(System.Windows.UIElement.DragOverEvent, new DragEventHandler(SpeechText_DragOver), true);
            this.SpeechText.AddHandler(System.Windows.UIElement.DropEvent, new DragEventHandler(SpeechText_Drop), true);

            ini_HelpBrowser();
        }

        private void ini_settings()
        {
            VolumeSlider.Value = Properties.Settings.Default.Volume;
            SpeedSlider.Value = Properties.Settings.Default.Speed;
        }

        private void ini_VoiceSelect()
        {
            this.voices = tts.GetVoiceList();

            // The combo box shows each voice's DispName and uses its Key as the selected value, so
            // the saved setting is matched against voice keys; if no voice has that key, nothing
            // is selected.
            VoiceSelect.ItemsSource = voices.Values;
            VoiceSelect.DisplayMemberPath = "DispName";
            VoiceSelect.SelectedValuePath = "Key";
            VoiceSelect.SelectedValue = Properties.Settings.Default.SelectedVoice.ToString();
        }

        private void ini_HelpBrowser()
        {
            // Reads the non-public AxIWebBrowser2 property through reflection to reach the
            // underlying COM browser and sets its Silent property before the first navigation,
            // which suppresses the browser's own dialogs.
            PropertyInfo axIWebBrowser2 = typeof(WebBrowser).GetProperty("AxIWebBrowser2", BindingFlags.Instance | BindingFlags.NonPublic);
            var comObj = axIWebBrowser2.GetValue(HelpBrowser, null);
            comObj.GetType().InvokeMember("Silent", BindingFlags.SetProperty, null, comObj, new object[] { true });
            // The help page is loaded from the application's base directory, not from the working
            // directory.
            HelpBrowser.Navigate(new Uri(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "help.html")));
        }

        #region Events

        #region File

        private void New_CmdExecuted(object sender, RoutedEventArgs e)
        {
            // Clearing the file name also disables Save until the text is saved under a name
            // again.
            OpenFileName = String.Empty;
            this.SpeechText.Document.Blocks.Clear();
        }

        private void Open_CmdExecuted(object sender, RoutedEventArgs e)
        {
            textOpen();
        }

        private void Save_CmdExecuted(object sender, RoutedEventArgs e)
        {
            textSave();
        }
        private void Save_CmdCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Save is allowed only when the text is bound to a file; new text must go through Save
            // As first.
            if (OpenFileName.Equals(String.Empty))
            {
                e.CanExecute = false;
                return;
            }
            else
            {
                e.CanExecute = true;
                return;
            }
        }
        private void SaveAs_CmdExecuted(object sender, RoutedEventArgs e)
        {
            textSaveAs();
        }
        private void SaveAs_CmdCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Save As, Find, Replace and Output all require at least one paragraph in the
            // document.
            if (this.SpeechText.Document.Blocks.Count > 0)
            {
                e.CanExecute = true;
                return;
            }
            else
            {
                e.CanExecute = false;
                return;
            }
        }

        private void Close_CmdExecuted(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Delete_CmdExecuted(object sender, RoutedEventArgs e)
        {
            // Replacing the selected text with an empty string removes it; the command is enabled
            // only while something is selected.
            this.SpeechText.Selection.Text = String.Empty;
        }

        private void Delete_CmdCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (!this.SpeechText.Selection.IsEmpty)
            {
                e.CanExecute = true;
                return;
            }
            else
            {
                e.CanExecute = false;
                return;
            }
        }

        private void Find_CmdExecuted(object sender, RoutedEventArgs e)
        {
            // A fresh manager over the current document is created each time, so a search always
            // starts over; the dialog opens with Show and not as a modal dialog, and Search,
            // Replace and ReplaceAll below use this manager.
            frm = new FindAndReplaceManager(this.SpeechText.Document);

            //検索ダイアログを開く
            SearchWindow win = new SearchWindow(this);
            win.Show();
        }

        private void Find_CmdCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (this.SpeechText.Document.Blocks.Count > 0)
            {
                e.CanExecute = true;
                return;
            }
            else
            {
                e.CanExecute = false;
                return;
            }
        }

        private void Replace_CmdExecuted(object sender, RoutedEventArgs e)
        {
            frm = new FindAndReplaceManager(this.SpeechText.Document);

            //置換ダイアログを開く
            ReplaceWindow win = new ReplaceWindow(this);
            win.Show();

        }
        private void Replace_CmdCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (this.SpeechText.Document.Blocks.Count > 0)
            {
                e.CanExecute = true;
                return;
            }
            else
            {
                e.CanExecute = false;
                return;
            }
        }

        #endregion

        #region speak

        private void Play_CmdExecuted(object sender, RoutedEventArgs e)
        {
            Button_Play(sender, e);
        }
        private void Play_CmdCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Play, Pause and Stop commands follow the IsEnabled state of their buttons, which
            // ChangeStatus and Text2SpeechStateChange maintain, so menu commands and buttons
            // always agree.
            if (this.PlayButton.IsEnabled)
            {
                e.CanExecute = true;
                return;
            }
            else
            {
                e.CanExecute = false;
                return;
            }
        }

        private void Pause_CmdExecuted(object sender, RoutedEventArgs e)
        {
            Button_Pause(sender, e);
        }

        private void Pause_CmdCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (this.PauseButton.IsEnabled)
            {
                e.CanExecute = true;
                return;
            }
            else
            {
                e.CanExecute = false;
                return;
            }
        }

        private void Stop_CmdExecuted(object sender, RoutedEventArgs e)
        {
            Button_Stop(sender, e);
        }
        private void Stop_CmdCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (this.StopButton.IsEnabled)
            {
                e.CanExecute = true;
                return;
            }
            else
            {
                e.CanExecute = false;
                return;
            }
        }

        private void Output_CmdExecuted(object sender, RoutedEventArgs e)
        {
            ButtonSaveFile_Click(sender, e);
        }

        private void Output_CmdCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (this.SpeechText.Document.Blocks.Count > 0)
            {
                e.CanExecute = true;
                return;
            }
            else
            {
                e.CanExecute = false;
                return;
            }
        }

        #endregion

        #region help

        private void Help_CmdExecuted(object sender, RoutedEventArgs e)
        {
            // Help is shown by switching to the help tab rather than opening a separate window.
            this.TabControl_texttalk.SelectedItem = this.tab_help;
        }

        private void MenuItem_WindowMaximized_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Maximized;
        }
        private void MenuItem_WindowMinimized_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }
        private void MenuItem_WindowNormal_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Normal;
        }
        private void MenuItem_VersionInfo_Click(object sender, RoutedEventArgs e)
        {
            VersionInfoWindow win = new VersionInfoWindow();
            win.ShowDialog();

        }


        #endregion

        #region Buttons

        /// <summary>
        /// Starts reading from the first paragraph, or resumes after a pause. Settings are saved,
        /// then the engine is created if Stop or the end of reading cleared it. The voice, volume
        /// and speed are then applied. Any exception is logged and reported as STATUS_ERROR, which
        /// stops playback.
        /// </summary>
        private void Button_Play(object sender, RoutedEventArgs e)
        {

            // Returns before anything else, so an empty document neither saves settings nor
            // changes state.
            if (this.SpeechText.Document.Blocks.Count == 0) return;

            settingSave();
            // Clears a previous Stop so playNext will move on to later paragraphs again.
            switchStop = false;

            try
            {
                if (tts == null)
                {
                    tts = new Text2Speech();
                    tts.Text2SpeechStatus += new Text2Speech.Text2SpeechStatusEventHandler(Text2SpeechStateChange);
                }


                voiceKey = Properties.Settings.Default.SelectedVoice;
                // Fallback key used when no voice has been saved; it must exist in voices or the
                // Speech call below throws.
                if (voiceKey == null) voiceKey = "openjtalk_mei_normal";

                tts.Volume = (int)VolumeSlider.Value;
                // Speed is rounded to one decimal place, with halves rounded away from zero: 1.25
                // becomes 1.3 and 1.04 becomes 1.0. SpeedSlider_ValueChanged shows the same value.
                tts.Speed = Math.Round(SpeedSlider.Value, 1, MidpointRounding.AwayFromZero);

                //pause中に再生が押された場合 再開する
                if (switchPause)
                {
                    tts.rePlay();
                    ChangeStatus("play");
                    switchPause = false;
                }
                else
                {
                    //SpeechTextの編集
                    reformRichBoxText();

                    // The rebuild drops whitespace-only lines, so a document with only blank text
                    // ends up empty here.
                    if (this.SpeechText.Document.Blocks.Count == 0) return;

                    block = this.SpeechText.Document.Blocks.FirstBlock;
                    blockCnt = 1;

                    // The padding, bold weight and gradient mark the paragraph being read;
                    // playNext resets these three properties before moving on.
                    block.Padding = new Thickness(5, 10, 5, 10);
                    block.FontWeight = FontWeights.Bold;
                    block.Background = myVerticalGradient;
                    this.SpeechText.ScrollToHome();

                    TextRange blockText = new TextRange(block.ContentStart, block.ContentEnd);

                    string text = blockText.Text;

                    if (text.Trim().Equals("")) return;

                    // Only this paragraph's text is sent; the next one is spoken when the engine
                    // reports STATUS_PLAY_END.
                    tts.Speech(text, voices[voiceKey]);
                    // Play mode makes the text box read-only, so the paragraphs cannot change
                    // while playNext walks through them.
                    ChangeStatus("play");
                }

            }
            catch (Exception exc)
            {
                if (exc.Source != null)
                {
                    Console.WriteLine("Exception source: {0} > Button_Play", exc.Source + "\n" + exc.ToString());
                }
                // Errors go through the same status handler as the engine's own events, so the
                // stop and UI reset happen in one place.
                Text2SpeechStateChange(new Text2SpeechStatusEventArgs(Text2Speech.STATUS_ERROR));
            }




        }

        /// <summary>
        /// Stops reading and discards the engine, so the next Play builds a new engine and starts
        /// from the first paragraph. switchStop is set even when there is no engine, so a late
        /// play-end event still will not advance.
        /// </summary>
        private void Button_Stop(object sender, RoutedEventArgs e)
        {

            switchStop = true;
            if (tts != null)
            {
                tts.StopSpeech();
                switchPause = false;

                ChangeStatus("stop");
                tts = null;
                // A manual stop cancels the automatic close that a command-line start would cause.
                switchCommandExecuted = false;
            }


        }

        /// <summary>
        /// Pauses only when an engine exists; switchPause makes the next Play call rePlay instead
        /// of starting over.
        /// </summary>
        private void Button_Pause(object sender, RoutedEventArgs e)
        {
            if (tts != null)
            {
                tts.PauseSpeech();
                ChangeStatus("pause");
                switchPause = true;
            }
        }

        private void ButtonSettings_Click(object sender, RoutedEventArgs e)
        {
            // The settings window belongs to the engine, so an engine is created first if none
            // exists.
            if (tts == null)
            {
                tts = new Text2Speech();
                tts.Text2SpeechStatus += new Text2Speech.Text2SpeechStatusEventHandler(Text2SpeechStateChange);
            }
            tts.SettingWindow();
        }

        /// <summary>
        /// Stops any reading, creates a fresh engine and rebuilds the paragraphs, then asks for an
        /// output file name and saves the whole document as speech. Errors are only logged here;
        /// the UI returns to stop mode when the engine reports STATUS_TTS_FILESAVED.
        /// </summary>
        private void ButtonSaveFile_Click(object sender, RoutedEventArgs e)
        {
            //読上げ中なら止めてから保存する
            Button_Stop(sender, e);
            tts = new Text2Speech();
            tts.Text2SpeechStatus += new Text2Speech.Text2SpeechStatusEventHandler(Text2SpeechStateChange);
                
            
            //SpeechTextの編集
            reformRichBoxText();

            // An empty document returns before the file dialog is shown.
            if (this.SpeechText.Document.Blocks.Count == 0) return;

            string file_name = tts.FileSaveWindow();

            // An empty name means no file was chosen, so nothing is saved.
            if (!file_name.Equals(string.Empty))
            {
                try
                {
                    // Save mode disables the play buttons, sliders and editing until the engine
                    // reports that the file is saved.
                    ChangeStatus("saveFile");

                    //SpeechTextの編集
                    reformRichBoxText();

                    string voiceKey = Properties.Settings.Default.SelectedVoice;
                    if (voiceKey == null) voiceKey = "openjtalk_mei_normal";
                    tts.Volume = (int)VolumeSlider.Value;
                    tts.Speed = Math.Round(SpeedSlider.Value, 1, MidpointRounding.AwayFromZero);

                    // Unlike reading, the whole document is passed in one call, with the
                    // paragraphs joined by line breaks in the range text.
                    tts.SaveSpeechFile(new TextRange(this.SpeechText.Document.ContentStart, this.SpeechText.Document.ContentEnd).Text,
                        voices[voiceKey],
                        file_name);
                }
                catch (Exception exc)
                {
                    if (exc.Source != null)
                    {
                        Console.WriteLine("Exception source: {0} > ButtonSaveFile_Click", exc.Source + " : " + exc.ToString());
                    }
                }
            }

        }

        #endregion

        #region WindowStatus

        /// <summary>
        /// On close, stops reading, saves the slider values and removes the temp folder; any
        /// exception is only written to the console.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            try
            {
                Button_Stop(this, new RoutedEventArgs());
                settingSave();
                DeleteTempFolder();
            }
            catch (Exception exc)
            {
                if (exc.Source != null)
                {
                    Console.WriteLine("Exception source: {0} > Window_Closing", exc.Source);
                }
            }
        }

        #endregion

        #region HelpBrowser

        private void BrowserButton_Back_Click(object sender, RoutedEventArgs e)
        {
            // Back and forward are guarded by the browser's own history checks, so clicking them
            // at the ends of the history does nothing.
            if (HelpBrowser.CanGoBack) HelpBrowser.GoBack();
        }

        private void BrowserButton_Forword_Click(object sender, RoutedEventArgs e)
        {
            if (HelpBrowser.CanGoForward) HelpBrowser.GoForward();
        }

        private void BrowserButton_Refresh_Click(object sender, RoutedEventArgs e)
        {
            HelpBrowser.Refresh();
        }

        #endregion

        #region tts

        private void player_StateChange(PlayerStatusEventArgs e)
        {
            // When the reported status is 1, reading is stopped and any pending resume is cleared.
            if (e.Status == 1)
            {
                Button_Stop(this, new RoutedEventArgs());
                switchPause = false;
            }

        }

        private void VoiceSelect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (VoiceSelect.SelectedValue != null)
            {
                // The chosen voice key is saved at once, and Button_Play reads it from the
                // settings, not from the combo box.
                Properties.Settings.Default.SelectedVoice = (string)VoiceSelect.SelectedValue;
                Properties.Settings.Default.Save();
            }
        }

        private void VolumeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The cast truncates, so a slider value of 42.9 is shown as 42, the same value
            // Button_Play sends to the engine.
            int volume = (int)VolumeSlider.Value;
            VolumeBox.Content = volume.ToString();
        }

        private void SpeedSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SpeedBox.Content = Math.Round(SpeedSlider.Value, 1, MidpointRounding.AwayFromZero).ToString();
        }

        /// <summary>
        /// Maps each engine status to status bar text, loading indicator visibility and button
        /// state. STATUS_PLAY_END is the step that keeps reading going, by calling playNext.
        /// STATUS_ERROR and STATUS_TTS_STOP both return the UI to stop mode. Status values not
        /// listed here are ignored.
        /// </summary>
        private void Text2SpeechStateChange(Text2SpeechStatusEventArgs e)
        {
            switch (e.Status)
            {
                case Text2Speech.STATUS_TTS_START:
                    //Text2Speechコンバート開始時
                    StatusBar_text.Content = "テキストを音声に変換中です";
                    loadingImage.Visibility = Visibility.Visible;
                    break;
                case Text2Speech.STATUS_TTS_END:
                    //Text2Speechコンバート終了時
                    loadingImage.Visibility = Visibility.Hidden;
                    StatusBar_text.Content = "変換が完了しました";
                    break;
                case Text2Speech.STATUS_TTS_STOP:
                    loadingImage.Visibility = Visibility.Hidden;
                    StatusBar_text.Content = "停止しました";
                    ChangeStatus("stop");
                    break;
                case Text2Speech.STATUS_TTS_PAUSE:
                    loadingImage.Visibility = Visibility.Hidden;
                    StatusBar_text.Content = "一時停止しました";
                    // Sets the buttons directly instead of calling ChangeStatus, so the sliders
                    // and editing stay as the play mode left them.
                    PlayButton.IsEnabled = true;
                    StopButton.IsEnabled = false;
                    PauseButton.IsEnabled = false;

                    break;
                case Text2Speech.STATUS_TTS_FILESAVED:
                    loadingImage.Visibility = Visibility.Hidden;
                    //save時
                    StatusBar_text.Content = "ファイルに保存しました";
                    ChangeStatus("stop");
                    break;
                case Text2Speech.STATUS_PLAYING:
                    //Text2Speech再生開始時
                    PauseButton.IsEnabled = true;
                    StatusBar_text.Content = "テキスト読上げを再生中です";
                    break;
                case Text2Speech.STATUS_PLAY_END:
                    //Text2Speech再生終了時
                    StatusBar_text.Content = "再生が終了しました";
                    // Moves to the next paragraph; this keeps reading going until playNext finds
                    // no more paragraphs or sees switchStop.
                    playNext();
                    break;
                case Text2Speech.STATUS_ERROR:
                    // Stopping first discards the engine and resets the controls; the status text
                    // is then set to the error message.
                    Button_Stop(this, new RoutedEventArgs());
                    StatusBar_text.Content = "エラーが発生しました";
                    switchPause = false;
                    break;

            }
        }

        #endregion


        /// <summary>
        /// Refuses every drag by default, and accepts it as a copy only when the first dragged file
        /// has a .txt extension, in any letter case. For example, Notes.TXT is accepted and a.csv
        /// is refused; only the first file is checked.
        /// </summary>
        private void SpeechText_DragOver(object sender, System.Windows.DragEventArgs e)
        {
            e.Effects = DragDropEffects.None;
            e.Handled = true;

            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] fn = (string[])e.Data.GetData(DataFormats.FileDrop, false);
                if (System.IO.Path.GetExtension(fn[0]).Equals(".txt", StringComparison.OrdinalIgnoreCase))
                {
                    e.Effects = DragDropEffects.Copy;
                    e.Handled = false;
                }
            }
        }

        private void SpeechText_Drop(object sender, System.Windows.DragEventArgs e)
        {
            // Only the first dropped file is read, and dropping does not start reading.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] fn = (string[])e.Data.GetData(DataFormats.FileDrop);

                readTextFile(fn[0]);
            }
        }

        #endregion

        #region Help


        /// <summary>
        /// Both overloads refresh the back and forward buttons, once when navigation starts and
        /// once when it completes.
        /// </summary>
        private void HelpBrowser_Navigate(object sender, NavigatingCancelEventArgs e)
        {
            chgHelpBrowserButton();
        }
        private void HelpBrowser_Navigate(object sender, NavigationEventArgs e)
        {
            chgHelpBrowserButton();
        }

        #endregion

        #region private function

        /// <summary>
        /// Finds the next match with the manager made by the Find or Replace command, matching case
        /// only when isCase is true. A match is selected in the text box. A miss shows a message
        /// and replaces the manager, so the next search starts from the beginning again.
        /// </summary>
        public void Search(string keyword, bool isCase)
        {
            TextRange tr;
            //検索を実行
            if (isCase)
            {
                tr = frm.FindNext(keyword, FindOptions.MatchCase);
            }
            else
            {
                tr = frm.FindNext(keyword, FindOptions.None);
            }

            try
            {
                if (tr != null)
                {
                    SpeechText.Focus();
                    SpeechText.Selection.Select(tr.Start, tr.End); //ヒットした文字を選択状態にする
                }
                else
                {
                    System.Windows.MessageBox.Show("「" + keyword + "」が見つかりませんでした。", "検索", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    frm = new FindAndReplaceManager(this.SpeechText.Document); //カーソルを選択していない位置にもどす
                }
            }
            catch (Exception exc)
            {
                if (exc.Source != null)
                {
                    Console.WriteLine("Exception source: {0} > Search", exc.Source + "\n" + exc.ToString());
                }
            }

        }

        /// <summary>
        /// Replaces the next match and selects the replaced range; a miss shows a message and
        /// resets the search like Search does. Exceptions are only logged.
        /// </summary>
        public void Replace(string keyword, string replacement, bool isCase)
        {
            try
            {
                TextRange tr;
                //検索を実行
                if (isCase)
                {
                    tr = frm.Replace(keyword, replacement, FindOptions.MatchCase);

                }
                else
                {
                    tr = frm.Replace(keyword, replacement, FindOptions.None);
                }

                if (tr != null)
                {
                    SpeechText.Focus();
                    SpeechText.Selection.Select(tr.Start, tr.End); //ヒットした文字を選択状態にする
                }
                else
                {
                    System.Windows.MessageBox.Show("「" + keyword + "」が見つかりませんでした。", "検索", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    frm = new FindAndReplaceManager(this.SpeechText.Document); //カーソルを選択していない位置にもどす
                }
            }
            catch (Exception exc)
            {
                if (exc.Source != null)
                {
                    Console.WriteLine("Exception source: {0} > Replace", exc.Source + "\n" + exc.ToString());
                }
            }

        }

        public void ReplaceAll(string keyword, string replacement, bool isCase)
        {
            int cnt;
            //置換を実行
            Action<TextRange> afterReplace = tr =>
                {
                    SpeechText.Focus();
                    SpeechText.Selection.Select(tr.Start, tr.End); //ヒットした文字を選択状態にする
                };

            try
            {
                if (isCase)
                {
                    cnt = frm.ReplaceAll(keyword, replacement, FindOptions.MatchCase, afterReplace);
                }
                else
                {
                    cnt = frm.ReplaceAll(keyword, replacement, FindOptions.None, afterReplace);
                }

                // Reports how many replacements were made, then resets the manager so a later
                // search starts from the beginning.
                System.Windows.MessageBox.Show(cnt.ToString() + "個 置換しました", "全て置換", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                frm = new FindAndReplaceManager(this.SpeechText.Document); //カーソルを選択していない位置にもどす
            }
            catch (Exception exc)
            {
                if (exc.Source != null)
                {
                    Console.WriteLine("Exception source: {0} > Replace", exc.Source + "\n" + exc.ToString());
                }
            }
        }

        /// <summary>
        /// Advances to the next paragraph after the engine finishes one. Empty paragraphs are
        /// skipped through recursion. When no paragraph is left, the engine is discarded, the UI
        /// returns to stop mode, and the window closes if reading came from the command line.
        /// </summary>
        private void playNext()
        {
            // The highlight is removed before the stop check, so a stopped run does not leave a
            // paragraph marked.
            block.Padding = new Thickness(0, 0, 0, 0);
            block.FontWeight = FontWeights.Normal;
            block.Background = Brushes.Transparent;

            if (switchStop) return;

            if (block.NextBlock != null)
            {
                block = block.NextBlock;
                TextRange blockText = new TextRange(block.ContentStart, block.ContentEnd);
                string text = blockText.Text;

                if (!text.Equals(""))
                {
                    //playStart
                    ChangeStatus("play");

                    // Scrolls the view one line so the paragraph being read stays visible.
                    SpeechText.LineDown();
                    block.Padding = new Thickness(5, 10, 5, 10);
                    block.FontWeight = FontWeights.Bold;
                    block.Background = myVerticalGradient;

                    tts.Speech(text, voices[voiceKey]);
                }
                else
                {
                    // Each consecutive empty paragraph adds one level of recursion before a
                    // non-empty one is found.
                    playNext();
                }
            }
            else
            {
                // Discarding the engine here means the next Play creates a new one and starts from
                // the first paragraph.
                tts = null;
                ChangeStatus("stop");

                if (switchCommandExecuted)
                {
                    this.Close();
                }
            }
        }

        private void settingSave()
        {
            // Stores the slider values so they are restored by ini_settings at the next start.
            Properties.Settings.Default.Volume = VolumeSlider.Value;
            Properties.Settings.Default.Speed = SpeedSlider.Value;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Sets the controls for one mode: play and saveFile lock the sliders, the voice list and
        /// editing, and stop unlocks them. Pause only changes the three buttons, leaving the rest
        /// as play left them. Any other string changes nothing.
        /// </summary>
        private void ChangeStatus(string status)
        {
            BrushConverter bc = new BrushConverter();

            switch (status)
            {
                case "play":
                    PlayButton.IsEnabled = false;
                    StopButton.IsEnabled = true;
                    PauseButton.IsEnabled = false;

                    VolumeSlider.IsEnabled = false;
                    VoiceSelect.IsEnabled = false;
                    SpeedSlider.IsEnabled = false;

                    this.SpeechText.IsReadOnly = true;
                    this.SpeechText.Background = (Brush)bc.ConvertFrom("#FFF6F6F6");
                    break;
                case "stop":
                    PlayButton.IsEnabled = true;
                    StopButton.IsEnabled = false;
                    PauseButton.IsEnabled = false;

                    VolumeSlider.IsEnabled = true;
                    VoiceSelect.IsEnabled = true;
                    SpeedSlider.IsEnabled = true;

                    this.SpeechText.IsReadOnly = false;
                    this.SpeechText.Background = Brushes.White;
                    break;
                case "pause":
                    PlayButton.IsEnabled = true;
                    StopButton.IsEnabled = true;
                    PauseButton.IsEnabled = false;
                    break;
                case "saveFile":
                    PlayButton.IsEnabled = false;
                    StopButton.IsEnabled = false;
                    PauseButton.IsEnabled = false;

                    VolumeSlider.IsEnabled = false;
                    VoiceSelect.IsEnabled = false;
                    SpeedSlider.IsEnabled = false;

                    this.SpeechText.IsReadOnly = true;
                    this.SpeechText.Background = (Brush)bc.ConvertFrom("#FFF6F6F6");
                    break;

            }

        }

        private void reformRichBoxText()
        {
            TextRange t = new TextRange(this.SpeechText.Document.ContentStart, this.SpeechText.Document.ContentEnd);
            // A line break is added after every ideographic full stop, so each sentence becomes
            // its own paragraph: a line holding two sentences that each end with one becomes two
            // paragraphs.
            string text = t.Text.Replace("。", "。" + Environment.NewLine);
            // Splits on Environment.NewLine, which is also how the range text separates existing
            // paragraphs, so old paragraph breaks are kept.
            string[] lines = text.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            this.SpeechText.Document.Blocks.Clear();
            foreach (string line in lines)
            {
                string trimedLine = line.Trim();
                // Lines are trimmed and blank ones are dropped, so no empty paragraph is produced.
                if (!trimedLine.Equals(String.Empty))
                {
                    this.SpeechText.Document.Blocks.Add(new Paragraph(new Run(trimedLine)));
                }

            }
        }

        /// <summary>
        /// Removes the temp folder and everything in it; a failure is only written to the console
        /// so closing continues.
        /// </summary>
        private void DeleteTempFolder()
        {
            try
            {
                if (System.IO.Directory.Exists(this.path_tmpFolder))
                {
                    Directory.Delete(this.path_tmpFolder, true);
                }
            }
            catch (Exception exc)
            {
                if (exc.Source != null)
                {
                    Console.WriteLine("Exception source: {0} > DeleteTempFolder", exc.Source + " : " + exc.ToString());
                }
            }
        }


        private void textSave()
        {

            // Writes only when the bound file still exists, replacing its contents with the plain
            // document text; a write error shows a message box.
            if (System.IO.File.Exists(this.OpenFileName) == true)
            {
                try
                {
                    using (System.IO.StreamWriter sw = new System.IO.StreamWriter(this.OpenFileName))
                    {
                        sw.Write(new TextRange(this.SpeechText.Document.ContentStart, this.SpeechText.Document.ContentEnd).Text);
                    }
                }
                catch (Exception)
                {
                    System.Windows.MessageBox.Show("テキストファイルの保存に失敗しました");
                }
            }

        }

        private void textSaveAs()
        {
            // Suggests textalk.txt in the user's documents folder for new text, or the current
            // file's name and folder otherwise.
            System.Windows.Forms.SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog();

            if (OpenFileName.Equals(String.Empty))
            {
                sfd.FileName = "textalk.txt";
                sfd.InitialDirectory =
                    System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
            else
            {
                sfd.FileName = System.IO.Path.GetFileName(this.OpenFileName);
                sfd.InitialDirectory = System.IO.Path.GetDirectoryName(this.OpenFileName);
            }
            sfd.Filter = "テキストファイル|*.txt";
            sfd.FilterIndex = 1;
            sfd.Title = "名前を付けてテキストを保存";
            sfd.RestoreDirectory = true;
            sfd.OverwritePrompt = true;
            sfd.CheckPathExists = true;
            if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // OpenFile can return null, so the write is attempted only with a real stream.
                System.IO.Stream stream = sfd.OpenFile();
                if (stream != null)
                {
                    try
                    {
                        //書き込みに失敗しても、writerと一緒にstreamも閉じる
                        using (System.IO.StreamWriter sw = new System.IO.StreamWriter(stream))
                        {
                            sw.Write(new TextRange(this.SpeechText.Document.ContentStart, this.SpeechText.Document.ContentEnd).Text);
                        }
                        // The file name is updated only after a successful write, which then
                        // enables Save for later edits.
                        this.OpenFileName = sfd.FileName;
                    }
                    catch (Exception)
                    {
                        System.Windows.MessageBox.Show("テキストファイルの保存に失敗しました");
                    }
                }
            }
        }

        private void textOpen()
        {
            // Only .txt files are offered; a chosen file goes through the same reading path as a
            // drop or command-line argument.
            System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();
            ofd.FilterIndex = 1;
            ofd.Filter = "テキストファイル|*.txt";
            if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                readTextFile(ofd.FileName);
            }
        }

        /// <summary>
        /// Loads a file into the text box. All bytes are read and decoded with the encoding
        /// TextEncoding.GetCode picks for them. The decoded text replaces the whole document, the
        /// file name is bound for Save, and the text is rebuilt into paragraphs. A file that does
        /// not exist is ignored; other errors are logged and shown in a message box.
        /// </summary>
        private void readTextFile(string filename)
        {
            if (System.IO.File.Exists(filename) == true)
            {
                try
                {
                    // FileShare.ReadWrite lets the file be read while another process has it open
                    // for writing.
                    System.IO.FileStream fs = new System.IO.FileStream(filename, FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite);
                    byte[] b = new byte[fs.Length];
                    fs.Read(b, 0, b.Length);
                    fs.Close();

                    System.Text.Encoding encoding = TextEncoding.GetCode(b);

                    TextRange tr = new TextRange(this.SpeechText.Document.ContentStart, this.SpeechText.Document.ContentEnd);
                    tr.Text = encoding.GetString(b);
                    this.OpenFileName = filename;

                    reformRichBoxText();

                }
                catch (Exception exc)
                {
                    if (exc.Source != null)
                    {
                        Console.WriteLine("Exception source: {0} > readTextFile", exc.Source + " : " + exc.ToString());
                    }
                    System.Windows.MessageBox.Show("テキストファイルの読み込みに失敗しました");
                }
            }
        }

        private void chgHelpBrowserButton()
        {
            // Keeps the back and forward buttons in step with the browser history, so each is
            // enabled only when that direction is possible.
            if (HelpBrowser.CanGoBack) BrowserButton_Back.IsEnabled = true;
            else BrowserButton_Back.IsEnabled = false;

            if (HelpBrowser.CanGoForward) BrowserButton_Forword.IsEnabled = true;
            else BrowserButton_Forword.IsEnabled = false;

        }



        #endregion

    }
}
