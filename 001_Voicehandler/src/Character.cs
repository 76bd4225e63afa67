/*
 * Plain data record for a speaking character: its identity, display and actor names, and audio
 * settings such as volume, reverb, speaker spread, distance limits and frequency filter, each with
 * an inline default. ToString returns msName, so any list or combo box showing a Character
 * displays the internal name rather than msDisplayName.
 */
namespace Voicehandler
{
    public class Character
    {
        public bool mbGlobal = false;
        public int mlId = -1;
        public string msName = "Character";
        public string msDisplayName = "Character";
        public string msActor = "Actor";
        public string msVoice = "Default";
        public string msDefaultCriteria = "";
        public bool mbAutoGenVoice = false;
        public bool mb3DSound = true;
        public bool mbAffectedByReverb = false;

        public string msAutoGenVoiceFile = "";
        public float mfAutoGenVoiceSoundFreq = 1.0f;
        public string msEntityType = "";
        public float mfVolume = 1.0f;
        public float mfReverbVolume = 1.0f;
        public float mfSpeakerSpread = 40.0f;

        public string msEntitySource = "";
        public float mfMinDist = 0;
        public float mfMaxDist = 0;
       
        // used for making dialog "close range only". If -1 no limit set. 
        public float mfMaxListeningDist = -1.0f;

        /// <summary>
        /// Both frequency bounds start at the same 22000, while the filter starts as "None".
        /// </summary>
        public float mfMinFreq = 22000;
        public float mfMaxFreq = 22000;
        public string msFrequencyFilter = "None";

        public override string ToString()
        {
            return msName;
        }
    }
}
