/*
 * Plain data for one voice line: int references to a character and a scene, dialogue and direction
 * text, callback owner and trigger names, and controls.
 */
using System.Collections.Generic;

namespace Voicehandler
{
    class VoiceLine
    {
        // General
        public int mlCharacter;
        public int mlScene;
        public int mlMaxPlaybacks;
        // Playback
        public string msDialogue;
        public string msDirection;
        // Callback
        public string msCallbackOwner;
        public string msCallbackTrigger;
        // Control
        public List <VoiceControl> mvControls;
    }
}
