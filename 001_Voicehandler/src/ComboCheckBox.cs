/*
 * Holds a display name together with a selected flag for one entry. The parameterless constructor
 * starts with a fixed default name and the unselected state.
 */
using System;
using System.Speech.Recognition;
using System.Speech.Synthesis;
using System.Windows;
using System.Windows.Controls;

namespace Voicehandler
{
    public class ComboCheckBox
    {
        public Boolean Select
        {
            get { return _select; }
            set { _select = value; }
        }

        private Boolean _select;

        public string Name
        {
            get { return _name;  }
            set { _name = value;  }
        }

        private string _name;

        public ComboCheckBox()
        {
            this.Name = "ComboCheckBox";
            this.Select = false;
        }

        /// <summary>
        /// Stores both arguments as given, with no checks, so a null or empty name is kept.
        /// </summary>
        public ComboCheckBox(string asName, Boolean abChecked)
        {
            this.Name = asName;
            this.Select = abChecked;
        }
    }

}
