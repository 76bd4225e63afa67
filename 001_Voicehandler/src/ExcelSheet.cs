/*
 * Collects string cells for a single worksheet in memory and turns them into a SpreadsheetML
 * worksheet document. Callers store cells with SetValue, which also tracks the largest row and
 * column used, and the public GetNextRow reports the first row after those. Export writes fixed
 * view, format and column-width settings and puts seven header labels into row 1. It then sorts
 * every stored cell by row and then column and emits the cells row by row, with a style chosen by
 * column and row parity. The private GetNextRow overload splits the sorted list into per-row runs
 * for Export.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Schema;

namespace Voicehandler
{
    class ExcelSheet
    {
        /// <summary>
        /// Used both as the namespace of every created element and as the literal xmlns attribute
        /// on the root.
        /// </summary>
        public const string SpreadsheetNamespace = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
        /// <summary>
        /// Largest row and column passed to SetValue, starting at 1, so an empty sheet still
        /// reports one row and one column; they only grow, and Export reads them for the dimension
        /// range.
        /// </summary>
        int mlRows = 1;
        int mlColumns = 1;
        /// <summary>
        /// Keyed by (row, column); KeyValuePair compares by value, so setting the same coordinates
        /// twice reaches one entry.
        /// </summary>
        Dictionary<KeyValuePair<int,int>,string> mCells = new Dictionary<KeyValuePair<int, int>, string>();
        /// <summary>
        /// Returns one past the highest row set so far, e.g. after cells in rows 1 to 5 it returns
        /// 6; on a fresh sheet it returns 2, which leaves row 1 for the header Export writes.
        /// </summary>
        public int GetNextRow()
        {
            return mlRows + 1;
        }
        /// <summary>
        /// Unset coordinates throw KeyNotFoundException from the dictionary indexer; there is no
        /// default value.
        /// </summary>
        public string GetValue(int aRow, int aColumn)
        {
            KeyValuePair<int, int> pair = new KeyValuePair<int, int>(aRow, aColumn);
            return mCells[pair];
        }
        public void SetValue(int aRow, int aColumn, string aValue)
        {
            KeyValuePair<int, int> pair = new KeyValuePair<int, int>(aRow, aColumn);
            // Adds new coordinates or overwrites the stored string; either way the maxima below
            // are raised, never lowered.
            if(!mCells.ContainsKey(pair))
            {
                mCells.Add(pair, aValue);
            }
            else
            {
                mCells[pair] = aValue;
            }
            mlRows = Math.Max(mlRows, aRow);
            mlColumns = Math.Max(mlColumns, aColumn);
        }
        /// <summary>
        /// Creates an attribute with no namespace and sets its text but does not attach it, so
        /// callers append the result to an element's Attributes.
        /// </summary>
        public XmlAttribute CreateAttribute(XmlDocument apDoc, string asName, string asContent)
        {
            XmlAttribute pAttribute = apDoc.CreateAttribute(asName);
            pAttribute.Value = asContent;
            return pAttribute;
        }
        public XmlDocument Export(List<float>avColumnWidth)
        {
            XmlDocument pDoc = new XmlDocument();
            // With no widths there is no column to write, so the result is a document with no root
            // element.
            if(avColumnWidth.Count == 0)
            {
                return pDoc;
            }
            // Every element is in the SpreadsheetML namespace, which the root declares.
            XmlElement pElement = pDoc.CreateElement("worksheet", SpreadsheetNamespace);
            pDoc.AppendChild(pElement);
            pElement.Attributes.Append(CreateAttribute(pDoc, "xmlns", SpreadsheetNamespace));
            // Maps a column number to a letter by index: 1 is A, 7 is G and 22 is V; index 0 holds
            // a placeholder, and columns above 22 have no entry and would throw.
            string sCharacters = "0ABCDEFGHIJKLMNOPQRSTUV";
            XmlElement pDimension = pDoc.CreateElement("dimension", SpreadsheetNamespace);
            pElement.AppendChild(pDimension);
            // The range uses the maxima as they stand when Export is called, before the header
            // cells below are set; for example, mlColumns 7 and mlRows 12 give A1:G12.
            pDimension.Attributes.Append(CreateAttribute(pDoc, "ref", "A1:"+sCharacters[mlColumns] + mlRows));
            // Elements are appended in the order the SpreadsheetML worksheet schema expects:
            // dimension, sheetViews, sheetFormatPr, cols, sheetData, pageMargins.
            XmlElement pSheetViews = pDoc.CreateElement("sheetViews", SpreadsheetNamespace);
            pElement.AppendChild(pSheetViews);
            XmlElement pSheetView = pDoc.CreateElement("sheetView", SpreadsheetNamespace);
            pSheetViews.AppendChild(pSheetView);
            // Hides gridlines and marks this sheet as the selected tab.
            pSheetView.Attributes.Append(CreateAttribute(pDoc, "showGridLines", "0"));
            pSheetView.Attributes.Append(CreateAttribute(pDoc, "tabSelected", "1"));
            pSheetView.Attributes.Append(CreateAttribute(pDoc, "workbookViewId", "1"));
            XmlElement pSheetFormatPr = pDoc.CreateElement("sheetFormatPr", SpreadsheetNamespace);
            pElement.AppendChild(pSheetFormatPr);
            // These defaults apply to any column without a col entry and to every row, since no
            // row sets its own height.
            pSheetFormatPr.Attributes.Append(CreateAttribute(pDoc, "defaultColWidth", "10"));
            pSheetFormatPr.Attributes.Append(CreateAttribute(pDoc, "defaultRowHeight", "20"));
            pSheetFormatPr.Attributes.Append(CreateAttribute(pDoc,"customHeight","1"));
            XmlElement pColumns = pDoc.CreateElement("cols", SpreadsheetNamespace);
            pElement.AppendChild(pColumns);
            // One col element per width, each spanning only its own column, so widths[0] applies
            // to A, widths[1] to B and so on.
            for(int i = 0;i < avColumnWidth.Count; i++)
            {
                XmlElement pCol = pDoc.CreateElement("col", SpreadsheetNamespace);
                pColumns.AppendChild(pCol);
                pCol.Attributes.Append(CreateAttribute(pDoc, "min", (i + 1).ToString()));
                pCol.Attributes.Append(CreateAttribute(pDoc, "max", (i + 1).ToString()));
                pCol.Attributes.Append(CreateAttribute(pDoc, "style", "1"));
                pCol.Attributes.Append(CreateAttribute(pDoc, "customWidth", "1"));
                // Invariant culture keeps the decimal point a dot, so 12.5 is written as 12.5 on
                // any locale.
                pCol.Attributes.Append(CreateAttribute(pDoc, "width", avColumnWidth[i].ToString(CultureInfo.InvariantCulture)));
            }
            // Writes the header labels into row 1, columns 1 to 7, and replaces any cells already
            // stored there; this changes the sheet itself, and only columns up to the width count
            // are emitted below.
            SetValue(1, 1, "CHARACTER");
            SetValue(1, 2, "LINE");
            SetValue(1, 3, "DIRECTION");
            SetValue(1, 4, "RESPONSE TO");
            SetValue(1, 5, "SEQUENCE");
            SetValue(1, 6, "FILENAME");
            SetValue(1, 7, "LEVEL FOLDER");
            // Dictionary order is not defined, so the cells are copied and sorted by row and then
            // column. The row runs below rely on this order, and it puts rows and cells out in
            // ascending order.
            List<KeyValuePair<KeyValuePair<int, int>, string>> pCells = mCells.ToList();
            pCells.Sort((aFirstPair,aNextPair) =>
            {
                if(aFirstPair.Key.Key == aNextPair.Key.Key)
                {

                    return aFirstPair.Key.Value.CompareTo(aNextPair.Key.Value);
                }
                return aFirstPair.Key.Key.CompareTo(aNextPair.Key.Key);
            });
            XmlElement pSheetData = pDoc.CreateElement("sheetData", SpreadsheetNamespace);
            pElement.AppendChild(pSheetData);
            int lNext = 0;
            int lEnd = 0;
            // Each pass takes one run of cells from a single row. An empty run skips one cell, so
            // cells in columns beyond the width count are dropped rather than stopping the
            // loop.
            do
            {
                GetNextRow(pCells,ref lNext,ref lEnd, avColumnWidth.Count);
                if(lNext == lEnd)
                {
                    lNext++;
                    continue;
                }
                // All cells in the run share this row, taken from the run's first cell.
                int iRow = pCells[lNext].Key.Key;
                XmlElement pNextRow = pDoc.CreateElement("row", SpreadsheetNamespace);
                pSheetData.AppendChild(pNextRow);
                pNextRow.Attributes.Append(CreateAttribute(pDoc, "r", iRow.ToString()));
                for (int i = lNext; i < lEnd; i++)
                {
                    int lnColumn = pCells[i].Key.Value;

                    XmlElement pCell = pDoc.CreateElement("c", SpreadsheetNamespace);
                    pNextRow.AppendChild(pCell);
                    pCell.Attributes.Append(CreateAttribute(pDoc, "r", sCharacters[lnColumn]+iRow.ToString()));
                    float lfNextValue;
                    // TryParse uses the current culture. Text that parses is written as a plain
                    // numeric value, and anything else gets t=str so it is stored as a string;
                    // both cases write the original text.
                    if(float.TryParse(pCells[i].Value, out lfNextValue))
                    {
                        XmlElement pValue = pDoc.CreateElement("v", SpreadsheetNamespace);
                        pCell.AppendChild(pValue);
                        pValue.InnerText = pCells[i].Value;
                    }
                    else
                    {
                        pCell.Attributes.Append(CreateAttribute(pDoc, "t", "str"));
                        XmlElement pValue = pDoc.CreateElement("v", SpreadsheetNamespace);
                        pCell.AppendChild(pValue);
                        pValue.InnerText = pCells[i].Value;
                    }
                    // s indexes the workbook's cell formats. Even rows take 12, 13 or 14, and odd
                    // rows, including header row 1, take 8, 9 or 10. Column 1 has its own style,
                    // columns 3 and 4 share one, and columns 2, 5, 6 and 7 share the third; any
                    // other column stays 0.
                    int lnStyle = 0;
                    // Row parity is read from the run's first cell, which is in the same row as
                    // pCells[i].
                    if (pCells[lNext].Key.Key % 2 == 0)
                    {
                        switch (lnColumn)
                        {
                            case 1:
                                {
                                    lnStyle = 12;
                                }
                                break;
                            case 2:
                                {
                                    lnStyle = 13;
                                }
                                break;
                            case 3:
                                {
                                    lnStyle = 14;
                                }
                                break;
                            case 4:
                                {
                                    lnStyle = 14;
                                }
                                break;
                            case 5:
                                {
                                    lnStyle = 13;
                                }
                                break;
                            case 6:
                                {
                                    lnStyle = 13;
                                }
                                break;
                            case 7:
                                {
                                    lnStyle = 13;

                                }
                                break;
                        }
                    }
                    else
                    {
                        switch (lnColumn)
                        {
                            case 1:
                                {
                                    lnStyle = 8;
                                }
                                break;
                            case 2:
                                {
                                    lnStyle = 9;
                                }
                                break;
                            case 3:
                                {
                                    lnStyle = 10;
                                }
                                break;
                            case 4:
                                {
                                    lnStyle = 10;
                                }
                                break;
                            case 5:
                                {
                                    lnStyle = 9;
                                }
                                break;
                            case 6:
                                {
                                    lnStyle = 9;
                                }
                                break;
                            case 7:
                                {
                                    lnStyle = 9;

                                }
                                break;
                        }
                    }
                    pCell.Attributes.Append(CreateAttribute(pDoc, "s", lnStyle.ToString()));
                }
                // The next pass starts right after this run.
                lNext = lEnd;
            } while (lNext < pCells.Count);
            // Margins come after sheetData, as the schema sequence requires; the values are in
            // inches.
            XmlElement pMargins = pDoc.CreateElement("pageMargins", SpreadsheetNamespace);
            pElement.AppendChild(pMargins);
            pMargins.Attributes.Append(CreateAttribute(pDoc, "footer", "0.3"));
            pMargins.Attributes.Append(CreateAttribute(pDoc, "header", "0.3"));
            pMargins.Attributes.Append(CreateAttribute(pDoc, "top", "0.75"));
            pMargins.Attributes.Append(CreateAttribute(pDoc, "left", "0.7"));
            pMargins.Attributes.Append(CreateAttribute(pDoc, "bottom", "0.75"));
            pMargins.Attributes.Append(CreateAttribute(pDoc, "right", "0.7"));
            return pDoc;
        }
        /// <summary>
        /// Sets alEnd one past the last consecutive cell that shares the row of avCells[alStart]
        /// and has a column of at most alMaxColumns. If the first cell fails the column test, alEnd
        /// equals alStart. Once alStart reaches the end, both are clamped to Count.
        /// </summary>
        void GetNextRow(List<KeyValuePair<KeyValuePair<int, int>, string>> avCells, ref int alStart, ref int alEnd, int alMaxColumns)
        {
            if(alStart >= avCells.Count)
            {
                alStart = avCells.Count;
                alEnd = avCells.Count;
                return;
            }
            // For example, with sorted cells (2,1), (2,2), (2,9), (3,1) and alMaxColumns 7:
            // alStart 0 gives alEnd 2; alStart 2 stops at once on column 9, so alEnd stays 2;
            // alStart 3 gives alEnd 4.
            int lnRow = avCells[alStart].Key.Key;
            alEnd = alStart;
            // Column values above alMaxColumns stop the run, so with 7 widths columns 1 to 7 are
            // written.
            while (alEnd < avCells.Count && avCells[alEnd].Key.Key == lnRow && avCells[alEnd].Key.Value <= alMaxColumns)
            {
                alEnd++;
            }
        }
    }
}
