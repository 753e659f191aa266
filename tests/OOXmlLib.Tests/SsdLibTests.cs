/*
 * Exercises the OOXmlSsdLib spreadsheet wrapper end to end, one test per feature. Each test makes
 * a workbook in a fresh temp folder through the library and drives its instance and static
 * methods. It then either reopens the saved file with the Open XML SDK to check the XML written,
 * or edits that XML directly to set up cases the library must read back. The static members act on
 * the workbook the instance has open, so they are called between Create or Open and Close. The
 * tests treat a return of 1 as success and check 0 or negative returns for inputs that should be
 * refused.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using OOXML_SSD_LIB;
using Xunit;
using S = DocumentFormat.OpenXml.Spreadsheet;

public class SsdLibTests
{
    const string Font = "DejaVu Sans";

    // a workbook made by the library: sheet "Data", A1 "text", B1 2.5
    static OOXmlSsdLib New(string path)
    {
        var lib = new OOXmlSsdLib();
        Assert.Equal(1, lib.Create(path));
        Assert.Equal(1, lib.AddWorksheet("Data"));
        // The column can be given as a number or as a letter; both calls address row 1.
        lib.SetValue(1, 1, "text", 0, -1);
        lib.SetValue("B", 1, 2.5, 1, -1);
        return lib;
    }

    /// <summary>
    /// The flag is passed in both int slots of GetStringValue. With 0 the raw value comes back; X9
    /// passes 1 and expects the number-formatted text.
    /// </summary>
    static string Value(OOXmlSsdLib lib, int col, int row, int flag = 0)
    {
        string value = ""; int type = 0;
        lib.GetStringValue(col, row, flag, flag, ref value, ref type);
        return value;
    }

    /// <summary>
    /// UpdateSave must report 1 before Close. The same instance can then Open or Create again, as
    /// X1 and X4 do.
    /// </summary>
    static void Save(OOXmlSsdLib lib)
    {
        Assert.Equal(1, lib.UpdateSave());
        lib.Close();
    }

    [Fact]
    public void X1_CreateOpenSaveClose()
    {
        string dir = Make.Dir(), path = Path.Combine(dir, "b.xlsx");
        var lib = New(path);
        lib.AddWorksheet("Other");
        lib.SetValue(1, 1, "other", 0, -1);
        Save(lib);
        // Snapshot of the saved bytes, so the read-only open below can be checked to leave the
        // file unchanged.
        byte[] before = File.ReadAllBytes(path);

        Assert.Equal(1, lib.Open(path, false));
        Assert.Equal("text", Value(lib, 1, 1));
        Assert.Equal("2.5", Value(lib, 2, 1));
        // Selecting by name returns the sheet's 1-based number, and "Other" was added second.
        Assert.Equal(2u, lib.SelectWorkSheet("Other"));
        Assert.Equal("other", Value(lib, 1, 1));
        lib.Close();
        Assert.Equal(before, File.ReadAllBytes(path));

        // Opening a missing file with write access returns 0 rather than creating it.
        Assert.Equal(0, lib.Open(Path.Combine(dir, "missing.xlsx"), true));

        // Create closes the workbook still open
        Assert.Equal(1, lib.Open(path, true));
        Assert.Equal(1, lib.Create(Path.Combine(dir, "next.xlsx")));
        // Opening with FileShare.None throws if any handle on b.xlsx is still held. This passes
        // only if Create released the workbook opened just before.
        File.Open(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
        lib.Close();
    }

    [Fact]
    public void X2_Worksheets()
    {
        string path = Path.Combine(Make.Dir(), "b.xlsx");
        var lib = New(path);
        // A name already in use is not refused. The new sheet is named with a "(2)" suffix,
        // becomes current and is numbered 2.
        Assert.Equal(1, lib.AddWorksheet("Data"));
        Assert.Equal(2, lib.GetWorkSheetCount());
        string name = "";
        lib.GetCurrentWorkSeetName(ref name);
        Assert.Equal("Data(2)", name);
        Assert.Equal(2, lib.GetCurrentWorkSeetNo());

        Assert.Equal(1u, lib.SelectWorkSheet("Data"));
        Assert.Equal(1, lib.GetCurrentWorkSeetNo());
        Assert.Equal("text", Value(lib, 1, 1));
        // The uint overload returns the Sheet element rather than a number. The new sheet starts
        // empty, so A1 reads as "".
        Assert.Equal("Data(2)", lib.SelectWorkSheet(2u).Name.Value);
        Assert.Equal("", Value(lib, 1, 1));
        Assert.Equal(1, lib.GetWorkSeetName(1, ref name));
        Assert.Equal("Data", name);
        // Sheet numbers start at 1, so asking for sheet 0 returns 0.
        Assert.Equal(0, lib.GetWorkSeetName(0, ref name));
        Save(lib);
        // After saving, only the sheet current at save time, Data(2), carries tabSelected.
        Assert.Equal(new[] { false, true }, Tabs(path, false));

        Tabs(path, true);   // views without tabSelected, as for the sheets not selected
        lib.Open(path, true);
        // With no view marked, selecting Data and saving must set tabSelected on Data alone.
        Assert.Equal(1u, lib.SelectWorkSheet("Data"));
        Save(lib);
        Assert.Equal(new[] { true, false }, Tabs(path, false));
    }

    // each sheet's tabSelected (absent is false); with clear, removes them
    static bool[] Tabs(string path, bool clear)
    {
        // The file is opened for editing only when clearing; the SDK saves edits when the document
        // is disposed. Single() fails the test unless every sheet has exactly one SheetView.
        using (var doc = SpreadsheetDocument.Open(path, clear))
        {
            var views = doc.WorkbookPart.Workbook.Descendants<S.Sheet>()
                .Select(s => ((WorksheetPart)doc.WorkbookPart.GetPartById(s.Id)).Worksheet.Descendants<S.SheetView>().Single()).ToList();
            // A missing tabSelected attribute counts as false.
            bool[] tabs = views.Select(v => v.TabSelected?.Value ?? false).ToArray();
            if (clear) views.ForEach(v => v.TabSelected = null);
            return tabs;
        }
    }

    [Fact]
    public void X3_CopySheetInWorkbook()
    {
        string path = Path.Combine(Make.Dir(), "b.xlsx");
        var lib = New(path);
        lib.AddWorksheet("Other");
        Save(lib);
        // A table definition over A1:B1 is added to the first sheet directly in the XML, so
        // copying that sheet must also carry its table part.
        using (var doc = SpreadsheetDocument.Open(path, true))
        {
            var sheet = doc.WorkbookPart.WorksheetParts.First();
            var part = sheet.AddNewPart<TableDefinitionPart>();
            part.Table = new S.Table(new S.TableColumns(new S.TableColumn { Id = 1U, Name = "A" }, new S.TableColumn { Id = 2U, Name = "B" }) { Count = 2U })
                { Id = 1U, Name = "Table1", DisplayName = "Table1", Reference = "A1:B1" };
            sheet.Worksheet.Append(new S.TableParts(new S.TablePart { Id = sheet.GetIdOfPart(part) }) { Count = 1U });
        }

        lib.Open(path, true);
        Assert.Equal(1, lib.AppendWorkSheet("Copy", "Data"));
        string name = "";
        lib.GetCurrentWorkSeetName(ref name);
        Assert.Equal("Copy", name);
        Assert.Equal("text", Value(lib, 1, 1));
        Assert.Equal("2.5", Value(lib, 2, 1));
        // Copying under a name already taken yields "Copy(2)", which becomes current.
        Assert.Equal(1, lib.AppendWorkSheet("Copy", "Data"));
        Assert.Equal(1, lib.AppendWorkSheet("", ""));   // the current sheet, under its own name
        lib.GetCurrentWorkSeetName(ref name);
        // With both names empty, the current sheet Copy(2) is copied under its own name. That name
        // is taken, so the copy gets a second suffix.
        Assert.Equal("Copy(2)(2)", name);
        Assert.Equal("text", Value(lib, 1, 1));
        Save(lib);

        using (var doc = SpreadsheetDocument.Open(path, false))
        {
            // One original plus three copies gives four tables. Each copy must get a fresh table
            // id and display name.
            var tables = doc.WorkbookPart.WorksheetParts.SelectMany(w => w.TableDefinitionParts).Select(t => t.Table).ToList();
            Assert.Equal(4, tables.Select(t => t.Id.Value).Distinct().Count());
            Assert.Equal(4, tables.Select(t => t.DisplayName.Value).Distinct().Count());
            // Copied tables must keep Name equal to DisplayName, and the name must start with a
            // letter.
            Assert.All(tables, t => Assert.True(char.IsLetter(t.DisplayName.Value[0]) && t.Name.Value == t.DisplayName.Value));
        }
    }

    [Fact]
    public void X4_CopySheetIntoAnotherFile()
    {
        string dir = Make.Dir(), other = Path.Combine(dir, "other.xlsx");
        var lib = New(other);
        Save(lib);

        lib = New(Path.Combine(dir, "src.xlsx"));
        // Styles on A1 and B1 of the source, to check that they travel with the copied sheet.
        Assert.Equal(1, lib.SetFont(1, 1, Font, 14, "FFFF0000", true, false));
        Assert.Equal(1, lib.SetFill(2, 1, 1, "FF00FF00"));
        lib.AddWorksheet("Other");
        // A source sheet that doesn't exist returns 0. The FileShare.None open next checks that
        // the failed call left the target file unlocked.
        Assert.Equal(0, lib.AppendWorkSheetToFile(other, "", "Missing"));
        File.Open(other, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
        // With an empty new name the copy keeps the source name. The target already has a Data
        // sheet, so the copy arrives as Data(2).
        Assert.Equal(1, lib.AppendWorkSheetToFile(other, "", "Data"));
        Save(lib);

        Assert.Equal(1, lib.Open(other, false));
        Assert.Equal(2, lib.GetWorkSheetCount());
        Assert.Equal(2u, lib.SelectWorkSheet("Data(2)"));
        Assert.Equal("text", Value(lib, 1, 1));
        Assert.Equal("2.5", Value(lib, 2, 1));
        string fontName = "", color = ""; double size = 0; bool bold = false, italic = true;
        Assert.Equal(1, lib.GetFont(1, 1, ref fontName, ref size, ref color, ref bold, ref italic));
        Assert.Equal(new object[] { Font, 14.0, "FFFF0000", true, false }, new object[] { fontName, size, color, bold, italic });
        int type = 0; string back = "";
        // GetFill is static and reads from the workbook the instance has just opened.
        OOXmlSsdLib.GetFill(2, 1, ref type, ref back);
        Assert.Equal(1, type);
        Assert.Equal("FF00FF00", back);
        lib.Close();

        string src = Path.Combine(dir, "src.xlsx");
        using (var doc = SpreadsheetDocument.Open(src, true))
        {
            var styles = doc.WorkbookPart.WorkbookStylesPart.Stylesheet;
            // A gradient fill and a cell format using it are added by hand to the source
            // stylesheet. The format goes on C1 of the first sheet with cells, Data, since Other
            // is empty.
            styles.Fills.Append(new S.Fill(new S.GradientFill(new S.GradientStop(new S.Color { Rgb = "FF0000FF" }) { Position = 0D })));
            styles.CellFormats.Append(new S.CellFormat { FillId = (uint)styles.Fills.Count() - 1, ApplyFill = true });
            var sheet = doc.WorkbookPart.WorksheetParts.First(w => w.Worksheet.Descendants<S.Cell>().Any());
            sheet.Worksheet.Descendants<S.Row>().First().Append(new S.Cell { CellReference = "C1", StyleIndex = (uint)styles.CellFormats.Count() - 1 });
        }
        lib.Open(src, true);
        Assert.Equal(1, lib.AppendWorkSheetToFile(other, "", "Data"));
        // Copying the same sheet twice must reuse the fill already in the target, so the target
        // ends with exactly one gradient fill.
        Assert.Equal(1, lib.AppendWorkSheetToFile(other, "", "Data"));
        lib.Close();
        using (var doc = SpreadsheetDocument.Open(other, false))
            Assert.Single(doc.WorkbookPart.WorkbookStylesPart.Stylesheet.Fills.Elements<S.Fill>(), f => f.GradientFill != null);
    }

    [Fact]
    public void X5_CellValues()
    {
        string path = Path.Combine(Make.Dir(), "b.xlsx");
        var lib = New(path);
        // A string with a newline; the saved style of A2 is checked below for wrap text.
        lib.SetValue(1, 2, "line 1\nline 2", 0, -1);
        Assert.Equal("text", Value(lib, 1, 1));
        Assert.Equal("2.5", Value(lib, 2, 1));
        Assert.Equal("line 1\nline 2", Value(lib, 1, 2));
        // The type codes the test expects are 1 for the number in B1, 2 for the string in A1, and
        // 0 for a cell never set.
        Assert.Equal(1, lib.GetValueType(2, 1));
        Assert.Equal(2, lib.GetValueType(1, 1));
        Assert.Equal(0, lib.GetValueType(3, 3));
        CultureInfo culture = Thread.CurrentThread.CurrentCulture;
        try
        {
            // Under a comma-decimal culture, 2.5 reads as "2,5". Yet 1.25 written now reads back
            // as "1.25" once the culture is restored, so stored numbers don't depend on the
            // culture at write time.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            lib.SetValue(2, 3, 1.25, 1, -1);
            Assert.Equal("2,5", Value(lib, 2, 1));
        }
        finally
        {
            Thread.CurrentThread.CurrentCulture = culture;
        }
        Assert.Equal("1.25", Value(lib, 2, 3));
        int col = 0, row = 0;
        // Column letters count in base 26 from A=1, so AB is 1*26 + 2 = 28.
        Assert.Equal(1, OOXmlSsdLib.CellPosConversion("AB12", ref col, ref row));
        Assert.Equal(new[] { 28, 12 }, new[] { col, row });
        Save(lib);

        using (var doc = SpreadsheetDocument.Open(path, false))
        {
            var cell = doc.WorkbookPart.WorksheetParts.First().Worksheet.Descendants<S.Cell>().First(c => c.CellReference == "A2");
            var format = doc.WorkbookPart.WorkbookStylesPart.Stylesheet.CellFormats.Elements<S.CellFormat>().ElementAt((int)cell.StyleIndex.Value);
            Assert.True(format.Alignment.WrapText.Value);
        }

        using (var doc = SpreadsheetDocument.Open(path, true))
        {
            var table = doc.WorkbookPart.SharedStringTablePart.SharedStringTable;
            // C1 is pointed at an empty shared string item. Reading it returns 0 and replaces the
            // "x" passed in with "".
            table.Append(new S.SharedStringItem());
            doc.WorkbookPart.WorksheetParts.First().Worksheet.Descendants<S.Row>().First().Append(new S.Cell
                { CellReference = "C1", DataType = S.CellValues.SharedString, CellValue = new S.CellValue((table.Count() - 1).ToString()) });
        }
        lib.Open(path, false);
        string empty = "x"; int valueType = 0;
        Assert.Equal(0, lib.GetStringValue(3, 1, 0, 0, ref empty, ref valueType));
        Assert.Equal("", empty);
        lib.Close();
    }

    [Fact]
    public void X6_DefaultFont()
    {
        var lib = New(Path.Combine(Make.Dir(), "b.xlsx"));
        string name = ""; double size = 0;
        lib.SetWorksheetFont(Font, 12);
        lib.GetDefaultFont(ref name, ref size);
        Assert.Equal(Font, name);
        Assert.Equal(12.0, size);
        // An unknown font name with size 0 is ignored, and the default stays as set before.
        lib.SetWorksheetFont("No Such Font Anywhere", 0);
        lib.GetDefaultFont(ref name, ref size);
        Assert.Equal(Font, name);
        Assert.Equal(12.0, size);
        bool bold = true, italic = true; string color = "";
        // A1 has no font of its own, so GetFont reports the worksheet default.
        lib.GetFont(1, 1, ref name, ref size, ref color, ref bold, ref italic);
        Assert.Equal(Font, name);
        lib.Close();
    }

    [Fact]
    public void X7_CellFonts()
    {
        var lib = New(Path.Combine(Make.Dir(), "b.xlsx"));
        int index = lib.AddFont(Font, 12, "FFFF0000", true, true);
        Assert.True(index > 0);
        // The same attributes return the same index, while a different colour or bold flag gives a
        // new one.
        Assert.Equal(index, lib.AddFont(Font, 12, "FFFF0000", true, true));
        Assert.NotEqual(index, lib.AddFont(Font, 12, "FF0000FF", true, true));
        Assert.NotEqual(index, lib.AddFont(Font, 12, "FFFF0000", false, true));

        Assert.Equal(1, lib.SetFont(1, 1, Font, 12, "FFFF0000", true, true));
        string name = "", color = ""; double size = 0; bool bold = false, italic = false;
        Assert.Equal(1, lib.GetFont(1, 1, ref name, ref size, ref color, ref bold, ref italic));
        Assert.Equal(new object[] { Font, 12.0, "FFFF0000", true, true }, new object[] { name, size, color, bold, italic });

        // The unknown font name makes AddFont return -1 and SetFont return 0.
        Assert.Equal(-1, lib.AddFont("No Such Font Anywhere", 12, "FF000000", false, false));
        Assert.Equal(0, lib.SetFont(1, 1, "No Such Font Anywhere", 12, "FF000000", false, false));
        lib.Close();
    }

    [Fact]
    public void X8_Borders()
    {
        var lib = New(Path.Combine(Make.Dir(), "b.xlsx"));
        // Arguments come as style and colour pairs in the order GetBorder reads them back: top,
        // bottom, left, right, down, up. Style codes 12, 8, 9, 13 and 1 must read back as Medium,
        // Double, Hair, Thin and Dashed.
        int index = lib.AddBorder(12, "FFFF0000", 8, "FF00FF00", 9, "FF0000FF", 13, "FF111111", 1, "FF123456", 0, "");
        Assert.True(index > 0);
        Assert.Equal(index, lib.AddBorder(12, "FFFF0000", 8, "FF00FF00", 9, "FF0000FF", 13, "FF111111", 1, "FF123456", 0, ""));
        Assert.NotEqual(index, lib.AddBorder(12, "FF000000", 8, "FF00FF00", 9, "FF0000FF", 13, "FF111111", 1, "FF123456", 0, ""));

        Assert.Equal(1, lib.SetBorder(1, 1, 12, "FFFF0000", 8, "FF00FF00", 9, "FF0000FF", 13, "FF111111", 1, "FF123456", 0, ""));
        int top = 0, bottom = 0, left = 0, right = 0, down = 0, up = 0;
        string topC = "", bottomC = "", leftC = "", rightC = "", downC = "", upC = "";
        Assert.Equal(1, lib.GetBorder(1, 1, ref top, ref topC, ref bottom, ref bottomC, ref left, ref leftC,
            ref right, ref rightC, ref down, ref downC, ref up, ref upC));
        Assert.Equal(new[] { (int)S.BorderStyleValues.Medium, (int)S.BorderStyleValues.Double, (int)S.BorderStyleValues.Hair, (int)S.BorderStyleValues.Thin, (int)S.BorderStyleValues.Dashed, 0 },
            new[] { top, bottom, left, right, down, up });
        // The last pair, given as style 0 and "", reads back with colour "000000".
        Assert.Equal(new[] { "FFFF0000", "FF00FF00", "FF0000FF", "FF111111", "FF123456", "000000" },
            new[] { topC, bottomC, leftC, rightC, downC, upC });
        lib.Close();
    }

    [Fact]
    public void X9_NumberFormats()
    {
        var lib = New(Path.Combine(Make.Dir(), "b.xlsx"));
        // A built-in format id is returned unchanged.
        Assert.Equal(10, lib.AddNumberFormat(10));
        // Each case holds a value, a format id and the expected formatted text. For example,
        // 0.1234 under id 10 shows "12.34%", and 45000 under id 14 shows "2023/3/15".
        object[][] cases = { new object[] { 0.1234, 10, "12.34%" }, new object[] { 1234567, 3, "1,234,567" }, new object[] { 45000, 14, "2023/3/15" } };
        for (int i = 0; i < cases.Length; i++)
        {
            lib.SetValue(1, i + 2, cases[i][0], 1, -1);
            Assert.Equal(1, lib.SetNumberFormat(1, i + 2, (int)cases[i][1]));
            Assert.Equal(cases[i][2], Value(lib, 1, i + 2, 1));
        }
        // B1 has no number format, so the formatted read shows the plain "2.5".
        Assert.Equal("2.5", Value(lib, 2, 1, 1));
        // Text under format 49 must come back unchanged, backslashes included.
        lib.SetValue(2, 2, @"\\server\share", 0, -1);
        lib.SetNumberFormat(2, 2, 49);
        Assert.Equal(@"\\server\share", Value(lib, 2, 2, 1));
        // A negative format id is refused with 0.
        Assert.Equal(0, lib.SetNumberFormat(1, 2, -1));
        lib.Close();
    }

    [Fact]
    public void X10_FillsAndColours()
    {
        var lib = New(Path.Combine(Make.Dir(), "b.xlsx"));
        int index = lib.AddFill(1, "FFFF0000");
        // The test requires a new fill to land above index 1.
        Assert.True(index > 1);
        Assert.Equal(index, lib.AddFill(1, "FFFF0000"));
        Assert.Equal(1, lib.SetFill(1, 1, 1, "FFFF0000"));
        Assert.Equal(1, lib.SetFill(2, 1, 5, "FF0000FF"));

        int type = -1; string back = "", pattern = "x";
        Assert.Equal(1, OOXmlSsdLib.GetFill(1, 1, ref type, ref back));
        Assert.Equal(new object[] { 1, "FFFF0000" }, new object[] { type, back });
        // GetFill2 also reports the pattern colour, replacing the "x" passed in with "" for a fill
        // set without one.
        Assert.Equal(1, OOXmlSsdLib.GetFill2(2, 1, ref type, ref back, ref pattern));
        Assert.Equal(new object[] { 5, "FF0000FF", "" }, new object[] { type, back, pattern });
        lib.SetValue(3, 1, "plain", 0, -1);
        Assert.Equal(1, OOXmlSsdLib.GetFill(3, 1, ref type, ref back));
        // A cell with no fill reports type 0.
        Assert.Equal(0, type);

        // AddColor returns the same index for a colour already added and the next index for a new
        // one.
        int color = lib.AddColor("FF123456");
        Assert.Equal(color, lib.AddColor("FF123456"));
        Assert.Equal(color + 1, lib.AddColor("FF654321"));
        lib.Close();

        string bare = Path.Combine(Make.Dir(), "bare.xlsx");
        // A minimal workbook with one empty sheet and no styles part, built by hand.
        using (var doc = SpreadsheetDocument.Create(bare, SpreadsheetDocumentType.Workbook))
        {
            var book = doc.AddWorkbookPart();
            var sheet = book.AddNewPart<WorksheetPart>();
            sheet.Worksheet = new S.Worksheet(new S.SheetData());
            book.Workbook = new S.Workbook(new S.Sheets(new S.Sheet { Name = "Sheet1", SheetId = 1U, Id = book.GetIdOfPart(sheet) }));
        }
        Assert.Equal(1, lib.Open(bare, true));
        lib.SetValue(1, 1, "plain", 0, -1);
        string name = "", rgb = ""; double size = 0; bool bold = false, italic = false;
        // Without a stylesheet GetFont returns 0, yet SetFill must still succeed and read back.
        Assert.Equal(0, lib.GetFont(1, 1, ref name, ref size, ref rgb, ref bold, ref italic));
        Assert.Equal(1, lib.SetFill(1, 1, 1, "FFFF0000"));
        Assert.Equal(1, OOXmlSsdLib.GetFill(1, 1, ref type, ref back));
        Assert.Equal(new object[] { 1, "FFFF0000" }, new object[] { type, back });
        lib.Close();
    }

    // Font, border and fill colours given by index, read back as RGB: default palette, the workbook's own, a theme colour, then ARGB with a tint.
    [Fact]
    public void X7_X8_X10_IndexedAndThemeColours()
    {
        string path = Path.Combine(Make.Dir(), "b.xlsx");
        var lib = New(path);
        lib.SetFont(1, 1, Font, 11, "FF000000", false, false);
        lib.SetBorder(1, 1, 12, "FF000000", 0, "", 0, "", 0, "", 0, "", 0, "");
        lib.SetFill(1, 1, 1, "FF000000");
        Save(lib);
        for (int pass = 0; pass < 4; pass++)
        {
            using (var doc = SpreadsheetDocument.Open(path, true))
            {
                var styles = doc.WorkbookPart.WorkbookStylesPart.Stylesheet;
                // Pass 3 also takes colours that are theme-only by then, since pass 2 left them
                // with neither Rgb nor Indexed.
                foreach (var c in styles.Descendants<S.ColorType>().Where(c => c.Rgb != null || c.Indexed != null || (pass == 3 && c.Theme != null)))
                {
                    c.Rgb = pass < 3 ? null : (HexBinaryValue)"FF336699";
                    c.Indexed = pass < 2 ? (UInt32Value)10U : null;
                    c.Theme = pass == 2 ? (UInt32Value)2U : null;   // lt2, the scheme's fourth colour
                    c.Tint = pass < 3 ? null : (DoubleValue)(-0.5);
                }
                if (pass == 2)
                {
                    doc.WorkbookPart.AddNewPart<ThemePart>().Theme = new DocumentFormat.OpenXml.Drawing.Theme(new DocumentFormat.OpenXml.Drawing.ThemeElements(
                        new DocumentFormat.OpenXml.Drawing.ColorScheme(
                            new DocumentFormat.OpenXml.Drawing.Dark1Color(new DocumentFormat.OpenXml.Drawing.RgbColorModelHex { Val = "111111" }),
                            new DocumentFormat.OpenXml.Drawing.Light1Color(new DocumentFormat.OpenXml.Drawing.RgbColorModelHex { Val = "222222" }),
                            new DocumentFormat.OpenXml.Drawing.Dark2Color(new DocumentFormat.OpenXml.Drawing.RgbColorModelHex { Val = "333333" }),
                            new DocumentFormat.OpenXml.Drawing.Light2Color(new DocumentFormat.OpenXml.Drawing.RgbColorModelHex { Val = "444444" })) { Name = "t" }));
                }
                if (pass == 1)
                {
                    // Palette entry i is "FF0000" followed by i in two hex digits, so index 10
                    // resolves to "FF00000A".
                    var palette = new S.IndexedColors(Enumerable.Range(0, 11).Select(i => new S.RgbColor { Rgb = "FF0000" + i.ToString("X2") }));
                    styles.Append(new S.Colors(palette));
                }
                styles.Save();
            }
            // In pass 3, tint -0.5 halves each channel of FF336699 and drops the alpha. 0x33=51
            // gives 25.5, read as 0x1A; 0x66=102 gives 51=0x33; 0x99=153 gives 76.5, read as 0x4D;
            // the result is "1A334D". Pass 0 expects indexed 10 without a workbook palette as
            // "FFFF0000", and pass 2 expects the theme's lt2, "444444".
            string expected = new[] { "FFFF0000", "FF00000A", "444444", "1A334D" }[pass];
            Assert.Equal(1, lib.Open(path, false));
            string name = "", color = ""; double size = 0; bool bold = false, italic = false;
            lib.GetFont(1, 1, ref name, ref size, ref color, ref bold, ref italic);
            Assert.Equal(expected, color);
            int t = 0, n = 0; string top = "", s = "";
            // Only the top border's colour is checked; n and s just absorb the other outputs.
            lib.GetBorder(1, 1, ref t, ref top, ref n, ref s, ref n, ref s, ref n, ref s, ref n, ref s, ref n, ref s);
            Assert.Equal(expected, top);
            string back = "";
            OOXmlSsdLib.GetFill(1, 1, ref t, ref back);
            Assert.Equal(expected, back);
            lib.Close();
        }
    }

    [Fact]
    public void X11_Alignment()
    {
        var lib = New(Path.Combine(Make.Dir(), "b.xlsx"));
        Assert.Equal(1, lib.SetAlignment(1, 1, 1, 3));
        // A -1 leaves the horizontal value from the first call in place, so A1 ends with vertical
        // 0 and horizontal 3.
        Assert.Equal(1, lib.SetAlignment(1, 1, 0, -1));
        int v = -1, h = -1;
        lib.GetAlignment(1, 1, ref v, ref h);
        Assert.Equal(new[] { 0, 3 }, new[] { v, h });
        // With both values -1 nothing is changed and 0 is returned.
        Assert.Equal(0, lib.SetAlignment(1, 1, -1, -1));
        lib.Close();
    }

    [Fact]
    public void X12_WidthsAndHeights()
    {
        var lib = new OOXmlSsdLib();
        lib.Create(Path.Combine(Make.Dir(), "b.xlsx"));
        // Set before AddWorksheet, so the new sheet takes height 15 and width 10 as its defaults.
        lib.SetWorksheetHeightWidth(15, 10);
        lib.AddWorksheet("Data");
        Assert.Equal(10, OOXmlSsdLib.GetCellWidth(1));
        Assert.Equal(15, OOXmlSsdLib.GetCellHeight(1));
        lib.SetCellWidth(2, 20);
        // The width is checked within a range rather than exactly.
        Assert.InRange(OOXmlSsdLib.GetCellWidth(2), 20, 22);
        Assert.InRange(OOXmlSsdLib.GetCellWidthInPixelValue(2), 100, 300);
        lib.SetCellWidth2(3, 72);
        Assert.InRange(OOXmlSsdLib.GetCellWidthInPixelValue(3), 90, 102);
        lib.SetCellHeight(2, 30);
        Assert.Equal(30, OOXmlSsdLib.GetCellHeight(2));
        // Row 3 was never set, so it keeps the default height of 15.
        Assert.Equal(15, OOXmlSsdLib.GetCellHeight(3));
        lib.Close();
    }

    /// <summary>
    /// The row number is read from the reference after its first character, so the reference must
    /// be one column letter and a row that already exists.
    /// </summary>
    static void AddFormula(string path, string reference, string formula)
    {
        using (var doc = SpreadsheetDocument.Open(path, true))
        {
            var data = doc.WorkbookPart.WorksheetParts.First().Worksheet.GetFirstChild<S.SheetData>();
            var row = data.Elements<S.Row>().First(r => r.RowIndex.Value == uint.Parse(reference.Substring(1)));
            row.Append(new S.Cell { CellReference = reference, CellFormula = new S.CellFormula(formula) });
        }
    }

    /// <summary>
    /// Returns the formula text of the given cell on the first sheet.
    /// </summary>
    static string Formula(string path, string reference)
    {
        using (var doc = SpreadsheetDocument.Open(path, false))
            return doc.WorkbookPart.WorksheetParts.First().Worksheet.Descendants<S.Cell>().First(c => c.CellReference == reference).CellFormula.Text;
    }

    [Fact]
    public void X13_InsertCopiedRow()
    {
        string path = Path.Combine(Make.Dir(), "b.xlsx");
        var lib = New(path);
        lib.SetValue(1, 2, "second", 0, -1);
        lib.SetValue(1, 3, "third", 0, -1);
        // A3:B3 is merged, and the merge must move with the rows.
        Assert.Equal(1, OOXmlSsdLib.SetMergeCell(1, 3, 2, 3, true));
        Save(lib);
        AddFormula(path, "C1", "A1*B1+$B$1");
        // LOG10, the sheet name Data2 and the quoted 'Q1 Data' look like or contain cell
        // references. The expected result shows that only the true references shift.
        AddFormula(path, "C3", "SUM(B1:B3)*$B$3+LOG10(B3)+Data2!B3+'Q1 Data'!B3");
        using (var doc = SpreadsheetDocument.Open(path, true))
        {
            var sheet = doc.WorkbookPart.WorksheetParts.First().Worksheet;
            // The hyperlinks are placed right after mergeCells, following the element order a
            // worksheet requires.
            sheet.InsertAfter(new S.Hyperlinks(new S.Hyperlink { Reference = "A1:B3", Location = "Data!A1" }, new S.Hyperlink { Reference = "A3:C30", Location = "Data!A1" }),
                sheet.GetFirstChild<S.MergeCells>());
        }

        lib.Open(path, true);
        // Per the asserts, a copy of row 1 is inserted as row 2, and the old rows 2 and 3 move to
        // 3 and 4.
        Assert.Equal(1, OOXmlSsdLib.InsertRow(2, 1, 0));
        Assert.Equal(4, OOXmlSsdLib.GetRowCount());
        Assert.Equal(3, OOXmlSsdLib.GetColumnCount());
        Assert.Equal("text", Value(lib, 1, 2));
        Assert.Equal("second", Value(lib, 1, 3));
        Assert.Equal("third", Value(lib, 1, 4));
        int c1 = 0, r1 = 0, c2 = 0, r2 = 0;
        OOXmlSsdLib.GetMergeCells(1, ref c1, ref r1, ref c2, ref r2);
        Assert.Equal(new[] { 1, 4, 2, 4 }, new[] { c1, r1, c2, r2 });
        Save(lib);
        // C1 keeps its formula. The copy in C2 has its relative rows shifted by one, while the
        // absolute $B$1 stays.
        Assert.Equal("A1*B1+$B$1", Formula(path, "C1"));
        Assert.Equal("A2*B2+$B$1", Formula(path, "C2"));
        // References to rows 2 and below gain one. B3 becomes B4, B1:B3 stretches to B1:B4 and
        // $B$3 moves to $B$4, while LOG10 and the sheet names stay.
        Assert.Equal("SUM(B1:B4)*$B$4+LOG10(B4)+Data2!B4+'Q1 Data'!B4", Formula(path, "C4"));
        // Hyperlink ranges shift the same way. A1:B3 spans the insert point and stretches to
        // A1:B4, while A3:C30 moves whole to A4:C31.
        using (var doc = SpreadsheetDocument.Open(path, false))
            Assert.Equal(new[] { "A1:B4", "A4:C31" }, doc.WorkbookPart.WorksheetParts.First().Worksheet.Descendants<S.Hyperlink>().Select(h => h.Reference.Value));
    }

    [Fact]
    public void X14_MergedCells()
    {
        var lib = New(Path.Combine(Make.Dir(), "b.xlsx"));
        // Corners given bottom-right first are stored normalized as A1:B2.
        Assert.Equal(1, OOXmlSsdLib.SetMergeCell(2, 2, 1, 1, true));
        Assert.Equal(1, OOXmlSsdLib.GetMergeCellsSize());
        int c1 = 0, r1 = 0, c2 = 0, r2 = 0;
        Assert.Equal(1, OOXmlSsdLib.GetMergeCells(1, ref c1, ref r1, ref c2, ref r2));
        Assert.Equal(new[] { 1, 1, 2, 2 }, new[] { c1, r1, c2, r2 });
        // IsMergeCell finds the range holding the cell and returns its top-left corner.
        Assert.Equal(1, OOXmlSsdLib.IsMergeCell(2, 2, ref c1, ref r1));
        Assert.Equal(new[] { 1, 1 }, new[] { c1, r1 });
        Assert.Equal(0, OOXmlSsdLib.IsMergeCell(3, 3, ref c1, ref r1));
        // A range that overlaps the existing merge returns -1.
        Assert.Equal(-1, OOXmlSsdLib.SetMergeCell(2, 2, 3, 3, true));
        // Release works from any cell inside the range. A second release finds nothing and returns
        // 0.
        Assert.Equal(1, OOXmlSsdLib.ReleaseMergeCell(2, 1));
        Assert.Equal(0, OOXmlSsdLib.GetMergeCellsSize());
        Assert.Equal(0, OOXmlSsdLib.ReleaseMergeCell(2, 1));
        lib.Close();
    }

    [Fact]
    public void X14_EnclosingAndEnclosedMerges()
    {
        var lib = New(Path.Combine(Make.Dir(), "b.xlsx"));
        OOXmlSsdLib.SetMergeCell(1, 1, 2, 2, true);
        OOXmlSsdLib.SetMergeCell(4, 1, 4, 2, true);
        // A range lying inside an existing merge returns -2.
        Assert.Equal(-2, OOXmlSsdLib.SetMergeCell(1, 1, 1, 2, true));
        // A range enclosing A1:B2 replaces it, so the count stays 2 and the new range is listed
        // last.
        Assert.Equal(1, OOXmlSsdLib.SetMergeCell(1, 1, 3, 3, true));
        Assert.Equal(2, OOXmlSsdLib.GetMergeCellsSize());
        int c1 = 0, r1 = 0, c2 = 0, r2 = 0;
        OOXmlSsdLib.GetMergeCells(2, ref c1, ref r1, ref c2, ref r2);
        Assert.Equal(new[] { 1, 1, 3, 3 }, new[] { c1, r1, c2, r2 });
        // With the last argument false the overlapping range is added anyway, raising the count to
        // 3.
        Assert.Equal(1, OOXmlSsdLib.SetMergeCell(2, 2, 3, 3, false));
        Assert.Equal(3, OOXmlSsdLib.GetMergeCellsSize());
        lib.Close();
    }

    [Fact]
    public void X15_BulkAreaFormatting()
    {
        string path = Path.Combine(Make.Dir(), "b.xlsx");
        var lib = New(path);
        int font = lib.AddFont(Font, 9, "FF0000FF", true, false);
        // Opens an area starting at B2 that, per the calls below, takes C2 and B3. A cell outside
        // it, at (9,9), returns 0.
        Assert.Equal(1, OOXmlSsdLib.InitAreaData(2, 2, 2, 2));
        Assert.Equal(1, OOXmlSsdLib.SetAreaData(2, 2, "a", font, -1, -1, -1, -1, -1, -1, false));
        Assert.Equal(1, OOXmlSsdLib.SetAreaData(3, 2, "b", font, -1, -1, -1, -1, -1, -1, false));
        // The trailing 1 and 2 read back as B3's vertical and horizontal alignment.
        Assert.Equal(1, OOXmlSsdLib.SetAreaData(2, 3, "c\nd", font, -1, -1, -1, -1, 1, 2, false));
        Assert.Equal(0, OOXmlSsdLib.SetAreaData(9, 9, "outside", font, -1, -1, -1, -1, -1, -1, false));
        // Values and styles are read back only after FinAreaData.
        OOXmlSsdLib.FinAreaData();
        Assert.Equal("b", Value(lib, 3, 2));
        string name = "", color = ""; double size = 0; bool bold = false, italic = false;
        lib.GetFont(3, 2, ref name, ref size, ref color, ref bold, ref italic);
        Assert.Equal(new object[] { 9.0, "FF0000FF", true }, new object[] { size, color, bold });
        int v = 0, h = 0;
        lib.GetAlignment(2, 3, ref v, ref h);
        Assert.Equal(new[] { 1, 2 }, new[] { v, h });
        Save(lib);

        using (var doc = SpreadsheetDocument.Open(path, false))
        {
            var cells = doc.WorkbookPart.WorksheetParts.First().Worksheet.Descendants<S.Cell>().ToDictionary(c => c.CellReference.Value);
            // B2 and C2 share one style index because their formatting is identical. B3's
            // alignment gives it another index, and C3 was never written, so it has no style.
            Assert.Equal(cells["B2"].StyleIndex.Value, cells["C2"].StyleIndex.Value);
            Assert.NotEqual(cells["B2"].StyleIndex.Value, cells["B3"].StyleIndex.Value);
            Assert.Null(cells["C3"].StyleIndex);
        }
    }

    [Fact]
    public void X16_ReplacePicture()
    {
        string dir = Make.Dir(), path = Path.Combine(dir, "b.xlsx");
        string old = Make.Png(dir, "old.png", 10, 10), img = Make.Png(dir, "new.png", 30, 20);
        Save(New(path));
        using (var doc = SpreadsheetDocument.Open(path, true))
        {
            var sheet = doc.WorkbookPart.WorksheetParts.First();
            var drawings = sheet.AddNewPart<DrawingsPart>();
            sheet.Worksheet.Append(new S.Drawing { Id = sheet.GetIdOfPart(drawings) });
            var image = drawings.AddImagePart(ImagePartType.Png);
            using (var fs = File.OpenRead(old)) image.FeedData(fs);
            drawings.WorksheetDrawing = new DocumentFormat.OpenXml.Drawing.Spreadsheet.WorksheetDrawing(
                new DocumentFormat.OpenXml.Drawing.Spreadsheet.OneCellAnchor(
                    new DocumentFormat.OpenXml.Drawing.Spreadsheet.FromMarker(
                        new DocumentFormat.OpenXml.Drawing.Spreadsheet.ColumnId("1"), new DocumentFormat.OpenXml.Drawing.Spreadsheet.ColumnOffset("0"),
                        new DocumentFormat.OpenXml.Drawing.Spreadsheet.RowId("1"), new DocumentFormat.OpenXml.Drawing.Spreadsheet.RowOffset("0")),
                    new DocumentFormat.OpenXml.Drawing.Spreadsheet.Extent { Cx = 952500, Cy = 952500 },
                    new DocumentFormat.OpenXml.Drawing.Spreadsheet.Picture(
                        new DocumentFormat.OpenXml.Drawing.Spreadsheet.NonVisualPictureProperties(
                            new DocumentFormat.OpenXml.Drawing.Spreadsheet.NonVisualDrawingProperties { Id = 2U, Name = "Logo" },
                            new DocumentFormat.OpenXml.Drawing.Spreadsheet.NonVisualPictureDrawingProperties()),
                        new DocumentFormat.OpenXml.Drawing.Spreadsheet.BlipFill(new DocumentFormat.OpenXml.Drawing.Blip { Embed = drawings.GetIdOfPart(image) })),
                    new DocumentFormat.OpenXml.Drawing.Spreadsheet.ClientData()));
            // An empty chartsheet is added, so the image calls must cope with a sheet that is not
            // a worksheet.
            var chart = doc.WorkbookPart.AddNewPart<ChartsheetPart>();
            chart.Chartsheet = new S.Chartsheet();
            doc.WorkbookPart.Workbook.Sheets.Append(new S.Sheet { Name = "Chart", SheetId = 9U, Id = doc.WorkbookPart.GetIdOfPart(chart) });
        }

        var lib = new OOXmlSsdLib();
        Assert.Equal(1, lib.Open(path, true));
        Assert.Equal(1, OOXmlSsdLib.GetImageCount());
        // With a third argument of 0 the call returns 0 even for the known picture. With 1 it
        // replaces "Logo", and an unknown name returns 0.
        Assert.Equal(0, OOXmlSsdLib.SubstitutionOfImage("Logo", img, 0, 2));
        Assert.Equal(0, OOXmlSsdLib.SubstitutionOfImage("Nobody", img, 1, 2));
        Assert.Equal(1, OOXmlSsdLib.SubstitutionOfImage("Logo", img, 1, 2));
        Save(lib);

        using (var doc = SpreadsheetDocument.Open(path, false))
        {
            var drawings = doc.WorkbookPart.WorksheetParts.First().DrawingsPart;
            var blip = drawings.WorksheetDrawing.Descendants<DocumentFormat.OpenXml.Drawing.Blip>().Single();
            using (var ms = new MemoryStream())
            using (var s = drawings.GetPartById(blip.Embed.Value).GetStream())
            {
                s.CopyTo(ms);
                Assert.Equal(File.ReadAllBytes(img), ms.ToArray());
            }
            // One image part remains, and it holds the new PNG's bytes.
            Assert.Single(drawings.ImageParts);
            var size = drawings.WorksheetDrawing.Descendants<DocumentFormat.OpenXml.Drawing.Spreadsheet.Picture>().Single().ShapeProperties.Transform2D.Extents;
            // The extent follows the new image's pixel size at 9525 EMU per pixel: 30 x 9525 =
            // 285750 and 20 x 9525 = 190500.
            Assert.Equal(new[] { 285750L, 190500L }, new[] { size.Cx.Value, size.Cy.Value });
        }
    }

    [Fact]
    public void X17_CsvExport()
    {
        string dir = Make.Dir();
        var lib = New(Path.Combine(dir, "b.xlsx"));
        lib.SetValue(1, 2, "日本語", 0, -1);
        lib.SetValue(2, 2, "a,b", 0, -1);
        lib.SetValue(1, 3, ",x", 0, -1);
        lib.SetValue(2, 3, "say \"hi\"", 0, -1);
        lib.SetValue(3, 3, "two\nlines", 0, -1);
        string utf8 = Path.Combine(dir, "u.csv"), sjis = Path.Combine(dir, "s.csv");
        // Called before Close with an empty source path. Per the reads below, the last argument 5
        // gives UTF-8 without a BOM and 0 gives Shift-JIS.
        Assert.Equal(1, OOXmlSsdLib.ConvertXlsxToCsv("", utf8, ",", 5));
        Assert.Equal(1, OOXmlSsdLib.ConvertXlsxToCsv("", sjis, "\t", 0));
        lib.Close();
        // Every row has three fields, as many as the widest row, and each field is followed by the
        // delimiter. Fields holding the delimiter, a quote or a newline are quoted, with inner
        // quotes doubled.
        Assert.Equal("text,2.5,\n日本語,\"a,b\",\n\",x\",\"say \"\"hi\"\"\",\"two\nlines\",\n", File.ReadAllText(utf8, new UTF8Encoding(false)));
        Encoding shiftJis = Encoding.GetEncoding("shift_jis");
        // With a tab delimiter, "a,b" and ",x" no longer need quotes.
        Assert.Equal(shiftJis.GetBytes("text\t2.5\t\n日本語\ta,b\t\n,x\t\"say \"\"hi\"\"\"\t\"two\nlines\"\t\n"), File.ReadAllBytes(sjis));
    }

    [Fact]
    public void X18_UnitConversion()
    {
        // The test expects kind 3 of 1 to give 2.54, kind 4 of 72 with a fourth argument of 96 to
        // give 96, and kind 9 to give 0.
        Assert.Equal(2.54, OOXmlSsdLib.UnitConversion(3, 1, 1), 9);
        Assert.Equal(96, OOXmlSsdLib.UnitConversion(4, 72, 5, 96), 9);
        Assert.Equal(0, OOXmlSsdLib.UnitConversion(9, 1, 1));
    }
}
