/*
 * Data record for a scene with id, name, default criteria, focus priority and volumes. ToString
 * returns msName, which is what the scene combo box in EventControl displays.
 */
namespace Voicehandler
{
    public class Scene
    {
        public bool mbGlobal = false;
        public int mlId = -1;
        public string msName = "Scene";
        public string msDefaultCriteria = "";
        public int mlFocusPrio = 0;
        public float mfVolume = 1.0f;
        public float mfReverbVolume = 1.0f;

        public override string ToString()
        {
            return msName;
        }
    }
}
