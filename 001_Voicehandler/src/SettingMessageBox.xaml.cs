/*
 * A modal WPF dialog that either gathers a new settings entry (character, effect, event scene,
 * voice scene or owner) or edits one name, and hands the outcome back to static callers. Show and
 * ShowEdit each build a box, pick the visible group box through SetMessageType or SetEditType,
 * block on ShowDialog, then read Result. The OK path checks the name for duplicates in GlobalData
 * before closing, and the Return and Escape keys go through the same OK and Cancel handlers. For
 * new entries, Show gets the object from GlobalData and copies the form fields into it, using
 * fixed defaults where numeric text fails to parse.
 */
using System;
using System.Collections.Generic;
using System.Speech.Synthesis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;

namespace Voicehandler
{
	/// <summary>
	/// Interaction logic for SettingMessageBox.xaml
	/// </summary>
	public partial class SettingMessageBox : Window
	{
		/// <summary>
		/// Holds its enum default (None) unless the OK or Cancel handler sets it, so closing the
		/// window any other way reads as not OK.
		/// </summary>
		private MessageBoxResult m_Result;
		/// <summary>
		/// True after SetEditType, which makes Ok_Click read the name from mTxtContent instead of
		/// the type-specific text box.
		/// </summary>
		private bool m_bEditMode;
		private SettingMessageBoxType m_Type;
		/// <summary>
		/// Text given to SetEditType, kept so Ok_Click can accept a name left unchanged even though
		/// it already exists.
		/// </summary>
		private string msOriginalText;


		public SettingMessageBox()
		{
			this.InitializeComponent();
		}

		public MessageBoxResult Result
		{
			get { return m_Result; }
			set { m_Result = value; }
		}

		public bool EditMode
		{
			get { return m_bEditMode; }
			set { m_bEditMode = value; }
		}

		public SettingMessageBoxType Type
		{
			get { return m_Type; }
			set { m_Type = value; }
		}

		public string OriginalText
		{
			get { return msOriginalText; }
			set { msOriginalText = value; }
		}

		/// <summary>
		/// Shows only the group matching aType and hides the edit group. It clears EditMode and
		/// sets Type, which Ok_Click relies on, so it must run before ShowDialog.
		/// </summary>
		public void SetMessageType(SettingMessageBoxType aType)
		{
			mOwnerGroup.Visibility =	(aType == SettingMessageBoxType.Owner) ?		Visibility.Visible : Visibility.Collapsed;
			mEffectGroup.Visibility =	(aType == SettingMessageBoxType.Effect) ?		Visibility.Visible : Visibility.Collapsed;
			mSceneGroup0.Visibility =	(aType == SettingMessageBoxType.EventScene) ?	Visibility.Visible : Visibility.Collapsed;
			mSceneGroup1.Visibility =	(aType == SettingMessageBoxType.VoiceScene) ?	Visibility.Visible : Visibility.Collapsed;
			mCharacterGroup.Visibility = (aType == SettingMessageBoxType.Character) ?	Visibility.Visible : Visibility.Collapsed;		
			mEditGroup.Visibility = Visibility.Collapsed;

			EditMode = false;
			Type = aType;
		}

		/// <summary>
		/// Hides every type group and shows only the edit group, titled asName and prefilled with
		/// asContent.
		/// </summary>
		public void SetEditType(SettingMessageBoxType aType, string asName, string asContent)
		{
			mOwnerGroup.Visibility = Visibility.Collapsed;
			mEffectGroup.Visibility = Visibility.Collapsed;
			mSceneGroup0.Visibility = Visibility.Collapsed;
			mSceneGroup1.Visibility = Visibility.Collapsed;
			mCharacterGroup.Visibility = Visibility.Collapsed;	
			mEditGroup.Visibility = Visibility.Visible;
			mEditGroup.Header = asName;
			mTxtContent.Text = asContent;

			EditMode = true;
			OriginalText = asContent;
			Type = aType;
		}

