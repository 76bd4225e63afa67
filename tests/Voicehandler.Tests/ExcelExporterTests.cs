/*
 * Writes two .voice files into a fresh temp folder and sets GlobalData to hold one character that
 * neither file declares, the Narrator with ID 8200, then checks ExcelExporter against them. The
 * stats test traces word, line and WIP counts per character. The export tests open the written
 * .xlsx with the Open XML SDK, require it to validate with no errors and compare every cell. The
 * last test checks ExcelSheet.Export directly, including its culture-independent widths and row
 * styles. Dispose removes the folder and clears GlobalData so later tests start empty.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using DocumentFormat.OpenXml.Validation;
using Voicehandler;
using Xunit;

namespace Voicehandler.Tests
{
    public class ExcelExporterTests : IDisposable
    {
        // Written as MainWindow.SaveVoice writes: a utf-16 declaration in a UTF-8 file.
        const string Level1 =
            "<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<VoiceData>\r\n <Characters>\r\n" +
            "  <Character ID=\"0\" Name=\"Bob\" DisplayName=\"Bobby\" Actor=\"Al\" />\r\n </Characters>\r\n <Effects />\r\n <Scenes />\r\n" +
            " <Subjects>\r\n  <Subject Name=\"Door\" SceneId=\"-1\">\r\n" +
            "   <Line CharacterId=\"0\" Direction=\"angry\" InResponseTo=\"knock\" WIP=\"True\">\r\n" +
            "    <Sound Text=\"Go away  now\" FileName=\"door_1\" />\r\n    <Sound Text=\"Please\" FileName=\"door_2\" />\r\n   </Line>\r\n" +
            "   <Line CharacterId=\"5\">\r\n    <Sound Text=\"Nobody says this\" />\r\n   </Line>\r\n" +
            "  </Subject>\r\n </Subjects>\r\n</VoiceData>";

        /// <summary>
        /// Eve is declared in the file, while 8200 resolves only through GlobalData; Café checks
        /// that non-ASCII text survives the UTF-8 round trip.
        /// </summary>
        const string Level2 =
            "<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<VoiceData>\r\n <Characters>\r\n" +
            "  <Character ID=\"3\" Name=\"Eve\" DisplayName=\"Eve\" Actor=\"\" />\r\n </Characters>\r\n" +
            " <Subjects>\r\n  <Subject Name=\"Café\" SceneId=\"-1\">\r\n" +
            "   <Line CharacterId=\"3\">\r\n    <Sound Text=\"Hello there\" FileName=\"cafe_1\" />\r\n   </Line>\r\n" +
            "   <Line CharacterId=\"8200\">\r\n    <Sound Text=\"Once upon a time\" FileName=\"cafe_2\" />\r\n   </Line>\r\n" +
            "  </Subject>\r\n </Subjects>\r\n</VoiceData>";

        private readonly string msFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public ExcelExporterTests()
        {
            Directory.CreateDirectory(msFolder);
            File.WriteAllText(Path.Combine(msFolder, "level1.voice"), Level1, Encoding.UTF8);
            File.WriteAllText(Path.Combine(msFolder, "level2.voice"), Level2, Encoding.UTF8);
            // Narrator is known only to the editor's global data.
            GlobalData.ClearGlobalData();
            GlobalData.Clear();
            Character lpNarrator = GlobalData.AddCharacter();
            lpNarrator.mlId = 8200;
            lpNarrator.msName = "Narrator";
            lpNarrator.msDisplayName = "The Narrator";
            lpNarrator.mbGlobal = true;
        }

        public void Dispose()
        {
            Directory.Delete(msFolder, true);
            GlobalData.Clear();
        }

        [Fact]
        public void FolderStatsAreSummedPerCharacter()
        {
            // Eve is filtered out, leaving Bob from level1 and Narrator from level2.
            List<KeyValuePair<string, ExcelCharacterData>> lvStats = new ExcelExporter().GetDirectoryStats(msFolder, apLine => apLine.msCharacter != "Eve");

            Assert.Equal(new[] { "Bob", "Narrator" }, lvStats.Select(p => p.Key));
            ExcelCharacterData lpBob = lvStats[0].Value;
            Assert.Equal(2, lpBob.mlLineCount);
            // "Go away  now" splits into 3 words and "Please" into 1, giving 4.
            Assert.Equal(4, lpBob.mlWordCount);
            // Both of Bob's sounds sit on the WIP line, so each one counts.
            Assert.Equal(2, lpBob.mlWIP);
            Assert.Equal("Bobby", lpBob.msDisplayName);
            Assert.Equal("Al", lpBob.msActor);
            ExcelCharacterData lpNarrator = lvStats[1].Value;
            Assert.Equal(1, lpNarrator.mlLineCount);
            // "Once upon a time" is 4 words on a line without WIP.
            Assert.Equal(4, lpNarrator.mlWordCount);
            Assert.Equal(0, lpNarrator.mlWIP);
            Assert.Equal("The Narrator", lpNarrator.msDisplayName);
            Assert.Equal(8200, lpNarrator.mlID);
        }

        private string[][] SaveAndRead(bool abOnlyWip)
        {
            string lsFile = Path.Combine(msFolder, "export.xlsx");
            new ExcelExporter().SaveDirectory(lsFile, msFolder, apLine => true, abOnlyWip);
            using (SpreadsheetDocument lpDoc = SpreadsheetDocument.Open(lsFile, false))
            {
                // Any schema or package error, such as a miscounted style list or a missing
                // content type, shows up here.
                Assert.Empty(new OpenXmlValidator().Validate(lpDoc));
                Worksheet lpSheet = lpDoc.WorkbookPart.WorksheetParts.Single().Worksheet;
                // Cell values are read as plain text, which works because the cells are of type
                // str rather than shared strings.
                return lpSheet.Descendants<Row>().Select(r => r.Elements<Cell>().Select(c => c.CellValue.Text).ToArray()).ToArray();
            }
        }

        [Fact]
        public void SavedPackageIsValidAndHoldsEveryLine()
        {
            string[][] lvRows = SaveAndRead(false);

            Assert.Equal(new[] { "CHARACTER", "LINE", "DIRECTION", "RESPONSE TO", "SEQUENCE", "FILENAME", "LEVEL FOLDER" }, lvRows[0]);
            Assert.Equal(new[] { "Bob", "Go away  now", "angry", "knock", "Door", "door_1", "level1" }, lvRows[1]);
            Assert.Equal(new[] { "Bob", "Please", "angry", "knock", "Door", "door_2", "level1" }, lvRows[2]);
            Assert.Equal(new[] { "Eve", "Hello there", "", "", "Café", "cafe_1", "level2" }, lvRows[3]);
            Assert.Equal(new[] { "Narrator", "Once upon a time", "", "", "Café", "cafe_2", "level2" }, lvRows[4]);
            // The header plus four rows: Bob's two sounds, Eve and Narrator; the CharacterId 5
            // line is absent.
            Assert.Equal(5, lvRows.Length);
        }

        [Fact]
        public void SavedPackageWithOnlyWipHoldsWipLines()
        {
            string[][] lvRows = SaveAndRead(true);

            // The header plus the two sounds of Bob's WIP line.
            Assert.Equal(3, lvRows.Length);
            Assert.Equal(new[] { "door_1", "door_2" }, lvRows.Skip(1).Select(r => r[5]));
        }

        [Fact]
        public void SheetExportWritesEveryColumnWithAlternatingStyles()
        {
            ExcelSheet lpSheet = new ExcelSheet();
            for (int i = 1; i <= 7; i++)
            {
                lpSheet.SetValue(2, i, "a" + i);
                lpSheet.SetValue(3, i, "b" + i);
            }
            // Widths are written as XML numbers whatever the machine's culture.
            CultureInfo lpCulture = CultureInfo.CurrentCulture;
            // de-DE writes 2.5 as 2,5, so the width assertion would catch a culture-dependent
            // number format.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            XmlDocument lpDoc = lpSheet.Export(new List<float> { 1, 2.5f, 3, 4, 5, 6, 7 });
            CultureInfo.CurrentCulture = lpCulture;
            XmlNamespaceManager lpNs = new XmlNamespaceManager(lpDoc.NameTable);
            lpNs.AddNamespace("s", "http://schemas.openxmlformats.org/spreadsheetml/2006/main");

            // Row 1 is the header that Export adds, and rows 2 and 3 hold the values set here,
            // across columns A to G.
            Assert.Equal("A1:G3", lpDoc.SelectSingleNode("/s:worksheet/s:dimension/@ref", lpNs).Value);
            // The worksheet schema fixes the order of these child elements.
            Assert.Equal(new[] { "dimension", "sheetViews", "sheetFormatPr", "cols", "sheetData", "pageMargins" },
                lpDoc.DocumentElement.ChildNodes.Cast<XmlNode>().Select(n => n.Name));
            Assert.Equal(7, lpDoc.SelectNodes("/s:worksheet/s:cols/s:col", lpNs).Count);
            Assert.Equal("2.5", lpDoc.SelectSingleNode("//s:col[@min='2']/@width", lpNs).Value);
            Assert.Equal("a7", lpDoc.SelectSingleNode("//s:c[@r='G2']/s:v", lpNs).InnerText);
            Assert.Equal("LEVEL FOLDER", lpDoc.SelectSingleNode("//s:c[@r='G1']/s:v", lpNs).InnerText);
            // Row 2 takes the even-row style 12, and row 3 the odd-row range: 8 in column A and 10
            // in column C.
            Assert.Equal("12", lpDoc.SelectSingleNode("//s:c[@r='A2']/@s", lpNs).Value);
            Assert.Equal("8", lpDoc.SelectSingleNode("//s:c[@r='A3']/@s", lpNs).Value);
            Assert.Equal("10", lpDoc.SelectSingleNode("//s:c[@r='C3']/@s", lpNs).Value);
            Assert.Equal("str", lpDoc.SelectSingleNode("//s:c[@r='B2']/@t", lpNs).Value);
        }
    }
}
