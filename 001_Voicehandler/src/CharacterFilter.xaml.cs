using System.Collections.Generic;
using System.Windows;

namespace Voicehandler
{
    /// <summary>
    /// A modal list of character names with a check box each.
    /// </summary>
    public partial class CharacterFilter
    {
        private List<ComboCheckBox> mvItems = new List<ComboCheckBox>();

        public CharacterFilter()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Null slots in asNames are skipped. OK returns true and the checked names; Cancel
        /// returns false.
        /// </summary>
        public static bool Show(string[] asNames, out string[] avSelected)
        {
            CharacterFilter lpFilter = new CharacterFilter();
            foreach (string lsName in asNames)
                if (lsName != null)
                    lpFilter.mvItems.Add(new ComboCheckBox(lsName, false));
            lpFilter.mList.ItemsSource = lpFilter.mvItems;

            List<string> lvSelected = new List<string>();
            bool lbOk = lpFilter.ShowDialog() == true;
            if (lbOk)
                foreach (ComboCheckBox lpItem in lpFilter.mvItems)
                    if (lpItem.Select)
                        lvSelected.Add(lpItem.Name);
            avSelected = lvSelected.ToArray();
            return lbOk;
        }

        private void mBtnOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