		/// <summary>
		/// Returns the edited text after OK. After Cancel or any other close it returns an empty
		/// string, as an OK on a cleared box also does.
		/// </summary>
		static public string ShowEdit(SettingMessageBoxType aType, string asName, string asContent)
		{
			SettingMessageBox oBox = new SettingMessageBox();
			oBox.SetEditType(aType, asName, asContent);
			oBox.ShowDialog();

			if (oBox.Result == MessageBoxResult.OK)
			{
				return oBox.mTxtContent.Text;
			}
			else
				return "";
		}
		/// <summary>
		/// After OK, returns the new Character, Effect, Scene or Owner with its fields copied from
		/// the form. Otherwise it returns null.
		/// </summary>
		static public object Show(SettingMessageBoxType aType)
		{
			SettingMessageBox oBox = new SettingMessageBox();
			oBox.SetMessageType(aType);
			oBox.ShowDialog();
			if (oBox.Result == MessageBoxResult.OK)
			{
				switch (aType)
				{
					case SettingMessageBoxType.Character:
						Character oChar = GlobalData.AddCharacter();

						oChar.msName = oBox.mTxtCharacter.Text;
						oChar.msDisplayName = oBox.mTxtDisplayName.Text;
						oChar.msActor = oBox.mTxtActor.Text;
						oChar.mbAutoGenVoice = oBox.mCbAutoGen.IsChecked.Value;
						// GetValueOrDefault already gives false for a null (indeterminate) check
						// state, so both null and unchecked store false.
						oChar.mb3DSound = oBox.mb3DSound.IsChecked.GetValueOrDefault() && oBox.mb3DSound.IsChecked.HasValue;
						oChar.mbAffectedByReverb = oBox.mCbReverb.IsChecked.GetValueOrDefault() && oBox.mCbReverb.IsChecked.HasValue;
						oChar.msAutoGenVoiceFile = oBox.mTxtAutoGenFile.Text;
						// Falls back to "Default" when no ComboBoxItem is selected, for example
						// when the voice list was never opened.
						oChar.msVoice = oBox.mCbVoice.SelectedItem is ComboBoxItem ? (oBox.mCbVoice.SelectedItem as ComboBoxItem).Content.ToString() : "Default";
						oChar.msEntityType = oBox.mCbType.SelectedItem is ComboBoxItem ? (oBox.mCbType.SelectedItem as ComboBoxItem).Content.ToString() : "World";
						oChar.msEntitySource = oBox.mTxtEntity.Text;
						// Each failed parse, such as empty or non-numeric text, leaves a fixed
						// default. An empty frequency box gives 1, and an empty spread box gives
						// 40.
						if (!float.TryParse(oBox.mTxtAutoGenFreq.Text, out oChar.mfAutoGenVoiceSoundFreq)) oChar.mfAutoGenVoiceSoundFreq = 1;
						if (!float.TryParse(oBox.mTxtCharVolume.Text, out oChar.mfVolume)) oChar.mfVolume = 1;
						if (!float.TryParse(oBox.mTxtCharReverb.Text, out oChar.mfReverbVolume)) oChar.mfReverbVolume = 1;
						if (!float.TryParse(oBox.mTxtSpeakerSpread.Text, out oChar.mfSpeakerSpread)) oChar.mfSpeakerSpread = 40;
						if (!float.TryParse(oBox.mTxtMinDist.Text, out oChar.mfMinDist)) oChar.mfMinDist = 0;
						if (!float.TryParse(oBox.mTxtMaxDist.Text, out oChar.mfMaxDist)) oChar.mfMaxDist = 0;
						if (!float.TryParse(oBox.mTxtMinFreq.Text, out oChar.mfMinFreq)) oChar.mfMinFreq = 22000;
						if (!float.TryParse(oBox.mTxtMaxFreq.Text, out oChar.mfMaxFreq)) oChar.mfMaxFreq = 22000;
						// -1 is stored when the maximum listening distance box cannot be parsed.
						if (!float.TryParse(oBox.mTxtMaxListeningDist.Text, out oChar.mfMaxListeningDist)) oChar.mfMaxListeningDist = -1;
						oChar.msFrequencyFilter = (oBox.mCBFilter.SelectedValue as ComboBoxItem).Content.ToString();
						return oChar;

					case SettingMessageBoxType.Effect:
						Effect oEffect = GlobalData.AddEffect();

						oEffect.msName = oBox.mTxtEffect.Text;
						oEffect.msGlobalStartEffectFile = oBox.mTxtStartEffect.Text;
						oEffect.msGlobalEndEffectFile = oBox.mTxtEndEffect.Text;
						if (!float.TryParse(oBox.mTxtVoiceOffset.Text, out oEffect.mfGlobalVoiceOffset)) oEffect.mfGlobalVoiceOffset = 0;

						return oEffect;

					case SettingMessageBoxType.EventScene:
						Scene oScene = GlobalData.AddEventScene();

						oScene.msName = oBox.mTxtScene0.Text;

						return oScene;

					case SettingMessageBoxType.Owner:
						Owner oOwner = GlobalData.AddOwner();

						oOwner.msName = oBox.mTxtOwner.Text;

						return oOwner;

					case SettingMessageBoxType.VoiceScene:
						Scene oScene1 = GlobalData.AddVoiceScene();

						oScene1.msName = oBox.mTxtScene1.Text;
						// The focus priority is parsed as an integer, so text like "2.5" fails and
						// becomes 0.
						if (!Int32.TryParse(oBox.mTxtFocusPrio.Text, out oScene1.mlFocusPrio)) oScene1.mlFocusPrio = 0;
						if (!float.TryParse(oBox.mTxtSceneVolume.Text, out oScene1.mfVolume)) oScene1.mfVolume = 1;
						if (!float.TryParse(oBox.mTxtSceneReverb.Text, out oScene1.mfReverbVolume)) oScene1.mfReverbVolume = 1;

						return oScene1;
					default:
						return null;

				}
				
			}

