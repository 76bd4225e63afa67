/*
 * Code-behind for one editable sound line in a WPF editor: a text box with timing, volume, effect,
 * facial-expression and file-name fields that round-trips to a "Sound" XML element. Load fills the
 * fields and records the loaded text as the baseline for HasChanged. Save writes only values that
 * differ from the defaults Load falls back to, so a load/save cycle reproduces the same
 * attributes. File-name generation and the Return and Remove handlers climb the visual tree to the
 * owning VoiceControl and SubjectControl, so they rely on a fixed nesting of Grids between these
 * controls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Windows.Media;
using System.IO;
using System.Xml;
using System.Windows.Media.Animation;

namespace Voicehandler
{
    /// <summary>
    /// Interaction logic for SoundControl.xaml
    /// </summary>
    public partial class SoundControl : UserControl
    {
        /// <summary>
        /// Reports a change if the enclosing SubjectControl or VoiceControl reports one, or if the
        /// text differs from the baseline stored by Load. The || chain stops querying once a true
        /// is found. Until Load runs, sDefaultValue is null and a WPF TextBox's Text is never null,
        /// so a control that was never loaded always counts as changed.
        /// </summary>
        public bool HasChanged()
        {
            SubjectControl lpSubject = App.GetFirstParentOfType(this, typeof(SubjectControl)) as SubjectControl;
            VoiceControl lpVoice = App.GetFirstParentOfType(this, typeof(VoiceControl)) as VoiceControl;
            bool lbChanged = false;

            if(lpSubject != null)
                lbChanged = lbChanged || lpSubject.HasChanged();
            if(lpVoice != null)
                lbChanged = lbChanged || lpVoice.HasChanged();

            lbChanged = lbChanged || sDefaultValue != mTxtText.Text;

            return lbChanged;
        }

        /// <summary>
        /// Baseline text captured by Load; HasChanged compares only mTxtText against it, not the
        /// other fields.
        /// </summary>
        public string sDefaultValue = null;
        /// <summary>
        /// Kept from Load and rewritten by Save only when HasChanged is true or no stamp exists
        /// yet, so saving an unchanged line keeps its old stamp.
        /// </summary>
        private string msTimestamp = null;
        
        /// <summary>
        /// The layout is chosen once, from ApplicationSettings.ColumnView at construction; a later
        /// change to that setting only takes effect if SetupSimpleView or SetupAdvancedView is
        /// called again.
        /// </summary>
        public SoundControl()
        {
            InitializeComponent();

            if(ApplicationSettings.ColumnView)
            {
                SetupAdvancedView();
            }
            else
            {
                SetupSimpleView();
            }
        }

        public void SetupSimpleView()
        {
            // Widens the text and numeric boxes by the same 132 units and moves the Remove button
            // right by that amount, e.g. text width 424+132=556 and Remove left margin
            // 453+132=585.
            int lnExtra = 132;
            mTxtText.Margin = new Thickness(26, 0, 0, 0);
            mTxtText.Width = (424+lnExtra);

            mTxtPadding.Width = (33+lnExtra);
            mTxtEffectOffset.Width = (33+lnExtra);
            mTxtFacialPadding.Width = (34+lnExtra);

            Remove.Margin = new Thickness(453+lnExtra,0,2,0);

            mOptionExpander.Visibility = ApplicationSettings.HideOptions ? System.Windows.Visibility.Hidden : System.Windows.Visibility.Visible;
            if (ApplicationSettings.HideOptions)
                mOptionExpander.IsExpanded = false;
        }

        /// <summary>
        /// Restores the narrower fixed widths and always shows the options expander, whatever
        /// HideOptions says.
        /// </summary>
        public void SetupAdvancedView()
        {
            mTxtText.Width = 424;

            mTxtPadding.Width = 56;
            mTxtEffectOffset.Width = 56;
            mTxtFacialPadding.Width = 57;

            Remove.Margin = new Thickness(453,0,2,0);

            mOptionExpander.Visibility = System.Windows.Visibility.Visible;
        }
        
        private XmlAttribute CreateAttribute(XmlDocument apDoc, string asName, string asContent)
        {
            XmlAttribute lpAttribute = apDoc.CreateAttribute(asName);

            lpAttribute.Value = asContent;

            return lpAttribute;
        }

        public void Save(XmlElement apElement, XmlDocument apDoc)
        {
            XmlElement lpSound = apDoc.CreateElement("Sound");

            apElement.AppendChild(lpSound);

            XmlAttributeCollection lcAtt = lpSound.Attributes;

            string lsText = mTxtText.Text;

            // Each sequence in the first array is replaced by the one at the same index in the
            // second, in array order, so a later pair also acts on text produced by an earlier
            // pair. Both arrays must stay the same length.
            string[] lsFaultyChains = new []{ "”", "＂", "‟", "’", "…", "–","—","—","-","—","̵ ","̵", "–", "-", "└" };
            string[] lsCorrections = new []{ "\"", "\"", "\"", "'", "...", "└","-","-","-","-","-","-","-","-", "—" };
            for (int i = 0; i < lsFaultyChains.Length; ++i)
            {         
                lsText = lsText.Replace(lsFaultyChains[i], lsCorrections[i]);
            }
            lcAtt.Append(CreateAttribute(apDoc, "Text", lsText));
            
            // Each optional attribute is written only when it differs from the default Load
            // substitutes when it is missing (empty, "0", "1", HasVoice true, EndsAfterExtraEffect
            // false). Comparisons are on raw text, so "0.0" is not treated as "0" and is written.
            if(!string.IsNullOrWhiteSpace(mTxtEffect.Text))
                lcAtt.Append(CreateAttribute(apDoc, "ExtraEffectFile", mTxtEffect.Text));
            if(mTxtEffectOffset.Text != "0")
                lcAtt.Append(CreateAttribute(apDoc, "ExtraEffectOffset", mTxtEffectOffset.Text));

            if(mTxtVoiceOffset.Text != "0")
                lcAtt.Append(CreateAttribute(apDoc, "VoiceOffset", mTxtVoiceOffset.Text));

            if(mTxtTextOffset.Text != "0")
                lcAtt.Append(CreateAttribute(apDoc, "TextOffset", mTxtTextOffset.Text));

            if(mTxtPadding.Text != "0")
                lcAtt.Append(CreateAttribute(apDoc, "EndPadding", mTxtPadding.Text));

            if(mTxtFacialPadding.Text != "0")
                lcAtt.Append(CreateAttribute(apDoc, "FacialExpressiongPadding", mTxtFacialPadding.Text));

            if(mTxtVolume.Text != "1")
                lcAtt.Append(CreateAttribute(apDoc, "Volume", mTxtVolume.Text));

            if(mTxtReverb.Text != "1")
                lcAtt.Append(CreateAttribute(apDoc, "ReverbVolume", mTxtReverb.Text));

            // IsChecked.Value throws if the checkbox is ever in the indeterminate (null) state.
            if(mCbHasVoice.IsChecked.Value == false)
                lcAtt.Append(CreateAttribute(apDoc, "HasVoice", "False"));
            
            if(mCbEndAfterEffect.IsChecked.Value == true)
                lcAtt.Append(CreateAttribute(apDoc, "EndsAfterExtraEffect", "True"));

            if (!string.IsNullOrWhiteSpace(mTxtSecondEffect.Text))
                lcAtt.Append(CreateAttribute(apDoc, "SecondExtraEffect", mTxtSecondEffect.Text));

            if(!string.IsNullOrWhiteSpace(mTxtFileName.Text))
                lcAtt.Append(CreateAttribute(apDoc, "FileName", mTxtFileName.Text));

            // Unparseable or zero values both end up as 0 and are left out. The value is
            // re-serialised with float.ToString, which follows the current culture's decimal
            // separator.
            float lfStart = 0, lfEnd = 0;
            if (!float.TryParse(mTxtSecondStart.Text, out lfStart))
                lfStart = 0;
            if (!float.TryParse(mTxtSecondEnd.Text, out lfEnd))
                lfEnd = 0;

            if (lfStart != 0)
                lcAtt.Append(CreateAttribute(apDoc, "SecondExtraEffectStart", lfStart.ToString()));
            if (lfEnd != 0)
                lcAtt.Append(CreateAttribute(apDoc, "SecondExtraEffectEnd", lfEnd.ToString()));
            
            // Add time stamp
            if (HasChanged() || msTimestamp == null)
            {
                msTimestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
            }

            lcAtt.Append(CreateAttribute(apDoc, "Timestamp", msTimestamp));

            // The combo box shows the display name, while the file stores the mapped value from
            // GlobalData.mvFacialAnimations; "Default" and names missing from the map write no
            // attribute.
            if (mCbFacialExpression.SelectedItem != null)
            {
                string lsCurrent = (mCbFacialExpression.SelectedItem as ComboBoxItem).Content.ToString();

                if (lsCurrent != "Default")
                {
                    if (GlobalData.mvFacialAnimations.ContainsKey(lsCurrent))
                        lcAtt.Append(CreateAttribute(apDoc, "FacialExpression", GlobalData.mvFacialAnimations[lsCurrent]));
                }
            }
        }

        /// <summary>
        /// Returns asDefault only when the attribute is absent; an attribute present with an empty
        /// value returns the empty string.
        /// </summary>
        private static string GetAttributeValue(XmlNode apNode, string name, string asDefault)
        {
            if (apNode.Attributes[name] == null)
                return asDefault;
            return apNode.Attributes[name].Value;
        }

        public void Load(XmlNode apData)
        {
            mTxtText.Text = GetAttributeValue(apData, "Text", "");
            mTxtVoiceOffset.Text = GetAttributeValue(apData, "VoiceOffset", "0");
            mTxtTextOffset.Text = GetAttributeValue(apData, "TextOffset", "0");
            mTxtPadding.Text = GetAttributeValue(apData, "EndPadding", "0");
            mCbHasVoice.IsChecked = (GetAttributeValue(apData, "HasVoice", "True").ToLower() == "true");
            mTxtFacialPadding.Text = GetAttributeValue(apData, "FacialExpressiongPadding", "0");
            mTxtVolume.Text = GetAttributeValue(apData, "Volume", "1");
            mTxtReverb.Text = GetAttributeValue(apData, "ReverbVolume", "1");
            mTxtSecondEffect.Text = GetAttributeValue(apData, "SecondExtraEffect", "");
            msTimestamp = GetAttributeValue(apData, "Timestamp", null);

            // Taken right after the text is loaded, so HasChanged measures edits against the
            // file's text.
            sDefaultValue = mTxtText.Text;

            // When the Effect attribute exists it wins over ExtraEffectFile; likewise EffectOffset
            // wins over ExtraEffectOffset.
            if (apData.Attributes["Effect"] != null) 
                mTxtEffect.Text = GetAttributeValue(apData, "Effect", "");
            else
                mTxtEffect.Text = GetAttributeValue(apData, "ExtraEffectFile", "");

            if (apData.Attributes["EffectOffset"] != null)
                mTxtEffectOffset.Text = GetAttributeValue(apData, "EffectOffset", "0");
            else
                mTxtEffectOffset.Text = GetAttributeValue(apData, "ExtraEffectOffset", "0");

            // The presence of EffectOffset, not of EndsAfterEffects, decides which of the two
            // end-after attribute names is read.
            if(apData.Attributes["EffectOffset"] != null)
                mCbEndAfterEffect.IsChecked = (GetAttributeValue(apData, "EndsAfterEffects", "false").ToLower() == "true");
            else
                mCbEndAfterEffect.IsChecked = (GetAttributeValue(apData, "EndsAfterExtraEffect", "false").ToLower() == "true");

            mTxtSecondStart.Text = GetAttributeValue(apData, "SecondExtraEffectStart", "0");
            mTxtSecondEnd.Text = GetAttributeValue(apData, "SecondExtraEffectEnd", "0");

            mTxtFileName.Text = GetAttributeValue(apData, "FileName", "");

            // Reverse lookup from stored value to display name. Every key mapped to that value
            // gets a selected item. An empty or unknown value leaves only a selected "Default"
            // item. The full list is built later, when the drop-down opens.
            string lsExpression = GetAttributeValue(apData, "FacialExpression", "");
            mCbFacialExpression.Items.Clear();
            if (GlobalData.mvFacialAnimations.ContainsValue(lsExpression))
            {
                foreach (KeyValuePair<string, string> pair in GlobalData.mvFacialAnimations)
                {
                    if (pair.Value == lsExpression)
                    {
                        ComboBoxItem lComboItem = new ComboBoxItem();
                        lComboItem.Content = pair.Key;
                        lComboItem.ToolTip = lsExpression;
                        lComboItem.IsSelected = true;

                        mCbFacialExpression.Items.Add(lComboItem);
                    }
                }
            }
            else
            {
                ComboBoxItem lComboItem = new ComboBoxItem();
                lComboItem.Content = "Default";
                lComboItem.ToolTip = "Default idle animation";
                lComboItem.IsSelected = true;

                mCbFacialExpression.Items.Add(lComboItem);
            }
        }

        /// <summary>
        /// Copies timing, volume, effect and voice settings only; text, file name, second effect
        /// and facial expression are left as they are.
        /// </summary>
        public void CopyData(SoundControl apSrc)
        {
            mTxtVolume.Text = apSrc.mTxtVolume.Text;
            mTxtReverb.Text = apSrc.mTxtReverb.Text;
            mTxtVoiceOffset.Text = apSrc.mTxtVoiceOffset.Text;
            mTxtTextOffset.Text = apSrc.mTxtTextOffset.Text;
            mTxtEffectOffset.Text = apSrc.mTxtEffectOffset.Text;
            mTxtEffect.Text = apSrc.mTxtEffect.Text;
            mCbEndAfterEffect.IsChecked = apSrc.mCbEndAfterEffect.IsChecked;
            mCbHasVoice.IsChecked = apSrc.mCbHasVoice.IsChecked;
            mTxtPadding.Text = apSrc.mTxtPadding.Text;
        }

        /// <summary>
        /// Only the control's text is lowercased, so asString must already be lowercase for the
        /// match to ignore case.
        /// </summary>
        public bool ContainsSubstring(string asString, SearchOptions aOption)
        {
            if ((aOption & SearchOptions.Text) == SearchOptions.Text && mTxtText.Text.ToLower().Contains(asString))
                return true;
            return false;
        }

        /// <summary>
        /// Return asks the owning VoiceControl to add a new sound line relative to this one. This
        /// assumes the control's parent is a Grid; any other parent makes lpGrid null and the next
        /// line throws.
        /// </summary>
        private void mTxtText_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                Grid lpGrid = this.Parent as Grid;
                if (lpGrid.Parent is VoiceControl)
                {
                    (lpGrid.Parent as VoiceControl).AddSoundControl(this, true);
                }
            }
        }

        /// <summary>
        /// Each "[br]" becomes a sentence end and the line gets a trailing one, e.g. "Hi[br]Bye"
        /// gives "Hi.\nBye.\n".
        /// </summary>
        public string GetLine()
        {
            string lsLine = mTxtText.Text.Replace("[br]", ".\n");
            return lsLine+".\n";
        }
        
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            mTxtText.Focus();
        }

        /// <summary>
        /// Removal is delegated to the owning VoiceControl, with the same Grid-parent assumption as
        /// the Return handler.
        /// </summary>
        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            Grid lpGrid = this.Parent as Grid;
            if (lpGrid.Parent is VoiceControl)
            {
                (lpGrid.Parent as VoiceControl).RemoveControl(this);
            }
        }

        /// <summary>
        /// Only the file name is kept, so the chosen file's directory is discarded.
        /// </summary>
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.DefaultExt = ".snt"; // Default file extension
            openFileDialog.Filter = "All Effect Files|*.ogg;*.wav;*.mp3;*.snt|Sound File|*.ogg;*.wav;*.mp3|Sound Effect Files|*.snt";

            // Show open file dialog box
            bool? result = openFileDialog.ShowDialog();

            // Process open file dialog box results 
            if (result == true)
            {
                mTxtEffect.Text = Path.GetFileName(openFileDialog.FileName);
            }
        }

        /// <summary>
        /// All three channels get the same value, and alpha is fixed at 5 out of 255.
        /// </summary>
        private static Color GetGrey(byte alVal)
        {
            return new Color()
            { 
                R = alVal,
                G = alVal,
                B = alVal,
                A = 5
            };
        }

        /// <summary>
        /// Rebuilds the list as "Default" followed by every key in GlobalData.mvFacialAnimations,
        /// reselecting by display name whatever was selected before. A selection whose name is no
        /// longer in the map ends up with nothing selected.
        /// </summary>
        private void UpdateFacialExpressionItems(bool abClear)
        {
            string lsCurrent = mCbFacialExpression.SelectedItem != null ? (mCbFacialExpression.SelectedItem as ComboBoxItem).Content.ToString() : null;

            mCbFacialExpression.Items.Clear();

            ComboBoxItem item = new ComboBoxItem();
            item.Content = "Default";
            item.ToolTip = "Default idle animation";

            if (item.Content.ToString() == lsCurrent)
                item.IsSelected = true;

            mCbFacialExpression.Items.Add(item);

            foreach (KeyValuePair<string, string> pair in GlobalData.mvFacialAnimations)
            {
                item = new ComboBoxItem();
                item.Content = pair.Key;
                item.ToolTip = pair.Value;

                if (item.Content.ToString() == lsCurrent)
                    item.IsSelected = true;

                mCbFacialExpression.Items.Add(item);
            }
        }

        private void mCbFacialExpression_DropDownOpened(object sender, EventArgs e)
        {
            UpdateFacialExpressionItems(true);
        }

        public void UpdateComboBoxes(bool abSyncData = false)
        {
        }

        /// <summary>
        /// Copies the explicit file name if one is set, otherwise the generated one.
        /// </summary>
        private void button2_Click(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(GetFileName());
        }

        /// <summary>
        /// Prepends one '0' for each power of ten below 10^alPadding that exceeds alNum.
        /// ZeroPadded(7,3): 10 and 100 both exceed 7, giving "007"; ZeroPadded(42,3) gives "042".
        /// Numbers with alPadding or more digits come back unchanged.
        /// </summary>
        private static string ZeroPadded(int alNum, int alPadding)
        {
            string lsRet = "";
            for (int lnTen = 10; Math.Pow(10, alPadding) > lnTen; lnTen *= 10)
            {
                if (alNum < lnTen)
                    lsRet += '0';
            }
            return lsRet + alNum.ToString();
        }

        public string GetFileName()
        {
            if (!string.IsNullOrWhiteSpace(mTxtFileName.Text))
                return mTxtFileName.Text;
            return GenerateFileName();
        }

        /// <summary>
        /// Walks from this control up through its Grid to the VoiceControl, then up four more Grid
        /// levels to the SubjectControl. Any level that is not a Grid makes lpGrid null and throws.
        /// Any other nesting returns "".
        /// </summary>
        public string GenerateFileName()
        {
            Grid lpGrid = this.Parent as Grid;
            if (lpGrid.Parent is VoiceControl)
            {
                VoiceControl lpVoice = lpGrid.Parent as VoiceControl;
                lpGrid = lpVoice.Parent as Grid;
                lpGrid = lpGrid.Parent as Grid;
                lpGrid = lpGrid.Parent as Grid;
                lpGrid = lpGrid.Parent as Grid;
                if (lpGrid.Parent is SubjectControl)
                {
                    SubjectControl lpSub = lpGrid.Parent as SubjectControl;
                    string lScene = lpSub.GetScene() == null ? "<null>" : lpSub.GetScene().msName;
                    string lTitle = lpSub.GetSubjectName();

                    string lsChar = lpVoice.GetCharacter() == null ? "<null>" : lpVoice.GetCharacter().msName;

                    // Rows are 0-based, so 1 is added. Scene "Intro", subject "Door", voice row 1,
                    // character "Guard" and sound row 4 give "intro_door_002_guard_005".
                    int lnRow = Grid.GetRow(this) + 1;
                    string lsIndex = ZeroPadded(lnRow, 3);

                    lnRow = Grid.GetRow(lpVoice) + 1;
                    string lsVoiceIndex = ZeroPadded(lnRow, 3);

                    return (lScene + "_" + lTitle + "_" + lsVoiceIndex + "_" + lsChar + "_" + lsIndex).ToLower();
                }
            }

            return "";
        }

        public void UpdateFilename()
        {
            if (!mOptionExpander.IsExpanded)
            {
            }
        }

        private void mOptionExpander_Expanded(object sender, RoutedEventArgs e)
        {
            UpdateFilename();
        }

        private void button3_Click(object sender, RoutedEventArgs e)
        {
            mTxtFileName.Text = GenerateFileName();
        }

        /// <summary>
        /// Fills the name only when it is blank, so a name the user typed is never overwritten;
        /// button3_Click regenerates unconditionally.
        /// </summary>
        public void AutoGenerateFilename()
        {
            if (string.IsNullOrWhiteSpace(mTxtFileName.Text))
                mTxtFileName.Text = GenerateFileName();
        }
    }
}
