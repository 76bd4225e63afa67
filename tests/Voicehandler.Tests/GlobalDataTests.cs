/*
 * Tests for the static GlobalData store, which loads voice XML as either local or global entries
 * and writes only local ones back out. Each test first clears both kinds of entries, then loads
 * one or both sample documents and checks the saved XML, the ID counters or the duplicate-name
 * checks. Because every test shares the same static state, parallel test runs are turned off.
 */
using System.Xml;
using Voicehandler;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Voicehandler.Tests
{
    public class GlobalDataTests
    {
        /// <summary>
        /// Sample local data with character IDs 4 and 9, effect 2 and scene 1. Eve has no
        /// DisplayName, so the fallback can be checked.
        /// </summary>
        const string LocalVoice =
            "<VoiceData><Characters>" +
            "<Character ID=\"4\" Name=\"Bob\" DisplayName=\"Bobby\" Actor=\"Al\" TextToSpeechVoice=\"Anna\" FrequencyFilter=\"Low Pass\" MinFreq=\"300\" WorldSpace=\"False\" />" +
            "<Character ID=\"9\" Name=\"Eve\" />" +
            "</Characters><Effects><Effect ID=\"2\" Name=\"Radio\" GlobalStartEffectFile=\"on.ogg\" GlobalVoiceOffset=\"0.5\" /></Effects>" +
            "<Scenes><Scene ID=\"1\" Name=\"Intro\" FocusPrio=\"3\" /></Scenes></VoiceData>";

        /// <summary>
        /// Sample data that is always loaded with the global flag set. Its IDs 8200 and 8201 keep
        /// it apart from the local IDs.
        /// </summary>
        const string GlobalVoice =
            "<VoiceData><Characters><Character ID=\"8200\" Name=\"Narrator\" /></Characters>" +
            "<Effects /><Scenes><Scene ID=\"8201\" Name=\"Shared\" /></Scenes></VoiceData>";

        /// <summary>
        /// The sample strings have no XML declaration, so LastChild is the VoiceData element.
        /// </summary>
        private static XmlNode Root(string asXml)
        {
            XmlDocument lpDoc = new XmlDocument();
            lpDoc.LoadXml(asXml);
            return lpDoc.LastChild;
        }

        /// <summary>
        /// Each call builds a new document, so two saves can be compared by their OuterXml.
        /// </summary>
        private static XmlDocument Save()
        {
            XmlDocument lpDoc = new XmlDocument();
            XmlElement lpRoot = lpDoc.CreateElement("VoiceData");
            lpDoc.AppendChild(lpRoot);
            GlobalData.SaveVoice(lpRoot, lpDoc);
            return lpDoc;
        }

        /// <summary>
        /// Clears both global and local entries so that no test sees data left by an earlier one.
        /// </summary>
        private static void Reset()
        {
            GlobalData.ClearGlobalData();
            GlobalData.Clear();
        }

        [Fact]
        public void VoiceDocumentSurvivesLoadAndSave()
        {
            Reset();
            GlobalData.LoadVoice(Root(LocalVoice), false);
            XmlDocument lpSaved = Save();

            XmlElement lpBob = (XmlElement)lpSaved.SelectSingleNode("/VoiceData/Characters/Character[@Name='Bob']");
            Assert.Equal("4", lpBob.GetAttribute("ID"));
            Assert.Equal("Bobby", lpBob.GetAttribute("DisplayName"));
            Assert.Equal("Anna", lpBob.GetAttribute("TextToSpeechVoice"));
            Assert.Equal("Low Pass", lpBob.GetAttribute("FrequencyFilter"));
            Assert.Equal("300", lpBob.GetAttribute("MinFreq"));
            Assert.Equal("False", lpBob.GetAttribute("WorldSpace"));
            // A missing DisplayName falls back to the name.
            Assert.Equal("Eve", ((XmlElement)lpSaved.SelectSingleNode("/VoiceData/Characters/Character[@ID='9']")).GetAttribute("DisplayName"));
            Assert.Equal("on.ogg", ((XmlElement)lpSaved.SelectSingleNode("/VoiceData/Effects/Effect")).GetAttribute("GlobalStartEffectFile"));
            Assert.Equal("3", ((XmlElement)lpSaved.SelectSingleNode("/VoiceData/Scenes/Scene")).GetAttribute("FocusPrio"));

            // Loading the saved document again gives the same document.
            Reset();
            // LastChild is the VoiceData root that Save created.
            GlobalData.LoadVoice(lpSaved.LastChild, false);
            Assert.Equal(lpSaved.OuterXml, Save().OuterXml);
        }

        [Fact]
        public void GlobalEntriesAreNotSavedAndClearGlobalDataKeepsLocalOnes()
        {
            Reset();
            // Global data is loaded first, then local data on top of it.
            GlobalData.LoadVoice(Root(GlobalVoice), true);
            GlobalData.LoadVoice(Root(LocalVoice), false);
            XmlDocument lpSaved = Save();
            // Only Bob and Eve are saved; Narrator is global.
            Assert.Equal(2, lpSaved.SelectNodes("/VoiceData/Characters/Character").Count);
            Assert.Null(lpSaved.SelectSingleNode("//*[@Name='Narrator' or @Name='Shared']"));

            // The reference is taken before clearing to show that the same object is renamed, not
            // merely dropped from the lookup.
            Character lpNarrator = GlobalData.GetCharacter(8200);
            GlobalData.ClearGlobalData();
            Assert.Null(GlobalData.GetCharacter(8200));
            Assert.Equal("<Global Deleted>", lpNarrator.msName);
            Assert.Null(GlobalData.GetVoiceScene(8201));
            // Both local characters are still there after the global ones are removed.
            Assert.Equal(2, GlobalData.GetCharacterNum());
            Assert.NotNull(GlobalData.GetVoiceScene(1));
        }

        [Fact]
        public void IdCountersFollowLoadAndSetLimit()
        {
            Reset();
            GlobalData.LoadVoice(Root(LocalVoice), false);
            // Each counter is one past the highest loaded ID: character 9 gives 10, effect 2 gives
            // 3, scene 1 gives 2. No owners were loaded, so the owner counter starts at 0.
            Assert.Equal(10, GlobalData.AddCharacter().mlId);
            Assert.Equal(3, GlobalData.AddEffect().mlId);
            Assert.Equal(2, GlobalData.AddVoiceScene().mlId);
            Assert.Equal(0, GlobalData.AddOwner().mlId);

            // Raises the character and owner counters to 8192, so both hand out that ID next.
            GlobalData.SetLimit(8192);
            Assert.Equal(8192, GlobalData.AddCharacter().mlId);
            Assert.Equal(8192, GlobalData.AddOwner().mlId);
            // A lower limit never lowers a counter.
            GlobalData.SetLimit(5);
            // The previous add moved the counter to 8193, and a limit of 5 leaves it there.
            Assert.Equal(8193, GlobalData.AddCharacter().mlId);
        }

        [Fact]
        public void DuplicateNameChecks()
        {
            Reset();
            GlobalData.LoadVoice(Root(GlobalVoice), true);
            GlobalData.LoadVoice(Root(LocalVoice), false);
            // Names are checked across both global and local entries.
            Assert.True(GlobalData.CheckDuplicateCharacter("Bob"));
            Assert.True(GlobalData.CheckDuplicateCharacter("Narrator"));
            // A name that is only a space counts as a duplicate.
            Assert.True(GlobalData.CheckDuplicateCharacter(" "));
            // The match is case-sensitive.
            Assert.False(GlobalData.CheckDuplicateCharacter("bob"));
            Assert.True(GlobalData.CheckDuplicateVoiceScene("Intro"));
            Assert.False(GlobalData.CheckDuplicateVoiceScene("Outro"));
            Assert.True(GlobalData.CheckDuplicateEffect("Radio"));
            // An empty owner name counts as a duplicate even though no owners exist.
            Assert.True(GlobalData.CheckDuplicateOwner(""));
            // Event scenes are checked apart from voice scenes, so "Intro" is not found.
            Assert.False(GlobalData.CheckDuplicateEventScene("Intro"));
        }
    }
}
