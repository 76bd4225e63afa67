/*
 * Data record for an event owner with an id, a name and a global flag. ToString gives msName for
 * combo box display.
 */
namespace Voicehandler
{
    class Owner
    {
        public bool mbGlobal = false;
        public int mlId = -1;
        public string msName = "Owner";

        public override string ToString()
        {
            return msName;
        }
    }
}
