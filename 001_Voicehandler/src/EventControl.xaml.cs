/*
 * Implements a WPF row that edits one event: owner, scene, trigger, criteria, actions, output,
 * delay and repetitions. Load fills the row from an XML Event node, and Save writes one back with
 * the same attribute names. The owner and scene combo boxes usually hold only the selected item.
 * Their full lists from GlobalData are built only when a drop-down opens. The layout switches
 * between two arrangements on ApplicationSettings.ColumnView, and mlSide and mbExpanderOpened
 * carry state between those switches.
 */
using System;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Xml;

namespace Voicehandler
{
    /// <summary>
    /// Interaction logic for EventControl.xaml
    /// </summary>
    public partial class EventControl : UserControl
    {
        /// <summary>
        /// Left offset added to most margins. It is 12 by default, and SetSubjectMode sets it to 0.
        /// A change shows only after the next UpdateView.
        /// </summary>
        int mlSide = 12;
        /// <summary>
        /// Expander state remembered across layouts. SetupAdvancedView stores it before forcing the
        /// expander open, and SetupSimpleView puts it back.
        /// </summary>
        bool mbExpanderOpened = false;

        /// <summary>
        /// The layout is chosen at once from the current ColumnView, using the same branch as
        /// UpdateView.
        /// </summary>
        public EventControl()
        {
            InitializeComponent();
            if( ApplicationSettings.ColumnView )
            {
                SetupAdvancedView();
            }
            else
            {
                SetupSimpleView();
            }
        }

        /// <summary>
        /// Call this after changing ColumnView or mlSide. Neither change moves anything by itself.
        /// </summary>
        public void UpdateView()
        {
            if (ApplicationSettings.ColumnView)
            {
                SetupAdvancedView();
            }
            else
            {
                SetupSimpleView();
            }
        }

