/*
 * Builds throwaway inputs for the tests: a uniquely named temp folder, small PNG files, table
 * rows, and a Word document holding given tables and inline pictures. A test first gets a folder
 * from Dir and then passes it to Png. The test also passes rows and image paths to Docx.
 */
using System;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;
using A = DocumentFormat.OpenXml.Drawing;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using PIC = DocumentFormat.OpenXml.Drawing.Pictures;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

// Files the tests make for themselves, in a fresh temp folder.
static class Make
{
    public static string Dir()
    {
        // The GUID in "N" form is 32 hex digits with no hyphens, so each call gets a folder name
        // of its own.
        string dir = Path.Combine(Path.GetTempPath(), "ooxmllib-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    public static string Png(string dir, string name, int width, int height)
    {
        string path = Path.Combine(dir, name);
        using (var bmp = new System.Drawing.Bitmap(width, height))
        {
            // Pixel (0,0) is coloured from the width and height modulo 256, so images of different
            // sizes differ in content. For example, 10x10 gives (10,10,7) and 30x20 gives
            // (30,20,7), so a byte comparison can tell them apart.
            bmp.SetPixel(0, 0, System.Drawing.Color.FromArgb(width % 256, height % 256, 7));
            bmp.Save(path, System.Drawing.Imaging.ImageFormat.Png);
        }
        return path;
    }

    public static W.TableRow Row(params string[] texts)
    {
        return new W.TableRow(texts.Select(t => new W.TableCell(new W.Paragraph(new W.Run(new W.Text(t))))));
    }

    // A .docx whose body holds the given tables, then a paragraph with one inline picture per image.
    public static void Docx(string path, W.Table[] tables, params string[] images)
    {
        using (var doc = WordprocessingDocument.Create(path, WordprocessingDocumentType.Document))
        {
            var main = doc.AddMainDocumentPart();
            var body = new W.Body(tables);
            var para = new W.Paragraph();
            for (int i = 0; i < images.Length; i++)
            {
                var part = main.AddImagePart(ImagePartType.Png);
                using (var fs = File.OpenRead(images[i])) part.FeedData(fs);
                // Picture ids count from 1, so image i gets id i+1 in its DocProperties id, name
                // and alt text.
                uint id = (uint)(i + 1);
                // Each picture is drawn inline at a fixed 990000 by 990000 EMU, whatever its pixel
                // size. It points at its image part through the relationship id from GetIdOfPart.
                para.Append(new W.Run(new W.Drawing(new DW.Inline(
                    new DW.Extent { Cx = 990000, Cy = 990000 },
                    new DW.DocProperties { Id = id, Name = "Picture " + id, Description = "alt " + id },
                    new A.Graphic(new A.GraphicData(new PIC.Picture(
                        new PIC.NonVisualPictureProperties(new PIC.NonVisualDrawingProperties { Id = 0U, Name = "pic" + id }, new PIC.NonVisualPictureDrawingProperties()),
                        new PIC.BlipFill(new A.Blip { Embed = main.GetIdOfPart(part) }, new A.Stretch(new A.FillRectangle())),
                        new PIC.ShapeProperties(new A.Transform2D(new A.Offset { X = 0L, Y = 0L }, new A.Extents { Cx = 990000L, Cy = 990000L }),
                            new A.PresetGeometry { Preset = A.ShapeTypeValues.Rectangle }))
                    ) { Uri = "http://schemas.openxmlformats.org/drawingml/2006/picture" })))));
            }
            body.Append(para);
            // The body is attached last, after the picture paragraph. Disposing the document at
            // the end of the using block writes the package.
            main.Document = new W.Document(body);
        }
    }
}
