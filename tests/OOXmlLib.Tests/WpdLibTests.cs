/*
 * Exercises OOXmlWpdLib against .docx files built on disk by the Make helpers, then reopens each
 * saved file with the Open XML SDK to check the result independently of the library. Each test
 * opens a file through a library instance, calls methods that report success as 1 and failure as
 * 0, saves or closes, and only then inspects the package. The static InsertRow and
 * SubstitutionOfImage calls act on the document the instance has open, so they must come between
 * Open and Close.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using DocumentFormat.OpenXml.Packaging;
using OOXML_WPD_LIB;
using Xunit;
using W = DocumentFormat.OpenXml.Wordprocessing;
using A = DocumentFormat.OpenXml.Drawing;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;

public class WpdLibTests
{
    /// <summary>
    /// Takes 1-based table, row and column numbers and turns them into 0-based ElementAt positions;
    /// an index past the end throws rather than returning empty text.
    /// </summary>
    static string CellText(string path, int table, int row, int col)
    {
        using (var doc = WordprocessingDocument.Open(path, false))
            return doc.MainDocumentPart.Document.Body.Elements<W.Table>().ElementAt(table - 1)
                .Elements<W.TableRow>().ElementAt(row - 1).Elements<W.TableCell>().ElementAt(col - 1).InnerText;
    }

    [Fact]
    public void W1_CreateOpenSaveClose()
    {
        string dir = Make.Dir();
        var lib = new OOXmlWpdLib();
        Assert.Equal(1, lib.Create(Path.Combine(dir, "new.docx")));
        Assert.Equal(1, lib.UpdateSave());
        lib.Close();
        Assert.Equal(1, lib.Open(Path.Combine(dir, "new.docx"), false));
        // A freshly created and saved document holds no tables.
        Assert.Equal(0, lib.GetTableCount());
        lib.Close();

        string path = Path.Combine(dir, "t.docx");
        Make.Docx(path, new[] { new W.Table(Make.Row("old")) });
        Assert.Equal(1, lib.Open(path, true));
        Assert.Equal(1, lib.SetStringValue(1, 1, "new"));
        Assert.Equal(1, lib.UpdateSave());
        lib.Close();
        Assert.Equal("new", CellText(path, 1, 1, 1));

        // A missing file is reported with 0 instead of an exception.
        Assert.Equal(0, lib.Open(Path.Combine(dir, "missing.docx"), true));

        // Create closes the document still open
        Assert.Equal(1, lib.Open(path, true));
        Assert.Equal(1, lib.Create(Path.Combine(dir, "next.docx")));
        // Opening with FileShare.None throws IOException if t.docx is still locked, so this line
        // passes only if Create released the earlier document.
        File.Open(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
        lib.Close();
    }

    [Fact]
    public void W2_Tables()
    {
        string path = Path.Combine(Make.Dir(), "t.docx");
        Make.Docx(path, new[] { new W.Table(Make.Row("a"), Make.Row("b")), new W.Table(Make.Row("c"), Make.Row("d"), Make.Row("e")) });
        var lib = new OOXmlWpdLib();
        Assert.Equal(1, lib.Open(path, false));
        Assert.Equal(2, lib.GetTableCount());
        // With no SelectTable call, row counts come from the first table, which has two rows.
        Assert.Equal(2, lib.GetRowCount());
        Assert.Equal(1, lib.SelectTable(2));
        Assert.Equal(3, lib.GetRowCount());
        // There is no third table, so this fails, and the next line shows the selection stays on
        // table 2 with its three rows.
        Assert.Equal(0, lib.SelectTable(3));
        Assert.Equal(3, lib.GetRowCount());
        lib.Close();
    }

    [Fact]
    public void W3_CellText()
    {
        string path = Path.Combine(Make.Dir(), "t.docx");
        Make.Docx(path, new[] { new W.Table(Make.Row("a")), new W.Table(Make.Row("b", "c"), Make.Row("d", "e")) });
        var lib = new OOXmlWpdLib();
        lib.Open(path, true);
        lib.SelectTable(2);
        // Row and column are 1-based within the selected table; row 3 lies past its two rows, so
        // the second call returns 0.
        Assert.Equal(1, lib.SetStringValue(2, 2, "written"));
        Assert.Equal(0, lib.SetStringValue(3, 2, "past the cells"));
        lib.UpdateSave();
        lib.Close();
        Assert.Equal("written", CellText(path, 2, 2, 2));
        // The neighbouring cell in the same row keeps its text.
        Assert.Equal("d", CellText(path, 2, 2, 1));
    }

    /// <summary>
    /// Builds a one-cell row and adds a field code run to its first paragraph, so that InsertRow's
    /// formula renumbering can be checked.
    /// </summary>
    static W.TableRow FieldRow(string text, string instr)
    {
        var row = Make.Row(text);
        row.Descendants<W.Paragraph>().First().Append(new W.Run(new W.FieldCode(instr)));
        return row;
    }

    /// <summary>
    /// Returns the instruction text of the first field code in the given 1-based row of the first
    /// table.
    /// </summary>
    static string Field(string path, int row)
    {
        using (var doc = WordprocessingDocument.Open(path, false))
            return doc.MainDocumentPart.Document.Body.Elements<W.Table>().First()
                .Elements<W.TableRow>().ElementAt(row - 1).Descendants<W.FieldCode>().First().Text;
    }

    [Fact]
    public void W4_InsertCopiedRow()
    {
        string path = Path.Combine(Make.Dir(), "t.docx");
        // Rows are first, second, then formula rows 3 and 4 whose references point at rows 2 and
        // 3.
        Make.Docx(path, new[] { new W.Table(Make.Row("first"), Make.Row("second"), FieldRow("sum", " =A2+B3 "), FieldRow("label", " =\"x\"&A2 ")) });
        var lib = new OOXmlWpdLib();
        lib.Open(path, true);
        // A copy of row 1 goes in at position 2; row source 9 does not exist, so the second call
        // returns 0 and the count is 4 + 1 = 5.
        Assert.Equal(1, OOXmlWpdLib.InsertRow(2, 1));
        Assert.Equal(0, OOXmlWpdLib.InsertRow(2, 9));
        Assert.Equal(5, lib.GetRowCount());
        lib.UpdateSave();
        lib.Close();
        Assert.Equal("first", CellText(path, 1, 2, 1));
        Assert.Equal("second", CellText(path, 1, 3, 1));
        // Rows below the insert point move down one and every row number in their formulas rises
        // by one: A2+B3 in old row 3 becomes A3+B4 in row 4.
        Assert.Equal(" =A3+B4 ", Field(path, 4));
        Assert.Equal(" =\"x\"&A3 ", Field(path, 5));
    }

    [Fact]
    public void W4_FormulaRowsFollowTheInsert()
    {
        // the copy's own row becomes the new row; rows above the insert point stay
        string path = Path.Combine(Make.Dir(), "t.docx");
        Make.Docx(path, new[] { new W.Table(Make.Row("head"), FieldRow("a", " =A1*B2+C3 "), Make.Row("tail")) });
        var lib = new OOXmlWpdLib();
        lib.Open(path, true);
        // Copies row 2 to position 4, after the last row.
        Assert.Equal(1, OOXmlWpdLib.InsertRow(4, 2));
        lib.UpdateSave();
        lib.Close();
        Assert.Equal(" =A1*B2+C3 ", Field(path, 2));
        // The copy moved from row 2 to row 4, so each reference rises by 2: A1→A3, B2→B4, C3→C5.
        Assert.Equal(" =A3*B4+C5 ", Field(path, 4));
    }

    /// <summary>
    /// Returns each picture's image bytes as Base64 in document order, every drawing extent's width
    /// and height in that same order, and the number of image parts.
    /// </summary>
    static string[] Pictures(string path, out long[] cx, out long[] cy, out int imageParts)
    {
        using (var doc = WordprocessingDocument.Open(path, false))
        {
            var main = doc.MainDocumentPart;
            var blips = main.Document.Descendants<A.Blip>().ToList();
            cx = main.Document.Descendants<A.Extents>().Select(e => e.Cx.Value).ToArray();
            cy = main.Document.Descendants<A.Extents>().Select(e => e.Cy.Value).ToArray();
            imageParts = main.ImageParts.Count();
            return blips.Select(b =>
            {
                using (var ms = new MemoryStream())
                using (var s = main.GetPartById(b.Embed.Value).GetStream())
                {
                    s.CopyTo(ms);
                    return System.Convert.ToBase64String(ms.ToArray());
                }
            }).ToArray();
        }
    }

    /// <summary>
    /// Selects the second picture three ways: by its serial number 2, by its name, or by its alt
    /// text, with serialNo -1 when it is not used.
    /// </summary>
    [Theory]
    [InlineData(1, "", 2)]
    [InlineData(2, "Picture 2", -1)]
    [InlineData(3, "alt 2", -1)]
    public void W5_ReplacePicture(int chkFlag, string name, int serialNo)
    {
        string dir = Make.Dir();
        string path = Path.Combine(dir, "p.docx");
        string old1 = Make.Png(dir, "old1.png", 10, 10), old2 = Make.Png(dir, "old2.png", 12, 12);
        string img = Make.Png(dir, "new.png", 40, 20);
        Make.Docx(path, new W.Table[0], old1, old2);
        var lib = new OOXmlWpdLib();
        lib.Open(path, true);
        Assert.Equal(1, OOXmlWpdLib.SubstitutionOfImage(name, img, 2, chkFlag, serialNo));
        lib.Close();

        long[] cx, cy; int parts;
        string[] data = Pictures(path, out cx, out cy, out parts);
        Assert.Equal(System.Convert.ToBase64String(File.ReadAllBytes(old1)), data[0]);
        Assert.Equal(System.Convert.ToBase64String(File.ReadAllBytes(img)), data[1]);
        // Still two image parts, so the replaced image leaves no extra part behind.
        Assert.Equal(2, parts);
        // The new 40 × 20 image keeps its 2:1 ratio: 990000 / 495000 = 40 / 20.
        Assert.Equal(990000, cx[1]);
        Assert.Equal(495000, cy[1]);
        // The first picture, not chosen, keeps its square extent.
        Assert.Equal(cy[0], cx[0]);

        lib.Open(path, true);
        // A chkFlag of 5 makes the call return 0.
        Assert.Equal(0, OOXmlWpdLib.SubstitutionOfImage("", img, 1, 5, 1));
        lib.Close();
    }

    [Fact]
    public void W5_SharedImageStaysForItsOtherUse()
    {
        string dir = Make.Dir();
        string path = Path.Combine(dir, "p.docx");
        string old = Make.Png(dir, "old.png", 10, 10), img = Make.Png(dir, "new.png", 20, 20);
        Make.Docx(path, new W.Table[0], old, old);
        // point both pictures at the first image part
        using (var doc = WordprocessingDocument.Open(path, true))
        {
            var blips = doc.MainDocumentPart.Document.Descendants<A.Blip>().ToList();
            var unused = doc.MainDocumentPart.GetPartById(blips[1].Embed.Value);
            // The second picture now shares the first one's relationship id, and the orphaned part
            // is deleted, so one image part serves both pictures.
            blips[1].Embed = blips[0].Embed.Value;
            doc.MainDocumentPart.DeletePart(unused);
        }
        var lib = new OOXmlWpdLib();
        lib.Open(path, true);
        // Replacing the first picture must not overwrite the shared part, since picture 2 still
        // shows the old image afterwards and the part count goes back to two.
        Assert.Equal(1, OOXmlWpdLib.SubstitutionOfImage("", img, 1, 1, 1));
        lib.Close();

        long[] cx, cy; int parts;
        string[] data = Pictures(path, out cx, out cy, out parts);
        Assert.Equal(System.Convert.ToBase64String(File.ReadAllBytes(img)), data[0]);
        Assert.Equal(System.Convert.ToBase64String(File.ReadAllBytes(old)), data[1]);
        Assert.Equal(2, parts);
    }

    // a floating picture placed by alignment, replaced by an icon; a VML picture sized in fractional points, on a comma-decimal machine
    [Fact]
    public void W5_AnchoredAndVmlPictures()
    {
        string dir = Make.Dir();
        string path = Path.Combine(dir, "p.docx");
        string img = Make.Png(dir, "new.png", 40, 20), icon = Path.Combine(dir, "new.ico");
        // Builds a 16 × 8 icon file by turning a bitmap into an icon handle and saving it.
        using (var bmp = new System.Drawing.Bitmap(16, 8))
        using (var ico = System.Drawing.Icon.FromHandle(bmp.GetHicon()))
        using (var fs = File.Create(icon)) ico.Save(fs);
        Make.Docx(path, new W.Table[0], Make.Png(dir, "old1.png", 10, 10), Make.Png(dir, "old2.png", 12, 12));
        using (var doc = WordprocessingDocument.Open(path, true))
        {
            var inlines = doc.MainDocumentPart.Document.Descendants<DW.Inline>().ToList();
            // Swaps the first inline picture for an anchor positioned by center and top alignment,
            // reusing clones of its extent, properties and graphic so its name stays findable.
            inlines[0].Parent.ReplaceChild(new DW.Anchor(
                new DW.HorizontalPosition(new DW.HorizontalAlignment("center")), new DW.VerticalPosition(new DW.VerticalAlignment("top")),
                inlines[0].Extent.CloneNode(true), inlines[0].DocProperties.CloneNode(true), inlines[0].Graphic.CloneNode(true)), inlines[0]);
            string id = inlines[1].Descendants<A.Blip>().First().Embed;
            // Replaces the second picture's drawing inside its run with a VML picture whose shape
            // has the id "vml" and points at the same image relationship.
            inlines[1].Parent.Parent.ReplaceChild(new W.Picture(new DocumentFormat.OpenXml.Vml.Shape(new DocumentFormat.OpenXml.Vml.ImageData { RelationshipId = id })
                { Id = "vml", Style = "width:100pt;height:50.5pt" }), inlines[1].Parent);
        }
        var lib = new OOXmlWpdLib();
        lib.Open(path, true);
        Assert.Equal(1, OOXmlWpdLib.SubstitutionOfImage("Picture 1", icon, 2, 2));
        // The culture is restored in finally so a failing assertion does not leave later code on
        // this thread formatting numbers the German way.
        CultureInfo culture = Thread.CurrentThread.CurrentCulture;
        try
        {
            // de-DE writes decimals with a comma, which tests how the VML style numbers are
            // formatted.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            Assert.Equal(1, OOXmlWpdLib.SubstitutionOfImage("vml", img, 2, 2));
        }
        finally
        {
            Thread.CurrentThread.CurrentCulture = culture;
        }
        lib.Close();

        using (var doc = WordprocessingDocument.Open(path, false))
        {
            var anchor = doc.MainDocumentPart.Document.Descendants<DW.Anchor>().Single();
            // The 16 × 8 icon has the same 2:1 ratio as the PNG, so the height comes out at 495000
            // again.
            Assert.Equal(495000, anchor.Extent.Cy.Value);
            Assert.Equal("image/x-icon", doc.MainDocumentPart.GetPartById(anchor.Descendants<A.Blip>().Single().Embed).ContentType);
            // The 40 × 20 image in a 100pt-wide box gets a 50pt height, and the added offsets use
            // a decimal point despite the comma-decimal culture.
            Assert.StartsWith("width:100pt;height:50pt;left:0;top:0.33", doc.MainDocumentPart.Document.Descendants<DocumentFormat.OpenXml.Vml.Shape>().Single().Style.Value);
        }
    }
}
