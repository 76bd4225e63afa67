using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.Speech.Synthesis;

namespace Voicehandler
{
	/// <summary>
	/// Interaction logic for SubjectControl.xaml: one subject with its lines and its events.
	/// </summary>
	public partial class SubjectControl : UserControl
	{
		/// <summary>
		/// The stored row that SubjectCollectionControl sets and sorts by.
		/// </summary>
		public int Row { get; set; }

		// Snapshot taken in Load. Before Load the name is null, so HasChanged reports a change.
		private string msName = null;
		private int mlSceneId = -1;

		public SubjectControl()
		{
			InitializeComponent();
			mEventCollection.SubjectMode = true;
		}

		public string GetSubjectName()
		{
			return mTxtName.Text;
		}

		public Scene GetScene()
		{
			if (mScene.SelectedItem != null)
				return (mScene.SelectedItem as ComboBoxItem).Content as Scene;
			return null;
		}

		private int GetSceneId()
		{
			return GetScene() == null ? -1 : GetScene().mlId;
		}

		public bool HasChanged()
		{
			return msName != mTxtName.Text || mlSceneId != GetSceneId();
		}

		/// <summary>
		/// Counts the lines in child order.
		/// </summary>
		public int GetLineNum()
		{
			int lnNum = 0;
			foreach (UIElement element in mLineGrid.Children)
				if (element is VoiceControl)
					lnNum++;
			return lnNum;
		}

		/// <summary>
		/// Returns the line at lIndex in child order, the last line past the end, or null when
		/// there are none.
		/// </summary>
		public VoiceControl GetLine(int lIndex)
		{
			VoiceControl lpLine = null;
			foreach (UIElement element in mLineGrid.Children)
				if (element is VoiceControl)
				{
					lpLine = element as VoiceControl;
					if (lIndex-- == 0)
						break;
				}
			return lpLine;
		}

		private XmlAttribute CreateAttribute(XmlDocument apDoc, string asName, string asContent)
		{
			XmlAttribute lpAtt = apDoc.CreateAttribute(asName);
			lpAtt.Value = asContent;
			return lpAtt;
		}

		private static string GetAttributeValue(XmlNode apNode, string name, string asDefault)
		{
			if (apNode.Attributes[name] == null) return asDefault;
			return apNode.Attributes[name].Value;
		}

		public void Save(XmlElement apParent, XmlDocument apDoc)
		{
			XmlElement lElement = apDoc.CreateElement("Subject");
			apParent.AppendChild(lElement);
			lElement.Attributes.Append(CreateAttribute(apDoc, "Name", mTxtName.Text));
			lElement.Attributes.Append(CreateAttribute(apDoc, "SceneId", GetSceneId().ToString()));

			foreach (UIElement element in mLineGrid.Children)
				if (element is VoiceControl)
					(element as VoiceControl).Save(lElement, apDoc);
		}

		/// <summary>
		/// The first Line fills the line built by the XAML; each later one is added after the
		/// previous line, so the lines keep their order in the file.
		/// </summary>
		public void Load(XmlNode apNode)
		{
			mTxtName.Text = GetAttributeValue(apNode, "Name", "");
			msName = mTxtName.Text;
			int id;
			if (int.TryParse(GetAttributeValue(apNode, "SceneId", "-1"), out id))
			{
				ComboBoxItem lItem = new ComboBoxItem();
				lItem.Content = GlobalData.GetVoiceScene(id);
				lItem.IsSelected = true;
				if (lItem.Content != null)
					mScene.Items.Add(lItem);
			}
			mlSceneId = GetSceneId();

			VoiceControl lpLastLine = null;
			foreach (XmlNode childNode in apNode.ChildNodes)
				if (childNode is XmlElement && childNode.Name == "Line")
				{
					if (lpLastLine == null)
						lpLastLine = voiceControl1;
					else
						lpLastLine = AddLine(lpLastLine, false);
					lpLastLine.Load(childNode);
				}
		}

		public void SaveEvents(XmlElement apParent, XmlDocument apDoc)
		{
			mEventCollection.Save(apParent, apDoc);
		}

		public void LoadEvent(XmlElement apEvent)
		{
			mEventCollection.LoadEvent(apEvent);
		}

