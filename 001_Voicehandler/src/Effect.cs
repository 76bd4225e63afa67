/*
 * Data record for an effect: id, name, start and end effect files and a voice offset. ToString
 * yields msName for list display.
 */
namespace Voicehandler
{
    class Effect
    {
        public bool mbGlobal = false;
        public int mlId = -1;
        public string msName = "Effect";
        public string msGlobalStartEffectFile = "";
        public string msGlobalEndEffectFile = "";
        public float mfGlobalVoiceOffset = 0.0f;

        public override string ToString()
        {
            return msName;
        }
    }
}
