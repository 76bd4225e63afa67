/*
 * Holds private lists of owners, scenes, effects and voice lines.
 */
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;

namespace Voicehandler
{
    class VoiceData
    {
        List <Owner>        mvOwners;
        List <Scene>        mvScenes;
        List <Effect>       mvEffects;
        List <VoiceLine>    mvLines;
    }
}
