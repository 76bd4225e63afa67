/*
 * Holds plain public fields for one spreadsheet line and for one character's details; neither
 * class has methods, so callers fill and read the fields directly.
 */
namespace Voicehandler
{
    internal class ExcelLineData
    {
        public string msCharacter;
        public string msLine;
        public string msFilename;
        public string msDirection;
        public string msResponseTo;
        public string msSequence;
    }
    internal class ExcelCharacterData
    {
        public string msName;
        public string msActor;
        public string msDisplayName;
        public int mlWordCount;
        public int mlLineCount;
        public int mlWIP;
        public int mlID;
    }
}