		/// <summary>
		/// Copies the scene selection and the first line's settings.
		/// </summary>
		public void Copy(SubjectControl apSrc)
		{
			if (apSrc.mScene.SelectedItem is ComboBoxItem)
			{
				ComboBoxItem lItem = new ComboBoxItem();
				lItem.IsSelected = true;
				lItem.Content = (apSrc.mScene.SelectedItem as ComboBoxItem).Content;
				mScene.Items.Clear();
				mScene.Items.Add(lItem);
			}
			voiceControl1.Copy(apSrc.GetLine(0));
		}

		/// <summary>
		/// Without abSyncData the selection is set again so the box redraws a renamed scene. With
		/// it, the item is rebuilt around the scene GlobalData holds under the same id.
		/// </summary>
		public void UpdateComboBoxes(bool abSyncData = false)
		{
			if (!abSyncData)
			{
				object item = mScene.SelectedItem;
				mScene.SelectedItem = null;
				mScene.SelectedItem = item;
			}
			else if (mScene.SelectedItem != null)
			{
				Scene lSelected = (mScene.SelectedItem as ComboBoxItem).Content as Scene;
				Scene lNew = lSelected == null ? null : GlobalData.GetVoiceScene(lSelected.mlId);
				if (lNew == null)
				{
					object item = mScene.SelectedItem;
					mScene.SelectedItem = null;
					mScene.SelectedItem = item;
				}
				else
				{
					ComboBoxItem lCbi = new ComboBoxItem();
					lCbi.IsSelected = true;
					lCbi.Content = lNew;
					mScene.Items.Clear();
					mScene.Items.Add(lCbi);
				}
			}
			foreach (UIElement element in mLineGrid.Children)
				if (element is VoiceControl)
					(element as VoiceControl).UpdateComboBoxes(abSyncData);
			mEventCollection.UpdateComboBoxes(abSyncData);
		}

		public void UpdateView()
		{
			foreach (UIElement element in mLineGrid.Children)
			{
				if (!(element is VoiceControl))
					continue;
				if (ApplicationSettings.ColumnView)
					(element as VoiceControl).SetupAdvancedView();
				else
					(element as VoiceControl).SetupSimpleView();
			}
			mEventCollection.UpdateView();
		}

		/// <summary>
		/// An empty string filters nothing. The free search and the two flags pass when a line
		/// passes them, or when the name holds the search and no flag is set.
		/// </summary>
		public bool MeetsCriteria(string asScene, string asCharacter, string asSubject, string asFreeSearch, bool abWipOnly, bool abRecordOnly)
		{
			if (asScene != "" && (GetScene() == null || GetScene().msName != asScene))
				return false;
			if (asSubject != "" && GetSubjectName() != asSubject)
				return false;
			if (asCharacter != "")
			{
				bool lbFound = false;
				foreach (UIElement element in mLineGrid.Children)
					if (element is VoiceControl && (element as VoiceControl).GetCharacter() != null && (element as VoiceControl).GetCharacter().msName == asCharacter)
						lbFound = true;
				if (!lbFound)
					return false;
			}
			foreach (UIElement element in mLineGrid.Children)
				if (element is VoiceControl && (element as VoiceControl).MeetsDialogCriteria(asFreeSearch, abWipOnly, abRecordOnly))
					return true;
			return !abWipOnly && !abRecordOnly && GetSubjectName().ToLower().Contains(asFreeSearch.ToLower());
		}

		public void AppendCharacters(List<Character> avCharacters)
		{
			foreach (UIElement element in mLineGrid.Children)
				if (element is VoiceControl && !avCharacters.Contains((element as VoiceControl).GetCharacter()))
					avCharacters.Add((element as VoiceControl).GetCharacter());
		}

		public void AppendScenes(List<Scene> avScenes)
		{
			if (!avScenes.Contains(GetScene()))
				avScenes.Add(GetScene());
		}

		public void AppendSubjects(List<string> avSubjects)
		{
			if (!avSubjects.Contains(GetSubjectName()))
				avSubjects.Add(GetSubjectName());
		}

