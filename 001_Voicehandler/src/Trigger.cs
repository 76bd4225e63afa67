/*
 * Holds a named trigger with a description and a criteria list that starts empty.
 */
using System.Collections.Generic;

namespace Voicehandler
{
    class Trigger
    {
        public string msName;
        public string msDescription;
        public List<string> mvCriteria = new List<string>();
    }
}
