/*
 * Reads the .voice XML files of one folder and turns every Sound element into one ExcelLineData
 * row, tagged with its line's character, its WIP flag and the file name as level. ReadDirectory
 * does the parsing and hands each row to a callback. GetDirectoryStats folds those rows into
 * per-character counts. SaveDirectory fills an ExcelSheet with them, then zips the sheet, a fixed
 * style sheet, the workbook and the relationship parts into an .xlsx package. The class keeps no
 * state between calls; each call reads the folder again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Xml;

namespace Voicehandler
{
    /// <summary>
    /// Reads every .voice file of a folder for the XLS exports and the folder stats. It uses no
    /// WPF type.
    /// </summary>
    class ExcelExporter
    {
        /// <summary>
        /// Base of the relationship type URIs in the .rels parts, and the namespace bound to the r:
        /// prefix in workbook.xml, whose r:id points into workbook.xml.rels.
        /// </summary>
        const string RelationshipNamespace = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";

        /// <summary>
        /// One width per column of the header that ExcelSheet.Export writes.
        /// </summary>
        static readonly float[] mvColumnWidths = { 20, 80, 40, 40, 30, 40, 20 };

        /// <summary>
        /// Returns asDefault only when the attribute is absent; an attribute that is present but
        /// empty gives an empty string.
        /// </summary>
        private static string GetAttributeValue(XmlNode apNode, string asName, string asDefault)
        {
            return apNode.Attributes[asName] == null ? asDefault : apNode.Attributes[asName].Value;
        }

        /// <summary>
        /// Hands every Sound of every .voice file in asFolder to apLine, with its line's character,
        /// its line's WIP flag and the file's name without extension. A line whose character is
        /// neither in the file nor in GlobalData is left out.
        /// </summary>
        private void ReadDirectory(string asFolder, Action<ExcelLineData, Character, bool, string> apLine)
        {
            string[] lvFiles = Directory.GetFiles(asFolder, "*.voice");
            // The ordinal sort fixes the order of files, and so of rows, whatever the file system
            // returns: level10.voice comes before level2.voice, and uppercase names come before
            // lowercase ones.
            Array.Sort(lvFiles, StringComparer.Ordinal);
            foreach (string lsFile in lvFiles)
            {
                // The files declare utf-16 but are written in UTF-8, so the text is read first.
                XmlDocument lpXmlDoc = new XmlDocument();
                // With no resolver, external DTDs or entities named in a file are not fetched.
                lpXmlDoc.XmlResolver = null;
                using (StreamReader lpFile = new StreamReader(lsFile))
                    lpXmlDoc.LoadXml(lpFile.ReadToEnd());
                // The declaration is the document's first child, so the last child is taken as the
                // VoiceData root.
                XmlNode lpRootNode = lpXmlDoc.LastChild;
                string lsLevel = Path.GetFileNameWithoutExtension(lsFile);

                // Filled in a first pass over the root, so a line can use a character declared in
                // any Characters element, before or after the Subjects; a repeated ID keeps the
                // last character read.
                Dictionary<int, Character> lvCharacters = new Dictionary<int, Character>();
                foreach (XmlNode lpNode in lpRootNode.ChildNodes)
                {
                    if (lpNode.Name != "Characters") continue;
                    foreach (XmlNode lpCharNode in lpNode.ChildNodes)
                    {
                        if (!(lpCharNode is XmlElement)) continue;
                        Character lpChar = new Character();
                        // A missing ID leaves the default -1, while an ID that is not an integer
                        // makes TryParse fail and set mlId to 0.
                        int.TryParse(GetAttributeValue(lpCharNode, "ID", "-1"), out lpChar.mlId);
                        lpChar.msName = GetAttributeValue(lpCharNode, "Name", "");
                        lpChar.msDisplayName = GetAttributeValue(lpCharNode, "DisplayName", lpChar.msName);
                        lpChar.msActor = GetAttributeValue(lpCharNode, "Actor", "");
                        lvCharacters[lpChar.mlId] = lpChar;
                    }
                }

                foreach (XmlNode lpNode in lpRootNode.ChildNodes)
                {
                    if (lpNode.Name != "Subjects") continue;
                    foreach (XmlNode lpSubject in lpNode.ChildNodes)
                    {
                        if (!(lpSubject is XmlElement)) continue;
                        foreach (XmlNode lpLine in lpSubject.ChildNodes)
                        {
                            if (!(lpLine is XmlElement)) continue;
                            int llId;
                            // Same parse rule as the character ID (missing gives -1, unparsable
                            // gives 0), and the file's own characters are tried before GlobalData.
                            int.TryParse(GetAttributeValue(lpLine, "CharacterId", "-1"), out llId);
                            Character lpChar;
                            if (!lvCharacters.TryGetValue(llId, out lpChar))
                                lpChar = GlobalData.GetCharacter(llId);
                            if (lpChar == null) continue;
                            // Case-insensitive, so WIP="True" counts; any other value, or none, is
                            // false.
                            bool lbWip = GetAttributeValue(lpLine, "WIP", "false").ToLower() == "true";

                            // Each Sound is one row. Direction and InResponseTo come from the
                            // enclosing Line and the sequence from the Subject's Name, so these
                            // repeat for every sound of that line.
                            foreach (XmlNode lpSound in lpLine.ChildNodes)
                            {
                                if (!(lpSound is XmlElement)) continue;
                                ExcelLineData lpData = new ExcelLineData();
                                // Rows and the stats key carry the character's Name, not its
                                // DisplayName.
                                lpData.msCharacter = lpChar.msName;
                                lpData.msLine = GetAttributeValue(lpSound, "Text", "");
                                lpData.msFilename = GetAttributeValue(lpSound, "FileName", "");
                                lpData.msDirection = GetAttributeValue(lpLine, "Direction", "");
                                lpData.msResponseTo = GetAttributeValue(lpLine, "InResponseTo", "");
                                lpData.msSequence = GetAttributeValue(lpSubject, "Name", "");
                                apLine(lpData, lpChar, lbWip, lsLevel);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sums the lines that apFilter passes per character name, sorted by that name.
        /// </summary>
        public List<KeyValuePair<string, ExcelCharacterData>> GetDirectoryStats(string asFolder, Predicate<ExcelLineData> apFilter)
        {
            // Keyed by character name, so characters with the same Name but different files or IDs
            // share one entry, and that entry keeps the display name, actor and ID of the first
            // one met.
            Dictionary<string, ExcelCharacterData> lvStats = new Dictionary<string, ExcelCharacterData>();
            ReadDirectory(asFolder, (apData, apChar, abWip, asLevel) =>
            {
                if (!apFilter(apData)) return;
                ExcelCharacterData lpStats;
                if (!lvStats.TryGetValue(apData.msCharacter, out lpStats))
                {
                    lpStats = new ExcelCharacterData();
                    lpStats.msName = apChar.msName;
                    lpStats.msDisplayName = apChar.msDisplayName;
                    lpStats.msActor = apChar.msActor;
                    lpStats.mlID = apChar.mlId;
                    lvStats.Add(apData.msCharacter, lpStats);
                }
                lpStats.mlLineCount++;
                // A null separator splits on white space and empty entries are dropped, so "Go
                // away  now" counts 3 words despite the double space.
                lpStats.mlWordCount += apData.msLine.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Length;
                // Counts sounds on WIP lines, not lines: a WIP line with two sounds adds 2.
                if (abWip) lpStats.mlWIP++;
            });
            List<KeyValuePair<string, ExcelCharacterData>> lvResult = new List<KeyValuePair<string, ExcelCharacterData>>(lvStats);
            // Ordinal sort, so "Bob" precedes "Narrator" and any uppercase name precedes lowercase
            // ones.
            lvResult.Sort((aFirstPair, aNextPair) => string.CompareOrdinal(aFirstPair.Key, aNextPair.Key));
            return lvResult;
        }

        /// <summary>
        /// Writes the lines that apFilter passes (with abOnlyWip only those on WIP lines) to asFile
        /// as an .xlsx package, one row a line below the header.
        /// </summary>
        public void SaveDirectory(string asFile, string asFolder, Predicate<ExcelLineData> apFilter, bool abOnlyWip)
        {
            ExcelSheet lpSheet = new ExcelSheet();
            ReadDirectory(asFolder, (apData, apChar, abWip, asLevel) =>
            {
                if (!apFilter(apData) || (abOnlyWip && !abWip)) return;
                // Row numbers come from the sheet, and the seven columns follow the order of the
                // header and of mvColumnWidths.
                int llRow = lpSheet.GetNextRow();
                lpSheet.SetValue(llRow, 1, apData.msCharacter);
                lpSheet.SetValue(llRow, 2, apData.msLine);
                lpSheet.SetValue(llRow, 3, apData.msDirection);
                lpSheet.SetValue(llRow, 4, apData.msResponseTo);
                lpSheet.SetValue(llRow, 5, apData.msSequence);
                lpSheet.SetValue(llRow, 6, apData.msFilename);
                lpSheet.SetValue(llRow, 7, asLevel);
            });
            string lsSheet = lpSheet.Export(new List<float>(mvColumnWidths)).OuterXml;

            StringBuilder lpStyles = new StringBuilder();
            lpStyles.Append("<styleSheet xmlns=\"" + ExcelSheet.SpreadsheetNamespace + "\">");
            lpStyles.Append("<fonts count=\"1\"><font><sz val=\"11\"/><name val=\"Calibri\"/></font></fonts>");
            // Fills 0 and 1 are the two the SpreadsheetML format reserves; fill 2 is the light
            // gray used for shading.
            lpStyles.Append("<fills count=\"3\"><fill><patternFill patternType=\"none\"/></fill><fill><patternFill patternType=\"gray125\"/></fill>");
            lpStyles.Append("<fill><patternFill patternType=\"solid\"><fgColor rgb=\"FFE6E6E6\"/></patternFill></fill></fills>");
            lpStyles.Append("<borders count=\"1\"><border><left/><right/><top/><bottom/><diagonal/></border></borders>");
            lpStyles.Append("<cellStyleXfs count=\"1\"><xf numFmtId=\"0\" fontId=\"0\" fillId=\"0\" borderId=\"0\"/></cellStyleXfs>");
            // Export gives odd rows the styles 8 to 10 and even rows 12 to 14; the even ones are shaded.
            lpStyles.Append("<cellXfs count=\"15\">");
            // Writes xf 0 to 14, matching the count attribute; entries 12 to 14 take fill 2 and
            // all the others no fill.
            for (int i = 0; i < 15; i++)
                lpStyles.Append(i >= 12 ? "<xf numFmtId=\"0\" fontId=\"0\" fillId=\"2\" borderId=\"0\" xfId=\"0\" applyFill=\"1\"/>" : "<xf numFmtId=\"0\" fontId=\"0\" fillId=\"0\" borderId=\"0\" xfId=\"0\"/>");
            lpStyles.Append("</cellXfs>");
            lpStyles.Append("<cellStyles count=\"1\"><cellStyle name=\"Normal\" xfId=\"0\" builtinId=\"0\"/></cellStyles></styleSheet>");

            // ZipFile.Open in Create mode fails when the file exists, so an earlier export is
            // removed first.
            if (File.Exists(asFile)) File.Delete(asFile);
            using (ZipArchive lpZip = ZipFile.Open(asFile, ZipArchiveMode.Create))
            {
                // Every part written below needs a content type here: rels and xml by extension,
                // and the workbook, sheet and styles by part name.
                WriteEntry(lpZip, "[Content_Types].xml",
                    "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\">" +
                    "<Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/>" +
                    "<Default Extension=\"xml\" ContentType=\"application/xml\"/>" +
                    "<Override PartName=\"/xl/workbook.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml\"/>" +
                    "<Override PartName=\"/xl/worksheets/sheet1.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml\"/>" +
                    "<Override PartName=\"/xl/styles.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.styles+xml\"/>" +
                    "</Types>");
                WriteEntry(lpZip, "_rels/.rels",
                    "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">" +
                    "<Relationship Id=\"rId1\" Type=\"" + RelationshipNamespace + "/officeDocument\" Target=\"xl/workbook.xml\"/>" +
                    "</Relationships>");
                // The sheet's r:id rId1 resolves through xl/_rels/workbook.xml.rels to
                // worksheets/sheet1.xml, so these ids and targets have to stay in step.
                WriteEntry(lpZip, "xl/workbook.xml",
                    "<workbook xmlns=\"" + ExcelSheet.SpreadsheetNamespace + "\" xmlns:r=\"" + RelationshipNamespace + "\">" +
                    "<sheets><sheet name=\"Lines\" sheetId=\"1\" r:id=\"rId1\"/></sheets></workbook>");
                WriteEntry(lpZip, "xl/_rels/workbook.xml.rels",
                    "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">" +
                    "<Relationship Id=\"rId1\" Type=\"" + RelationshipNamespace + "/worksheet\" Target=\"worksheets/sheet1.xml\"/>" +
                    "<Relationship Id=\"rId2\" Type=\"" + RelationshipNamespace + "/styles\" Target=\"styles.xml\"/>" +
                    "</Relationships>");
                WriteEntry(lpZip, "xl/styles.xml", lpStyles.ToString());
                WriteEntry(lpZip, "xl/worksheets/sheet1.xml", lsSheet);
            }
        }

        private static void WriteEntry(ZipArchive apZip, string asName, string asXml)
        {
            // UTF8Encoding(false) writes no byte order mark. Disposing the writer closes the
            // entry, which must happen before the next CreateEntry, since Create mode allows only
            // one open entry.
            using (StreamWriter lpWriter = new StreamWriter(apZip.CreateEntry(asName).Open(), new UTF8Encoding(false)))
            {
                lpWriter.Write("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>\r\n");
                lpWriter.Write(asXml);
            }
        }
    }
}