		/// <summary>
		/// Inserts a new line in the row below apAfter; later rows shift down. With abCopy the new
		/// line starts as a copy of apAfter.
		/// </summary>
		private VoiceControl AddLine(VoiceControl apAfter, bool abCopy)
		{
			int lnInsertRow = Grid.GetRow(apAfter) + 1;
			RowDefinition lpRow = new RowDefinition();
			lpRow.Height = GridLength.Auto;
			mLineGrid.RowDefinitions.Add(lpRow);
			foreach (UIElement element in mLineGrid.Children)
			{
				int lnThisRow = Grid.GetRow(element);
				if (lnThisRow >= lnInsertRow)
					Grid.SetRow(element, lnThisRow + 1);
			}
			VoiceControl lpControl = new VoiceControl();
			if (abCopy) lpControl.Copy(apAfter);
			lpControl.HorizontalAlignment = HorizontalAlignment.Left;
			lpControl.VerticalAlignment = VerticalAlignment.Top;
			lpControl.Visibility = Visibility.Visible;
			mLineGrid.Children.Add(lpControl);
			Grid.SetRow(lpControl, lnInsertRow);
			return lpControl;
		}

		/// <summary>
		/// Called when a line's last take is removed. Removing the only line removes the subject.
		/// </summary>
		public void RemoveDialog(VoiceControl apLine)
		{
			if (GetLineNum() <= 1)
			{
				SubjectCollectionControl lpCollection = App.GetFirstParentOfType(this, typeof(SubjectCollectionControl)) as SubjectCollectionControl;
				if (lpCollection != null)
					lpCollection.Remove(this);
				return;
			}
			int lnRemoveRow = Grid.GetRow(apLine);
			foreach (UIElement element in mLineGrid.Children)
			{
				int lnThisRow = Grid.GetRow(element);
				if (lnThisRow > lnRemoveRow)
					Grid.SetRow(element, lnThisRow - 1);
			}
			mLineGrid.Children.Remove(apLine);
			mLineGrid.RowDefinitions.RemoveAt(mLineGrid.RowDefinitions.Count - 1);
		}

		/// <summary>
		/// Speaks every line's takes, each in its character's voice. MainWindow's Help command
		/// (F1) calls this too.
		/// </summary>
		public void mBtnVOTest_Click(object sender, RoutedEventArgs e)
		{
			PromptBuilder lpPrompt = new PromptBuilder();
			foreach (UIElement element in mLineGrid.Children)
			{
				VoiceControl lpLine = element as VoiceControl;
				if (lpLine == null)
					continue;
				string lsText = "";
				for (int j = 0; j < lpLine.GetSoundNum(false); j++)
					lsText += lpLine.GetSound(j).GetLine();
				Character lpCharacter = lpLine.GetCharacter();
				if (lpCharacter != null)
					lpPrompt.StartVoice(lpCharacter.msVoice);
				lpPrompt.AppendText(lsText);
				if (lpCharacter != null)
					lpPrompt.EndVoice();
			}
			SpeechSynthesizer lpSynth = new SpeechSynthesizer();
			lpSynth.SpeakCompleted += (s, a) => lpSynth.Dispose();
			lpSynth.SpeakAsync(lpPrompt);
		}

		private void mBtnAddLine_Click(object sender, RoutedEventArgs e)
		{
			VoiceControl lpLast = GetLine(GetLineNum() - 1);
			AddLine(lpLast, true);
		}

		private void mBtnRemove_Click(object sender, RoutedEventArgs e)
		{
			SubjectCollectionControl lpCollection = App.GetFirstParentOfType(this, typeof(SubjectCollectionControl)) as SubjectCollectionControl;
			if (lpCollection != null)
				lpCollection.Remove(this);
		}

		/// <summary>
		/// The list is rebuilt from GlobalData's voice scenes each time it opens; the old choice
		/// is kept by reference.
		/// </summary>
		private void mScene_DropDownOpened(object sender, EventArgs e)
		{
			Scene lScene = GetScene();
			mScene.Items.Clear();
			for (int i = 0; i < GlobalData.GetVoiceSceneNum(false); i++)
			{
				ComboBoxItem lCbi = new ComboBoxItem();
				lCbi.Content = GlobalData.GetVoiceSceneAt(i);
				lCbi.IsSelected = (lScene == lCbi.Content);
				mScene.Items.Add(lCbi);
			}
		}
	}
}