			return null;
			
		}

		private void Cancel_Click(object sender, RoutedEventArgs e)
		{
			Result = MessageBoxResult.Cancel;
			Close();
		}

		/// <summary>
		/// Looks up the entered name in the GlobalData list that matches Type. In edit mode the
		/// edit box text is the name checked.
		/// </summary>
		private void Ok_Click(object sender, RoutedEventArgs e)
		{
			bool bDuplicate = false;
			switch(Type)
			{
				case SettingMessageBoxType.Character: bDuplicate = GlobalData.CheckDuplicateCharacter(EditMode ? mTxtContent.Text : mTxtCharacter.Text); break;
				case SettingMessageBoxType.Effect: bDuplicate = GlobalData.CheckDuplicateEffect(EditMode ? mTxtContent.Text : mTxtEffect.Text); break;
				case SettingMessageBoxType.EventScene: bDuplicate = GlobalData.CheckDuplicateEventScene(EditMode ? mTxtContent.Text : mTxtScene0.Text); break;
				case SettingMessageBoxType.VoiceScene: bDuplicate = GlobalData.CheckDuplicateVoiceScene(EditMode ? mTxtContent.Text : mTxtScene1.Text); break;
				case SettingMessageBoxType.Owner: bDuplicate = GlobalData.CheckDuplicateOwner(EditMode ? mTxtContent.Text : mTxtOwner.Text); break;
			}

			// An unchanged name would match its own existing entry, so it is not counted as a
			// duplicate.
			if(EditMode && OriginalText == mTxtContent.Text)
			{
				bDuplicate = false;
			}

			// On a duplicate the dialog stays open so the user can change the name.
			if (bDuplicate)
			{
				MessageBox.Show("A entry with that name already exist");
			}
			else
			{
				Result = MessageBoxResult.OK;
				Close();
			}
		}

		/// <summary>
		/// Accepts a string only if every character is a digit, a control character or punctuation.
		/// "1.5" and "-2" pass because '.' and '-' count as punctuation, "1e5" fails, and an empty
		/// string passes.
		/// </summary>
		private bool IsTextNumeric(string asText)
		{
			char[] oCharArray = asText.ToCharArray();
			for (int i = 0; i < oCharArray.Length; i++)
			{
				char c = oCharArray[i];
				if (!char.IsDigit(c) && !char.IsControl(c) && !char.IsPunctuation(c))
					return false;
			}

			return true;

		}

