/*
 * Edits the shared character, effect, owner, event scene and voice scene entries held in
 * GlobalData through five list boxes and one detail panel per kind. Window_Loaded, which Clear
 * also runs, fills each list in GlobalData order, so a list position doubles as the index into the
 * matching GlobalData collection. ShowGroup records that position in mlSelectedIndex and loads the
 * entry into its panel. From then on each text box, check box and combo box handler writes its
 * value straight back into the entry at mlSelectedIndex, so there is no separate save step. Add,
 * delete and rename buttons call SettingMessageBox, MessageBox and GlobalData, then update the
 * list item at the same position so list and collection stay aligned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Speech.Synthesis;
using Microsoft.Win32;
using System.IO;
using System.Threading;
using System.Globalization;
using System.Media;

namespace Voicehandler
{
	/// <summary>
	/// Interaction logic for GlobalControl.xaml
	/// </summary>
	public partial class GlobalControl : System.Windows.Controls.UserControl
	{
		public GlobalControl()
		{
			// The culture is set to en-US before the controls load so that float.ToString in
			// ShowGroup writes a period as decimal separator, which the TextChanged handlers parse
			// back with InvariantCulture; under a comma culture 1.5 would be shown as "1,5" and
			// fail to parse.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");


			InitializeComponent();
		}

		/// <summary>
		/// Resets the control by rerunning the load handler; null arguments work because
		/// Window_Loaded reads neither sender nor e.
		/// </summary>
		public void Clear()
		{
			Window_Loaded(null, null);
		}
		


		/// <summary>
		/// Chooses which lists Window_Loaded hides: false hides the owner and event scene lists,
		/// true hides the voice scene, character and effect lists.
		/// </summary>
		public bool EventSettings
		{
			get;
			set;
		}

		/// <summary>
		/// index for selected item
		/// </summary>
		private int mlSelectedIndex = -1;


		/// <summary>
		/// Hides every detail panel, clears every selection and rebuilds all five lists from
		/// GlobalData. Each list is filled in index order from 0 up to the count, which is what
		/// lets ShowGroup and DeleteClick treat a list position as a GlobalData index.
		/// </summary>
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			mCharacterGroup.Visibility = System.Windows.Visibility.Hidden;
			mSceneGroup0.Visibility = System.Windows.Visibility.Hidden;
			mSceneGroup1.Visibility = System.Windows.Visibility.Hidden;
			mOwnerGroup.Visibility = System.Windows.Visibility.Hidden;
			mEffectGroup.Visibility = System.Windows.Visibility.Hidden;

			// Clearing a selection raises SelectionChanged with no added items, which
			// ListSelectionChanged ignores.
			mLstEffect.SelectedItem = null;
			mLstCharacter.SelectedItem = null;
			mLstOwner.SelectedItem = null;
			mLstScene0.SelectedItem = null;
			mLstScene1.SelectedItem = null;
			if(!EventSettings)
			{
				mBtnOwner.Visibility = System.Windows.Visibility.Hidden;
				mLstOwner.Visibility = System.Windows.Visibility.Hidden;
				mLblOwner.Visibility = System.Windows.Visibility.Hidden;
				mBtnScene0.Visibility = System.Windows.Visibility.Hidden;
				mLstScene0.Visibility = System.Windows.Visibility.Hidden;
				mLblScene0.Visibility = System.Windows.Visibility.Hidden;
				
			}
			else
			{
				mBtnScene1.Visibility = System.Windows.Visibility.Hidden;
				mLstScene1.Visibility = System.Windows.Visibility.Hidden;
				mLblScene1.Visibility = System.Windows.Visibility.Hidden;
				mBtnCharacter.Visibility = System.Windows.Visibility.Hidden;
				mLstCharacter.Visibility = System.Windows.Visibility.Hidden;
				mLblCharacter.Visibility = System.Windows.Visibility.Hidden;
				mBtnEffect.Visibility = System.Windows.Visibility.Hidden;
				mLstEffect.Visibility = System.Windows.Visibility.Hidden;
				mLblEffect.Visibility = System.Windows.Visibility.Hidden;
			}
				// All five lists are filled whatever EventSettings is; only their visibility
				// differs.
				mLstCharacter.Items.Clear();
				for (int i = 0; i < GlobalData.GetCharacterNum(false); i++)
				{
					ListBoxItem lbi = new ListBoxItem();
					lbi.Content = GlobalData.GetCharacterAt(i);
					mLstCharacter.Items.Add(lbi);
				}
			
				mLstEffect.Items.Clear();
				for (int i = 0; i < GlobalData.GetEffectNum(false); i++)
				{
					ListBoxItem lbi = new ListBoxItem();
					lbi.Content = GlobalData.GetEffectAt(i);
					mLstEffect.Items.Add(lbi);
				}

				mLstOwner.Items.Clear();
				for (int i = 0; i < GlobalData.GetOwnerNum(false); i++)
				{
					ListBoxItem lbi = new ListBoxItem();
					lbi.Content = GlobalData.GetOwnerAt(i);
					mLstOwner.Items.Add(lbi);
				}

				mLstScene0.Items.Clear();
				for (int i = 0; i < GlobalData.GetEventSceneNum(false); i++)
				{
					ListBoxItem lbi = new ListBoxItem();
					lbi.Content = GlobalData.GetEventSceneAt(i);
					mLstScene0.Items.Add(lbi);
				}

				mLstScene1.Items.Clear();
				for (int i = 0; i < GlobalData.GetVoiceSceneNum(false); i++)
				{
					ListBoxItem lbi = new ListBoxItem();
					lbi.Content = GlobalData.GetVoiceSceneAt(i);
					mLstScene1.Items.Add(lbi);
				}
		}


		/// <summary>
		/// Called when a list selection is changed
		/// </summary>
		private void ListSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Clearing a selection, as ShowGroup and DeleteClick do to the other lists, arrives
			// here with an empty AddedItems; returning stops that from reopening a panel or
			// re-entering ShowGroup.
			if(e.AddedItems.Count == 0)
				return;

			// The sender is the list box itself, so ShowGroup can tell by reference which kind of
			// entry was picked.
			ShowGroup(sender, (sender as System.Windows.Controls.ListBox).SelectedIndex);


		}

		/// <summary>
		/// Show the coresponding group
		/// </summary>
		private void ShowGroup(object apElement, int alIndex)
		{
			mCharacterGroup.Visibility = System.Windows.Visibility.Hidden;
			mSceneGroup0.Visibility = System.Windows.Visibility.Hidden;
			mSceneGroup1.Visibility = System.Windows.Visibility.Hidden;
			mOwnerGroup.Visibility = System.Windows.Visibility.Hidden;
			mEffectGroup.Visibility = System.Windows.Visibility.Hidden;
			
			// Only the sending list keeps its selection, so at most one list is selected and
			// mlSelectedIndex refers to that list alone.
			if(apElement != mLstEffect)
				mLstEffect.SelectedItem = null;
			if(apElement != mLstCharacter)
				mLstCharacter.SelectedItem = null;
			if(apElement != mLstOwner)
				mLstOwner.SelectedItem = null;
			if(apElement != mLstScene0)
				mLstScene0.SelectedItem = null;
			if(apElement != mLstScene1)
				mLstScene1.SelectedItem = null;


			// mlSelectedIndex, -1 while nothing is selected, is set before any field is filled,
			// because filling fires the TextChanged handlers below, which write into GlobalData at
			// this index; set afterwards, the new entry's values would land in the previously
			// selected entry.
			mlSelectedIndex = alIndex;
			if(apElement == mLstCharacter)
			{
				mCharacterGroup.Visibility = System.Windows.Visibility.Visible;
				// Reads by the same position the list was built with, assuming mLstCharacter and
				// mvCharacters hold the same entries in the same order.
				Character loChar = GlobalData.mvCharacters[alIndex];

				mTxtCharacter.Text = loChar.msName;
				mTxtDisplayName.Text = loChar.msDisplayName;
				mTxtActor.Text = loChar.msActor;
				mTxtAutoGenFile.Text = loChar.msAutoGenVoiceFile;
				// ToString uses the en-US culture set in the constructor, so the handler's
				// invariant parse reads the text back unchanged.
				mTxtAutoGenFreq.Text = loChar.mfAutoGenVoiceSoundFreq.ToString();
				
				mCbAutoGen.IsChecked = loChar.mbAutoGenVoice;
				mb3DSound.IsChecked = loChar.mb3DSound;
				mCbReverb.IsChecked = loChar.mbAffectedByReverb;
				mTxtCharVolume.Text = loChar.mfVolume.ToString();
				mTxtCharReverb.Text = loChar.mfReverbVolume.ToString();
				mTxtSpeakerSpread.Text = loChar.mfSpeakerSpread.ToString();
				mTxtEntity.Text = loChar.msEntitySource;
				mTxtMinDist.Text = loChar.mfMinDist.ToString();
				mTxtMaxDist.Text = loChar.mfMaxDist.ToString();
				mTxtMinFreq.Text = loChar.mfMinFreq.ToString();
				mTxtMaxFreq.Text = loChar.mfMaxFreq.ToString();
				mTxtMaxListeningDist.Text = loChar.mfMaxListeningDist.ToString();
				// Maps the stored filter name to a combo position, e.g. "High Pass" selects 2, and
				// any other string selects 0. Setting the index fires mCBFilter_SelectionChanged,
				// which stores that item's text back, so an unrecognised name is replaced by item
				// 0's text.
				switch(loChar.msFrequencyFilter)
				{
					case "Both":
						mCBFilter.SelectedIndex = 3;
						break;
					case "Low Pass":
						mCBFilter.SelectedIndex = 1;
						break;
					case "High Pass":
						mCBFilter.SelectedIndex = 2;
						break;
					default:
						mCBFilter.SelectedIndex = 0;
						break;
				}

				// The voice box gets a single selected item holding the stored voice; the full
				// voice list is built only when the drop-down opens.
				mCbVoice.Items.Clear();
				System.Windows.Controls.ComboBoxItem loCombo = new ComboBoxItem();
				loCombo.Content = loChar.msVoice;
				loCombo.IsSelected = true;
				mCbVoice.Items.Add(loCombo);


				// Selects the type item whose text equals msEntityType; if none matches, the
				// earlier selection is left as it was.
				foreach(System.Windows.Controls.ComboBoxItem loItem in mCbType.Items)
				{
					if(loItem.Content.ToString() == loChar.msEntityType)
					{
						loItem.IsSelected = true;
						break;
					}
				}

				// Global characters lock their name, auto-voice and 3D controls and their edit and
				// delete buttons, while display name, actor, volume, reverb, distance and
				// frequency fields stay editable.
				mTxtCharacter.IsEnabled = !loChar.mbGlobal;
				mTxtAutoGenFile.IsEnabled = !loChar.mbGlobal;
				mTxtAutoGenFreq.IsEnabled = !loChar.mbGlobal;
				mCbAutoGen.IsEnabled = !loChar.mbGlobal;
				mb3DSound.IsEnabled = !loChar.mbGlobal;
				mBtnDeleteCharacter.IsEnabled = !loChar.mbGlobal;
				mBtnEditCharacter.IsEnabled = !loChar.mbGlobal;

			}
			else if(apElement == mLstOwner)
			{
				mOwnerGroup.Visibility = System.Windows.Visibility.Visible;
				Owner loOwner = GlobalData.mvOwners[alIndex];

				mTxtOwner.Text = loOwner.msName;


				mTxtOwner.IsEnabled = !loOwner.mbGlobal;
				mBtnDeleteOwner.IsEnabled = !loOwner.mbGlobal;
				mBtnEditOwner.IsEnabled = !loOwner.mbGlobal;
			}
			else if(apElement == mLstScene0)
			{
				mSceneGroup0.Visibility = System.Windows.Visibility.Visible;
				Scene loScene = GlobalData.mvEventScenes[alIndex];

				mTxtScene0.Text = loScene.msName;


				mTxtScene0.IsEnabled = !loScene.mbGlobal;
				mBtnDeleteScene0.IsEnabled = !loScene.mbGlobal;
				mBtnEditScene0.IsEnabled = !loScene.mbGlobal;
			}
			else if(apElement == mLstScene1)
			{
				mSceneGroup1.Visibility = System.Windows.Visibility.Visible;
				Scene loScene = GlobalData.mvVoiceScenes[alIndex];

				mTxtScene1.Text = loScene.msName;
				// Only voice scenes carry focus priority, volume and reverb; event scenes show
				// just a name.
				mTxtFocusPrio.Text = loScene.mlFocusPrio.ToString();
				mTxtSceneVolume.Text = loScene.mfVolume.ToString();
				mTxtSceneReverb.Text = loScene.mfReverbVolume.ToString();


				mTxtScene1.IsEnabled = !loScene.mbGlobal;
				mBtnEditScene1.IsEnabled = !loScene.mbGlobal;
				mBtnDeleteScene1.IsEnabled = !loScene.mbGlobal;
			}
			else if(apElement == mLstEffect)
			{
				mEffectGroup.Visibility = System.Windows.Visibility.Visible;
				Effect loEffect = GlobalData.mvEffects[alIndex];

				mTxtEffect.Text = loEffect.msName;
				mTxtStartEffect.Text = loEffect.msGlobalStartEffectFile;
				mTxtEndEffect.Text = loEffect.msGlobalEndEffectFile;
				mTxtVoiceOffset.Text = loEffect.mfGlobalVoiceOffset.ToString();
				

				// For a global effect every field and both buttons are disabled.
				mTxtEffect.IsEnabled = !loEffect.mbGlobal;
				mTxtStartEffect.IsEnabled = !loEffect.mbGlobal;
				mTxtEndEffect.IsEnabled = !loEffect.mbGlobal;
				mTxtVoiceOffset.IsEnabled = !loEffect.mbGlobal;
				mBtnDeleteEffect.IsEnabled = !loEffect.mbGlobal;
				mBtnEditEffect.IsEnabled = !loEffect.mbGlobal;
			}
		}

		private void DeleteClick(object sender, RoutedEventArgs e)
		{
			// Answering No leaves the data and the lists untouched.
			if(MessageBox.Show("Deleting this entry affect Events or Subjects that are connected to it. Do you want to continue?", "Are you sure?", MessageBoxButton.YesNo) == MessageBoxResult.No)
			{
				return;
			}
			if(sender == mBtnDeleteCharacter)
			{
				// The GlobalData entry and the list item at the same position are removed
				// together, so later positions keep matching collection indices. The branch is
				// picked by the clicked button, and mlSelectedIndex is taken to belong to that
				// button's list.
				GlobalData.DeleteCharacter(GlobalData.mvCharacters[mlSelectedIndex]);
				mLstCharacter.Items.RemoveAt(mlSelectedIndex);
			}
			else if(sender == mBtnDeleteEffect)
			{
				GlobalData.DeleteEffect(GlobalData.mvEffects[mlSelectedIndex]);
				mLstEffect.Items.RemoveAt(mlSelectedIndex);
			}
			else if(sender == mBtnDeleteOwner)
			{
				GlobalData.DeleteOwner(GlobalData.mvOwners[mlSelectedIndex]);
				mLstOwner.Items.RemoveAt(mlSelectedIndex);
			}
			else if(sender == mBtnDeleteScene0)
			{
				GlobalData.DeleteEventScene(GlobalData.mvEventScenes[mlSelectedIndex]);
				mLstScene0.Items.RemoveAt(mlSelectedIndex);
			}
			else if(sender == mBtnDeleteScene1)
			{
				GlobalData.DeleteVoiceScene(GlobalData.mvVoiceScenes[mlSelectedIndex]);
				mLstScene1.Items.RemoveAt(mlSelectedIndex);
			}

			// Afterwards nothing is selected and no panel shows; mlSelectedIndex returns to -1 so
			// the guarded handlers ignore any stray events.
			mLstEffect.SelectedItem = null;
			mLstCharacter.SelectedItem = null;
			mLstOwner.SelectedItem = null;
			mLstScene0.SelectedItem = null;
			mLstScene1.SelectedItem = null;
			mCharacterGroup.Visibility = System.Windows.Visibility.Hidden;
			mSceneGroup0.Visibility = System.Windows.Visibility.Hidden;
			mSceneGroup1.Visibility = System.Windows.Visibility.Hidden;
			mOwnerGroup.Visibility = System.Windows.Visibility.Hidden;
			mEffectGroup.Visibility = System.Windows.Visibility.Hidden;
			mlSelectedIndex = -1;
		}

		private void mBtnOwner_Click(object sender, RoutedEventArgs e)
		{
			// Show returns an object; anything that is not an Owner, null included, adds nothing.
			Owner loOwn = SettingMessageBox.Show(SettingMessageBoxType.Owner) as Owner;
			if(loOwn == null)
				return;


			ListBoxItem lbi = new ListBoxItem();
			lbi.Content = loOwn;
			// Items.Add returns the new position, and selecting it fires ListSelectionChanged,
			// which calls ShowGroup and reads GlobalData.mvOwners at that position, so the new
			// owner must sit at the same position there.
			mLstOwner.SelectedIndex = mLstOwner.Items.Add(lbi);
		}

		/// <summary>
		/// Same flow as the owner button, for event scenes and mLstScene0.
		/// </summary>
		private void mBtnScene0_Click(object sender, RoutedEventArgs e)
		{
			Scene loScene = SettingMessageBox.Show(SettingMessageBoxType.EventScene) as Scene;
			if(loScene == null)
				return;

			ListBoxItem lbi = new ListBoxItem();
			lbi.Content = loScene;
			mLstScene0.SelectedIndex = mLstScene0.Items.Add(lbi);
		}
		/// <summary>
		/// Same flow as the owner button, for voice scenes and mLstScene1.
		/// </summary>
		private void mBtnScene1_Click(object sender, RoutedEventArgs e)
		{
			Scene loScene = SettingMessageBox.Show(SettingMessageBoxType.VoiceScene) as Scene;
			if(loScene == null)
				return;

			ListBoxItem lbi = new ListBoxItem();
			lbi.Content = loScene;
			mLstScene1.SelectedIndex = mLstScene1.Items.Add(lbi);
		}

		/// <summary>
		/// Same flow as the owner button, for characters.
		/// </summary>
		private void mBtnCharacter_Click(object sender, RoutedEventArgs e)
		{
			Character loChar = SettingMessageBox.Show(SettingMessageBoxType.Character) as Character;
			if(loChar == null)
				return;

			ListBoxItem lbi = new ListBoxItem();
			lbi.Content = loChar;
			mLstCharacter.SelectedIndex = mLstCharacter.Items.Add(lbi);

		}

		/// <summary>
		/// Same flow as the owner button, for effects.
		/// </summary>
		private void mBtnEffect_Click(object sender, RoutedEventArgs e)
		{
			Effect loEffect = SettingMessageBox.Show(SettingMessageBoxType.Effect) as Effect;
			if(loEffect == null)
				return;


			ListBoxItem lbi = new ListBoxItem();
			lbi.Content = loEffect;
			mLstEffect.SelectedIndex = mLstEffect.Items.Add(lbi);
		}

		/// <summary>
		/// Accepts a string when every character is a digit, a control character or punctuation;
		/// '.', ',' and '-' count as punctuation while '+' and letters do not, so "-1.5" passes and
		/// "1e3" fails. An empty string passes.
		/// </summary>
		private bool IsTextNumeric(string asText)
		{
			foreach(char loChar in asText.ToCharArray())
			{
				if(char.IsDigit(loChar) || char.IsControl(loChar) || char.IsPunctuation(loChar))
					continue;
				return false;
			}
			return true;
		}

		#region Character

		private void mCbAutoGen_Checked(object sender, RoutedEventArgs e)
		{
			// Copies the check state into the selected character; this needs mlSelectedIndex to
			// point into mvCharacters.
			GlobalData.mvCharacters[mlSelectedIndex].mbAutoGenVoice = (bool)mCbAutoGen.IsChecked;
		}

		private void mTxtAutoGenFreq_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
		{
			// Marking the event handled stops the typed text from reaching the box, so only
			// characters IsTextNumeric accepts are typed.
			e.Handled = !IsTextNumeric(e.Text);
		}

		private void mTxtAutoGenFreq_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
		{
			// Returns while nothing is selected, which includes the time after a delete.
			if(mlSelectedIndex == -1)
				return;
			float lfFreq = 1f;
			// Only text that parses as a float is stored, so partial input keeps the last good
			// value: typing "0.25" stores 0, 0, 0.2 and 0.25 in turn, and then clearing the box
			// leaves 0.25.
			if(float.TryParse(mTxtAutoGenFreq.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out lfFreq))
				GlobalData.mvCharacters[mlSelectedIndex].mfAutoGenVoiceSoundFreq = lfFreq;
		}
		
		private void mTxtAutoGenFile_TextChanged(object sender, TextChangedEventArgs e)
		{
			GlobalData.mvCharacters[mlSelectedIndex].msAutoGenVoiceFile = mTxtAutoGenFile.Text;
		}

		#endregion

		#region Effect

		private void mTxtStartEffect_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Also receives names picked in button1_Click, which sets this text box.
			GlobalData.mvEffects[mlSelectedIndex].msGlobalStartEffectFile = mTxtStartEffect.Text;
		}

		private void mTxtEndEffect_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Also receives names picked in button2_Click.
			GlobalData.mvEffects[mlSelectedIndex].msGlobalEndEffectFile = mTxtEndEffect.Text;
		}

		private void mTxtVoiceOffset_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
		{
			// Same input filter as the auto-voice frequency box.
			e.Handled = !IsTextNumeric(e.Text);
		}

		private void mTxtVoiceOffset_TextChanged(object sender, TextChangedEventArgs e)
		{
			if(mlSelectedIndex == -1)
				return;
			float lfVOffset = 1f;
			// Same parse rule as the auto-voice frequency: failed parses leave the stored offset
			// as it was.
			if(float.TryParse(mTxtVoiceOffset.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out lfVOffset))
				GlobalData.mvEffects[mlSelectedIndex].mfGlobalVoiceOffset = lfVOffset;
		}
		#endregion


		#region OnTextboxChanged
		
		private void mTxtCharacter_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Renames the selected character, then sets the list item's Content to null and back;
			// assigning the same object again would not refresh the item, and the null step makes
			// the list redraw it with the new name.
			GlobalData.mvCharacters[mlSelectedIndex].msName = mTxtCharacter.Text;
			if(mLstCharacter.SelectedItem != null)
			{
				(mLstCharacter.SelectedItem as ListBoxItem).Content = null;
				(mLstCharacter.SelectedItem as ListBoxItem).Content = GlobalData.mvCharacters[mlSelectedIndex];
			}
		}

		private void mTxtDisplayName_TextChanged(object sender, TextChangedEventArgs e)
		{
			GlobalData.mvCharacters[mlSelectedIndex].msDisplayName = mTxtDisplayName.Text;
		}

		private void textBox2_TextChanged(object sender, TextChangedEventArgs e)
		{
			GlobalData.mvCharacters[mlSelectedIndex].msActor = mTxtActor.Text;
		}

		
		/// <summary>
		/// Same rename-and-refresh pattern for event scenes.
		/// </summary>
		private void mTxtScene0_TextChanged(object sender, TextChangedEventArgs e)
		{
			GlobalData.mvEventScenes[mlSelectedIndex].msName = mTxtScene0.Text;
			if(mLstScene0.SelectedItem != null)
			{
				(mLstScene0.SelectedItem as ListBoxItem).Content = null;
				(mLstScene0.SelectedItem as ListBoxItem).Content = GlobalData.mvEventScenes[mlSelectedIndex];
			}
		}

		/// <summary>
		/// Same rename-and-refresh pattern for voice scenes.
		/// </summary>
		private void mTxtScene1_TextChanged(object sender, TextChangedEventArgs e)
		{
			GlobalData.mvVoiceScenes[mlSelectedIndex].msName = mTxtScene1.Text;
			if(mLstScene1.SelectedItem != null)
			{
				(mLstScene1.SelectedItem as ListBoxItem).Content = null;
				(mLstScene1.SelectedItem as ListBoxItem).Content = GlobalData.mvVoiceScenes[mlSelectedIndex];
			}
		}

		/// <summary>
		/// Same rename-and-refresh pattern for owners.
		/// </summary>
		private void mTxtOwner_TextChanged(object sender, TextChangedEventArgs e)
		{
			GlobalData.mvOwners[mlSelectedIndex].msName = mTxtOwner.Text;
			if(mLstOwner.SelectedItem != null)
			{
				(mLstOwner.SelectedItem as ListBoxItem).Content = null;
				(mLstOwner.SelectedItem as ListBoxItem).Content = GlobalData.mvOwners[mlSelectedIndex];
			}
		}

		/// <summary>
		/// Same rename-and-refresh pattern for effects.
		/// </summary>
		private void mTxtEffect_TextChanged(object sender, TextChangedEventArgs e)
		{
			GlobalData.mvEffects[mlSelectedIndex].msName = mTxtEffect.Text;
			if(mLstEffect.SelectedItem != null)
			{
				(mLstEffect.SelectedItem as ListBoxItem).Content = null;
				(mLstEffect.SelectedItem as ListBoxItem).Content = GlobalData.mvEffects[mlSelectedIndex];
			}
		}
		/// <summary>
		/// Serves every edit button and branches on the sender. Each branch asks
		/// SettingMessageBox.ShowEdit for a new name, treats a blank or whitespace answer as
		/// cancel, then writes the name into the entry, its text box and its list item.
		/// </summary>
		private void mBtnEditCharacter_Click(object sender, RoutedEventArgs e)
		{
			if(sender == mBtnEditCharacter)
			{
				string lsVal = SettingMessageBox.ShowEdit(SettingMessageBoxType.Character, "Character Name", mTxtCharacter.Text);
				if(string.IsNullOrWhiteSpace(lsVal))
					return;
				// Looked up by the old name, before anything is renamed, so an owner sharing the
				// character's name is renamed along with it.
				Owner loOwner = GlobalData.GetOwner(mTxtCharacter.Text, false);
				if(loOwner != null)
					loOwner.msName = lsVal;
				
				GlobalData.mvCharacters[mlSelectedIndex].msName = lsVal;
				// Setting the text also fires mTxtCharacter_TextChanged, which writes the same
				// name again and refreshes the list item.
				mTxtCharacter.Text = lsVal;
				if(mLstCharacter.SelectedItem != null)
				{
					(mLstCharacter.SelectedItem as ListBoxItem).Content = null;
					(mLstCharacter.SelectedItem as ListBoxItem).Content = GlobalData.mvCharacters[mlSelectedIndex];
				}
			}
			if(sender == mBtnEditEffect)
			{
				string lsVal = SettingMessageBox.ShowEdit(SettingMessageBoxType.Effect, "Effect Name", mTxtEffect.Text);
				if(string.IsNullOrWhiteSpace(lsVal))
					return;
				GlobalData.mvEffects[mlSelectedIndex].msName = lsVal;
				mTxtEffect.Text = lsVal;
				if(mLstEffect.SelectedItem != null)
				{
					(mLstEffect.SelectedItem as ListBoxItem).Content = null;
					(mLstEffect.SelectedItem as ListBoxItem).Content = GlobalData.mvEffects[mlSelectedIndex];
				}
			}
			if(sender == mBtnEditOwner)
			{
				string lsVal = SettingMessageBox.ShowEdit(SettingMessageBoxType.Owner, "Owner Name", mTxtOwner.Text);
				if(string.IsNullOrWhiteSpace(lsVal))
					return;
				// The reverse of the character branch: a character sharing the owner's old name is
				// renamed too.
				Character loCharacter = GlobalData.GetCharacter(mTxtOwner.Text, false);
				if(loCharacter != null)
					loCharacter.msName = lsVal;
				GlobalData.mvOwners[mlSelectedIndex].msName = lsVal;
				mTxtOwner.Text = lsVal;
				if(mLstOwner.SelectedItem != null)
				{
					(mLstOwner.SelectedItem as ListBoxItem).Content = null;
					(mLstOwner.SelectedItem as ListBoxItem).Content = GlobalData.mvOwners[mlSelectedIndex];
				}
			}
			if(sender == mBtnEditScene0)
			{
				string lsVal = SettingMessageBox.ShowEdit(SettingMessageBoxType.EventScene, "Scene Name", mTxtScene0.Text);
				if(string.IsNullOrWhiteSpace(lsVal))
					return;
				// An event scene rename also renames a voice scene with the same old name; the
				// voice scene branch below does the reverse.
				Scene loScene = GlobalData.GetVoiceScene(mTxtScene0.Text, false);
				if(loScene != null)
					loScene.msName = lsVal;
				
				GlobalData.mvEventScenes[mlSelectedIndex].msName = lsVal;
				mTxtScene0.Text = lsVal;
				if(mLstScene0.SelectedItem != null)
				{
					(mLstScene0.SelectedItem as ListBoxItem).Content = null;
					(mLstScene0.SelectedItem as ListBoxItem).Content = GlobalData.mvEventScenes[mlSelectedIndex];
				}
			}
			if(sender == mBtnEditScene1)
			{
				string lsVal = SettingMessageBox.ShowEdit(SettingMessageBoxType.VoiceScene, "Scene Name", mTxtScene1.Text);
				if(string.IsNullOrWhiteSpace(lsVal))
					return;
				Scene loScene = GlobalData.GetEventScene(mTxtScene1.Text, false);
				if(loScene != null)
					loScene.msName = lsVal;
				
				GlobalData.mvVoiceScenes[mlSelectedIndex].msName = lsVal;
				mTxtScene1.Text = lsVal;
				if(mLstScene1.SelectedItem != null)
				{
					(mLstScene1.SelectedItem as ListBoxItem).Content = null;
					(mLstScene1.SelectedItem as ListBoxItem).Content = GlobalData.mvVoiceScenes[mlSelectedIndex];
				}
			}
			
		}





		#endregion

		private void mTxtFocusPrio_TextChanged(object sender, TextChangedEventArgs e)
		{
			if(mlSelectedIndex == -1)
				return;
			int llPrio = 0;
			// int.TryParse uses the thread culture set in the constructor; a value such as "2.5"
			// fails and is not stored.
			if(int.TryParse(mTxtFocusPrio.Text, out llPrio))
				GlobalData.mvVoiceScenes[mlSelectedIndex].mlFocusPrio = llPrio;
		}

		/// <summary>
		/// Rebuilds the voice list each time the drop-down opens: "Default" first, then each
		/// enabled installed voice. The current choice is appended if missing, so a stored voice
		/// not installed on this machine stays selectable and ends up last.
		/// </summary>
		private void mCbVoice_DropDownOpened(object sender, EventArgs e)
		{
			List<string> lvVoices = new List<string>();
			lvVoices.Add("Default");
			SpeechSynthesizer loSynth = new SpeechSynthesizer();
			foreach(InstalledVoice loVoice in loSynth.GetInstalledVoices())
			{
				if(loVoice.Enabled)
				{
					lvVoices.Add(loVoice.VoiceInfo.Name);
				}
			}
			// The synthesizer is needed only to list voices and is disposed right after.
			loSynth.Dispose();

			string lsSelected;
			if(mCbVoice.SelectedItem is ComboBoxItem)
			{
				lsSelected = (mCbVoice.SelectedItem as ComboBoxItem).Content.ToString();
			}
			else
			{
				lsSelected = "Default";
			}
			if(!lvVoices.Contains(lsSelected))
				lvVoices.Add(lsSelected);

			// Clearing leaves no ComboBoxItem selected, so mCbVoice_SelectionChanged writes
			// nothing then; the item matching the previous choice is marked selected, which keeps
			// the selection across the rebuild.
			mCbVoice.Items.Clear();
			foreach(string lsVoice in lvVoices)
			{
				ComboBoxItem loCboItem = new ComboBoxItem();
				loCboItem.Content = lsVoice;
				loCboItem.IsSelected = lsVoice == lsSelected;
				mCbVoice.Items.Add(loCboItem);
			}
		}

		private void mCbVoice_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if(mlSelectedIndex == -1)
				return;
			if(mCbVoice.SelectedItem is ComboBoxItem)
				GlobalData.mvCharacters[mlSelectedIndex].msVoice = (mCbVoice.SelectedItem as ComboBoxItem).Content.ToString();
		}

		/// <summary>
		/// Picks the start effect file; only the file name without its folder is kept, and it
		/// reaches the effect through mTxtStartEffect_TextChanged. A cancelled dialog does not
		/// return true and changes nothing.
		/// </summary>
		private void button1_Click(object sender, RoutedEventArgs e)
		{
			OpenFileDialog ofd = new OpenFileDialog();
			ofd.DefaultExt = ".snt";
			ofd.Filter = "All Effect Files|*.ogg;*.wav;*.mp3;*.snt|Sound File|*.ogg;*.wav;*.mp3|Sound Effect Files|*.snt";

			bool? result = ofd.ShowDialog();

			if (result == true)
			{
				mTxtStartEffect.Text = System.IO.Path.GetFileName(ofd.FileName);
			}
		}

		/// <summary>
		/// Same picker for the end effect file.
		/// </summary>
		private void button2_Click(object sender, RoutedEventArgs e)
		{
			OpenFileDialog ofd = new OpenFileDialog();
			ofd.DefaultExt = ".snt";
			ofd.Filter = "All Effect Files|*.ogg;*.wav;*.mp3;*.snt|Sound File|*.ogg;*.wav;*.mp3|Sound Effect Files|*.snt";

			bool? result = ofd.ShowDialog();

			if (result == true)
			{
				mTxtEndEffect.Text = System.IO.Path.GetFileName(ofd.FileName);
			}
		}

		private void mb3DSound_Checked(object sender, RoutedEventArgs e)
		{
			// Checked against both ends of mvCharacters, so a -1 or out-of-range index is ignored.
			if(mlSelectedIndex > -1 && mlSelectedIndex < GlobalData.mvCharacters.Count)
				GlobalData.mvCharacters[mlSelectedIndex].mb3DSound = (bool)mb3DSound.IsChecked;
		}

		private void mCbReverb_Checked(object sender, RoutedEventArgs e)
		{
			if(mlSelectedIndex > -1 && mlSelectedIndex < GlobalData.mvCharacters.Count)
				GlobalData.mvCharacters[mlSelectedIndex].mbAffectedByReverb = (bool)mCbReverb.IsChecked;
		}

		private void mCbType_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Falls back to "World" when the selection is not a ComboBoxItem, for example when
			// nothing is selected.
			if(mlSelectedIndex > -1 && mlSelectedIndex < GlobalData.mvCharacters.Count)
				GlobalData.mvCharacters[mlSelectedIndex].msEntityType = mCbType.SelectedItem is System.Windows.Controls.ComboBoxItem ? (mCbType.SelectedItem as System.Windows.Controls.ComboBoxItem).Content.ToString() : "World";
		}

		/// <summary>
		/// The starting value only fills the out argument; TryParse overwrites it, and only a
		/// successful parse is stored, which holds for every float handler below.
		/// </summary>
		private void mTxtCharVolume_TextChanged(object sender, TextChangedEventArgs e)
		{
			if(mlSelectedIndex == -1)
				return;
			float lfVol = 1f;
		
			if(float.TryParse(mTxtCharVolume.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out lfVol))
				GlobalData.mvCharacters[mlSelectedIndex].mfVolume = lfVol;
		}
		
		private void mTxtCharReverb_TextChanged(object sender, TextChangedEventArgs e)
		{
			if(mlSelectedIndex == -1)
				return;
			float lfVolume = 1f;

			if(float.TryParse(mTxtCharReverb.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out lfVolume))
				GlobalData.mvCharacters[mlSelectedIndex].mfReverbVolume = lfVolume;

		}

		private void mTxtSceneVolume_TextChanged(object sender, TextChangedEventArgs e)
		{
			if(mlSelectedIndex == -1)
				return;
			float lfVol = 1f;

			if(float.TryParse(mTxtSceneVolume.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out lfVol))
				GlobalData.mvVoiceScenes[mlSelectedIndex].mfVolume = lfVol;
		}

		private void mTxtSceneReverb_TextChanged(object sender, TextChangedEventArgs e)
		{
			if(mlSelectedIndex == -1)
				return;
			float lfVolume = 1f;

			if(float.TryParse(mTxtSceneReverb.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out lfVolume))
				GlobalData.mvVoiceScenes[mlSelectedIndex].mfReverbVolume = lfVolume;
	
		}

		/// <summary>
		/// Same parse rule; on failure the stored speaker spread is left as it was.
		/// </summary>
		private void mTxtSpeakerSpread_TextChanged(object sender, TextChangedEventArgs e)
		{
			if(mlSelectedIndex == -1)
				return;
			float lfVolume = 40f;

			if(float.TryParse(mTxtSpeakerSpread.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out lfVolume))
				GlobalData.mvCharacters[mlSelectedIndex].mfSpeakerSpread = lfVolume;
		}

		private void mTxtEntity_TextChanged(object sender, TextChangedEventArgs e)
		{
			if(mlSelectedIndex == -1)
				return;
			// Stored as typed, with no parsing.
			GlobalData.mvCharacters[mlSelectedIndex].msEntitySource = mTxtEntity.Text;
		}

		private void mTxtMinDist_TextChanged(object sender, TextChangedEventArgs e)
		{
			if(mlSelectedIndex == -1)
				return;
			float lfVolume = 0f;

			if(float.TryParse(mTxtMinDist.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out lfVolume))
				GlobalData.mvCharacters[mlSelectedIndex].mfMinDist = lfVolume;

		}

		private void mTxtMaxDist_TextChanged(object sender, TextChangedEventArgs e)
		{
			if(mlSelectedIndex == -1)
				return;
			float lfVolume = 0f;

			if(float.TryParse(mTxtMaxDist.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out lfVolume))
				GlobalData.mvCharacters[mlSelectedIndex].mfMaxDist = lfVolume;
	
		}

		/// <summary>
		/// The min and max frequency handlers are independent; neither compares its value with the
		/// other.
		/// </summary>
		private void mTxtMinFreq_TextChanged(object sender, TextChangedEventArgs e)
		{
			if(mlSelectedIndex == -1)
				return;
			float lfVolume = 22000f;

			if(float.TryParse(mTxtMinFreq.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out lfVolume))
				GlobalData.mvCharacters[mlSelectedIndex].mfMinFreq = lfVolume;
		}

		private void mTxtMaxFreq_TextChanged(object sender, TextChangedEventArgs e)
		{
			if(mlSelectedIndex == -1)
				return;
			float lfVolume = 22000f;

			if(float.TryParse(mTxtMaxFreq.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out lfVolume))
				GlobalData.mvCharacters[mlSelectedIndex].mfMaxFreq = lfVolume;
		}


		private void mCBFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if(mlSelectedIndex == -1)
				return;
			// SelectedValue is used as the selected ComboBoxItem and its text is stored verbatim;
			// ShowGroup's switch maps "Low Pass", "High Pass" and "Both" back to positions 1, 2
			// and 3.
			GlobalData.mvCharacters[mlSelectedIndex].msFrequencyFilter = (mCBFilter.SelectedValue as ComboBoxItem).Content.ToString();

		}

		private void mTxtMaxListeningDist_TextChanged(object sender, TextChangedEventArgs e)
		{
			if(mlSelectedIndex == -1)
				return;
			float lfVolume = -1f;

			// Same parse rule; text such as "-" fails and leaves the stored listening distance
			// unchanged.
			if(float.TryParse(mTxtMaxListeningDist.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out lfVolume))
				GlobalData.mvCharacters[mlSelectedIndex].mfMaxListeningDist = lfVolume;
		}


	}

}
