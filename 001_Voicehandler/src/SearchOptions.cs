/*
 * Bit flags for the fields a search covers; values combine with bitwise OR.
 */
using System;

namespace Voicehandler
{
    #region Enums & Structures

    [Flags]
    public enum SearchOptions : int
    {
        Character = 1,
        Scene = 2,
        Text = 4,
        TriggerVar = 8,
        ActionVar = 16,
        Owner = 32
    };
    #endregion

    
}