		private void mTxtAutoGenFreq_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			// Marking the event handled discards the typed text, so only characters that pass
			// IsTextNumeric reach the box.
			e.Handled = !IsTextNumeric(e.Text);
		}

		private void mTxtCharacter_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Gives the name box keyboard focus once its group becomes visible.
			if((bool)e.NewValue) // true if is visiable
			{ 
				(sender as UIElement).Focus();
			}
		}

		private void Window_KeyDown(object sender, KeyEventArgs e)
		{
			// Return acts like the OK button. Ok_Click ignores its arguments, so passing null is
			// harmless.
			if (e.Key == Key.Return)
			{
				Ok_Click(sender, null);
				return;
			}
			
			if (e.Key == Key.Escape)
			{				
				Cancel_Click(sender, null);
				return;
			}
		}

		/// <summary>
		/// Rebuilds the list each time the dropdown opens: "Default" first, then every enabled
		/// installed voice.
		/// </summary>
		private void mCbVoice_DropDownOpened(object sender, EventArgs e)
		{
			List<string> oVoiceList = new List<string>();
			oVoiceList.Add("Default");
			SpeechSynthesizer oSynth = new SpeechSynthesizer();
			foreach(InstalledVoice oVoice in oSynth.GetInstalledVoices())
			{
				if (oVoice.Enabled)
				{
					oVoiceList.Add(oVoice.VoiceInfo.Name);
				}
			}
			oSynth.Dispose();

			// The current selection is read before Items.Clear removes the old ComboBoxItems.
			string sSelection;
			if (mCbVoice.SelectedItem is ComboBoxItem)
			{
				sSelection = (mCbVoice.SelectedItem as ComboBoxItem).Content.ToString();
			}
			else
			{
				sSelection = "Default";
			}

			// A saved voice that is no longer installed, say "X", is appended at the end so it can
			// still be shown as selected.
			if (!oVoiceList.Contains(sSelection)) oVoiceList.Add(sSelection);

			mCbVoice.Items.Clear();
			foreach (string oVoice in oVoiceList)
			{
				ComboBoxItem oCbitem = new ComboBoxItem();
				oCbitem.Content = oVoice;
				// Reselects the entry whose text equals the earlier selection, so opening the list
				// keeps the choice.
				oCbitem.IsSelected = oVoice == sSelection;
				mCbVoice.Items.Add(oCbitem);
			}
		}

		/// <summary>
		/// Stores only the file name without its directory in the start-effect box. button2_Click
		/// does the same for the end effect.
		/// </summary>
		private void button1_Click(object sender, RoutedEventArgs e)
		{
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.DefaultExt = ".snt";
			dlg.Filter = "All Effect Files|*.ogg;*.wav;*.mp3;*.snt|Sound File|*.ogg;*.wav;*.mp3|Sound Effect Files|*.snt"; 

            Nullable<bool> result = dlg.ShowDialog(); 
            if (result == true) 
            { 
				mTxtStartEffect.Text = System.IO.Path.GetFileName(dlg.FileName);
            } 
		}

		private void button2_Click(object sender, RoutedEventArgs e)
		{
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.DefaultExt = ".snt";
			dlg.Filter = "All Effect Files|*.ogg;*.wav;*.mp3;*.snt|Sound File|*.ogg;*.wav;*.mp3|Sound Effect Files|*.snt"; 

			Nullable<bool> result = dlg.ShowDialog(); 
			if (result == true) 
			{ 
				mTxtEndEffect.Text = System.IO.Path.GetFileName(dlg.FileName);
			} 
		}

		private void mTxtCharVolume_TextChanged(object sender, TextChangedEventArgs e)
		{
		}

		private void mTxtCharReverb_TextChanged(object sender, TextChangedEventArgs e)
		{
		}


	}
}