        /// <summary>
        /// Two-column arrangement. Owner and scene stack in the left column at tops 38 and 67, and
        /// the event grid shifts right by 206 plus mlSide.
        /// </summary>
        public void SetupAdvancedView()
        {
            mOwner.Margin = new Thickness(mlSide, 38, 0, 0);
            mScene.Margin = new Thickness(mlSide, 67, 0, 3);
            mEventGrid.Margin = new Thickness(206 + mlSide, 10, 0, 0);
            mLblTrigger.Margin = new Thickness( mlSide, 10, 0, 0 );
            // With mlSide 12 this gives 69, the same as the XAML. With mlSide 0 it gives 57.
            mTxtTrigger.Margin = new Thickness( mlSide-12+69, 12, 0, 0 );
            mTxtCriteria.Width = 371;
            mTxtResponse.Width = 287;
            mTxtAction.Width = 400;
            mTxtRepetitions.Width = 184;
            mBtnDelete.Margin = new Thickness(454, 2, 0, 0);
            mCbOutput.Margin = new Thickness(369, 3, 0, 0);

            // Saved before the forced expand, so that switching back to the simple view restores
            // what the user had.
            mbExpanderOpened = mAdvancedExpander.IsExpanded;
            mAdvancedExpander.IsExpanded = true;
            // Every option field is shown here regardless of HideOptions.
            mLblAction.Visibility = Visibility.Visible;
            mLblDelay.Visibility = Visibility.Visible;
            mLblRepetitions.Visibility = Visibility.Visible;
            mTxtRepetitions.Visibility = Visibility.Visible;
            mTxtDelay.Visibility = Visibility.Visible;
            mTxtAction.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// One-column layout: the fields widen by 132 and the delete button and output box move
        /// right by the same amount. With mlSide 12 the owner starts at 217 and the scene at 422,
        /// matching the XAML.
        /// </summary>
        public void SetupSimpleView()
        {
            mOwner.Margin = new Thickness(mlSide + 205, 12, 0, 0);
            mScene.Margin = new Thickness(mlSide + 205+205, 12, 0, 0);
            mEventGrid.Margin = new Thickness(mlSide, 40, 0, 0);
            mLblTrigger.Margin = new Thickness(mlSide, 10, 0, 0);
            mTxtTrigger.Margin = new Thickness( mlSide - 12 + 69, 12, 0, 0);
            int addition = 132;
            mTxtCriteria.Width = 371 + addition;
            mTxtResponse.Width = 287 + addition;
            mTxtAction.Width = 400 + addition;
            mTxtRepetitions.Width = 184 + addition;
            mBtnDelete.Margin = new Thickness(454 + addition, 2, 0, 0);
            mCbOutput.Margin = new Thickness(369 + addition, 3, 0, 0);


            // Restores the state saved by SetupAdvancedView, or false if that never ran.
            mAdvancedExpander.IsExpanded = mbExpanderOpened;
            // Collapsed, unlike Hidden, frees the space. The action field is not affected by
            // HideOptions.
            mLblDelay.Visibility = ApplicationSettings.HideOptions ? Visibility.Collapsed : Visibility.Visible;
            mLblRepetitions.Visibility = ApplicationSettings.HideOptions ? Visibility.Collapsed : Visibility.Visible;
            mTxtRepetitions.Visibility = ApplicationSettings.HideOptions ? Visibility.Collapsed : Visibility.Visible;
            mTxtDelay.Visibility = ApplicationSettings.HideOptions ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Returns an attribute owned by apDoc but not yet attached; the caller must append it.
        /// </summary>
        public XmlAttribute CreateAttribute(XmlDocument apDoc, string asName, string asContent)
        {
            XmlAttribute lAttribute = apDoc.CreateAttribute(asName);
            lAttribute.Value = asContent;
            return lAttribute;
        }

        /// <summary>
        /// Appends a new Event element to apParent. When abResponseFromSubject is true, Output is
        /// the enclosing subject's name and OutputType is fixed at "0". Otherwise Output is the
        /// response text and OutputType is the combo index.
        /// </summary>
        public void Save(XmlElement apParent, XmlDocument apDoc, bool abResponseFromSubject)
        {
            XmlElement lEventNode;
            lEventNode = apDoc.CreateElement("Event");
            apParent.AppendChild(lEventNode);

            XmlAttributeCollection lEventAttributes = lEventNode.Attributes;
            // -1 when nothing is selected. This matches the "-1" default that Load uses when the
            // attribute is missing.
            int lId = (mOwner.SelectedItem == null) ? -1 : ((mOwner.SelectedItem as ComboBoxItem).Content as Owner).mlId;
            int lSceneId = (mScene.SelectedItem == null) ? -1 : ((mScene.SelectedItem as ComboBoxItem).Content as Scene).mlId;
            lEventAttributes.Append(CreateAttribute(apDoc, "OwnerId", "" + lId));
            lEventAttributes.Append(CreateAttribute(apDoc, "SceneId", "" + lSceneId));
            lEventAttributes.Append(CreateAttribute(apDoc, "Trigger", mTxtTrigger.Text));
            lEventAttributes.Append(CreateAttribute(apDoc, "Criteria", mTxtCriteria.Text));
            lEventAttributes.Append(CreateAttribute(apDoc, "Actions", mTxtAction.Text));
            lEventAttributes.Append(CreateAttribute(apDoc, "MaxRepetitions", mTxtRepetitions.Text));
            if (abResponseFromSubject)
            {
                // When App.GetFirstParentOfType finds no SubjectControl above this row, Output is
                // written as an empty string.
                SubjectControl lSubjectControl = App.GetFirstParentOfType(this, typeof(SubjectControl)) as SubjectControl;
                if (lSubjectControl == null)
                {
                    lEventAttributes.Append(CreateAttribute(apDoc, "Output", ""));
                }
                else
                {
                    lEventAttributes.Append(CreateAttribute(apDoc, "Output", lSubjectControl.GetSubjectName()));
                }
                // "0" matches index 0, "Voice Subject", in the list SetEventOnlyMode builds.
                // SetSubjectMode hides the combo, so its own index is not used here.
                lEventAttributes.Append(CreateAttribute(apDoc, "OutputType", "0"));
                lEventAttributes.Append(CreateAttribute(apDoc, "OutputDelay", mTxtDelay.Text));
            }
            else
            {
                lEventAttributes.Append(CreateAttribute(apDoc, "Output", mTxtResponse.Text));
                // The position is stored rather than the text, so reordering the combo items would
                // change what saved files mean. With nothing selected this writes -1.
                lEventAttributes.Append(CreateAttribute(apDoc, "OutputType", mCbOutput.SelectedIndex.ToString()));
                lEventAttributes.Append(CreateAttribute(apDoc, "OutputDelay", mTxtDelay.Text));
            }
        }

        /// <summary>
        /// Gives the default only when the attribute is absent. A present but empty attribute
        /// returns "". For example, OutputDelay="" loads as "", not "0".
        /// </summary>
        static string GetAttributeValue( XmlNode apNode, string name, string asDefault)
        {
            if( apNode.Attributes[name] == null )	return asDefault;
            return apNode.Attributes[name].Value;
        }

        /// <summary>
        /// Adds to the owner and scene boxes without clearing them, so on a fresh control each ends
        /// with at most one selected item.
        /// </summary>
        public void Load(XmlNode apData)
        {
            int lln;
            ComboBoxItem lCbi;
            // A non-numeric id skips the block. An id that GlobalData resolves to null leaves the
            // box without an item.
            if (Int32.TryParse(GetAttributeValue(apData, "OwnerId", "-1"), out lln))
            {
                lCbi = new ComboBoxItem();
                lCbi.Content = GlobalData.GetOwner(lln);
                lCbi.IsSelected = true;
                if (lCbi.Content!=null)
                    mOwner.Items.Add(lCbi);
            }
            if (Int32.TryParse(GetAttributeValue(apData, "SceneId", "-1"), out lln))
            {
                lCbi = new ComboBoxItem();
                lCbi.Content = GlobalData.GetEventScene(lln);
                lCbi.IsSelected = true;
                if (lCbi.Content!=null)
                    mScene.Items.Add(lCbi);
            }
            mTxtTrigger.Text = GetAttributeValue(apData, "Trigger", "");
            mTxtCriteria.Text = GetAttributeValue(apData, "Criteria", "");
            mTxtResponse.Text = GetAttributeValue(apData, "Output", "");
            mTxtDelay.Text = GetAttributeValue(apData, "OutputDelay", "0");
            mTxtRepetitions.Text = GetAttributeValue(apData, "MaxRepetitions", "1");
            
            // Accepts either "Actions", which Save writes, or "Action", and prefers "Actions" when
            // both are present.
            if (apData.Attributes["Actions"] != null)
                mTxtAction.Text = apData.Attributes["Actions"].Value;
            else if (apData.Attributes["Action"] != null)
                mTxtAction.Text = apData.Attributes["Action"].Value;
            else
                mTxtAction.Text = "";

            // The index applies to whatever items mCbOutput holds now. SetEventOnlyMode clears the
            // items and reselects "Description", so it must run before Load or the loaded type is
            // lost.
            if (Int32.TryParse(GetAttributeValue(apData, "OutputType", "0"), out lln))
                mCbOutput.SelectedIndex = lln;


        }

        /// <summary>
        /// The copied owner and scene are the same objects as in apSrc, each placed as the single
        /// item of its box. The output type combo is left as it is.
        /// </summary>
        public void Copy(EventControl apSrc)
        {
            if (apSrc.mOwner.SelectedItem is ComboBoxItem)
            {
                ComboBoxItem lCbi = new ComboBoxItem();
                lCbi.IsSelected = true;
                lCbi.Content = (apSrc.mOwner.SelectedItem as ComboBoxItem).Content;
                mOwner.Items.Clear();
                mOwner.Items.Add(lCbi);
            }
            if (apSrc.mScene.SelectedItem is ComboBoxItem)
            {
                ComboBoxItem lCbi = new ComboBoxItem();
                lCbi.IsSelected = true; 
                lCbi.Content = (apSrc.mScene.SelectedItem as ComboBoxItem).Content;
                mScene.Items.Clear();
                mScene.Items.Add(lCbi);            
            }
            mTxtAction.Text = apSrc.mTxtAction.Text;
            mTxtCriteria.Text = apSrc.mTxtCriteria.Text;
            mTxtResponse.Text = apSrc.mTxtResponse.Text;
            mTxtTrigger.Text = apSrc.mTxtTrigger.Text;
            mTxtRepetitions.Text = apSrc.mTxtRepetitions.Text;
            mTxtDelay.Text = apSrc.mTxtDelay.Text;
        }

        /// <summary>
        /// Finds the event scene whose name matches the subject's scene. If none is found, or the
        /// subject has no scene selected, this row's scene stays unchanged.
        /// </summary>
        public void CopySubject(SubjectControl apSubject)
        {
            if (apSubject.mScene.SelectedItem is ComboBoxItem)
            {
                if ((apSubject.mScene.SelectedItem as ComboBoxItem).Content is Scene)
                {
                    Scene lScene = GlobalData.GetEventScene(((apSubject.mScene.SelectedItem as ComboBoxItem).Content as Scene).msName, true);
                    if (lScene != null)
                    {
                        ComboBoxItem lCbi = new ComboBoxItem();
                        lCbi.IsSelected = true;
                        lCbi.Content = lScene;
                        mScene.Items.Clear();
                        mScene.Items.Add(lCbi);
                    }
                }
            }
        }

        /// <summary>
        /// Only the field side is lowercased, so asString must already be lowercase: "Door" never
        /// matches, while "door" does. TriggerVar searches the criteria text, not the trigger box.
        /// With no flags set, the result is false.
        /// </summary>
        public bool ContainsSubstring(string asString, SearchOptions aOption)
        {
            if ((aOption & SearchOptions.Scene) == SearchOptions.Scene )
            {
                if (mScene.SelectedItem != null && ((mScene.SelectedItem as ComboBoxItem).Content as Scene).msName.ToLower().Contains(asString))
                    return true;
            }
            if ((aOption & SearchOptions.Owner) == SearchOptions.Owner)
            {
                if (mOwner.SelectedItem != null && ((mOwner.SelectedItem as ComboBoxItem).Content as Owner).msName.ToLower().Contains(asString))
                    return true;
            }

            if ((aOption & SearchOptions.TriggerVar) == SearchOptions.TriggerVar)
            {
                if (mTxtCriteria.Text.ToLower().Contains(asString)) return true;
            }

            if ((aOption & SearchOptions.ActionVar) == SearchOptions.ActionVar)
            {
                if (mTxtAction.Text.ToLower().Contains(asString)) return true;
            }

            return false;
        }

        /// <summary>
        /// Without sync, setting SelectedItem to null and back reselects the same item, so the box
        /// shows its current text, for example after msName changes. With sync, each selection is
        /// looked up again by id in GlobalData, and the returned object replaces it. If the id no
        /// longer resolves, the old item is only reselected.
        /// </summary>
        public void UpdateComboBoxes(bool abSyncData = false)
        {
            if (!abSyncData)
            {
                object item = mOwner.SelectedItem;
                mOwner.SelectedItem = null;
                mOwner.SelectedItem = item;

                item = mScene.SelectedItem;
                mScene.SelectedItem = null;
                mScene.SelectedItem = item;
            }
            else
            {
                //
                // First the Owner
                //
                if (mOwner.SelectedItem != null)
                {
                    Owner lSelected = (mOwner.SelectedItem as ComboBoxItem).Content as Owner;
                    int ln = lSelected.mlId;
                    Owner lNew = GlobalData.GetOwner(ln);
                    if (lNew == null)
                    {
                        object item = mOwner.SelectedItem;
                        mOwner.SelectedItem = null;
                        mOwner.SelectedItem = item;

                    }
                    else
                    {
                        mOwner.Items.Clear();
                        ComboBoxItem lCbi = new ComboBoxItem();
                        lCbi.IsSelected = true;
                        lCbi.Content = lNew;
                        mOwner.Items.Clear();
                        mOwner.Items.Add(lCbi);
                    }
                }

                //
                // Then the Scene
                //
                if (mScene.SelectedItem != null)
                {
                    Scene lSelected = (mScene.SelectedItem as ComboBoxItem).Content as Scene;
                    int ln = lSelected.mlId;
                    Scene lNew = GlobalData.GetEventScene(ln);
                    if (lNew == null)
                    {
                        object item = mScene.SelectedItem;
                        mScene.SelectedItem = null;
                        mScene.SelectedItem = item;
                    }
                    else
                    {
                        mScene.Items.Clear();
                        ComboBoxItem lCbi = new ComboBoxItem();
                        lCbi.IsSelected = true;
                        lCbi.Content = lNew;
                        mScene.Items.Clear();
                        mScene.Items.Add(lCbi);
                    }
                }

            }
        }

        /// <summary>
        /// Hidden keeps the layout space of the response label, response box and output combo.
        /// Setting mlSide to 0 shifts the row left by 12, so the trigger box sits at 57 instead of
        /// 69.
        /// </summary>
        public void SetSubjectMode()
        {
            mCbOutput.IsEditable = false;
            mCbOutput.IsEnabled = false;
            mCbOutput.Text = "Voice Subject";
            mTxtResponse.Visibility = Visibility.Hidden;
            mLblResponse.Visibility = Visibility.Hidden;
            mCbOutput.Visibility = Visibility.Hidden;
            mlSide = 0;
            UpdateView();
        }

        /// <summary>
        /// Replaces the output choices with three fixed items and selects "Description". Their
        /// order fixes the OutputType numbers that Save writes and Load reads: 0 Voice Subject, 1
        /// Description, 2 Script Callback.
        /// </summary>
        public void SetEventOnlyMode()
        {
            mCbOutput.Items.Clear();
            ComboBoxItem lCbi = new ComboBoxItem();
            lCbi.Content = "Voice Subject";
            mCbOutput.Items.Add(lCbi);

            lCbi = new ComboBoxItem();
            lCbi.Content = "Description";
            lCbi.IsSelected = true;
            mCbOutput.Items.Add(lCbi);

            lCbi = new ComboBoxItem();
            lCbi.Content = "Script Callback";
            mCbOutput.Items.Add(lCbi);
        }


        /// <summary>
        /// Rebuilds the list from GlobalData every time the drop-down opens. The previous owner is
        /// reselected by reference, so if it is no longer in the list, nothing ends up selected.
        /// </summary>
        private void mOwner_DropDownOpened(object sender, EventArgs e)
        {
            Owner lOwner = null;
            if (mOwner.SelectedItem != null && (mOwner.SelectedItem as ComboBoxItem).Content is Owner)
                lOwner = (mOwner.SelectedItem as ComboBoxItem).Content as Owner;
            mOwner.Items.Clear();
            for (int i = 0; i < GlobalData.GetOwnerNum(false); i++)
            {
                ComboBoxItem lCbi = new ComboBoxItem();
                lCbi.Content = GlobalData.GetOwnerAt(i);
                // Reference comparison: a different Owner object with the same id is not selected.
                // UpdateComboBoxes with sync swaps in the current GlobalData object so that this
                // match still works.
                lCbi.IsSelected = (lOwner == lCbi.Content);
                mOwner.Items.Add(lCbi);
            }
        }

        /// <summary>
        /// Same rebuild as the owner box, using GlobalData's event scenes and the same
        /// reselect-by-reference rule.
        /// </summary>
        private void mScene_DropDownOpened(object sender, EventArgs e)
        {
            Scene lScene = null;
            if (mScene.SelectedItem != null && (mScene.SelectedItem as ComboBoxItem).Content is Scene)
                lScene = (mScene.SelectedItem as ComboBoxItem).Content as Scene;
            mScene.Items.Clear();
            for (int i = 0; i < GlobalData.GetEventSceneNum(false); i++)
            {
                ComboBoxItem lCbi = new ComboBoxItem();
                lCbi.Content = GlobalData.GetEventSceneAt(i);
                lCbi.IsSelected = (lScene == lCbi.Content);
                mScene.Items.Add(lCbi);
            }
        }

        /// <summary>
        /// Removes this row when it sits in a Grid inside an EventCollectionControl (the Grid is
        /// inside that control's ScrollViewer). Anywhere else the click does nothing.
        /// </summary>
        private void mBtnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (this.Parent is Grid)
            {
                EventCollectionControl lCollection = App.GetFirstParentOfType(this, typeof(EventCollectionControl)) as EventCollectionControl;
                if (lCollection != null)
                {
                    lCollection.RemoveEvent(this);
                }
            }
        }

        private void mAdvancedExpander_Expanded(object sender, RoutedEventArgs e)
        {
            mbExpanderOpened = mAdvancedExpander.IsExpanded;
        }
    }
}
