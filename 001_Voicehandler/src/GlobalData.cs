/*
 * Keeps the program's shared master data in static lists: characters, effects, owners, voice
 * scenes, event scenes and triggers, plus a map from names to facial animations. Each entity list
 * has its own id counter. The Add methods take the next id from it, LoadVoice and LoadEvents raise
 * it past every id read from XML, and Clear and SetLimit reset or raise it. Items loaded with
 * abGlobal set stay in the lists but SaveVoice and SaveEvent skip them, and ClearGlobalData
 * removes them. Lookups go by id, by list position or by name, each as a linear scan that returns
 * the first match.
 */
using System;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Forms;
using System.Windows.Controls;
using System.Xml;

namespace Voicehandler
{
    /// <summary>
    /// Every member is static, so there is one copy of this data per process, and loading more XML
    /// adds to what is already in the lists unless Clear runs first.
    /// </summary>
    static class GlobalData
    {
        //Master data
        public static List<Character> mvCharacters = new List<Character>();
        public static List<Effect> mvEffects = new List<Effect>();
        public static List<Owner> mvOwners = new List<Owner>();
        /// <summary>
        /// Event scenes and voice scenes share the Scene type but live in separate lists with
        /// separate counters, so the same id can occur in both.
        /// </summary>
        public static List<Scene> mvEventScenes = new List<Scene>();
        public static List<Scene> mvVoiceScenes = new List<Scene>();
        public static List<Trigger> mvTriggers = new List<Trigger>();

        /// <summary>
        /// Keyed by name; AddFacialAnimation uses Dictionary.Add, so adding a name that is already
        /// present throws ArgumentException.
        /// </summary>
        public static Dictionary<string, string> mvFacialAnimations = new Dictionary<string, string>();

        /// <summary>
        /// Each counter holds the id the next Add call will hand out; only Clear ever lowers it.
        /// </summary>
        private static int mlCharacterId;
        private static int mlEffectId;
        private static int mlOwnerId;
        private static int mlEventSceneId;
        private static int mlVoiceSceneId;

        static bool mbEventOnly = false;
        static bool mbVoiceOnly = false;

        public static bool VoiceOnly
        {
            get { return mbVoiceOnly; }
            set { mbVoiceOnly = value; }
        }
        public static bool EventOnly
        {
            get { return mbEventOnly; }
            set { mbEventOnly = value; }
        }

        /// <summary>
        /// Written only by SaveVoice: reset to false at the start, then set if any saved non-global
        /// character has a null, empty or whitespace name. Read it after SaveVoice returns.
        /// </summary>
        static public bool CharacterNameError { get; set; }

        /// <summary>
        /// Empties the five entity lists and sets all five counters to 0, so the next item of each
        /// kind gets id 0. mvTriggers and mvFacialAnimations are not touched here; ClearGlobalData
        /// empties those.
        /// </summary>
        public static void Clear()
        {
            mvCharacters.Clear();
            mvEffects.Clear();
            mvOwners.Clear();
            mvEventScenes.Clear();
            mvVoiceScenes.Clear();
            mlEventSceneId = mlVoiceSceneId = mlOwnerId = mlEffectId = mlCharacterId = 0;
        }

        /// <summary>
        /// Raises each counter to at least alLimit and never lowers one. Example: character counter
        /// 3 and effect counter 12 with SetLimit(10) become 10 and 12, so the next AddCharacter
        /// returns id 10.
        /// </summary>
        public static void SetLimit(int alLimit)
        {
            mlCharacterId   = Math.Max(mlCharacterId, alLimit);
            mlEffectId      = Math.Max(mlEffectId, alLimit);
            mlOwnerId       = Math.Max(mlOwnerId, alLimit);
            mlVoiceSceneId  = Math.Max(mlVoiceSceneId, alLimit);
            mlEventSceneId  = Math.Max(mlEventSceneId, alLimit);
        }

