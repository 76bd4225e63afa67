/*
 * Shows a list of subject controls as rows of one grid and keeps their row numbers, alternating
 * grey stripes and filter or sort state consistent as rows are added, removed, loaded, saved or
 * filtered. Each subject keeps its insertion-order row in its Row property, while Grid rows can be
 * rearranged by scene order or by name and later restored from Row. Methods that change rows first
 * undo the name sort, edit in insertion order, then sort again if the sort box is checked. The
 * filter combo boxes are rebuilt from the subjects that meet the other filters, and the filter is
 * reapplied by mCbSort_DropDownClosed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;


using System.Xml;


using System.Threading;
using System.Globalization;


namespace Voicehandler {
	/// <summary>
	/// Interaction logic for SubjectCollectionControl.xaml
	/// </summary>
	public partial class SubjectCollectionControl : UserControl {
		public SubjectCollectionControl() {
			// This sets the culture for the whole current thread, not just this control, so later
			// culture-sensitive string comparisons such as the OrderBy and CompareTo calls below
			// use en-US rules.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
			InitializeComponent();
		}

		public void Clear() {
			// Subjects are collected first because Remove changes mVoiceGrid.Children, and
			// changing a collection while a foreach walks it throws.
			List<SubjectControl> lRemove = new List<SubjectControl>();
			foreach (UIElement eRemove in mVoiceGrid.Children) {
				if (eRemove is SubjectControl) {
					lRemove.Add(eRemove as SubjectControl);
				}
			}
			foreach (SubjectControl eRemove in lRemove) {
				Remove(eRemove);
			}
		}

		public int GetSubjectNum() {
			int lnResult = 0;
			// The grid can hold children other than subjects, so only SubjectControl children are
			// counted.
			foreach (UIElement eChild in mVoiceGrid.Children) {
				if (eChild is SubjectControl) {
					++lnResult;
				}
			}
			return lnResult;
		}

		public SubjectControl GetSubject(int lIndex) {
			SubjectControl spResult = null;
			foreach (UIElement eItem in mVoiceGrid.Children) {
				if (eItem is SubjectControl) {
					spResult = eItem as SubjectControl;
					// The index is counted over subjects only. For subjects A, B, C and index 1, A
					// does not match (1 becomes 0), then B matches and is returned. An index past
					// the end returns the last subject, and an empty grid returns null.
					if (lIndex-- == 0) {
						break;
					}
				}
			}
			return spResult;
		}

		public void SaveEvents(XmlElement apParent, XmlDocument apDoc) {
			foreach (UIElement eChild in mVoiceGrid.Children) {
				if (eChild is SubjectControl) {
					(eChild as SubjectControl).SaveEvents(apParent, apDoc);
				}
			}
		}

		public void Save(XmlElement apParent, XmlDocument apDoc) {
			// The name sort is undone before the save and reapplied after it, so the subjects save
			// with Grid rows matching their Row values and the user still sees the sorted view.
			if (mCBSort.IsChecked == true) UnsortSubjects();

			foreach (UIElement eChild in mVoiceGrid.Children) {
				if (eChild is SubjectControl) {
					(eChild as SubjectControl).Save(apParent, apDoc);
				}
			}

			if (mCBSort.IsChecked == true) SortSubjects();

		}

		public HashSet<String> GetFileNames() {
			// A HashSet, so a file name shared by several sounds is listed once. Names are lower-cased,
			// as Clean Voice Folder compares them with the lower-cased .ogg names.
			HashSet<String> lpFilenames = new HashSet<String>();

			foreach (UIElement	eChild in	mVoiceGrid.Children) {
				if (eChild is SubjectControl) {
					SubjectControl spSubject = eChild as SubjectControl;

					int lpLines	= spSubject.GetLineNum();
					for	(int lLineLoop=0; lLineLoop<lpLines; ++lLineLoop) {
						VoiceControl spVoice	=	spSubject.GetLine(lLineLoop);
						int	liLoop,	liMax;
						// Every sound file name of every line of every subject is added.
						// Duplicates collapse in the set.
						liMax	=	spVoice.GetSoundNum(false);
						for	(liLoop=0; liLoop<liMax; ++liLoop) {
							lpFilenames.Add(spVoice.GetSound(liLoop).GetFileName().ToLower());
						}
					}
				}
			}
			return lpFilenames;
		}

		public void	AutogenerateFileNames() {
			foreach (UIElement	eChild in	mVoiceGrid.Children) {
				if (eChild is SubjectControl) {
					SubjectControl spSubject = eChild as SubjectControl;
					int lpLines	= spSubject.GetLineNum();
					for	(int lLineLoop=0; lLineLoop<lpLines; ++lLineLoop) {
						VoiceControl spVoice	=	spSubject.GetLine(lLineLoop);
						int	liLoop,	liMax;
						liMax	=	spVoice.GetSoundNum(false);
						for	(liLoop=0; liLoop<liMax; ++liLoop) {
							// Applies to every sound of every line of every subject, in child
							// order.
							spVoice.GetSound(liLoop).AutoGenerateFilename();
						}
					}
				}
			}
		}

		public void Load(XmlNode apParent) {
			foreach (XmlNode eChild in apParent) {
				// Only element nodes become subjects, so text and comment nodes under the parent
				// are skipped. With abCopy false each new subject is appended at the bottom and is
				// not copied from the focused one.
				if (eChild is XmlElement) {
					SubjectControl spNewSubject = AddSubject(false);
					spNewSubject.Load(eChild);
				}
			}
		}

		public SubjectControl GetSubject(String asOutput) {
			foreach (UIElement eChild in mVoiceGrid.Children) {
				if (eChild is SubjectControl) {
					// Names are compared exactly and case-sensitively. The first match in child
					// order wins, and null means no subject has that name.
					if ((eChild as SubjectControl).GetSubjectName() == asOutput) {
						return eChild as SubjectControl;
					}
				}
			}
			return null;
		}

		public void UpdateComboBoxes(bool abSyncData = false) {
			foreach (UIElement eChild in mVoiceGrid.Children) {
				if (eChild is SubjectControl) {
					(eChild as SubjectControl).UpdateComboBoxes(abSyncData);
				}
			}
		}

		public void UpdateView() {
			foreach (UIElement eChild in mVoiceGrid.Children) {
				if (eChild is SubjectControl) {
					(eChild as SubjectControl).UpdateView();
				}
			}
		}

		private static Color GetGrey(byte alVal) {
			// Gives an opaque grey with equal red, green and blue values.
			return new Color() { A = 255, G = alVal, B = alVal, R = alVal };
		}

		/// <summary>
		/// Shared brush for striped rows. Rows without a stripe get a null background.
		/// </summary>
		SolidColorBrush GreyBrush = new SolidColorBrush(GetGrey(234));

		/// <summary>
		/// Keeps grid rows contiguous: every child below the removed row moves up one, and a
		/// SubjectControl's Row is updated with it so UnsortSubjects still sees the right order.
		/// Stripes are recomputed from the new row, and the last RowDefinition is dropped because
		/// there is now one subject fewer. As in AddSubject, the name sort is undone meanwhile.
		/// </summary>
		public void Remove(SubjectControl apRemove) {
			if (mCBSort.IsChecked == true) UnsortSubjects();
			int lCurrentRow = Grid.GetRow(apRemove);
			foreach (UIElement eChild in mVoiceGrid.Children) {
				int	lRow	=	Grid.GetRow(eChild);
				// Only rows below the removed one shift, so row indices stay gap-free from zero.
				if (lRow > lCurrentRow) {
					Grid.SetRow(eChild, lRow-1);
					if (eChild is SubjectControl) {
						(eChild as SubjectControl).Row = lRow - 1;
					}
				}
				if (eChild is UserControl) {
					lRow = Grid.GetRow(eChild);
					(eChild as UserControl).Background = (lRow % 2 == 0 ? GreyBrush : null);
				}
			}
			mVoiceGrid.Children.Remove(apRemove);
			mVoiceGrid.RowDefinitions.RemoveAt(mVoiceGrid.RowDefinitions.Count - 1);
			if (mCBSort.IsChecked == true) SortSubjects();
		}

		private void mBtnAdd_Click(object sender, RoutedEventArgs e) {
			AddSubject(true);
		}

		public void SortSubjects() {
			List<SubjectControl> lpTemp = new List<SubjectControl>();
			foreach (UIElement eDummy in mVoiceGrid.Children) {
				if (eDummy is SubjectControl) lpTemp.Add(eDummy as SubjectControl);
			}
			// OrderBy is stable, so subjects with equal names keep their child order. Only Grid
			// rows change: Row still holds the insertion order that UnsortSubjects restores.
			List<SubjectControl> lpNewSort = lpTemp.OrderBy(o => o.GetSubjectName()).ToList();
			int lvUsedRows = 0;
			for (int X = 0; X < lpNewSort.Count; ++X) {
				Grid.SetRow(lpNewSort[X], X);
				// The stripe counts only visible subjects, so collapsed rows don't break the
				// pattern. The first visible subject gets no background and the second gets grey.
				lpNewSort[X].Background = ((lvUsedRows + 1) % 2 == 0 ? GreyBrush : null);
				if (lpNewSort[X].Visibility == Visibility.Visible) lvUsedRows++;
			}
		}

		public void UnsortSubjects() {
			List<SubjectControl> lpTemp = new List<SubjectControl>();
			foreach (UIElement eDummy in mVoiceGrid.Children) {
				if (eDummy is SubjectControl) lpTemp.Add(eDummy as SubjectControl);
			}
			// Reassigns rows 0 to n-1 in Row order, which also closes any gaps.
			List<SubjectControl> lpNewSort = lpTemp.OrderBy(o => o.Row).ToList();
			int lvUsedRows = 0;
			for (int X = 0; X < lpNewSort.Count; ++X) {
				Grid.SetRow(lpNewSort[X], X);
				lpNewSort[X].Background = ((lvUsedRows + 1) % 2 == 0 ? GreyBrush : null);
				if (lpNewSort[X].Visibility == Visibility.Visible) lvUsedRows++;
			}
		}

		private SubjectControl AddSubject(bool abCopy) {
			if (mCBSort.IsChecked == true) UnsortSubjects();

			RowDefinition spRow = new RowDefinition();
			// A row is added first, so in the append case below the new subject's index is
			// Count-1.
			spRow.Height	=	GridLength.Auto;
			mVoiceGrid.RowDefinitions.Add(spRow);

			SubjectControl spCopy = null;
			// The copy source is the subject holding the element that had focus before the Add
			// button. Otherwise it is the last subject among the children.
			if (OldFocus is	FrameworkElement) spCopy	=	App.GetFirstParentOfType(OldFocus as FrameworkElement, typeof(SubjectControl)) as SubjectControl;
			// A subject removed since has no row here.
			if (spCopy != null && spCopy.Parent != mVoiceGrid) spCopy = null;

			if (spCopy == null) {
				foreach (UIElement eChild in mVoiceGrid.Children) {
					if (eChild is SubjectControl) {
						spCopy = eChild as SubjectControl;
					}
				}
			}

			SubjectControl spNew = new SubjectControl();
			spNew.HorizontalAlignment	= System.Windows.HorizontalAlignment.Stretch;
			spNew.VerticalAlignment		= System.Windows.VerticalAlignment.Top;
			spNew.Visibility			= System.Windows.Visibility.Visible;
			// A copy goes right after its source. With the source at row 2 and rows 0 to 4 in use,
			// rows 3 and 4 move to 4 and 5, and the new subject takes row 3. Without abCopy, or
			// with no subjects at all, it is appended.
			if (spCopy != null && abCopy) {
				spNew.Copy(spCopy);

				int	lRow = Grid.GetRow(spCopy);
				foreach (UIElement eChild in mVoiceGrid.Children) {
					int	lNextRow = Grid.GetRow(eChild);
					if (lNextRow > lRow) {
						Grid.SetRow(eChild, lNextRow+1);
						if (eChild is SubjectControl) {
							(eChild as SubjectControl).Row = lNextRow+1;
						}
					}
					if (eChild is UserControl) {
						lNextRow = Grid.GetRow(eChild);
						(eChild as UserControl).Background = (lNextRow % 2 == 0 ? GreyBrush : null);
					}
				}
				Grid.SetRow(spNew, lRow+1);
				spNew.Row = lRow + 1;
				spNew.Background = ((lRow+1)%2==0 ? GreyBrush : null);
			}
			else {
				Grid.SetRow(spNew, mVoiceGrid.RowDefinitions.Count-1);
				spNew.Row = mVoiceGrid.RowDefinitions.Count - 1;
				spNew.Background = ((mVoiceGrid.RowDefinitions.Count - 1) % 2 == 0 ? GreyBrush : null);
			}
			mVoiceGrid.Children.Add(spNew);
			if (mCBSort.IsChecked == true) SortSubjects();

			return spNew;
		}

		private void mBtnAdd_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) {
			// Null and the button itself are ignored, so OldFocus keeps the element being edited
			// before Add was pressed.
			if (e.OldFocus != null && e.OldFocus != mBtnAdd) OldFocus = e.OldFocus;
		}

		private void mCbSort_SelectionChanged(object sender, SelectionChangedEventArgs e) {

		}

		private static int CompareSubjects(SubjectControl pA, SubjectControl pB) {
			// A subject with no scene sorts first. Otherwise the order is by scene mlId. The
			// result is never 0, so equal ids give 1.
			if (pA.GetScene() == null) return -1;
			if (pB.GetScene() == null) return 1;
			if (pA.GetScene().mlId < pB.GetScene().mlId) return -1;
			return 1;
		}

		private object OldFocus;

		public void UpdateSortBoxes() {
			// Each box is filled from the subjects that meet every filter except its own.
			// Characters come from subjects matching the scene filter, scenes from those matching
			// the character filter, and subject names from those matching both.
			List<Character>	lpCharacter = new List<Character>();
			List<Scene>		lpScene		= new List<Scene>();
			List<String>	lpSubject	= new List<String>();

			ComboBoxItem	lpSortScene		= mCbSortScene.SelectedItem as ComboBoxItem;
			ComboBoxItem	lpSortCharacter = mCbSortCharacter.SelectedItem as ComboBoxItem;
			String			lsSortScene		= "";
			String			lsSortCharacter = "";
			String			lsFreeSearch	= mTxtFreeSearch.Text;

			bool			lbWipOnly		= mCBWipOnly.IsChecked == true;
			bool			lbRecordOnly	= mCBRecordOnly.IsChecked == true;

			if (lpSortScene != null && lpSortScene.Content is Scene) lsSortScene = (lpSortScene.Content as Scene).msName;
			if (lpSortCharacter != null && lpSortCharacter.Content is Character) lsSortCharacter = (lpSortCharacter.Content as Character).msName;

			foreach (UIElement eChild in mVoiceGrid.Children) {
				if (eChild is SubjectControl) {
					SubjectControl spSubject = eChild as SubjectControl;
					if (spSubject.MeetsCriteria(lsSortScene, "", "", lsFreeSearch, lbWipOnly, lbRecordOnly)) {
						spSubject.AppendCharacters(lpCharacter);
					}
					if (spSubject.MeetsCriteria("", lsSortCharacter, "", lsFreeSearch, lbWipOnly, lbRecordOnly)) {
						spSubject.AppendScenes(lpScene);
					}
					if (spSubject.MeetsCriteria(lsSortScene, lsSortCharacter, "", lsFreeSearch, lbWipOnly, lbRecordOnly)) {
						spSubject.AppendSubjects(lpSubject);
					}
				}
			}

			lpCharacter.Sort(delegate(Character aFirstPair, Character aNextPair) {
				// Null entries sort last, and names use culture-sensitive CompareTo.
				if (aFirstPair == null && aNextPair != null) return 1;
				if (aFirstPair != null && aNextPair == null) return -1;
				if (aFirstPair == null && aNextPair == null) return 0;
				return aFirstPair.msName.CompareTo(aNextPair.msName);
			});

			lpScene.Sort(delegate(Scene aFirstPair, Scene aNextPair) {
				if (aFirstPair == null && aNextPair != null) return 1;
				if (aFirstPair != null && aNextPair == null) return -1;
				if (aFirstPair == null && aNextPair == null) return 0;
				return aFirstPair.msName.CompareTo(aNextPair.msName);
			});

			lpSubject.Sort(delegate(String aFirstPair, String aNextPair) {
				// Null or empty names sort last.
				if (String.IsNullOrEmpty(aFirstPair) && !String.IsNullOrEmpty(aNextPair)) return 1;
				if (!String.IsNullOrEmpty(aFirstPair) && String.IsNullOrEmpty(aNextPair)) return -1;
				if (String.IsNullOrEmpty(aFirstPair) && String.IsNullOrEmpty(aNextPair)) return 0;
				return aFirstPair.CompareTo(aNextPair);
			});

			bool bResetStrip = false;

			object spSortScene = null;
			// The old selection is remembered by object reference, so it stays selected only if
			// the same Scene instance is appended again. Otherwise "All Scenes" is selected.
			if (mCbSortScene.SelectedItem != null && (mCbSortScene.SelectedItem as ComboBoxItem).Content is Scene) spSortScene = (mCbSortScene.SelectedItem as ComboBoxItem).Content;
			mCbSortScene.Items.Clear();
			ComboBoxItem lpItem = new ComboBoxItem();
			lpItem.Content = "All Scenes";
			lpItem.IsSelected = (spSortScene == null);
			mCbSortScene.Items.Add(lpItem);
			for (int X = 0; X < lpScene.Count; ++X) {
				if (lpScene[X] != null) {
					lpItem = new ComboBoxItem();
					lpItem.Content = lpScene[X];
					lpItem.IsSelected = (spSortScene == lpItem.Content);
					mCbSortScene.Items.Add(lpItem);
				}
			}

			object spSortCharacter = null;
			if (mCbSortCharacter.SelectedItem != null && (mCbSortCharacter.SelectedItem as ComboBoxItem).Content is Character) spSortCharacter = (mCbSortCharacter.SelectedItem as ComboBoxItem).Content;
			mCbSortCharacter.Items.Clear();
			lpItem = new ComboBoxItem();
			lpItem.Content = "All Characters";
			lpItem.IsSelected = (spSortCharacter == null);
			mCbSortCharacter.Items.Add(lpItem);
			for (int X = 0; X < lpCharacter.Count; ++X) {
				if (lpCharacter[X] != null) {
					lpItem = new ComboBoxItem();
					lpItem.Content = lpCharacter[X];
					lpItem.IsSelected = (spSortCharacter == lpItem.Content);
					mCbSortCharacter.Items.Add(lpItem);
				}
			}

			String spSortSubject = null;
			// The "All Subjects" item also holds a string, so it is read here too.
			if (mCbSortSubject.SelectedItem != null && (mCbSortSubject.SelectedItem as ComboBoxItem).Content is String) spSortSubject = (mCbSortSubject.SelectedItem as ComboBoxItem).Content.ToString();
			mCbSortSubject.Items.Clear();
			// If the selected subject is no longer offered, the box falls back to "All Subjects"
			// and the filter must be reapplied. The filter pass then sees "All Subjects" and does
			// not reset again, so the call chain ends.
			if (bResetStrip || (spSortSubject != null && spSortSubject != "All Subjects" && !lpSubject.Contains(spSortSubject))) bResetStrip = true;
			lpItem = new ComboBoxItem();
			lpItem.Content = "All Subjects";
			lpItem.IsSelected = (spSortSubject == null || spSortSubject == "All Subjects" || !lpSubject.Contains(spSortSubject));
			mCbSortSubject.Items.Add(lpItem);
			for (int X = 0; X < lpSubject.Count; ++X) {
				if (lpSubject[X] != null) {
					lpItem = new ComboBoxItem();
					lpItem.Content = lpSubject[X];
					// Subject names are strings, so they are matched by value, not by reference.
					lpItem.IsSelected = (spSortSubject == lpSubject[X]);
					mCbSortSubject.Items.Add(lpItem);
				}
			}

			if (bResetStrip) {
				mCbSort_DropDownClosed(null, null);
			}
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e) {
			// The boxes are filled once the control is loaded, before any dropdown is opened.
			UpdateSortBoxes();
		}

		private void mCbSort_DropDownClosed(object sender, EventArgs e) {
			ComboBoxItem	lpSortScene		= mCbSortScene.SelectedItem as ComboBoxItem;
			ComboBoxItem	lpSortCharacter = mCbSortCharacter.SelectedItem as ComboBoxItem;
			ComboBoxItem	lpSortSubject	= mCbSortSubject.SelectedItem as ComboBoxItem;
			String			lsSortScene		= "";
			String			lsSortCharacter = "";
			String			lsSortSubject	= "";

			String			lsFreeSearch	= mTxtFreeSearch.Text;

			bool			lbWipOnly		= mCBWipOnly.IsChecked == true;
			bool			lbRecordOnly	= mCBRecordOnly.IsChecked == true;

			if (lpSortScene != null && lpSortScene.Content is Scene) lsSortScene = (lpSortScene.Content as Scene).msName;
			if (lpSortCharacter != null && lpSortCharacter.Content is Character) lsSortCharacter = (lpSortCharacter.Content as Character).msName;
			// "All Subjects" maps to an empty filter.
			if (lpSortSubject != null && lpSortSubject.Content.ToString() != "All Subjects") lsSortSubject = lpSortSubject.Content.ToString();

			foreach (UIElement eChild in mVoiceGrid.Children) {
				if (eChild is SubjectControl) {
					// Subjects that fail a filter are collapsed, not removed, so they keep their
					// rows and Row values.
					eChild.Visibility = (eChild as SubjectControl).MeetsCriteria(lsSortScene, lsSortCharacter, lsSortSubject, lsFreeSearch, lbWipOnly, lbRecordOnly) ? Visibility.Visible : Visibility.Collapsed;
				}
			}

			List<SubjectControl> lpTemp = new List<SubjectControl>();
			foreach (UIElement eDummy in mVoiceGrid.Children) {
				if (eDummy is SubjectControl) lpTemp.Add(eDummy as SubjectControl);
			}
			for (int X = 0; X < lpTemp.Count; ++X) {
				for (int Y = X + 1; Y < lpTemp.Count; ++Y) {
					// This exchange sort swaps whenever CompareSubjects returns 1, leaving the
					// list ordered by scene id with scene-less subjects first.
					if (CompareSubjects(lpTemp[X], lpTemp[Y]) == 1) {
						SubjectControl spTemp;
						spTemp = lpTemp[X];
						lpTemp[X] = lpTemp[Y];
						lpTemp[Y] = spTemp;
					}
				}
			}

			int liUsedRows = 0;
			for (int X = 0; X < lpTemp.Count; ++X) {
				// Grid rows follow scene order, but Row is left alone, so UnsortSubjects can still
				// restore insertion order.
				Grid.SetRow(lpTemp[X], X);
				lpTemp[X].Background = ((liUsedRows + 1) % 2 == 0 ? GreyBrush : null);
				if (lpTemp[X].Visibility == Visibility.Visible) liUsedRows++;
			}

			// The lists are rebuilt after the filter so each box shows only values that still
			// combine with the others.
			UpdateSortBoxes();

			if (mCBSort.IsChecked == true) SortSubjects();
		}

		private void mCbSort_DropDownOpened(object sender, EventArgs e) {
			// Refreshed on opening so the lists reflect subjects added, removed or edited since
			// the last rebuild.
			UpdateSortBoxes();
		}

		private void mTxtFreeSearch_TextChanged(object sender, TextChangedEventArgs e) {
			// The filter is reapplied on every text change.
			mCbSort_DropDownClosed(null, null);
		}

		private void mCBWipOnly_Checked(object sender, RoutedEventArgs e) {
			mCbSort_DropDownClosed(null, null);
		}

		private void mCBSort_Checked(object sender, RoutedEventArgs e) {
			// IsChecked is read rather than assumed, so the same handler works for both checking
			// and unchecking the box.
			if (mCBSort.IsChecked == true) {
				SortSubjects();
			}
			else {
				UnsortSubjects();
			}
		}
	}
}
