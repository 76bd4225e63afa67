/*
 * Edits one dialogue document, stored as a .voice file and an .event file under the same base
 * name, with paths kept relative to the application folder and without extension. Optional global
 * voice and event files, named in a config file whose name is kept in the current user's registry,
 * are loaded into GlobalData beside the local document. Window_Loaded loads those settings and
 * then calls New, while Open sets FileName and then loads the voice file before the event file.
 * Saving builds XML through GlobalData and mSubjectCollection and writes it with GetXmlText.
 * HasChanges compares that same text with the file on disk, and file watchers offer to reload
 * files changed outside the editor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Xml;
using Microsoft.Win32;
using System.Globalization;
using System.Threading;
using System.Windows.Threading;
using System.Windows.Markup;

namespace Voicehandler
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Character names that ExportFilter accepts. Each export or stats command sets this to an
        /// empty array, which lets every character through. The per-character export then fills it
        /// through CharacterFilter.Show before it writes.
        /// </summary>
        private static string[] mvCharacterFilter = new string[0];

        // File watcher to check for file changes
        FileSystemWatcher mpLocalVoiceFileWatcher = null;
        FileSystemWatcher mpLocalEventFileWatcher = null;
        /// <summary>
        /// The global watchers are stopped, disposed and created again each time
        /// LoadDatabaseSettings runs. OnFileChanged tells global events from local ones by
        /// comparing the sender with these two fields.
        /// </summary>
        FileSystemWatcher mpGlobalVoiceFileWatcher = null;
        FileSystemWatcher mpGlobalEventFileWatcher = null;

        // Temporary global file save delay values
        long mlGlobalFileDelay = -1000;

        // Temporary local file save delay values
        long mlLocalFileDelay = -1000;
        /// <summary>
        /// Folder that later folder dialogs start in. The two Excel export commands set it. While
        /// it is empty, the dialogs start in the application folder, or in its "lang" subfolder for
        /// speech generation.
        /// </summary>
        string msPath = "";

        public MainWindow()
        {
            // The culture is set on the window's thread before any control is created, so number
            // formatting and parsing on that thread do not follow the user's regional settings.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");

            InitializeComponent();

            // The window starts empty in voice-only mode. Window_Loaded later loads the database
            // settings and calls New(0), which replaces this state.
            New(2);


            }

        /// <summary>
        /// Reads the config file named in the registry from the application's "config" folder. It
        /// sets the global file paths, the local-ID switch, output types, triggers and facial
        /// animations, and then re-creates the global file watchers. Triggers and animations are
        /// added, not replaced, so both callers clear GlobalData first.
        /// </summary>
        public void LoadDatabaseSettings()
        {
            // Both this and SetDatabaseSettings open or create HKCU\SOFTWARE\EVLELOR\Voicehandler
            // one level at a time. CreateSubKey also creates missing keys.
            string[] appkey = {"SOFTWARE", "EVLELOR", "Voicehandler"};
			Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser;
            foreach (string item in appkey)
				key = key.CreateSubKey(item);
            string file = key.GetValue("DatabaseSettingsFile", "") as string;
            // When no name is stored, a fixed default name is used. The file is still looked up in
            // the "config" folder beside the executable.
            if (string.IsNullOrWhiteSpace(file)) file = "database_config.cfg";

            if (!string.IsNullOrWhiteSpace(file))
            {
                // Any failure while loading or reading the config, such as a missing file or bad
                // XML, is swallowed. Whatever was read before the failure stays in
                // ApplicationSettings and GlobalData.
                try
                {
                    // Load config file with database settings
                    XmlDocument doc = new XmlDocument();
                    // With no resolver, the parser fetches no external DTDs or entities.
                    doc.XmlResolver = null;
                    doc.Load(Path.GetDirectoryName(System.Windows.Application.ResourceAssembly.Location) + "\\config\\" + file);
                    // LastChild is taken as the root element, so a leading XML declaration or
                    // comment is passed over.
                    XmlNode rootnode = doc.LastChild;

                    if (rootnode.Attributes["GlobalVoiceFile"] != null)
                    {
                        // The stored path loses its extension, so "data\global.voice" becomes
                        // "data\global". Callers add ".voice" or ".event" when they read or watch
                        // the file.
                        ApplicationSettings.GlobalVoiceFile = 
                            Path.GetDirectoryName(rootnode.Attributes["GlobalVoiceFile"].Value) + "\\" +
                            Path.GetFileNameWithoutExtension(rootnode.Attributes["GlobalVoiceFile"].Value);
                    }
                    if (rootnode.Attributes["GlobalEventFile"] != null)
                    {
                        ApplicationSettings.GlobalEventFile = 
                            Path.GetDirectoryName(rootnode.Attributes["GlobalEventFile"].Value) + "\\" +
                            Path.GetFileNameWithoutExtension(rootnode.Attributes["GlobalEventFile"].Value);
                    }
                    if (rootnode.Attributes["AllowLocalId"] != null)
                    {
                        // Only the value "false", in any letter case, disables local IDs. Any
                        // other value, including "true" or a typo, enables them.
                        ApplicationSettings.DisableLocalId = (rootnode.Attributes["AllowLocalId"].Value.ToLower() == "false");
                    }

                    // Output types are cleared before reading, so loading the settings again does
                    // not repeat entries. If parsing fails before this line, the old list stays.
                    ApplicationSettings.OutputTypes.Clear();
                    if (rootnode.FirstChild != null)
                    {
                        foreach (XmlNode node in rootnode.ChildNodes)
                        {
                            if (node.Name == "OutputTypes")
                            {
                                foreach (XmlNode subnode in node.ChildNodes)
                                {
                                    // Comments, whitespace and elements without a Name attribute
                                    // are skipped.
                                    if (subnode is XmlElement && subnode.Attributes["Name"] != null) 
                                    {
                                        ApplicationSettings.OutputTypes.Add(subnode.Attributes["Name"].Value);
                                    }
                                }
                            }
                            else if (node.Name == "Triggers")
                            {
                                foreach (XmlNode subnode in node.ChildNodes)
                                {
                                    if (subnode is XmlElement && subnode.Attributes["Name"] != null)
                                    {
                                        string name = subnode.Attributes["Name"].Value;
                                        string desc = subnode.Attributes["Description"] != null ? subnode.Attributes["Description"].Value : "";
                                        // Each child element's Name attribute under a trigger is
                                        // added to that trigger's criteria list.
                                        Trigger trigger = GlobalData.AddTrigger(name, desc);

										foreach (XmlNode subnode2 in subnode.ChildNodes)
										{
											if (subnode2 is XmlElement && subnode2.Attributes["Name"] != null)
											{
												trigger.mvCriteria.Add(subnode2.Attributes["Name"].Value);
											}
										}
                                    }
                                }
                            }
                            else if (node.Name == "FacialExpressions")
                            {
                                foreach (XmlNode subnode in node.ChildNodes)
                                {
                                    if (subnode is XmlElement && subnode.Attributes["Name"] != null)
                                    {
                                        string name = subnode.Attributes["Name"].Value;
                                        string anim = subnode.Attributes["Animation"] != null ? subnode.Attributes["Animation"].Value : "";

                                        // A facial expression without an Animation attribute, or
                                        // with an empty one, is not registered.
                                        if (!string.IsNullOrEmpty(anim))
                                        {
                                            GlobalData.AddFacialAnimation(name, anim);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            // The old global watchers are turned off and disposed before new ones are made.
            // Without this, watchers for a previous config would keep prompting.
            if (mpGlobalEventFileWatcher != null)
            {
                mpGlobalEventFileWatcher.EnableRaisingEvents = false;
                mpGlobalEventFileWatcher.Dispose();
            }
            if (mpGlobalVoiceFileWatcher != null)
            {
                mpGlobalVoiceFileWatcher.EnableRaisingEvents = false;
                mpGlobalVoiceFileWatcher.Dispose();
            }
            // The watchers get the path with its extension put back, relative to the application
            // folder. TrackFileChanges adds the folder.
            if (!string.IsNullOrWhiteSpace(ApplicationSettings.GlobalEventFile)) mpGlobalEventFileWatcher = TrackFileChanges(ApplicationSettings.GlobalEventFile + ".event");
            if (!string.IsNullOrWhiteSpace(ApplicationSettings.GlobalVoiceFile)) mpGlobalVoiceFileWatcher = TrackFileChanges(ApplicationSettings.GlobalVoiceFile + ".voice");
        }

        /// <summary>
        /// Switches to another config file and stores only its file name in the registry. It then
        /// reloads settings and global data and refreshes the tabs and the subject combo boxes. The
        /// local document's subjects are not cleared here.
        /// </summary>
        private void SetDatabaseSettings(string asFile)
        {
            string[] appkey = {"SOFTWARE", "EVLELOR", "Voicehandler"};
			Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser;
            foreach (string item in appkey)
				key = key.CreateSubKey(item);
            // Only the name survives, so "D:\x\studio.cfg" is stored as "studio.cfg".
            // LoadDatabaseSettings then reads it from the application's own "config" folder.
            key.SetValue("DatabaseSettingsFile", Path.GetFileName(asFile), Microsoft.Win32.RegistryValueKind.String);
            GlobalData.ClearGlobalData();
            LoadDatabaseSettings();
            if(!string.IsNullOrWhiteSpace(ApplicationSettings.GlobalVoiceFile)) LoadVoice(ApplicationSettings.GlobalVoiceFile, true);
            if(!string.IsNullOrWhiteSpace(ApplicationSettings.GlobalEventFile)) LoadEvent(ApplicationSettings.GlobalEventFile, true);

            HideTabs();
            mSubjectCollection.UpdateComboBoxes(true);
        }

        /// <summary>
        /// Makes an enabled watcher for one file, given relative to the application folder. For
        /// "data\hero.voice" it watches the folder "&lt;app&gt;\data" with the filter "hero.voice".
        /// The caller owns the returned watcher and must disable and dispose it.
        /// </summary>
        private FileSystemWatcher TrackFileChanges(string asFile)
        {
            // Create a new FileSystemWatcher and set its properties.
            string lsPath = Path.GetDirectoryName(System.Windows.Application.ResourceAssembly.Location) + "\\";
            FileSystemWatcher watcher = new FileSystemWatcher(lsPath + Path.GetDirectoryName(asFile), Path.GetFileName(asFile));

            // Watch for changes in size and in LastWrite and CreationTime times. LastAccess is left
            // out, because the editor's own reads (HasChanges) change it.
            watcher.NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.CreationTime | NotifyFilters.Size;

            // Add event handlers.
            watcher.Changed += new FileSystemEventHandler(OnFileChanged);
            // Created and Deleted events use the same handler, so deleting or re-creating the file
            // also brings up the reload prompt. Renames are not subscribed.
            watcher.Created += new FileSystemEventHandler(OnFileChanged);
            watcher.Deleted += new FileSystemEventHandler(OnFileChanged);
            

            // Begin watching.
            watcher.EnableRaisingEvents = true;

            return watcher;
        }

        // Define the event handlers.
        private void OnFileChanged(object sender, FileSystemEventArgs e)
        {
            // Global and local events are told apart by the identity of the sender. An event from
            // any other watcher takes the local branch.
            if (sender == mpGlobalVoiceFileWatcher || sender == mpGlobalEventFileWatcher)
            {
                // The time is in milliseconds. If the last handled global event was at 5000 and
                // this one arrives at 5060, then 5100 > 5060 and the event is dropped. The start
                // value of -1000 lets the first event through.
                if ((mlGlobalFileDelay + 100) > DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond) return; // Prevent more than ten saves per second

                // The prompt runs on the watcher's thread. The timestamp below is taken after the
                // user answers, whether Yes or No, so events in the next 100 ms after that are
                // dropped.
                if (MessageBox.Show("The global .event/.voice file has been modifed outside the editor.\nDo you want to reload it?", "Database Handler", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    // Watcher events arrive on a worker thread, and LoadVoice touches the subject
                    // controls, so the clear and the reload run on the window's thread.
                    mSubjectCollection.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                    {
                        GlobalData.ClearGlobalData();
                        if(!string.IsNullOrWhiteSpace(ApplicationSettings.GlobalVoiceFile)) LoadVoice(ApplicationSettings.GlobalVoiceFile, true);
                        if(!string.IsNullOrWhiteSpace(ApplicationSettings.GlobalEventFile)) LoadEvent(ApplicationSettings.GlobalEventFile, true); 	
                        mSubjectCollection.UpdateComboBoxes(true);
                    }));
                }
                mlGlobalFileDelay = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
            }
            else
            {
                if ((mlLocalFileDelay + 100) > DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond) return; // Prevent more than ten saves per second

                Uri fullpath = new Uri(e.FullPath);
                string path = Path.GetDirectoryName(Uri.UnescapeDataString(fullpath.ToString()));

                // The prompt shows the directory taken from the event's full path, joined to
                // e.Name, the changed file's name relative to the watched folder.
                if (MessageBox.Show(path.Substring(6) + "\\" + e.Name + "\n\nThe file has been modifed outside the editor.\nDo you want to reload it?", "Database Handler", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    // Watcher events arrive on a worker thread. The reload is marshalled onto the
                    // window's dispatcher because New, LoadVoice and LoadEvent touch UI controls.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new System.Windows.Forms.MethodInvoker(() =>
                    {
                        // New(2) clears the subjects and GlobalData and disposes the local
                        // watchers, including the one that raised this event. It also switches to
                        // voice-only mode. The voice file must load before the event file, because
                        // events attach to subjects that already exist.
                        New(2);

                        LoadVoice(ApplicationSettings.FileName, false);
                        LoadEvent(ApplicationSettings.FileName, false);

                        // A new watcher replaces the one New disposed. Only the .voice file is
                        // watched again.
                        mpLocalVoiceFileWatcher = TrackFileChanges(ApplicationSettings.FileName + ".voice");
                    }));
                }
                mlLocalFileDelay = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
            }
        }

        /// <summary>
        /// Sets the voice settings tab's visibility. It ends up collapsed when EventOnly is set, or
        /// when a global event file exists, differs from the open document and local IDs are
        /// disabled. In every other case it is visible.
        /// </summary>
        private void HideTabs()
        {
            if(!string.IsNullOrWhiteSpace(ApplicationSettings.GlobalEventFile)
                && ApplicationSettings.GlobalEventFile != ApplicationSettings.FileName)
            {
                if (ApplicationSettings.DisableLocalId)
                {
                    mTabVoiceSettings.Visibility = Visibility.Collapsed;
                }
                else
                {
                    mTabVoiceSettings.Visibility = Visibility.Visible;
                }
                if (ApplicationSettings.EventOnly)
                    mTabVoiceSettings.Visibility = Visibility.Collapsed;
            }
            else
            {
                mTabVoiceSettings.Visibility = Visibility.Visible;
                if (ApplicationSettings.EventOnly)
                    mTabVoiceSettings.Visibility = Visibility.Collapsed;
            }
        }

        private void tabControl1_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // SelectionChanged also bubbles up from combo boxes and lists inside the tabs.
            // Checking the source type keeps those from refreshing the subject combo boxes.
            if (e.Source is System.Windows.Controls.TabControl)
            {
                System.Windows.Controls.TabControl lpTab = e.Source as System.Windows.Controls.TabControl;
                if (lpTab.SelectedItem == mTabSubject)
                {
                    mSubjectCollection.UpdateComboBoxes(false);
                }
            }
        }

        /// <summary>
        /// Returns true when the caller must stop: the user chose Cancel, or chose Yes and then
        /// cancelled the save dialog. Returns false when it is fine to continue, either with no
        /// changes or after the user answers No or saves. Only the .voice file is compared.
        /// </summary>
        private bool HasChanges()
        {
            if (string.IsNullOrWhiteSpace(ApplicationSettings.FileName))
            {
                // For an untitled document, the GlobalData counts plus the subject count act as
                // the test. A total of 0 means there is nothing to lose, so no prompt is shown.
                int lCount = GlobalData.GetCharacterNum(true) + GlobalData.GetEffectNum(true) + GlobalData.GetEventSceneNum(true) + GlobalData.GetOwnerNum(true) + GlobalData.GetVoiceSceneNum(true);
                lCount += mSubjectCollection.GetSubjectNum();
                if (lCount == 0) return false;
            }
            else
            {
                bool lbFile = false;
                string lsPath = Path.GetDirectoryName(System.Windows.Application.ResourceAssembly.Location) + "\\"; 
                // In event-only mode nothing is compared and lbFile stays false, so a named
                // document never prompts.
                if (!ApplicationSettings.EventOnly)
                {
                    // A named document is compared by serializing the current state without
                    // writing and checking it against the file's text. If reading the file fails
                    // for any reason, such as a deleted or locked file, it is treated as changed.
                    string lsData = SaveVoice(false);
                    try
                    {
                        StreamReader lpFile = new StreamReader(lsPath + ApplicationSettings.FileName + ".voice");
                        string ls = lpFile.ReadToEnd(); lpFile.Close();
                        // The comparison is exact. A file edited by hand that differs only in
                        // whitespace or attribute layout from GetXmlText's output counts as
                        // changed. StreamReader drops the UTF-8 byte order mark written on save,
                        // so the mark alone does not cause a difference.
                        if (ls != lsData) lbFile = true;
                    }
                    catch { lbFile = true; } // Catch file not found and others
                }
                if (!lbFile) return false;
            }
            // "data\hero" shows as "hero", and an unnamed document shows as "Untitled".
            string FileName = (string.IsNullOrWhiteSpace(ApplicationSettings.FileName)) ? "Untitled" : Path.GetFileNameWithoutExtension(ApplicationSettings.FileName);
            MessageBoxResult result = MessageBox.Show("Do you want to save the changes to " + FileName + "?", "Unsaved changes", MessageBoxButton.YesNoCancel);
            if (result == MessageBoxResult.Cancel) return true;
            else if (result == MessageBoxResult.No) return false;
            else
            {
                // When no file name exists, Yes opens Save As, and cancelling that dialog makes
                // HasChanges return true so the caller stops. A named file is saved in place.
                bool lbSave = false;
                if (string.IsNullOrWhiteSpace(ApplicationSettings.FileName))
                {
                    lbSave = SaveAs();
                }
                else
                {
                    Save();
                    lbSave = true;
                }
                return !lbSave;
            }
        }

        /// <summary>
        /// Handles the window's routed commands. New, Open and Close first ask HasChanges and stop
        /// when it returns true. Save falls back to Save As for an untitled document, and Help
        /// plays the focused subject's voice-over.
        /// </summary>
        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Command == ApplicationCommands.New)
            {
                if (HasChanges()) return;
                // FileName is cleared before New, so New's check against FileName sees no open
                // document and loads the global voice file.
                ApplicationSettings.FileName = "";
                New(2);
            }

            if (e.Command == ApplicationCommands.Save)
            {
                if (string.IsNullOrWhiteSpace(ApplicationSettings.FileName))
                {
                    SaveAs();
                }
                else
                {
                    Save();
                }
            }

            if (e.Command == ApplicationCommands.SaveAs)
            {
                SaveAs();
            }

            if (e.Command == ApplicationCommands.Open)
            {
                if (HasChanges()) return;
                // Configure open file dialog box
                Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
                dlg.DefaultExt = ".voice";
                dlg.Filter = "Voice Files|*.voice";
                
                // Show open file dialog box
                bool? result = dlg.ShowDialog();
                if (result == true)
                {
                    // The chosen path is made relative to the application folder. For app
                    // "C:\App\" and "C:\App\data\my hero.voice", MakeRelativeUri gives
                    // "data/my%20hero.voice", unescaping gives "data/my hero.voice", and the next
                    // line gives "data\my hero".
                    Uri fullpath = new Uri(dlg.FileName);
                    Uri relRoot = new Uri(Path.GetDirectoryName(System.Windows.Application.ResourceAssembly.Location) + "\\");
                    string relpath = relRoot.MakeRelativeUri(fullpath).ToString();
                    ApplicationSettings.FileName = Uri.UnescapeDataString(relpath);
                    ApplicationSettings.FileName = Path.GetDirectoryName(ApplicationSettings.FileName) + "\\" + Path.GetFileNameWithoutExtension(ApplicationSettings.FileName);
                    // New runs after FileName is set, so a global file that is the same as the
                    // opened file is not also loaded as global data. Voice loads before events
                    // because LoadEvent looks up subjects by name.
                    New(2);

                    LoadVoice(ApplicationSettings.FileName, false);
                    LoadEvent(ApplicationSettings.FileName, false);
                    // Only the .voice file gets a watcher, so outside changes to the .event file
                    // are not reported.
                    mpLocalVoiceFileWatcher = TrackFileChanges(ApplicationSettings.FileName + ".voice");
                }
            }

            if (e.Command == ApplicationCommands.Close)
            {
                if (HasChanges()) return;
                // Close raises Window_Closing, which calls HasChanges again before the window
                // really closes.
                Close();
            }

            if (e.Command == ApplicationCommands.Help)
            {
                PlayVoiceOver();
            }
        }

        /// <summary>
        /// Resets the editor. 0 loads both global files, 1 is event-only and 2 is voice-only. Every
        /// mode clears subjects, GlobalData and voice settings and disposes the local watchers. A
        /// global file is loaded only when it is set and is not the open document. Any other mode
        /// value only clears and then refreshes the sort boxes and tabs.
        /// </summary>
        private void New(int alMode)
        {
            mSubjectCollection.Clear();
            GlobalData.Clear();
            mVoiceSettingControl.Clear();
            
            if (mpLocalEventFileWatcher != null)
            {
                mpLocalEventFileWatcher.EnableRaisingEvents = false;
                mpLocalEventFileWatcher.Dispose();
            }
            if (mpLocalVoiceFileWatcher != null)
            {
                mpLocalVoiceFileWatcher.EnableRaisingEvents = false;
                mpLocalVoiceFileWatcher.Dispose();
            }

            if (alMode == 0)   // Default
            {
                ApplicationSettings.EventOnly = false;
                ApplicationSettings.VoiceOnly = false;
                mTabSubject.Visibility = Visibility.Visible;
                mTabVoiceSettings.Visibility = Visibility.Visible;
                tabControl1.SelectedIndex = 0;

                if (!string.IsNullOrWhiteSpace(ApplicationSettings.GlobalVoiceFile) && ApplicationSettings.GlobalVoiceFile != ApplicationSettings.FileName)
                    {
                        LoadVoice(ApplicationSettings.GlobalVoiceFile, true);
                        // SetLimit(8192) follows each global load that takes place, and is skipped
                        // when no global file is loaded.
                        GlobalData.SetLimit(8192);
                    }
                if (!string.IsNullOrWhiteSpace(ApplicationSettings.GlobalEventFile) && ApplicationSettings.GlobalEventFile != ApplicationSettings.FileName)
                    {
                        LoadEvent(ApplicationSettings.GlobalEventFile, true);
                        GlobalData.SetLimit(8192);
                    }
            }
            else if (alMode == 1)   // Event Only
            {
                ApplicationSettings.EventOnly = true;
                ApplicationSettings.VoiceOnly = false;
                mTabSubject.Visibility = Visibility.Collapsed;
                mTabVoiceSettings.Visibility = Visibility.Collapsed;
                // The subject tab is collapsed in this mode, so the second tab is selected.
                tabControl1.SelectedIndex = 1;

                if (!string.IsNullOrWhiteSpace(ApplicationSettings.GlobalEventFile) && ApplicationSettings.GlobalEventFile != ApplicationSettings.FileName)
                {
                    LoadEvent(ApplicationSettings.GlobalEventFile, true);
                    GlobalData.SetLimit(8192);
                }
            }
            else if (alMode == 2)   // Voice Only
            {
                ApplicationSettings.EventOnly = false;
                ApplicationSettings.VoiceOnly = true;
                mTabSubject.Visibility = Visibility.Visible;
                mTabVoiceSettings.Visibility = Visibility.Visible;
                tabControl1.SelectedIndex = 0;

                if (!string.IsNullOrWhiteSpace(ApplicationSettings.GlobalVoiceFile) && ApplicationSettings.GlobalVoiceFile != ApplicationSettings.FileName)
                {
                    LoadVoice(ApplicationSettings.GlobalVoiceFile, true);
                    GlobalData.SetLimit(8192);
                }
            }

            // HideTabs runs after the mode's own settings, so it can collapse the voice settings
            // tab that the mode just made visible.
            mSubjectCollection.UpdateSortBoxes();
            HideTabs();
        }

        /// <summary>
        /// Returns true only when the user confirms the dialog. The chosen path is stored relative
        /// to the application folder without extension, the same way Open does it, and then both
        /// files are written.
        /// </summary>
        private bool SaveAs()
        {
            // Configure save file dialog box
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.DefaultExt = ".voice";
            dlg.Filter = "Voice Files|*.voice";

            // Show save file dialog box
            bool? result = dlg.ShowDialog();
            if (result == true)
            {
                Uri fullpath = new Uri(dlg.FileName);
                Uri relRoot = new Uri(Path.GetDirectoryName(System.Windows.Application.ResourceAssembly.Location) + "\\");
                string relpath = relRoot.MakeRelativeUri(fullpath).ToString();
                ApplicationSettings.FileName = Uri.UnescapeDataString(relpath);
                ApplicationSettings.FileName = Path.GetDirectoryName(ApplicationSettings.FileName) + "\\" + Path.GetFileNameWithoutExtension(ApplicationSettings.FileName);
                Save();
            }
            return result == true;
        }

        /// <summary>
        /// Writes the .voice file and then the .event file, both named from FileName.
        /// </summary>
        private void Save()
        {
            SaveVoice(true);
            SaveEvent(true);
        }

        // The text that SaveVoice and SaveEvent write and HasChanges compares.
        private static string GetXmlText(XmlDocument apDoc)
        {
            // These settings fix the output form: one-space indent, CRLF line ends, newlines in
            // text replaced. The same data therefore always gives the same text, which HasChanges
            // relies on when it compares strings.
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.NewLineOnAttributes = false;
            settings.IndentChars = " ";
            settings.NewLineChars = "\r\n";
            settings.NewLineHandling = NewLineHandling.Replace;
            settings.Encoding = Encoding.UTF8;

            StringBuilder lpSB = new StringBuilder();

            // The writer must be disposed, which flushes it, before the builder is read. Otherwise
            // the returned text could be incomplete.
            using (XmlWriter xmlWriter = XmlWriter.Create(lpSB, settings))
            {
                apDoc.Save(xmlWriter);
            }

            return lpSB.ToString();
        }

        /// <summary>
        /// Builds the EventData document: GlobalData writes its part first, then an Events element
        /// is filled from the subjects. It returns the text and writes it to disk only when abWrite
        /// is true. No watcher is touched, because the .event file is not watched.
        /// </summary>
        private string SaveEvent(bool abWrite)
        {
            XmlDocument lpXmlDoc = new XmlDocument();
            XmlElement lpXmlRoot = lpXmlDoc.CreateElement("EventData");
            lpXmlDoc.AppendChild(lpXmlRoot);
            GlobalData.SaveEvent(lpXmlRoot, lpXmlDoc);

            XmlElement lpXmlEvents = lpXmlDoc.CreateElement("Events");
            lpXmlRoot.AppendChild(lpXmlEvents);
            mSubjectCollection.SaveEvents(lpXmlEvents, lpXmlDoc);

            string lsData = GetXmlText(lpXmlDoc);

            // The .event file sits beside the .voice, under the same name.
            if (abWrite)
            {
                string lsPath = Path.GetDirectoryName(System.Windows.Application.ResourceAssembly.Location) + "\\";
                // The existing file is overwritten. With Encoding.UTF8 the writer puts a byte
                // order mark at the start.
                using (StreamWriter lpFile = new StreamWriter(lsPath + ApplicationSettings.FileName + ".event", false, Encoding.UTF8))
                    lpFile.Write(lsData);
            }
            return lsData;
        }

        /// <summary>
        /// Builds the VoiceData document from GlobalData and the subjects and returns its text.
        /// When abWrite is true, it also warns about subjects without a character and writes the
        /// file while the local watcher is off. HasChanges calls it with false so the same text can
        /// be compared.
        /// </summary>
        private string SaveVoice(bool abWrite)
        {
            XmlDocument lpXmlDoc = new XmlDocument();
            XmlElement lpXmlRoot = lpXmlDoc.CreateElement("VoiceData");
            lpXmlDoc.AppendChild(lpXmlRoot);
            GlobalData.SaveVoice(lpXmlRoot, lpXmlDoc);

            XmlElement lpXmlVoices = lpXmlDoc.CreateElement("Subjects");
            lpXmlRoot.AppendChild(lpXmlVoices);
            mSubjectCollection.Save(lpXmlVoices, lpXmlDoc);

            // The flag is read only after mSubjectCollection.Save has run. The warning appears
            // only on a real write, never during the HasChanges comparison.
            if (GlobalData.CharacterNameError && abWrite)
            {
                MessageBox.Show("Warning: One or more of the Subjects does not have a Character selected");
            }

            string lsData = GetXmlText(lpXmlDoc);

            if (abWrite)
            {
                // The timestamp is set and the old watcher is disposed before writing, and a new
                // watcher is made only afterwards. This way the editor's own write does not
                // trigger a reload prompt.
                mlLocalFileDelay = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
                if (mpLocalVoiceFileWatcher != null)
                {
                    mpLocalVoiceFileWatcher.EnableRaisingEvents = false;
                    mpLocalVoiceFileWatcher.Dispose();
                }
                string lsPath = Path.GetDirectoryName(System.Windows.Application.ResourceAssembly.Location) + "\\";
                using(StreamWriter lpFile = new StreamWriter(lsPath + ApplicationSettings.FileName + ".voice", false, Encoding.UTF8))
                    lpFile.Write(lsData);
                mpLocalVoiceFileWatcher = TrackFileChanges(ApplicationSettings.FileName + ".voice");
            }
            return lsData;
        }

        /// <summary>
        /// Walks the text from one double quote to the next and switches between outside and inside
        /// a quoted part each time. Inside quotes, &lt; and &gt; become entities so attribute
        /// values parse. For &lt;A T="a&lt;b"&gt; the result is &lt;A T="a&amp;lt;b"&gt;. Text
        /// after the last quote is copied unchanged.
        /// </summary>
        private string EscapeCharacters(string asSrc)
        {
            string lsNew = "";
            bool lbString = false;
            int liPos = 0;
            while (true)
            {
                int index = asSrc.IndexOf('"', liPos);
                if (index == -1)
                {
                    lsNew += asSrc.Substring(liPos, asSrc.Length - liPos);
                    break;
                }
                if (lbString)
                {
                    string temp = asSrc.Substring(liPos, index - liPos + 1);
                    temp = temp.Replace("<", "&lt;");
                    temp = temp.Replace(">", "&gt;");
                    lsNew += temp;
                }
                else
                {
                    lsNew += asSrc.Substring(liPos, index - liPos + 1);
                }
                lbString = !lbString;
                liPos = index + 1;
            }
            return lsNew;
        }

        /// <summary>
        /// Reads "&lt;app&gt;\&lt;name&gt;.voice", escapes it and parses it. If reading or parsing
        /// fails, a short error is shown and nothing changes. Global data always goes to
        /// GlobalData. Subjects elements are loaded into the collection only for a local file. An
        /// error after parsing shows the message and stack trace, and whatever had loaded stays.
        /// </summary>
        private void LoadVoice(string asFilename, bool abGlobal)
        {
            // Open XML file
            XmlDocument lpXmlDoc = new XmlDocument();
            lpXmlDoc.XmlResolver = null;
            try
            {
                string lsPath = Path.GetDirectoryName(System.Windows.Application.ResourceAssembly.Location) + "\\";
                StreamReader lpFile = new StreamReader(lsPath + asFilename + ".voice");
                string lsData = lpFile.ReadToEnd(); lpFile.Close();
                lsData = EscapeCharacters(lsData);
                lpXmlDoc.LoadXml(lsData);
            }
            catch (Exception e)
            {
                if(abGlobal) MessageBox.Show("Error: Could not load global voice file");
                else MessageBox.Show("Error: Could not load voice file");
                return;
            }
            try
            {
                // Go to root node and start reading xml file
                XmlNode lpRootNode = lpXmlDoc.LastChild;
                GlobalData.LoadVoice(lpRootNode, abGlobal);
                if (!abGlobal)
                {
                    foreach (XmlNode lpNode in lpRootNode.ChildNodes)
                    {
                        if (lpNode.Name == "Subjects")
                        {
                            mSubjectCollection.Load(lpNode);
                        }
                    }
                }

                mSubjectCollection.UpdateSortBoxes();
            }
            catch (Exception e)
            {
                if (abGlobal) MessageBox.Show("Error: Could not load global voice file (" + e.Message + ")\n" + e.StackTrace);
                else MessageBox.Show("Error: Could not load voice file (" + e.Message + ")\n" + e.StackTrace);
            }
        }

        /// <summary>
        /// Reads and parses "&lt;app&gt;\&lt;name&gt;.event" in the same way as LoadVoice. Unlike
        /// LoadVoice, exceptions after parsing are not caught here and reach the caller.
        /// </summary>
        private void LoadEvent(string asFilename, bool abGlobal)
        {
            // Open XML file
            XmlDocument lpXmlDoc = new XmlDocument();
            lpXmlDoc.XmlResolver = null;
            try
            {
                string lsPath = Path.GetDirectoryName(System.Windows.Application.ResourceAssembly.Location) + "\\";
                StreamReader lpFile = new StreamReader(lsPath + asFilename + ".event");
                string lsData = lpFile.ReadToEnd(); lpFile.Close();
                lsData = EscapeCharacters(lsData);
                lpXmlDoc.LoadXml(lsData);
            }
            catch (Exception e)
            {
                if (abGlobal) MessageBox.Show("Error: Could not load global event file");
                else MessageBox.Show("Error: Could not load event file");
                return;
            }
            // Go to root node and start reading xml file
            XmlNode lpRootNode = lpXmlDoc.LastChild;
            GlobalData.LoadEvents(lpRootNode, abGlobal);
            if (!abGlobal)
            {
                foreach (XmlNode lpNode in lpRootNode.ChildNodes)
                {
                    if (lpNode.Name == "Events")
                    {
                        foreach (XmlNode lpSubNode in lpNode.ChildNodes)
                        {
                            if (lpSubNode is XmlElement)
                            {
                                string lsOutput = "";
                                if (lpSubNode.Attributes["Output"] != null) lsOutput = lpSubNode.Attributes["Output"].Value;
                                // A missing OutputType counts as "0". Only events with a non-empty
                                // Output and type "0" are attached, to the subject whose name
                                // matches Output. Unmatched events and other types are skipped,
                                // and subjects must already be loaded from the .voice file.
                                string lsOutputType = "0";
                                if (lpSubNode.Attributes["OutputType"] != null) lsOutputType = lpSubNode.Attributes["OutputType"].Value;
                                if (lsOutput != "" && lsOutputType == "0")
                                {
                                    SubjectControl lpSubject = mSubjectCollection.GetSubject(lsOutput);
                                    if (lpSubject != null)
                                    {
                                        lpSubject.LoadEvent((lpSubNode as XmlElement));
                                    }
                                    else
                                    {
                                        // Event subject not found in voice file
                                    }
                                }
                                else
                                {
                                    // All other output types
                                }
                            }
                            else
                            {
                                // Event subject not an element
                            }
                        }
                    }
                }
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Closing is cancelled whenever HasChanges says to stop, including when the user
            // cancels the save prompt.
            e.Cancel = HasChanges();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Global data is cleared before the settings load, because LoadDatabaseSettings adds
            // triggers and animations without clearing. New(0) then loads the global files into
            // the default mode.
            GlobalData.ClearGlobalData();
            LoadDatabaseSettings();

            New(0);
        }

        /// <summary>
        /// Lets the user pick a config file. Only its file name is kept, so it must sit in the
        /// application's "config" folder to be found.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Configure open file dialog box
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.FileName = "database_settings.cfg";
            dlg.Filter = "Config File|*.cfg";
            
            // Show open file dialog box
            bool? result = dlg.ShowDialog();
            if (result == true)
            {
                SetDatabaseSettings(dlg.FileName);
            }
        }

        #region Column visibility toggle

        private void mCbExtended_Checked(object sender, RoutedEventArgs e)
        {
            // Both check boxes are read on each call, so the two settings stay in step whichever
            // box raised the event.
            ApplicationSettings.ColumnView = mCbExtended.IsChecked.Value;
            ApplicationSettings.HideOptions = mCbHideOption.IsChecked.Value;
            mSubjectCollection.UpdateView();
        }
        #endregion

        private void MenuItem_Click_1(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();
            fbd.Description = "Select a folder to save the generated speech files to:";
            if (string.IsNullOrWhiteSpace(msPath))
            {
                // The first default for speech output is the "lang" folder beside the executable.
                // This command does not update msPath.
                fbd.SelectedPath = Path.Combine(Path.GetDirectoryName(System.Windows.Application.ResourceAssembly.Location), "lang");
            }
            else
            {
                fbd.SelectedPath = msPath;
            }
            System.Windows.Forms.DialogResult result = fbd.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                GenerateSpeech lpSpeech = new GenerateSpeech();
                // The last argument is true only when the sender is mAutoGenerate2. Generation
                // starts before the dialog is shown modally.
                lpSpeech.BeginGenerateSpeech(mSubjectCollection, fbd.SelectedPath, sender == mAutoGenerate2);
                lpSpeech.ShowDialog();
            }
        }

        /// <summary>
        /// Passed as a delegate to ExcelExporter. An empty filter accepts every line; otherwise
        /// msCharacter must exactly match a listed name, letter case included.
        /// </summary>
        private static bool ExportFilter(ExcelLineData apData)
        {
            if (mvCharacterFilter.Length == 0) return true;
            foreach (string ls in mvCharacterFilter)
                if (ls == apData.msCharacter) return true;
            return false;
        }

        /// <summary>
        /// Collects per-character stats for the chosen folder with no filter and shows them as a
        /// fixed-width table. Only characters with a word count above 0 are listed, and the totals
        /// add up only those listed rows.
        /// </summary>
        private void MenuItem_Stats(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();
            fbd.Description = "Get stats for voice files in folder:";
            if (string.IsNullOrWhiteSpace(msPath))
            {
                fbd.SelectedPath = Path.GetDirectoryName(System.Windows.Application.ResourceAssembly.Location);
            }
            else
            {
                fbd.SelectedPath = msPath;
            }
            System.Windows.Forms.DialogResult result = fbd.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                ExcelExporter lpExporter = new ExcelExporter();
                mvCharacterFilter = new string[0];
                List<KeyValuePair<string, ExcelCharacterData>> lvStats = lpExporter.GetDirectoryStats(fbd.SelectedPath, ExportFilter);

                int liNumWidth = 4;
                int liNameWidth = 40;
                int liCountWidth = 15;
                int liNum = 0;

                string content = "ID.".PadRight(liNumWidth);
                content += "Display Name".PadRight(liNameWidth);
                content += "Actor".PadRight(liNameWidth);
                content += "Line Count".PadRight(liCountWidth+5);
                content += "Word Count".PadRight(liCountWidth);

                content += "\n\n";

                long llLines = 0;
                long llWords = 0;
                long llWIP = 0;

                foreach (KeyValuePair<string, ExcelCharacterData> pair in lvStats)
                {
                    if (pair.Value.mlWordCount > 0)
                    {
                        liNum++;
                        // The number column is 4 wide, so "1. " becomes " 1. " and "10. " just
                        // fits. From 100 on, "100. " is 5 wide and pushes the rest of the row
                        // right.
                        content += (liNum.ToString() + ". ").PadLeft(liNumWidth);
                        content += pair.Value.msDisplayName.PadRight(liNameWidth);
                        if (string.IsNullOrWhiteSpace(pair.Value.msActor))
                            content += "<none>".PadRight(liNameWidth);
                        else content += pair.Value.msActor.PadRight(liNameWidth);
                        // The line count is right-aligned in 10 columns and the word count in 20,
                        // to line up under the header's 20- and 15-wide labels.
                        content += pair.Value.mlLineCount.ToString().PadLeft(liCountWidth-5);
                        content += pair.Value.mlWordCount.ToString().PadLeft(liCountWidth+5);
                        llLines += pair.Value.mlLineCount;
                        llWords += pair.Value.mlWordCount;
                        llWIP += pair.Value.mlWIP;
                        content += "\n";
                    }
                }

                // The leading newline counts toward PadRight(20), so each label and its padding
                // fill 19 visible columns.
                content += "\nTotal Lines: ".PadRight(20) + llLines;
                content += "\nTotal Words: ".PadRight(20) + llWords;
                content += "\nWIP Lines Left: ".PadRight(20) + llWIP;

                StatMessageBox.Show(content);
            }
        }

        /// <summary>
        /// Asks first whether to export only non-recorded lines, then asks for the source folder
        /// and the target .xlsx file. The folder is remembered in msPath even if the save dialog is
        /// cancelled. The filter is reset, so all characters are exported.
        /// </summary>
        private void MenuItem_ExportFolder(object sender, RoutedEventArgs e)
        {
            bool lbOnlyWip = false;
            // Answering Yes exports the non-recorded (WIP) lines only.
            if (MessageBox.Show("Do you want to export non-recorded lines only?", "Lines", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                lbOnlyWip = true;

            System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();
            fbd.Description = "Select folder to export to XLS:";
            if (string.IsNullOrWhiteSpace(msPath))
            {
                fbd.SelectedPath = Path.GetDirectoryName(System.Windows.Application.ResourceAssembly.Location);
            }
            else
            {
                fbd.SelectedPath = msPath;
            }
            System.Windows.Forms.DialogResult result = fbd.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
                msPath = fbd.SelectedPath;
                dlg.DefaultExt = ".xlsx";
                dlg.Filter = "Excel File|*.xlsx";

                bool? result2 = dlg.ShowDialog();
                if (result2 == true)
                {
                    ExcelExporter lpExporter = new ExcelExporter();
                    mvCharacterFilter = new string[0];
                    lpExporter.SaveDirectory(dlg.FileName, fbd.SelectedPath, ExportFilter, lbOnlyWip);
                }
            }
        }

        /// <summary>
        /// Collects stats for the folder, lets the user pick characters through
        /// CharacterFilter.Show, which writes the picks into mvCharacterFilter, and exports only
        /// those characters. Nothing is exported when the picker or the save dialog is cancelled.
        /// </summary>
        private void MenuItem_ExportCharacter(object sender, RoutedEventArgs e)
        {
            bool lbOnlyWip = false;
            if (MessageBox.Show("Do you want to export non-recorded lines only?", "Lines", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                lbOnlyWip = true;

            System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();
            fbd.Description = "Select folder to export to XLS:";
            if (string.IsNullOrWhiteSpace(msPath))
            {
                fbd.SelectedPath = Path.GetDirectoryName(System.Windows.Application.ResourceAssembly.Location);
            }
            else
            {
                fbd.SelectedPath = msPath;
            }
            System.Windows.Forms.DialogResult result = fbd.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                msPath = fbd.SelectedPath;
                ExcelExporter lpExporter = new ExcelExporter();
                mvCharacterFilter = new string[0];
                List<KeyValuePair<string, ExcelCharacterData>> list = lpExporter.GetDirectoryStats(fbd.SelectedPath, ExportFilter);
                // The array is as long as the whole stats list but filled only with names that
                // have lines. With 5 characters of which 2 have no lines, it holds 3 names
                // followed by 2 nulls.
                string[] characters = new string[list.Count];
                int num = 0;
                foreach (KeyValuePair<string, ExcelCharacterData> pair in list)
                {
                    if (pair.Value.mlLineCount > 0) characters[num++] = pair.Key;
                }
                if (CharacterFilter.Show(characters, out mvCharacterFilter))
                {
                    Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
                    dlg.DefaultExt = ".xlsx";
                    dlg.Filter = "Excel File|*.xlsx";

                    bool? result2 = dlg.ShowDialog();
                    if (result2 == true)
                    {
                        lpExporter = new ExcelExporter();
                        lpExporter.SaveDirectory(dlg.FileName, fbd.SelectedPath, ExportFilter, lbOnlyWip);
                    }
                }
            }
        }

        private void mSubjectCollection_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Deletes .ogg files in the chosen folder, not in subfolders, whose base name is not among
        /// the subjects' file names. It also deletes each one's matching .anno file in a "lipsync"
        /// subfolder. Nothing happens unless the user confirms.
        /// </summary>
        private void MenuItem_Clean(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();
            fbd.Description = "Folder to delete old voice files in:";
            if (string.IsNullOrWhiteSpace(msPath))
            {
                fbd.SelectedPath = Path.GetDirectoryName(System.Windows.Application.ResourceAssembly.Location);
            }
            else
            {
                fbd.SelectedPath = msPath;
            }
            System.Windows.Forms.DialogResult result = fbd.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                if (MessageBox.Show("This will delete any voice files (.ogg) that are not part of the current (.voice) file Do you want to continue?", "Warning: Want to continue?", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    HashSet<string> names = mSubjectCollection.GetFileNames();
                    string[] files = Directory.GetFiles(fbd.SelectedPath, "*.ogg");

                    List<string> vd = new List<string>();
                    foreach (string file in files)
                    {
                        string name = Path.GetFileNameWithoutExtension(file).ToLower();
                        // Names are compared in lower case, as GetFileNames returns them.
                        if (!names.Contains(name))
                        {
                            vd.Add(file);
                        }
                    }
                    // When every .ogg file would be deleted, a second confirmation is asked, and
                    // No returns before anything is deleted. An empty folder skips this prompt and
                    // deletes nothing.
                    if (vd.Count == files.Length && files.Length > 0)
                    {
                        if (MessageBox.Show("Warning: None of the files in the folder '" + 
                            Path.GetFileName(fbd.SelectedPath) + "' matched the voice file '" + 
                            Path.GetFileName(ApplicationSettings.FileName) + "'. All " + 
                            vd.Count + " files will be deleted. Do you still want to continue?", "Warning: Want to continue?", MessageBoxButton.YesNo) == MessageBoxResult.No)
                        {
                            return;
                        }
                    }

                    foreach (string s in vd)
                    {
                        File.Delete(s);

                        // For "C:\lang\hero_01.ogg" this is "C:\lang\lipsync\hero_01.anno".
                        string lipFile = Path.Combine(Path.Combine(Path.GetDirectoryName(s), "lipsync"), Path.GetFileNameWithoutExtension(s) + ".anno");
                        if (File.Exists(lipFile))
                        {
                            File.Delete(lipFile);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs for the Help command. It finds the SubjectControl containing the focused element
        /// and calls its test button handler. Nothing happens when focus is outside any subject.
        /// </summary>
        private void PlayVoiceOver()
        {
            IInputElement focus = FocusManager.GetFocusedElement(this);
            SubjectControl sc = GetParentSubject(focus);
            if (sc != null)
                sc.mBtnVOTest_Click(null, new RoutedEventArgs());
        }

        /// <summary>
        /// Climbs the logical tree through FrameworkElement.Parent until it reaches a
        /// SubjectControl. It returns null at a null parent or at an element that is not a
        /// FrameworkElement, such as a ContentElement.
        /// </summary>
        private SubjectControl GetParentSubject(IInputElement aObject)
        {
            if (aObject == null) return null;
            if (aObject is SubjectControl) return aObject as SubjectControl;
            else if (aObject is FrameworkElement)
            {
                return GetParentSubject((aObject as FrameworkElement).Parent as IInputElement);
            }
            return null;
        }

        private void MenuItem_Click_2(object sender, RoutedEventArgs e)
        {
            // File name generation is left wholly to the subject collection.
            mSubjectCollection.AutogenerateFileNames();
        }
    }
}