        /// <summary>
        /// Removes every item flagged mbGlobal and keeps the others in their order. Each removed
        /// item is renamed first, so anything still holding a reference to it shows the marker
        /// name. Counters are left unchanged, so ids of removed items are not handed out again.
        /// </summary>
        public static void ClearGlobalData()
        {
            for (int i = 0; i < mvCharacters.Count; i++)
                if (mvCharacters[i].mbGlobal)
                {
                    mvCharacters[i].msName = "<Global Deleted>";
                    // The decrement makes the loop's i++ revisit the same index, which now holds
                    // the next element. Without it, a global item directly after another one would
                    // be skipped. Example: globals at 2 and 3; removing index 2 moves the old 3 to
                    // 2, i drops to 1, then the loop checks 2 again.
                    mvCharacters.RemoveAt(i--);
                }

            for (int i = 0; i < mvEffects.Count; i++)
                if (mvEffects[i].mbGlobal)
                {
                    mvEffects[i].msName = "<Global Deleted>";
                    mvEffects.RemoveAt(i--);
                }

            for (int i = 0; i < mvOwners.Count; i++)
                if (mvOwners[i].mbGlobal)
                {
                    mvOwners[i].msName = "<Global Deleted>";
                    mvOwners.RemoveAt(i--);
                }

            for (int i = 0; i < mvEventScenes.Count; i++)
                if (mvEventScenes[i].mbGlobal)
                {
                    mvEventScenes[i].msName = "<Global Deleted>";
                    mvEventScenes.RemoveAt(i--);
                }

            for (int i = 0; i < mvVoiceScenes.Count; i++)
                if (mvVoiceScenes[i].mbGlobal)
                {
                    mvVoiceScenes[i].msName = "<Global Deleted>";
                    mvVoiceScenes.RemoveAt(i--);
                }

            
            
            // Triggers and facial animations carry no global flag and are emptied completely.
            mvTriggers.Clear();
            mvFacialAnimations.Clear();
        }

