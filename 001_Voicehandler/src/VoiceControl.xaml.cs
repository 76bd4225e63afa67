/*
 * Edits one dialog line in a WPF user control: a character picker (mOwner), text fields,
 * checkboxes and option fields for metadata, and one or more SoundControl take rows inside
 * mMainGrid. Load fills the fields from an XML element and builds one take per child element, and
 * Save writes them back as a "Line" element, leaving out any value still at its default, then has
 * each take save itself beneath it. The four ms* fields keep the loaded text so HasChanged can
 * compare against the live text boxes. Layout switches between a simple and an advanced
 * arrangement, and most operations are forwarded to every take in the grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Speech.Synthesis;

namespace Voicehandler
{
	/// <summary>
	/// Interaction logic for VoiceControl.xaml
	/// </summary>
	public partial class VoiceControl : System.Windows.Controls.UserControl
	{
		/// <summary>
		/// The ms* fields are snapshots written only by Load, and HasChanged compares them with the
		/// text boxes; until Load runs, msDirection, msContext and msResponse are null while
		/// msCallback starts as an empty string.
		/// </summary>
		public string msDirection = null;
		public string msContext = null;
		public string msResponse = null;
		public string msCallback = "";

        /// <summary>
        /// The view is picked once, here, from ApplicationSettings.ColumnView; later switches need
        /// an explicit call to SetupSimpleView or SetupAdvancedView.
        /// </summary>
        public VoiceControl()
		{
            InitializeComponent();
            if (ApplicationSettings.ColumnView)
                SetupAdvancedView();
            else
                SetupSimpleView();
        }

        /// <summary>
        /// Only the four free-text fields are compared, so changes to priority, checkboxes, filter,
        /// distances, character or takes do not count as a change here.
        /// </summary>
        public bool HasChanged()
		{
			return msDirection != mTxtDirection.Text || msContext != mTxtContext.Text || msResponse != mTxtResponse.Text || msCallback != mTxtCallback.Text;
		}

        /// <summary>
        /// Every option label and field follows ApplicationSettings.HideOptions: Collapsed when it
        /// is set, so the controls take no layout space, and Visible otherwise.
        /// </summary>
        public void SetupSimpleView()
        {
            mTxtDirection.Visibility = ApplicationSettings.HideOptions ? Visibility.Collapsed : Visibility.Visible;
            mLblDirections.Visibility = ApplicationSettings.HideOptions ? Visibility.Collapsed : Visibility.Visible;
            mTxtContext.Visibility = ApplicationSettings.HideOptions ? Visibility.Collapsed : Visibility.Visible;
            mLblContext.Visibility = ApplicationSettings.HideOptions ? Visibility.Collapsed : Visibility.Visible;
            mTxtResponse.Visibility = ApplicationSettings.HideOptions ? Visibility.Collapsed : Visibility.Visible;
            mLblResponse.Visibility = ApplicationSettings.HideOptions ? Visibility.Collapsed : Visibility.Visible;
            mTxtCallback.Visibility = ApplicationSettings.HideOptions ? Visibility.Collapsed : Visibility.Visible;
            mLblCallback.Visibility = ApplicationSettings.HideOptions ? Visibility.Collapsed : Visibility.Visible;
            
            mLblEntity.Visibility = ApplicationSettings.HideOptions ? Visibility.Collapsed : Visibility.Visible;
            mCBChangeSource.Visibility = ApplicationSettings.HideOptions ? Visibility.Collapsed : Visibility.Visible;
            mLblSource.Visibility = ApplicationSettings.HideOptions ? Visibility.Collapsed : Visibility.Visible;
            mTxtEntity.Visibility = ApplicationSettings.HideOptions ? Visibility.Collapsed : Visibility.Visible;
            mLblMinDist.Visibility = ApplicationSettings.HideOptions ? Visibility.Collapsed : Visibility.Visible;
            mTxtMinDist.Visibility = ApplicationSettings.HideOptions ? Visibility.Collapsed : Visibility.Visible;
            mLblMaxDist.Visibility = ApplicationSettings.HideOptions ? Visibility.Collapsed : Visibility.Visible;
            mTxtMaxDist.Visibility = ApplicationSettings.HideOptions ? Visibility.Collapsed : Visibility.Visible;
            mLblMinFreq.Visibility = ApplicationSettings.HideOptions ? Visibility.Collapsed : Visibility.Visible;
            mTxtMinFreq.Visibility = ApplicationSettings.HideOptions ? Visibility.Collapsed : Visibility.Visible;
            mLblMaxFreq.Visibility = ApplicationSettings.HideOptions ? Visibility.Collapsed : Visibility.Visible;
            mTxtMaxFreq.Visibility = ApplicationSettings.HideOptions ? Visibility.Collapsed : Visibility.Visible;
            mCBFilter.Visibility = ApplicationSettings.HideOptions ? Visibility.Collapsed : Visibility.Visible;
            mTxtMaxListeningDist.Visibility = ApplicationSettings.HideOptions ? Visibility.Collapsed : Visibility.Visible;
            mLblMaxListeningDist.Visibility = ApplicationSettings.HideOptions ? Visibility.Collapsed : Visibility.Visible;

            // The rerecord controls are Hidden, not Collapsed, in both views, so they stay
            // invisible but keep their place in the layout.
            mLblRerecord.Visibility = Visibility.Hidden;
            mCbRerecord.Visibility = Visibility.Hidden;

            // With options hidden, the flag controls move up to row 0 with short labels and
            // margins that pack them side by side from x 765 to 1016; otherwise they sit on the
            // bottom grid row with full labels.
            if (ApplicationSettings.HideOptions)
            {
                Grid.SetRow(mLblRerecord, 0);
                Grid.SetRow(mCbRerecord, 0);
                Grid.SetRow(mLblWIP, 0);
                Grid.SetRow(mCbWIP, 0);
                Grid.SetRow(mLblPlayOnce, 0);
                Grid.SetRow(mLblPrio, 0);
                Grid.SetRow(mCbPlayOnce, 0);
                Grid.SetRow(mTxtPrio, 0);
                mLblRerecord.Content = "Rerecord:";
                mLblWIP.Content= "WIP:";
                mLblPrio.Content = "Prio:";
                mLblWIP.Margin = new Thickness(765, -2, 0, 0);
                mCbWIP.Margin = new Thickness(798, 4, 0, 0);
                mLblPrio.Margin = new Thickness(810, -2, 0, 0);
                mTxtPrio.Margin = new Thickness(845, 0, 0, 0);
                mLblPlayOnce.Margin = new Thickness(880, -2, 0, 0);
                mCbPlayOnce.Margin = new Thickness(945, 4, 0, 0);
                mLblRerecord.Margin = new Thickness(958, -2, 0, 0);
                mCbRerecord.Margin = new Thickness(1016, 4, 0, 0);
                mTxtPrio.Width = 35;
            }
            else
            {
                // RowDefinitions.Count - 1 is the last row at the moment of the call;
                // AddSoundControl later shifts anything at or below its insertion row, so these
                // controls stay at the bottom.
                Grid.SetRow(mLblRerecord, mMainGrid.RowDefinitions.Count - 1);
                Grid.SetRow(mCbRerecord, mMainGrid.RowDefinitions.Count - 1);
                Grid.SetRow(mLblWIP, mMainGrid.RowDefinitions.Count - 1);
                Grid.SetRow(mCbWIP, mMainGrid.RowDefinitions.Count - 1);
                Grid.SetRow(mLblPlayOnce, mMainGrid.RowDefinitions.Count - 1);
                Grid.SetRow(mLblPrio, mMainGrid.RowDefinitions.Count - 1);
                Grid.SetRow(mCbPlayOnce, mMainGrid.RowDefinitions.Count - 1);
                Grid.SetRow(mTxtPrio, mMainGrid.RowDefinitions.Count - 1);
                mLblRerecord.Content = "Rerecord Line:";
                mLblWIP.Content = "Work In Progress:";
                mLblPrio.Content = "Priority:";
                mLblRerecord.Margin = new Thickness(625, -2, 0, 0);
                mCbRerecord.Margin = new Thickness(710, 4, 0, 0);
                mLblWIP.Margin = new Thickness(501, -2, 0, 0);
                mCbWIP.Margin = new Thickness(609, 4, 0, 0);
                mLblPlayOnce.Margin = new Thickness(410, -2, 0, 0);
                mLblPrio.Margin = new Thickness(6, -2, 0, 0);
                mCbPlayOnce.Margin = new Thickness(480, 4, 0, 0);
                mTxtPrio.Margin = new Thickness(100, 0, 0, 0);
                mTxtPrio.Width = 304;
            }

            // Each take lays itself out for the same view.
            foreach (UIElement element in mMainGrid.Children)
                if (element is SoundControl)
                    (element as SoundControl).SetupSimpleView();
        }

        /// <summary>
        /// Only the text fields and the flag controls are made visible; the entity, distance,
        /// frequency, filter and listening-distance controls keep whatever visibility they already
        /// had, and the rerecord and WIP controls go to fixed row 5.
        /// </summary>
        public void SetupAdvancedView()
        {
            mTxtDirection.Visibility = Visibility.Visible;
            mLblDirections.Visibility = Visibility.Visible;
            mTxtContext.Visibility = Visibility.Visible;
            mLblContext.Visibility = Visibility.Visible;
            mCbWIP.Visibility = Visibility.Visible;
            mLblWIP.Visibility = Visibility.Visible;
            mTxtResponse.Visibility = Visibility.Visible;
            mLblResponse.Visibility = Visibility.Visible;
            mTxtPrio.Visibility = Visibility.Visible;
            mLblPrio.Visibility = Visibility.Visible;
            mLblPlayOnce.Visibility = Visibility.Visible;
            mCbPlayOnce.Visibility = Visibility.Visible;
            mTxtCallback.Visibility = Visibility.Visible;
            mLblCallback.Visibility = Visibility.Visible;

            mLblRerecord.Visibility = Visibility.Hidden;
            mCbRerecord.Visibility = Visibility.Hidden;
            mLblRerecord.Content = "Rerecord Line:";
            mLblWIP.Content = "Work In Progress:";
            Grid.SetRow(mLblRerecord,5);
            Grid.SetRow(mCbRerecord,5);
            Grid.SetRow(mLblWIP,5);
            Grid.SetRow(mCbWIP,5);
            mLblRerecord.Margin = new Thickness(625, -2, 0, 0);
            mCbRerecord.Margin = new Thickness(710, 4, 0, 0);
            mLblWIP.Margin = new Thickness(501, -2, 0, 0);
            mCbWIP.Margin = new Thickness(609, 4, 0, 0);

            foreach (UIElement element in mMainGrid.Children)
                if (element is SoundControl)
                    (element as SoundControl).SetupAdvancedView();
        }

        /// <summary>
        /// A line matches when it passes both checkbox filters and at least one take's line
        /// contains the search text, compared in lower case; for example, search "ELL" matches a
        /// take reading "Hello".
        /// </summary>
        public bool MeetsDialogCriteria(string asDialogSearch, bool abWIPOnly, bool abRerecordOnly)
        {
            // The test is IsChecked == false, so an indeterminate (null) checkbox still passes the
            // filter.
            if (abWIPOnly && mCbWIP.IsChecked == false)
                return false;
            if (abRerecordOnly && mCbRerecord.IsChecked == false)
                return false;
            // An empty search matches every line that passed the filters, even one with no takes.
            if (asDialogSearch == "")
                return true;

            asDialogSearch = asDialogSearch.ToLower();
            foreach (UIElement element in mMainGrid.Children)
                if (element is SoundControl)
                    if ((element as SoundControl).GetLine().ToLower().Contains(asDialogSearch))
                        return true;

            return false;
        }

		/// <summary>
		/// Builds a detached attribute on apDoc; the caller must still append it to an element.
		/// </summary>
		public System.Xml.XmlAttribute CreateAttribute(System.Xml.XmlDocument apDoc, string asName, string asContent)
		{
			System.Xml.XmlAttribute lpAtt = apDoc.CreateAttribute(asName);
			lpAtt.Value = asContent;
			return lpAtt;
		}

        public void Save(XmlElement apParent, XmlDocument apDoc)
        {
			// The element is attached to the parent before any attribute is added, and the takes
			// later append their own children under it.
			XmlElement lElement = apDoc.CreateElement("Line");
			apParent.AppendChild(lElement);
			XmlAttributeCollection lAtts = lElement.Attributes;
			// The id is -1 when nothing is selected or when the selected item holds something
			// other than a Character, such as the "Select Character" placeholder; that case also
			// sets GlobalData.CharacterNameError.
			int lnCharacterId = mOwner.SelectedItem != null && (mOwner.SelectedItem as ComboBoxItem).Content is Character ? ((mOwner.SelectedItem as ComboBoxItem).Content as Character).mlId : -1;
			lAtts.Append(CreateAttribute(apDoc, "CharacterId", lnCharacterId.ToString()));
			if (lnCharacterId == -1) GlobalData.CharacterNameError = true;
			// Text fields that are empty or only whitespace are left out, and Load reads a missing
			// attribute back as an empty string.
			if (!string.IsNullOrWhiteSpace(mTxtDirection.Text))
				lAtts.Append(CreateAttribute(apDoc, "Direction", mTxtDirection.Text));
			if (!string.IsNullOrWhiteSpace(mTxtContext.Text))
				lAtts.Append(CreateAttribute(apDoc, "Context", mTxtContext.Text));
			if (!string.IsNullOrWhiteSpace(mTxtResponse.Text))
				lAtts.Append(CreateAttribute(apDoc, "InResponseTo", mTxtResponse.Text));
			if (!string.IsNullOrWhiteSpace(mTxtPrio.Text))
				lAtts.Append(CreateAttribute(apDoc, "Prio", mTxtPrio.Text));
			if (!string.IsNullOrWhiteSpace(mTxtCallback.Text))
				lAtts.Append(CreateAttribute(apDoc, "Callback", mTxtCallback.Text));
			// Flags are written only when checked, as "True" from bool?.ToString(); Load compares
			// the lowercased value with "true", so they round-trip.
			if (mCbWIP.IsChecked == true)
				lAtts.Append(CreateAttribute(apDoc, "WIP", mCbWIP.IsChecked.ToString()));
			if (mCbPlayOnce.IsChecked == true)
				lAtts.Append(CreateAttribute(apDoc, "PlayOnce", mCbPlayOnce.IsChecked.ToString()));
			if (mCbRerecord.IsChecked == true)
				lAtts.Append(CreateAttribute(apDoc, "Rerecord", mCbRerecord.IsChecked.ToString()));
			if (mCBChangeSource.IsChecked == true)
				lAtts.Append(CreateAttribute(apDoc, "ChangeSource", mCBChangeSource.IsChecked.ToString()));
			if (!string.IsNullOrWhiteSpace(mTxtEntity.Text))
				lAtts.Append(CreateAttribute(apDoc, "EntitySource", mTxtEntity.Text));
			// Numeric fields are skipped only when their text exactly equals the default Load
			// substitutes ("0", "0", "22000", "22000", "-1"); the comparison is textual, so "00"
			// would still be written.
			if (mTxtMinDist.Text != "0")
				lAtts.Append(CreateAttribute(apDoc, "MinDist", mTxtMinDist.Text));
			if (mTxtMaxDist.Text != "0")
				lAtts.Append(CreateAttribute(apDoc, "MaxDist", mTxtMaxDist.Text));
			if (mTxtMinFreq.Text != "22000")
				lAtts.Append(CreateAttribute(apDoc, "MinFreq", mTxtMinFreq.Text));
			if (mTxtMaxFreq.Text != "22000")
				lAtts.Append(CreateAttribute(apDoc, "MaxFreq", mTxtMaxFreq.Text));
			if (mTxtMaxListeningDist.Text != "-1")
				lAtts.Append(CreateAttribute(apDoc, "MaxListeningDist", mTxtMaxListeningDist.Text));
			// The filter is stored by its item's display text, and "None" is omitted; Load maps
			// the text back to an index.
			string lsFilter = (mCBFilter.SelectedValue as ComboBoxItem).Content.ToString();
			if (lsFilter != "None")
				lAtts.Append(CreateAttribute(apDoc, "FrequencyFilter", lsFilter));

            // Takes are saved in mMainGrid.Children order, which is the order they were added, not
            // their grid row order.
            foreach (UIElement element in mMainGrid.Children)
                if (element is SoundControl)
                    (element as SoundControl).Save(lElement, apDoc);
        }

		/// <summary>
		/// A missing attribute yields asDefault, while one that is present but empty yields an
		/// empty string.
		/// </summary>
		private static string GetAttributeValue(XmlNode apNode, string name, string asDefault)
		{
			if (apNode.Attributes[name] == null) return asDefault;
			return apNode.Attributes[name].Value;
		}

        public void Load(XmlNode apNode)
		{
			SoundControl lpLastSoundControl = null;
			int id;
			// An unparsable id skips the picker entirely; a parsed id is added only if
			// GlobalData.GetCharacter returns a non-null object, so an unknown id leaves the
			// picker without that item.
			if (int.TryParse(GetAttributeValue(apNode, "CharacterId", "-1"), out id))
			{
				ComboBoxItem lItem = new ComboBoxItem();
				lItem.Content = GlobalData.GetCharacter(id);
				lItem.IsSelected = true;
				if (lItem.Content != null)
					mOwner.Items.Add(lItem);
			}
			mTxtDirection.Text = GetAttributeValue(apNode, "Direction", "");
			// Each loaded text is copied into its snapshot right away so HasChanged starts out
			// false.
			msDirection = mTxtDirection.Text;
			mTxtContext.Text = GetAttributeValue(apNode, "Context", "");
			msContext = mTxtContext.Text;
			mTxtResponse.Text = GetAttributeValue(apNode, "InResponseTo", "");
			msResponse = mTxtResponse.Text;
			mTxtCallback.Text = GetAttributeValue(apNode, "Callback", "");
			msCallback = mTxtCallback.Text;
			mTxtPrio.Text = GetAttributeValue(apNode, "Prio", "0");
			// Any value other than "true" in any letter case, including a missing attribute,
			// leaves the box unchecked.
			mCbPlayOnce.IsChecked = GetAttributeValue(apNode, "PlayOnce", "false").ToLower() == "true";
			mCbWIP.IsChecked = GetAttributeValue(apNode, "WIP", "false").ToLower() == "true";
			mCbRerecord.IsChecked = GetAttributeValue(apNode, "Rerecord", "false").ToLower() == "true";
			mCBChangeSource.IsChecked = GetAttributeValue(apNode, "ChangeSource", "false").ToLower() == "true";
			mTxtEntity.Text = GetAttributeValue(apNode, "EntitySource", "");
			mTxtMinDist.Text = GetAttributeValue(apNode, "MinDist", "0");
			mTxtMaxDist.Text = GetAttributeValue(apNode, "MaxDist", "0");
			mTxtMinFreq.Text = GetAttributeValue(apNode, "MinFreq", "22000");
			mTxtMaxFreq.Text = GetAttributeValue(apNode, "MaxFreq", "22000");
			mTxtMaxListeningDist.Text= GetAttributeValue(apNode, "MaxListeningDist", "-1");
			// A lone "-" in the stored listening distance is turned into "-1", the same text as
			// the default.
			if (mTxtMaxListeningDist.Text=="-") mTxtMaxListeningDist.Text = "-1";
			string lsFilter = GetAttributeValue(apNode, "FrequencyFilter", "None");
			// The indices imply the filter combo box items are ordered None, Low Pass, High Pass,
			// Both; any other text falls back to index 0.
			switch(lsFilter)
			{
				case "Both":
					mCBFilter.SelectedIndex=3;
					break;
				case "Low Pass":
					mCBFilter.SelectedIndex=1;
					break;
				case "High Pass":
					mCBFilter.SelectedIndex=2;
					break;
				default:
					mCBFilter.SelectedIndex=0;
					break;
			}
            // Non-element children such as whitespace or comments are skipped. The first element
            // fills the existing soundControl1, and each later one gets a new take inserted after
            // the previous, so takes follow document order.
            foreach (XmlNode childNode in apNode.ChildNodes)
				if (childNode is XmlElement)
                {
					if (lpLastSoundControl == null)
						lpLastSoundControl = soundControl1;
					else
						lpLastSoundControl = AddSoundControl(lpLastSoundControl, false);
					lpLastSoundControl.Load(childNode);
                }
        }

		/// <summary>
		/// Only the selected character and the PlayOnce and WIP flags are copied; text fields,
		/// options and takes are not, and the picker is replaced only if the source's selection is
		/// a ComboBoxItem.
		/// </summary>
		public void Copy(VoiceControl apSrc)
		{
			if (apSrc.mOwner.SelectedItem is ComboBoxItem)
			{
				ComboBoxItem lItem = new ComboBoxItem();
				lItem.IsSelected = true;
				lItem.Content = (apSrc.mOwner.SelectedItem as ComboBoxItem).Content;
				mOwner.Items.Clear();
				mOwner.Items.Add(lItem);
			}
			mCbPlayOnce.IsChecked = apSrc.mCbPlayOnce.IsChecked;
			mCbWIP.IsChecked = apSrc.mCbWIP.IsChecked;
		}

		/// <summary>
		/// Without abSyncData, the current selection is set to null and back, so the combo box goes
		/// through a selection change without changing which item is chosen.
		/// </summary>
		public void UpdateComboBoxes(bool abSyncData = false)
		{
			if (!abSyncData)
			{
				object lSelected = mOwner.SelectedItem;
				mOwner.SelectedItem = null;
				mOwner.SelectedItem = lSelected;
			}
			else
			{
				// With abSyncData, the selected character is looked up again by mlId; if
				// GlobalData returns an object, it replaces the picker's single item, and if it
				// returns null, the old object is kept and only re-selected.
				if (mOwner.SelectedItem != null)
				{
					Character lCharacter = (mOwner.SelectedItem as ComboBoxItem).Content as Character;
					if (lCharacter != null)
					{
						int lnId = lCharacter.mlId;
						Character lNewCharacter = GlobalData.GetCharacter(lnId);
						if (lNewCharacter == null)
						{
							object lSelected = mOwner.SelectedItem;
							mOwner.SelectedItem = null;
							mOwner.SelectedItem = lSelected;
						}
						else
						{
							mOwner.Items.Clear();
							ComboBoxItem lItem = new ComboBoxItem();
							lItem.IsSelected = true;
							lItem.Content = lNewCharacter;
							mOwner.Items.Clear();
							mOwner.Items.Add(lItem);
						}
					}
				}
			}
			// Takes are updated the same way afterwards, then every take's file name is
			// recomputed.
			foreach (UIElement element in mMainGrid.Children)
				if (element is SoundControl)
					(element as SoundControl).UpdateComboBoxes(abSyncData);
			UpdateFileName();
		}

		/// <summary>
		/// True as soon as any take reports a match; with no takes it is false.
		/// </summary>
		public bool ContainsSubstring(string asString, SearchOptions aOption)
		{
			foreach (UIElement element in mMainGrid.Children)
				if (element is SoundControl && (element as SoundControl).ContainsSubstring(asString, aOption))
					return true;
			return false;
		}

		/// <summary>
		/// Inserts a new take row directly below apAfter and returns it; for example, if apAfter
		/// sits in row 2, the new take goes into row 3 and everything in rows 3 and up moves down
		/// one.
		/// </summary>
		public SoundControl AddSoundControl(SoundControl apAfter, bool bCopy)
		{
			int lnInsertRow = -1, lnMaxRow = 0, lnCount=0;
			// The scan stops at apAfter, so lnMaxRow only covers the children before it; it
			// matters only when apAfter is not found.
			foreach (UIElement element in mMainGrid.Children)
			{
				if (element == apAfter)
				{
					lnInsertRow = Grid.GetRow(element) + 1;
					break;
				}
				lnMaxRow = Math.Max(Grid.GetRow(element), lnMaxRow);
				lnCount++;
			}
			// If apAfter is not a child (for example null), the new take takes the highest row
			// seen and pushes that row's content, such as the bottom flag controls, down.
			if (lnInsertRow == -1 )
			{
				lnInsertRow = lnMaxRow;
			}
			// One Auto-height row is added per take so the shifted elements still have a row to
			// land in.
			RowDefinition lpRow = new RowDefinition();
			lpRow.Height = GridLength.Auto;
			mMainGrid.RowDefinitions.Add(lpRow);
			foreach (UIElement element in mMainGrid.Children)
			{
				int lnThisRow = Grid.GetRow(element);
				if (lnThisRow >= lnInsertRow)
				{
					Grid.SetRow(element, lnThisRow+1);
				}
			}
			SoundControl lpControl = new SoundControl();
			// With bCopy the new take starts with apAfter's data; otherwise it starts empty.
			if (bCopy) lpControl.CopyData(apAfter);
			lpControl.HorizontalAlignment = HorizontalAlignment.Left;
			lpControl.VerticalAlignment = VerticalAlignment.Top;
			// Left margin 157 with a zero top margin matches the margins RemoveControl gives takes
			// outside row 0.
			lpControl.Margin=new Thickness(157,0,0,1);
			lpControl.Visibility = Visibility.Visible;
			mMainGrid.Children.Add(lpControl);
			Grid.SetRow(lpControl,lnInsertRow);
			UpdateFileName();
			return lpControl;
		}

		public void RemoveControl(SoundControl apControl)
		{
			// When the grid has exactly 8 row definitions, the take is not removed; instead, the
			// whole line is removed from the nearest SubjectControl ancestor through RemoveDialog.
			if (mMainGrid.RowDefinitions.Count == 8)
			{
				(App.GetFirstParentOfType(this, typeof(SubjectControl)) as SubjectControl).RemoveDialog(this);
			}
			else
			{
				// Every element below the removed take moves up one row. The take margins are
				// rebuilt so the take ending up in the top row, row 0, gets the 2-pixel top margin
				// that soundControl1 has in the XAML.
				int lnRemoveRow = Grid.GetRow(apControl);
				foreach (UIElement element in mMainGrid.Children)
				{
					int lnThisRow = Grid.GetRow(element);
					if (lnThisRow > lnRemoveRow)
					{
						Grid.SetRow(element, lnThisRow - 1);
					}
					if (element is SoundControl)
					{
						(element as SoundControl).Margin = new Thickness(157, Grid.GetRow(element) == 0 ? 2 : 0, 0, 1);
					}
				}
				// The element is detached only after the shift, and then the last row definition
				// is dropped, keeping the row count in step with AddSoundControl.
				mMainGrid.Children.Remove(apControl);
				mMainGrid.RowDefinitions.RemoveAt(mMainGrid.RowDefinitions.Count - 1);
				UpdateFileName();
			}
		}

		/// <summary>
		/// Accepts digits and control characters; char.IsDigit also accepts non-ASCII decimal
		/// digits, and an empty string counts as numeric.
		/// </summary>
		private bool IsTextNumeric(string asText)
		{
			char[] loChars = asText.ToCharArray();
			foreach (char c in loChars)
				if (!char.IsDigit(c) && !char.IsControl(c))
					return false;
			return true;
		}

		private void mTxtPlaybacks_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			// Marking the event handled stops non-numeric typed text from reaching the text box.
			e.Handled = !IsTextNumeric(e.Text);
		}

		/// <summary>
		/// SelectVoice throws when the named voice is not installed; the exception is swallowed and
		/// the default system voice speaks instead. The lines of all takes are joined with no
		/// separator and spoken asynchronously, so the click returns at once; the synthesizer is
		/// disposed when it has finished.
		/// </summary>
		private void mBtnTextToSpeech_Click(object sender, RoutedEventArgs e)
		{
			Character lpCharacter = GetCharacter();
			SpeechSynthesizer lpSynth= new SpeechSynthesizer();
			if (lpCharacter != null)
			{
				try
				{
					lpSynth.SelectVoice(lpCharacter.msVoice);
				}
				catch
				{
				}
			}
			string lsText = "";
			foreach (UIElement element in mMainGrid.Children)
				if (element is SoundControl)
					lsText += (element as SoundControl).GetLine();
			lpSynth.SpeakCompleted += (s, a) => lpSynth.Dispose();
			lpSynth.SpeakAsync(lsText);
		}

		/// <summary>
		/// Counts takes in the grid, or with abChangedOnly only those whose own HasChanged is true;
		/// for example, three takes with one edited give 3 or 1.
		/// </summary>
		public int GetSoundNum(bool abChangedOnly = false)
		{
            int lnNum = 0;
            foreach (UIElement element in mMainGrid.Children)
                if (element is SoundControl)
                {
					if ((element as SoundControl).HasChanged() || !abChangedOnly)
					{
						lnNum++;
					}
                }
            return lnNum;
        }

        /// <summary>
        /// The index is zero-based over takes in Children order; an index past the end returns the
        /// last take, for example index 5 with two takes gives the second, and no takes gives null.
        /// </summary>
        public SoundControl GetSound(int lIndex)
        {
            SoundControl lpSound = null;
            foreach (UIElement element in mMainGrid.Children)
                if (element is SoundControl)
                {
                    lpSound = element as SoundControl;
					if (lIndex-- == 0)
						break;
                }
            return lpSound;
        }

        /// <summary>
        /// Returns null both when nothing is selected and when the selected item is the placeholder
        /// text rather than a Character.
        /// </summary>
        public Character GetCharacter()
        {
			if (mOwner.SelectedItem != null)
				return (mOwner.SelectedItem as ComboBoxItem).Content as Character;
			return null;
        }

		/// <summary>
		/// Each opening rebuilds the list from GlobalData and reselects the previous character by
		/// reference, so if GlobalData now holds a different object for that character, nothing
		/// ends up selected.
		/// </summary>
		private void mOwner_DropDownOpened(object sender, EventArgs e)
		{
			Character lpCharacter = null;
			if (mOwner.SelectedItem != null && (mOwner.SelectedItem as ComboBoxItem).Content is Character)
				lpCharacter = (mOwner.SelectedItem as ComboBoxItem).Content as Character;
			mOwner.Items.Clear();
			for (int i = 0; i < GlobalData.GetCharacterNum(false); i++)
			{
				ComboBoxItem lpItem = new ComboBoxItem();
				lpItem.Content = GlobalData.GetCharacterAt(i);
				lpItem.IsSelected = lpCharacter == lpItem.Content;
				mOwner.Items.Add(lpItem);
			}
		}

		private void mTxtDirection_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
		{

		}

        /// <summary>
        /// Each take recomputes its file name; this runs after character changes and after takes
        /// are added or removed.
        /// </summary>
        public void UpdateFileName()
        {
            foreach (UIElement element in mMainGrid.Children)
                if (element is SoundControl)
                    (element as SoundControl).UpdateFilename();
		}

		private void mOwner_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
            UpdateFileName();
        }

		/// <summary>
		/// When the selection is empty, a "Select Character" placeholder item is added and
		/// selected; Save records it as character id -1.
		/// </summary>
		private void mOwner_SelectionChanged(object sender, EventArgs e)
		{
			if (mOwner.SelectedItem == null)
			{
				ComboBoxItem lItem = new ComboBoxItem();
				lItem.Content = "Select Character";
				lItem.IsSelected = true;
				mOwner.Items.Add(lItem);
			}
		}
	}
}