        /// <summary>
        /// Triggers get no id and no duplicate-name check; the new one is appended and returned.
        /// </summary>
        public static Trigger AddTrigger(string asName, string asDescription)
        {
            Trigger pTrigger = new Trigger();
            pTrigger.msName = asName;
            pTrigger.msDescription = asDescription;
            mvTriggers.Add(pTrigger);
            return pTrigger;
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate name and on a null name.
        /// </summary>
        public static void AddFacialAnimation(string asName, string asAnimation)
        {
            mvFacialAnimations.Add(asName, asAnimation);
        }

        /// <summary>
        /// Builds an attribute owned by apDoc but not yet attached; the caller appends it to an
        /// element of that same document.
        /// </summary>
        static XmlAttribute CreateAttribute(XmlDocument apDoc, string asName, string asContent)
        {
            XmlAttribute pAttribute = apDoc.CreateAttribute(asName);
            pAttribute.Value = asContent;
            return pAttribute;
        }

        /// <summary>
        /// Appends Characters, Effects and Scenes elements under apParent, each listing only
        /// non-global items. Bools are written through ToString as "True" or "False", which
        /// LoadVoice compares after lowercasing. Floats use ToString() with the current culture,
        /// and LoadVoice parses them with float.TryParse, which also uses the current culture.
        /// </summary>
        public static void SaveVoice(XmlElement apParent, XmlDocument apDoc)
        {
            XmlElement characters = apDoc.CreateElement("Characters");
            apParent.AppendChild(characters);

            // Reset before the scan so the flag reflects only this save.
            CharacterNameError = false;

            for(int i=0; i<mvCharacters.Count; i++)
            {
                if (!mvCharacters[i].mbGlobal)
                {
                    XmlElement element = apDoc.CreateElement("Character");
                    characters.AppendChild(element);

                    XmlAttributeCollection atts = element.Attributes;

                    atts.Append(CreateAttribute(apDoc, "ID", mvCharacters[i].mlId.ToString()));
                    atts.Append(CreateAttribute(apDoc, "Name", mvCharacters[i].msName));
                    atts.Append(CreateAttribute(apDoc, "DisplayName", mvCharacters[i].msDisplayName));
                    atts.Append(CreateAttribute(apDoc, "Actor", mvCharacters[i].msActor));
                    atts.Append(CreateAttribute(apDoc, "AutoGenVoice", mvCharacters[i].mbAutoGenVoice.ToString()));
                    atts.Append(CreateAttribute(apDoc, "AutoGenVoiceFile", mvCharacters[i].msAutoGenVoiceFile.ToString()));
                    atts.Append(CreateAttribute(apDoc, "AutoGenVoiceSoundFreq", mvCharacters[i].mfAutoGenVoiceSoundFreq.ToString()));
                    atts.Append(CreateAttribute(apDoc, "WorldSpace", mvCharacters[i].mb3DSound.ToString()));
                    atts.Append(CreateAttribute(apDoc, "AffectedByReverb", mvCharacters[i].mbAffectedByReverb.ToString()));
                    atts.Append(CreateAttribute(apDoc, "TextToSpeechVoice", mvCharacters[i].msVoice));
                    atts.Append(CreateAttribute(apDoc, "DefaultCriteria", mvCharacters[i].msDefaultCriteria));
                    // The attribute is written under the name "EntryType"; LoadVoice reads that
                    // name first and falls back to "EntityType".
                    atts.Append(CreateAttribute(apDoc, "EntryType", mvCharacters[i].msEntityType.ToString()));
                    atts.Append(CreateAttribute(apDoc, "Volume", mvCharacters[i].mfVolume.ToString()));
                    atts.Append(CreateAttribute(apDoc, "ReverbVolume", mvCharacters[i].mfReverbVolume.ToString()));
                    atts.Append(CreateAttribute(apDoc, "SpeakerSpread", mvCharacters[i].mfSpeakerSpread.ToString()));
                    atts.Append(CreateAttribute(apDoc, "EntitySource", mvCharacters[i].msEntitySource.ToString()));
                    atts.Append(CreateAttribute(apDoc, "MinDist", mvCharacters[i].mfMinDist.ToString()));
                    atts.Append(CreateAttribute(apDoc, "MaxDist", mvCharacters[i].mfMaxDist.ToString()));
                    atts.Append(CreateAttribute(apDoc, "MinFreq", mvCharacters[i].mfMinFreq.ToString()));
                    atts.Append(CreateAttribute(apDoc, "MaxFreq", mvCharacters[i].mfMaxFreq.ToString()));
                    atts.Append(CreateAttribute(apDoc, "MaxListeningDist", mvCharacters[i].mfMaxListeningDist.ToString()));
                    atts.Append(CreateAttribute(apDoc, "FrequencyFilter", mvCharacters[i].msFrequencyFilter.ToString()));

                    // The character has already been written at this point, so a blank name is
                    // still saved and is reported only through the flag.
                    if (string.IsNullOrWhiteSpace(mvCharacters[i].msName)) CharacterNameError = true;
                }
            }

            XmlElement effects = apDoc.CreateElement("Effects");
            apParent.AppendChild(effects);

            for (int i = 0; i < mvEffects.Count; i++)
            {
                if (!mvEffects[i].mbGlobal)
                {
                    XmlElement element = apDoc.CreateElement("Effect");
                    effects.AppendChild(element);

                    XmlAttributeCollection atts = element.Attributes;

                    atts.Append(CreateAttribute(apDoc, "ID", mvEffects[i].mlId.ToString()));
                    atts.Append(CreateAttribute(apDoc, "Name", mvEffects[i].msName));
                    atts.Append(CreateAttribute(apDoc, "GlobalStartEffectFile", mvEffects[i].msGlobalStartEffectFile));
                    atts.Append(CreateAttribute(apDoc, "GlobalEndEffectFile", mvEffects[i].msGlobalEndEffectFile));
                    atts.Append(CreateAttribute(apDoc, "GlobalVoiceOffset", mvEffects[i].mfGlobalVoiceOffset.ToString()));
                }
            }

            // Voice scenes are written under the element name "Scenes", the same name SaveEvent
            // uses for event scenes; which list they load into depends only on whether LoadVoice
            // or LoadEvents reads them.
            XmlElement vscenes = apDoc.CreateElement("Scenes");
            apParent.AppendChild(vscenes);
            for (int i = 0; i < mvVoiceScenes.Count; i++)
            {
                if (!mvVoiceScenes[i].mbGlobal)
                {
                    XmlElement element = apDoc.CreateElement("Scene");
                    vscenes.AppendChild(element);

                    XmlAttributeCollection atts = element.Attributes;

                    atts.Append(CreateAttribute(apDoc, "ID", mvVoiceScenes[i].mlId.ToString()));
                    atts.Append(CreateAttribute(apDoc, "Name", mvVoiceScenes[i].msName));
                    atts.Append(CreateAttribute(apDoc, "FocusPrio", mvVoiceScenes[i].mlFocusPrio.ToString()));
                    atts.Append(CreateAttribute(apDoc, "DefaultCriteria", mvVoiceScenes[i].msDefaultCriteria));
                    atts.Append(CreateAttribute(apDoc, "Volume", mvVoiceScenes[i].mfVolume.ToString()));
                    atts.Append(CreateAttribute(apDoc, "ReverbVolume", mvVoiceScenes[i].mfReverbVolume.ToString()));
                }
            }
        }

        /// <summary>
        /// Returns asDefault only when the attribute is absent. An attribute that is present but
        /// empty returns "", which is why the EntryType fallback below tests for empty as well.
        /// </summary>
        private static string GetAttributeValue(XmlNode apNode, string name, string asDefault)
        {
            return apNode.Attributes[name] == null ? asDefault : apNode.Attributes[name].Value;
        }

        /// <summary>
        /// Writes Owners and then Scenes for event scenes, each with only ID and Name and without
        /// global items.
        /// </summary>
        public static void SaveEvent(XmlElement apParent, XmlDocument apDoc)
        {
            XmlElement owners = apDoc.CreateElement("Owners");
            apParent.AppendChild(owners);


            for (int i = 0; i < mvOwners.Count; i++)
            {
                if (!mvOwners[i].mbGlobal)
                {
                    XmlElement element = apDoc.CreateElement("Owner");
                    owners.AppendChild(element);

                    XmlAttributeCollection atts = element.Attributes;

                    atts.Append(CreateAttribute(apDoc, "ID", mvOwners[i].mlId.ToString()));
                    atts.Append(CreateAttribute(apDoc, "Name", mvOwners[i].msName));
                }
            }

            XmlElement eventscenes = apDoc.CreateElement("Scenes");
            apParent.AppendChild(eventscenes);
            for (int i = 0; i < mvEventScenes.Count; i++)
            {
                if (!mvEventScenes[i].mbGlobal)
                {
                    XmlElement element = apDoc.CreateElement("Scene");
                    eventscenes.AppendChild(element);

                    XmlAttributeCollection atts = element.Attributes;

                    atts.Append(CreateAttribute(apDoc, "ID", mvEventScenes[i].mlId.ToString()));
                    atts.Append(CreateAttribute(apDoc, "Name", mvEventScenes[i].msName));
                }
            }            
        }

        /// <summary>
        /// Dispatches on each child's element name and ignores any other names. Every item is first
        /// created through an Add method, which uses up one counter value and appends it, and only
        /// then has its id replaced by the one in the XML. abGlobal is copied onto every loaded
        /// item.
        /// </summary>
        public static void LoadVoice(XmlNode apParent, bool abGlobal)
        {
            foreach (XmlNode child in apParent.ChildNodes)
            {
                if (child.Name == "Characters")
                {
                    foreach (XmlNode charnode in child.ChildNodes)
                    {
                        Character pChar = AddCharacter();
                        pChar.mbGlobal = abGlobal;

                        // A missing ID gives -1. An ID that does not parse gives 0, because
                        // int.TryParse sets its out value to 0 on failure. In both cases the id
                        // AddCharacter assigned is replaced.
                        int.TryParse(GetAttributeValue(charnode, "ID", "-1"), out pChar.mlId);
                        pChar.msName = GetAttributeValue(charnode, "Name", "");
                        // The default is the Name read just above, so these two reads must stay in
                        // this order.
                        pChar.msDisplayName = GetAttributeValue(charnode, "DisplayName", pChar.msName);
                        pChar.msActor = GetAttributeValue(charnode, "Actor", "");
                        pChar.msVoice = GetAttributeValue(charnode, "TextToSpeechVoice", "Default");
                        pChar.msDefaultCriteria = GetAttributeValue(charnode, "DefaultCriteria", "");
                        // No fallback follows here, so unparsable text leaves 0 rather than the
                        // default of 1.
                        float.TryParse(GetAttributeValue(charnode, "AutoGenVoiceSoundFreq", "1"), out pChar.mfAutoGenVoiceSoundFreq);
                        // Lowercasing makes "True" and "true" both true; any other text, including
                        // "yes" or "1", gives false.
                        pChar.mbAutoGenVoice = GetAttributeValue(charnode, "AutoGenVoice", "False").ToLower() == "true";
                        // WorldSpace defaults to true when the attribute is absent, unlike the
                        // other two flags.
                        pChar.mb3DSound = GetAttributeValue(charnode, "WorldSpace", "True").ToLower() == "true";
                        pChar.mbAffectedByReverb = GetAttributeValue(charnode, "AffectedByReverb", "False").ToLower() == "true";
                        pChar.msAutoGenVoiceFile = GetAttributeValue(charnode, "AutoGenVoiceFile", "");
                        pChar.msEntityType = GetAttributeValue(charnode, "EntryType", "");
                        // Both a missing and an empty EntryType fall through to EntityType, and
                        // then to "World".
                        if (string.IsNullOrEmpty(pChar.msEntityType))
                        {
                            pChar.msEntityType = GetAttributeValue(charnode, "EntityType", "World");
                        }
                        pChar.msEntitySource = GetAttributeValue(charnode, "EntitySource", "");
                        // A failed parse sets the out value to 0, so the fallback assigns the
                        // default again. A missing attribute and malformed text both end up at 1;
                        // the same pattern repeats for the floats below.
                        if (!float.TryParse(GetAttributeValue(charnode, "Volume", "1"), out pChar.mfVolume))
                        {
                            pChar.mfVolume = 1f;
                        }
                        if (!float.TryParse(GetAttributeValue(charnode, "ReverbVolume", "1"), out pChar.mfReverbVolume))
                        {
                            pChar.mfReverbVolume = 1f;
                        }
                        if (!float.TryParse(GetAttributeValue(charnode, "SpeakerSpread", "40"), out pChar.mfSpeakerSpread))
                        {
                            pChar.mfSpeakerSpread = 40f;
                        }
                        if (!float.TryParse(GetAttributeValue(charnode, "MinDist", "0"), out pChar.mfMinDist))
                        {
                            pChar.mfMinDist = 0f;
                        }
                        if (!float.TryParse(GetAttributeValue(charnode, "MaxDist", "0"), out pChar.mfMaxDist))
                        {
                            pChar.mfMaxDist = 0f;
                        }
                        if (!float.TryParse(GetAttributeValue(charnode, "MinFreq", "22000"), out pChar.mfMinFreq))
                        {
                            pChar.mfMinFreq = 22000f;
                        }
                        if (!float.TryParse(GetAttributeValue(charnode, "MaxFreq", "22000"), out pChar.mfMaxFreq))
                        {
                            pChar.mfMaxFreq = 22000f;
                        }
                        if (!float.TryParse(GetAttributeValue(charnode, "MaxListeningDist", "-1"), out pChar.mfMaxListeningDist))
                        {
                            pChar.mfMaxListeningDist = -1f;
                        }
                        pChar.msFrequencyFilter = GetAttributeValue(charnode, "FrequencyFilter", "None");
                        // Keeps the counter one past the highest loaded id, so later AddCharacter
                        // calls do not reuse it. Example: counter 3, ID "7": AddCharacter takes 3
                        // and leaves 4, then max(4, 8) = 8.
                        mlCharacterId = Math.Max(mlCharacterId, pChar.mlId + 1);
                    }
                }
                else if (child.Name == "Scenes")
                {
                    foreach (XmlNode scenenode in child.ChildNodes)
                    {
                        Scene pScene = AddVoiceScene();
                        pScene.mbGlobal = abGlobal;
                        int.TryParse(GetAttributeValue(scenenode, "ID", "-1"), out pScene.mlId);

                        pScene.msName = GetAttributeValue(scenenode, "Name", "");
                        pScene.msDefaultCriteria = GetAttributeValue(scenenode, "DefaultCriteria", "");
                        // Same rule as for characters: a loaded id of 5 makes the next
                        // AddVoiceScene return at least 6.
                        mlVoiceSceneId = Math.Max(mlVoiceSceneId, pScene.mlId + 1);

                        // An unparsable FocusPrio also gives 0, the same as the default.
                        int.TryParse(GetAttributeValue(scenenode, "FocusPrio", "0"), out pScene.mlFocusPrio);
                        if (!float.TryParse(GetAttributeValue(scenenode, "Volume", "1"), out pScene.mfVolume))
                        {
                            pScene.mfVolume = 1f;
                        }
                        if (!float.TryParse(GetAttributeValue(scenenode, "ReverbVolume", "1"), out pScene.mfReverbVolume))
                        {
                            pScene.mfReverbVolume = 1f;
                        }
                    }
                }
                else if (child.Name == "Effects")
                {
                    //Load effects
                    foreach (XmlNode effectnode in child.ChildNodes)
                    {
                        Effect pEffect = AddEffect();
                        pEffect.mbGlobal = abGlobal;
                        int.TryParse(GetAttributeValue(effectnode, "ID", "-1"), out pEffect.mlId);
                        pEffect.msName = GetAttributeValue(effectnode, "Name", "");
                        pEffect.msGlobalStartEffectFile = GetAttributeValue(effectnode, "GlobalStartEffectFile", "");
                        pEffect.msGlobalEndEffectFile = GetAttributeValue(effectnode, "GlobalEndEffectFile", "");
                        // Unparsable text gives 0, the same as the default.
                        float.TryParse(GetAttributeValue(effectnode, "GlobalVoiceOffset", "0"), out pEffect.mfGlobalVoiceOffset);
                        mlEffectId = Math.Max(mlEffectId, pEffect.mlId + 1);
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern as LoadVoice for Owners and event Scenes, reading only ID and Name.
        /// </summary>
        public static void LoadEvents(XmlNode apParent, bool abGlobal)
        {
            foreach (XmlNode child in apParent.ChildNodes)
            {
                if (child.Name == "Owners")
                {
                    //Load owners
                    foreach (XmlNode ownernode in child.ChildNodes)
                    {
                        Owner pOwner = AddOwner();
                        pOwner.mbGlobal = abGlobal;
                        int.TryParse(GetAttributeValue(ownernode, "ID", "-1"), out pOwner.mlId);
                        pOwner.msName = GetAttributeValue(ownernode, "Name", "");
                        mlOwnerId = Math.Max(mlOwnerId, pOwner.mlId + 1);
                    }
                }
                else if (child.Name == "Scenes")
                {
                    //Load Scenes
                    foreach (XmlNode scenenode in child.ChildNodes)
                    {
                        Scene pScene = AddEventScene();
                        pScene.mbGlobal = abGlobal;
                        int.TryParse(GetAttributeValue(scenenode, "ID", "-1"), out pScene.mlId);

                        pScene.msName = GetAttributeValue(scenenode, "Name", "");
                        mlEventSceneId = Math.Max(mlEventSceneId, pScene.mlId + 1);
                    }
                }
            }
        }


        /// <summary>
        /// Post-increment: with the counter at 5, the new character gets id 5 and the counter
        /// becomes 6. The same holds for the four Add methods below.
        /// </summary>
        public static Character AddCharacter()
        {
            Character pChar = new Character();
            pChar.mlId = mlCharacterId++;
            mvCharacters.Add(pChar);
            return pChar;
        }

        public static Effect AddEffect()
        {
            Effect pEffect = new Effect();
            pEffect.mlId = mlEffectId++;
            mvEffects.Add(pEffect);
            return pEffect;
        }

        public static Owner AddOwner()
        {
            Owner pOwner = new Owner();
            pOwner.mlId = mlOwnerId++;
            mvOwners.Add(pOwner);
            return pOwner;
        }

        public static Scene AddEventScene()
        {
            Scene pScene = new Scene();
            pScene.mlId = mlEventSceneId++;
            mvEventScenes.Add(pScene);
            return pScene;
        }

        public static Scene AddVoiceScene()
        {
            Scene pScene = new Scene();
            pScene.mlId = mlVoiceSceneId++;
            mvVoiceScenes.Add(pScene);
            return pScene;
        }

        /// <summary>
        /// Renames before removing, so any holder of the reference sees "&lt;Deleted&gt;". Remove
        /// goes by reference and does nothing if the item is not in the list, but the rename still
        /// happens. The counter is unchanged, so the id is not reused.
        /// </summary>
        public static void DeleteCharacter(Character apRemove)
        {
            apRemove.msName = "<Deleted>";
            mvCharacters.Remove(apRemove);
        }

        public static void DeleteEffect(Effect apRemove)
        {
            apRemove.msName = "<Deleted>";
            mvEffects.Remove(apRemove);
        }

        public static void DeleteOwner(Owner apRemove)
        {
            apRemove.msName = "<Deleted>";
            mvOwners.Remove(apRemove);
        }

        public static void DeleteEventScene(Scene apRemove)
        {
            apRemove.msName = "<Deleted>";
            mvEventScenes.Remove(apRemove);
        }

        public static void DeleteVoiceScene(Scene apRemove)
        {
            apRemove.msName = "<Deleted>";
            mvVoiceScenes.Remove(apRemove);
        }

        /// <summary>
        /// Returns the first item with this id, global or not, and null if there is none. After
        /// loading several files the same id can occur twice, and then the item loaded first wins.
        /// </summary>
        public static Character GetCharacter(int alId)
        {
            foreach (Character pCharacter in mvCharacters)
            {
                if (pCharacter.mlId == alId) return pCharacter;
            }
            return null;
        }

        public static Effect GetEffect(int alId)
        {
            foreach (Effect pEffect in mvEffects)
            {
                if (pEffect.mlId == alId) return pEffect;
            }
            return null;
        }

        public static Scene GetVoiceScene(int alId)
        {
            foreach (Scene pScene in mvVoiceScenes)
            {
                if (pScene.mlId == alId) return pScene;
            }
            return null;
        }
        public static Scene GetEventScene(int alId)
        {
            foreach (Scene pScene in mvEventScenes)
            {
                if (pScene.mlId == alId) return pScene;
            }
            return null;
        }

        public static Owner GetOwner(int alId)
        {
            foreach (Owner pOwner in mvOwners)
            {
                if (pOwner.mlId == alId) return pOwner;
            }
            return null;
        }


        /// <summary>
        /// With abSkipGlobal the count covers only non-global items, which are the ones SaveVoice
        /// and SaveEvent write.
        /// </summary>
        public static int GetCharacterNum(bool abSkipGlobal = false)
        {
            if (abSkipGlobal)
            {
                int num = 0;
                foreach (Character p in mvCharacters) if (!p.mbGlobal) num++;
                return num;
            }
            return mvCharacters.Count;
        }
        public static int GetEffectNum(bool abSkipGlobal=false)
        {
            if (abSkipGlobal)
            {
                int num = 0;
                foreach (Effect p in mvEffects) if (!p.mbGlobal) num++;
                return num;
            }

            return mvEffects.Count;
        }
        public static int GetVoiceSceneNum(bool abSkipGlobal = false)
        {
            if (abSkipGlobal)
            {
                int num = 0;
                foreach (Scene p in mvVoiceScenes) if (!p.mbGlobal) num++;
                return num;
            }

            return mvVoiceScenes.Count;
        }
        public static int GetEventSceneNum(bool abSkipGlobal = false)
        {
            if (abSkipGlobal)
            {
                int num = 0;
                foreach (Scene p in mvEventScenes) if (!p.mbGlobal) num++;
                return num;
            }

            return mvEventScenes.Count;
        }
        public static int GetOwnerNum(bool abSkipGlobal = false)
        {
            if (abSkipGlobal)
            {
                int num = 0;
                foreach (Owner p in mvOwners) if (!p.mbGlobal) num++;
                return num;
            }

            return mvOwners.Count;
        }

        /// <summary>
        /// These index by list position, not by id, and throw ArgumentOutOfRangeException outside 0
        /// to Count - 1.
        /// </summary>
        public static Character GetCharacterAt(int alId) { return mvCharacters[alId]; }
        public static Effect GetEffectAt(int alId) { return mvEffects[alId]; }
        public static Scene GetVoiceSceneAt(int alId) { return mvVoiceScenes[alId]; }
        public static Scene GetEventSceneAt(int alId) { return mvEventScenes[alId]; }
        public static Owner GetOwnerAt(int alId) { return mvOwners[alId]; }


        /// <summary>
        /// True means the name cannot be used: it is null, empty or whitespace, or any character
        /// already has it, global ones included. The comparison is ordinal and case-sensitive.
        /// </summary>
        public static bool CheckDuplicateCharacter(string asName)
        {
            if (string.IsNullOrWhiteSpace(asName)) return true;
            foreach (Character pChar in mvCharacters)
            {
                if (pChar.msName == asName) return true;
            }
            return false;
        }

        public static bool CheckDuplicateOwner(string asName)
        {
            if (string.IsNullOrWhiteSpace(asName)) return true;
            foreach (Owner pOwner in mvOwners)
            {
                if (pOwner.msName == asName) return true;
            }
            return false;
        }

        public static bool CheckDuplicateEventScene(string asName)
        {
            if (string.IsNullOrWhiteSpace(asName)) return true;
            foreach (Scene pScene in mvEventScenes)
            {
                if (pScene.msName == asName) return true;
            }
            return false;
        }

        public static bool CheckDuplicateVoiceScene(string asName)
        {
            if (string.IsNullOrWhiteSpace(asName)) return true;
            foreach (Scene pScene in mvVoiceScenes)
            {
                if (pScene.msName == asName) return true;
            }
            return false;
        }
        public static bool CheckDuplicateEffect(string asName)
        {
            if (string.IsNullOrWhiteSpace(asName)) return true;
            foreach (Effect pEffect in mvEffects)
            {
                if (pEffect.msName == asName) return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the first owner with exactly this name. When abGlobal is false, global owners
        /// are skipped; when true, either kind matches. Null if there is none. The four name
        /// lookups below work the same way.
        /// </summary>
        public static Owner GetOwner(string asName, bool abGlobal)
        {
            foreach (Owner o in mvOwners)
            {
                if (o.msName == asName && (!o.mbGlobal || abGlobal))
                    return o;
            }
            return null;
        }
        public static Scene GetEventScene(string asName, bool abGlobal)
        {
            foreach (Scene o in mvEventScenes)
            {
                if (o.msName == asName && (!o.mbGlobal || abGlobal))
                    return o;
            }
            return null;
        }
        public static Scene GetVoiceScene(string asName, bool abGlobal)
        {
            foreach (Scene o in mvVoiceScenes)
            {
                if (o.msName == asName && (!o.mbGlobal || abGlobal))
                    return o;
            }
            return null;
        }

        public static Effect GetEffect(string asName, bool abGlobal)
        {
            foreach (Effect o in mvEffects)
            {
                if (o.msName == asName && (!o.mbGlobal || abGlobal))
                    return o;
            }
            return null;
        }

        public static Character GetCharacter(string asName, bool abGlobal)
        {
            foreach (Character o in mvCharacters)
            {
                if (o.msName == asName && (!o.mbGlobal || abGlobal))
                    return o;
            }
            return null;
        }
    }
}
