/*
 * Replaces the image shown by one or more pictures in the current worksheet's drawing with an
 * image file from disk, then resizes the picture and, if asked, its anchor. The single static
 * method works on the worksheet part of the document that m_curtDocID selects in the shared
 * documents collection, so that document must be loaded and selected before the call. Control runs
 * from picture selection, to finding the image part the picture's blip points at, to swapping in
 * the new image data, to geometry updates on an absolute, one-cell or two-cell anchor, and last to
 * writing the drawing XML back to its part. It returns 1 once a replacement has been saved and 0
 * in every other case.
 */
using System;
using System.Linq;
using System.Drawing;
using DocumentFormat.OpenXml.Packaging;

namespace OOXML_SSD_LIB
{
    public partial class OOXmlSsdLib
    {
        /// <summary>
        /// Returns 0 if the worksheet part, drawing part or worksheet drawing is missing, or if an
        /// argument is out of range; otherwise it edits the package in place and returns 1. Type
        /// picks the sizing mode: 1 sets only the picture's own extents, 2 fits the image inside
        /// the current anchor box and keeps its aspect ratio, and 3 sizes the anchor to the image's
        /// natural size. ChkFlag picks how a picture is matched: 1 takes any picture, 2 matches
        /// ImageName against the drawing name, 3 matches it against the description, and 4 takes
        /// the SerialNo-th picture, counting from 1.
        /// </summary>
        static private int _SubstitutionOfImage(string ImageName, string FilePath, int Type = 1, int ChkFlag = 1, int SerialNo = -1)
        {
            // Result code stays 0 until a new image has been written and the drawing saved; any
            // early return or exception leaves it at 0.
            int nRes = 0;

            // Only the current document's worksheet part is searched, so the caller chooses the
            // sheet by setting m_curtDocID and that document's worksheetPart.
            if (documents[m_curtDocID].worksheetPart == null)
            {
                return nRes;
            }

            // Valid Type values are 1, 2 and 3; anything else returns 0 before the package is
            // touched.
            if (Type <= 0 || Type >= 4)
            {
                return nRes;
            }

            // Valid ChkFlag values are 1 to 4.
            if (ChkFlag <= 0 || ChkFlag >= 5)
            {
                return nRes;
            }

            try
            {
                var worksheetPart = documents[m_curtDocID].worksheetPart;

                // A sheet with no pictures has no drawing part, so there is nothing to replace.
                DrawingsPart drawingsPart = worksheetPart.DrawingsPart;
                if (drawingsPart == null)
                {
                    return nRes;
                }

                // The root element of the drawing part; every picture and anchor edited below
                // lives in this tree, and the same tree is saved back at the end.
                var description = drawingsPart.WorksheetDrawing;
                if (description == null)
                {
                    return nRes;
                }

                // Running count used by ChkFlag 4; it grows across all pictures, so SerialNo is a
                // position in document order. With the default SerialNo of -1 no picture ever
                // matches.
                int pictureCount = 0;

                // Receives the blip's relationship id, not a file name; it links the picture to
                // its image part through the drawing part's relationships.
                string imageName = "";

                // The picture list is copied with ToList so the loop does not walk a live query
                // while the tree is changed further down.
                foreach (var picture in description.Descendants<DocumentFormat.OpenXml.Drawing.Spreadsheet.Picture>().ToList())
                {
                    bool isFound = false;

                    // Each picture's non-visual properties are checked against ChkFlag; a picture
                    // is matched only when both its picture-drawing and drawing property children
                    // are present.
                    foreach (var nonVisualPictureProperties in picture.Descendants<DocumentFormat.OpenXml.Drawing.Spreadsheet.NonVisualPictureProperties>().ToList())
                    {
                        // Entries without picture-drawing properties are skipped and, under
                        // ChkFlag 4, do not count towards SerialNo.
                        if (nonVisualPictureProperties.NonVisualPictureDrawingProperties == null)
                        {
                            continue;
                        }

                        var nonVisualDrawingProperties = nonVisualPictureProperties.NonVisualDrawingProperties;

                        if (nonVisualDrawingProperties == null)
                        {
                            continue;
                        }

                        // ChkFlag 1 accepts the first picture that has valid properties, with no
                        // name check.
                        if (ChkFlag == 1)
                        {
                            isFound = true;

                            break;
                        }
                        else if (ChkFlag == 2 || ChkFlag == 3)
                        {
                            // ChkFlag 2 compares against the shape name and ChkFlag 3 against the
                            // alternative text description.
                            var cmp = (ChkFlag == 2 ?
                                        nonVisualDrawingProperties.Name :
                                        nonVisualDrawingProperties.Description);

                            // Any result other than 0 means the strings differ, so the match must
                            // be exact.
                            if (ImageName.CompareTo(cmp) != 0)
                            {
                                continue;
                            }

                            isFound = true;

                            break;
                        }
                        else if (ChkFlag == 4)
                        {
                            // Counted only for pictures that passed both null checks. For example,
                            // with SerialNo 2 the second such picture in document order is chosen.
                            pictureCount++;

                            if (pictureCount == SerialNo)
                            {
                                isFound = true;

                                break;
                            }
                        }
                    }

                    // Pictures that fail the match are skipped before any shape or part is
                    // changed.
                    if (isFound == false)
                    {
                        continue;
                    }

                    // Keeps the blip element itself so its Embed id can be pointed at a new image
                    // part when the old part has to stay for other pictures.
                    DocumentFormat.OpenXml.Drawing.Blip blipFill = null;

                    // Only the first BlipFill that yields a blip is used; the loop stops at the
                    // first hit.
                    foreach (var iterator in picture.Descendants<DocumentFormat.OpenXml.Drawing.Spreadsheet.BlipFill>().ToList())
                    {
                        // First throws if a BlipFill holds no Blip; the outer catch then turns
                        // that into a result of 0.
                        var blip = iterator.Descendants<DocumentFormat.OpenXml.Drawing.Blip>().First();

                        if (blip != null)
                        {
                            // Embed is the relationship id of the image part inside the drawing
                            // part, which is what the image-part search below compares against.
                            imageName = blip.Embed;
                            blipFill = blip;
                            break;
                        }
                    }

                    // Geometry is prepared only after a relationship id has been read from a blip.
                    if (imageName.Length > 0)
                    {
                        // The steps below make sure a full ShapeProperties, Transform2D, Offset
                        // and Extents chain exists, because the new size is written into
                        // transform2D.Extents further on.
                        var pictureShapeProperties = picture.ShapeProperties;

                        if (pictureShapeProperties == null)
                        {
                            //	シェープがない場合は、シェープを作る
                            pictureShapeProperties = new DocumentFormat.OpenXml.Drawing.Spreadsheet.ShapeProperties();
                            if (pictureShapeProperties == null)
                            {
                                continue;
                            }

                            // A new shape gets an automatic black-and-white mode, a rectangle
                            // preset with an empty adjust list, and no fill, and is attached to
                            // the picture.
                            pictureShapeProperties.BlackWhiteMode = DocumentFormat.OpenXml.Drawing.BlackWhiteModeValues.Auto;

                            var presetGeometry = new DocumentFormat.OpenXml.Drawing.PresetGeometry();
                            presetGeometry.Preset = DocumentFormat.OpenXml.Drawing.ShapeTypeValues.Rectangle;
                            presetGeometry.AdjustValueList = new DocumentFormat.OpenXml.Drawing.AdjustValueList();
                            pictureShapeProperties.Append(presetGeometry);
                            pictureShapeProperties.Append(new DocumentFormat.OpenXml.Drawing.NoFill());
                            picture.ShapeProperties = pictureShapeProperties;
                        }

                        // A missing transform is created and attached so later code can always
                        // read Offset and Extents.
                        var transform2D = pictureShapeProperties.Transform2D;
                        if (transform2D == null)
                        {
                            transform2D = new DocumentFormat.OpenXml.Drawing.Transform2D();

                            if (transform2D == null)
                            {
                                continue;
                            }

                            pictureShapeProperties.Transform2D = transform2D;
                        }

                        // A missing offset starts at 0,0 in EMU.
                        var offset = transform2D.Offset;

                        if (offset == null)
                        {
                            offset = new DocumentFormat.OpenXml.Drawing.Offset
                            {
                                X = 0,
                                Y = 0
                            };

                            if (offset == null)
                            {
                                continue;
                            }

                            transform2D.Offset = offset;
                        }

                        // A missing extent starts at zero size; the real size is written once the
                        // new image has been measured.
                        var Extents = transform2D.Extents;

                        if (Extents == null)
                        {
                            Extents = new DocumentFormat.OpenXml.Drawing.Extents
                            {
                                Cx = 0,
                                Cy = 0
                            };

                            if (Extents == null)
                            {
                                continue;
                            }

                            transform2D.Extents = Extents;
                        }

                        //	ピクチャを作る
                        var imageParts = new System.Collections.Generic.List<ImagePart>();

                        // Gathers every image part under the drawing part so the one whose
                        // relationship id matches the blip can be found.
                        drawingsPart.GetPartsOfType<ImagePart>(imageParts);

                        foreach (var imagePart in imageParts)
                        {
                            if (imagePart != null)
                            {
                                // GetIdOfPart gives the relationship id the drawing part uses for
                                // this image part, the same kind of value as blip.Embed.
                                if (imageName.CompareTo(drawingsPart.GetIdOfPart(imagePart)) == 0)
                                {
                                    long cx = 0;
                                    long cy = 0;

                                    // The image file is opened read-only only to measure it; its
                                    // data is fed into the package later through a second stream.
                                    using (System.IO.FileStream fs = new System.IO.FileStream(FilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                                    {
                                        // Loaded without embedded colour management and without
                                        // full validation of the image data, since only size and
                                        // resolution are read.
                                        using (System.Drawing.Image image = System.Drawing.Image.FromStream(fs, false, false))
                                        {
                                            // Pixels are turned into EMU with 914400 EMU per inch
                                            // divided by the image's DPI, and that per-pixel
                                            // factor is cut to a whole number before the multiply.
                                            // For example, 96 DPI gives 9525 EMU per pixel, so a
                                            // 200 pixel wide image becomes 1,905,000 EMU; at 72
                                            // DPI the factor is 12700.
                                            cx = image.Width * (long)((1.0 * 914400) / image.HorizontalResolution);
                                            cy = image.Height * (long)((1.0 * 914400) / image.VerticalResolution);
                                        }

                                        fs.Dispose();
                                    }

                                    // An image measured as zero by zero is not used, and the
                                    // search moves to the next image part.
                                    if (cx != 0 || cy != 0)
                                    {
                                        ImagePart newImagePart = null;

                                        // The count returned for this relationship id decides
                                        // whether the existing image part can be overwritten or a
                                        // new part must be added.
                                        int sameImageCount = _GetNumberOfSameImage(imageName);

                                        // A count of 0 skips this image part without changing it
                                        // or saving.
                                        if (sameImageCount == 0)
                                        {
                                            continue;
                                        }
                                        else if (sameImageCount == 1)
                                        {
                                            //	同じ図形を使っているのが1つだけの場合は、図形を置換する
                                            drawingsPart.DeletePart(imagePart);

                                            // With a single user, the old part is deleted and a
                                            // new one is added under the same relationship id, so
                                            // the blip's Embed value stays valid without being
                                            // edited.
                                            newImagePart = drawingsPart.AddImagePart(_GetImageType(FilePath), imageName);
                                        }
                                        else
                                        {
                                            //	それ以外のときは、画像をファイルリストに追加する
                                            newImagePart = drawingsPart.AddImagePart(_GetImageType(FilePath));
                                            // With several users, the new image gets its own part
                                            // and relationship id and only this picture's blip is
                                            // pointed at it, so the other pictures keep the old
                                            // image.
                                            if (newImagePart != null)
                                            {
                                                blipFill.Embed.Value = drawingsPart.GetIdOfPart(newImagePart);
                                            }
                                        }

                                        // Copies the file bytes into the new image part; the
                                        // stream is opened again because the first one was closed
                                        // after measuring.
                                        using (System.IO.FileStream fs = new System.IO.FileStream(FilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                                        {
                                            newImagePart.FeedData(fs);
                                        }

                                        // The picture's own extents always take the image's
                                        // natural size in EMU, whatever Type is.
                                        transform2D.Extents.Cx = cx;
                                        transform2D.Extents.Cy = cy;

                                        // Numerically this equals m_DpiX; column widths in pixels
                                        // are divided by it and multiplied by 914400 to get EMU.
                                        double DpiFactor = 96.0 * OOXmlSsdLib.m_DpiX / 96.0;

                                        // Type 1 stops here and leaves the anchor alone; Types 2
                                        // and 3 also move or resize the anchor that holds the
                                        // picture.
                                        if (Type != 1)
                                        {
                                            // The picture's parent element is the anchor, and its
                                            // kind decides how position and size are stored:
                                            // absolute EMU, a cell marker plus extent, or two cell
                                            // markers.
                                            var pParent = picture.Parent;
                                            if (pParent is DocumentFormat.OpenXml.Drawing.Spreadsheet.AbsoluteAnchor pAnchor)
                                            {
                                                if (Type == 2)
                                                {
                                                    // Compares aspect ratios: if the image is wider than
                                                    // the anchor box, the box keeps its width and its
                                                    // height shrinks, otherwise the box keeps its height
                                                    // and its width shrinks.
                                                    if (((double)cx / cy) > (((double)pAnchor.Extent.Cx) / pAnchor.Extent.Cy))
                                                    {
                                                        long org_cy = pAnchor.Extent.Cy;

                                                        // New height is the box width times the image's
                                                        // height-to-width ratio. For example, a 2,000,000 by
                                                        // 2,000,000 box and a 400 by 200 pixel image give a
                                                        // height of 1,000,000.
                                                        pAnchor.Extent.Cy = (long)((double)pAnchor.Extent.Cx * cy / cx);

                                                        // Moves the box down by half of the height it lost,
                                                        // rounded to the nearest EMU, so the picture stays
                                                        // centred vertically; in the example Y grows by
                                                        // 500,000.
                                                        pAnchor.Position.Y = (pAnchor.Position.Y + (long)((org_cy - pAnchor.Extent.Cy) / 2.0 + 0.5));
                                                    }
                                                    else
                                                    {
                                                        long org_cx = pAnchor.Extent.Cx;

                                                        // The box keeps its height, and the width is scaled
                                                        // so the image's aspect ratio is kept.
                                                        pAnchor.Extent.Cx = (long)((double)pAnchor.Extent.Cy * cx / cy);

                                                        pAnchor.Position.X = (pAnchor.Position.X + (long)((org_cx - pAnchor.Extent.Cx) / 2.0 + 0.5));
                                                    }
                                                }
                                                else if (Type == 3)
                                                {
                                                    pAnchor.Extent.Cx = cx;
                                                    pAnchor.Extent.Cy = cy;
                                                }
                                            }
                                            else if (pParent is DocumentFormat.OpenXml.Drawing.Spreadsheet.OneCellAnchor pCAnchor)
                                            {
                                                // For a one-cell anchor only the from marker and the
                                                // extent exist, so centring means moving the marker
                                                // across rows or columns.
                                                if (Type == 2)
                                                {
                                                    var pMarkerType = pCAnchor.FromMarker;
                                                    if (pMarkerType == null)
                                                    {
                                                        continue;
                                                    }

                                                    //	縦横比を維持してリサイズする
                                                    {
                                                        int[] markerId = new int[2];

                                                        // Same aspect test as for the absolute anchor, using
                                                        // the one-cell anchor's current extent as the box.
                                                        if (((double)cx / cy) > (((double)pCAnchor.Extent.Cx) / pCAnchor.Extent.Cy))
                                                        {
                                                            long org_cy = pCAnchor.Extent.Cy;
                                                            long org_RowOffset = long.Parse(pMarkerType.RowOffset.Text);

                                                            // The scaled height, which becomes the anchor's new
                                                            // extent height.
                                                            cy = (long)((double)pCAnchor.Extent.Cx * cy / cx);

                                                            // Half of the height lost, rounded; the marker's top
                                                            // edge has to move down by this much in EMU.
                                                            long new_RowOffset = (long)((org_cy - cy) / 2.0 + 0.5);

                                                            pCAnchor.Extent.Cy = cy;

                                                            // Marker row ids count from 0, while the cell-height
                                                            // lookup below takes i + 1, a row number counting
                                                            // from 1.
                                                            markerId[0] = int.Parse(pMarkerType.RowId.Text);

                                                            int i = markerId[0];

                                                            long restOffset = new_RowOffset;

                                                            // Walks down from the marker's row, spending
                                                            // restOffset on one row at a time until the
                                                            // remaining offset fits inside a row.
                                                            while (restOffset > 0)
                                                            {
                                                                // Row height is treated as points and turned into
                                                                // EMU at 12700 per point; a 15 point row is 190,500
                                                                // EMU.
                                                                long cy2 = (long)Math.Truncate((GetCellHeight(i + 1)) * 12700);

                                                                // In the starting row only the part below the
                                                                // current offset is free.
                                                                if (i == markerId[0])
                                                                {
                                                                    cy2 -= long.Parse(pMarkerType.RowOffset.Text);
                                                                }

                                                                // The new top edge falls in this row. For example,
                                                                // starting in row 3 at offset 100,000 with a 15
                                                                // point row, a restOffset of 50,000 fits in the
                                                                // 90,500 left, so the marker stays in row 3.
                                                                if (cy2 >= restOffset)
                                                                {
                                                                    // Adds back the original offset so the stored value
                                                                    // is measured from the top of the row; in the
                                                                    // example the offset becomes 150,000.
                                                                    if (i == markerId[0])
                                                                    {
                                                                        restOffset += long.Parse(pMarkerType.RowOffset.Text);
                                                                    }

                                                                    pMarkerType.RowId.Text = i.ToString();
                                                                    pMarkerType.RowOffset.Text = restOffset.ToString();
                                                                    break;
                                                                }

                                                                // The offset did not fit, so this row's free height
                                                                // is used up and the walk goes to the next row. With
                                                                // restOffset 200,000 in the example, 109,500 is left
                                                                // and, if row 4 is 15 points high, the marker ends
                                                                // in row 4 at offset 109,500.
                                                                restOffset -= cy2;
                                                                i++;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // The taller-image case mirrors the row logic: the
                                                            // width shrinks and the marker moves right across
                                                            // columns by half the width lost.
                                                            long org_cx = pCAnchor.Extent.Cx;
                                                            long org_ColumnOffset = long.Parse(pMarkerType.ColumnOffset.Text);

                                                            // New width is the box height times the image's
                                                            // width-to-height ratio.
                                                            cx = (long)(pCAnchor.Extent.Cy * (double)cx / cy);

                                                            long new_ColumnOffset = (long)((org_cx - cx) / 2.0 + 0.5);

                                                            pCAnchor.Extent.Cx = cx;

                                                            markerId[0] = int.Parse(pMarkerType.ColumnId.Text);

                                                            int i = markerId[0];

                                                            long restOffset = new_ColumnOffset;

                                                            // Column walk that works like the row walk above,
                                                            // with the free space in the starting column reduced
                                                            // by its current offset.
                                                            while (restOffset > 0)
                                                            {
                                                                // Column width in pixels is divided by the DPI and
                                                                // multiplied by 914400; at 96 DPI a 64 pixel column
                                                                // is 609,600 EMU.
                                                                long cx2 = (long)Math.Truncate(_GetCellWidthInPixelValue(i + 1) / DpiFactor * 914400);

                                                                if (i == markerId[0])
                                                                {
                                                                    // In the starting column only the space right of the
                                                                    // current offset is free.
                                                                    cx2 -= long.Parse(pMarkerType.ColumnOffset.Text);
                                                                }

                                                                if (cx2 >= restOffset)
                                                                {
                                                                    if (i == markerId[0])
                                                                    {
                                                                        restOffset += long.Parse(pMarkerType.ColumnOffset.Text);
                                                                    }

                                                                    pMarkerType.ColumnId.Text = i.ToString();
                                                                    pMarkerType.ColumnOffset.Text = restOffset.ToString();
                                                                    break;
                                                                }

                                                                restOffset -= cx2;
                                                                i++;
                                                            }
                                                        }
                                                    }
                                                }
                                                else if (Type == 3)
                                                {
                                                    pCAnchor.Extent.Cx = cx;
                                                    pCAnchor.Extent.Cy = cy;
                                                }
                                            }
                                            else if (pParent is DocumentFormat.OpenXml.Drawing.Spreadsheet.TwoCellAnchor pTAnchor)
                                            {
                                                DocumentFormat.OpenXml.Drawing.Spreadsheet.FromMarker pFMarker;
                                                DocumentFormat.OpenXml.Drawing.Spreadsheet.ToMarker pTMarker;

                                                // A two-cell anchor stores its box as a from and a
                                                // to marker, so the box size has to be rebuilt from
                                                // column widths and row heights.
                                                pFMarker = pTAnchor.FromMarker;
                                                pTMarker = pTAnchor.ToMarker;

                                                // Both markers are needed; if either is missing,
                                                // this image part is skipped without saving.
                                                if (pFMarker == null || pTMarker == null)
                                                {
                                                    continue;
                                                }

                                                if (Type == 2)
                                                {
                                                    //	縦横比を維持してリサイズする
                                                    {
                                                        int[] markerId = new int[2];

                                                        long org_cx = 0;
                                                        long org_cy = 0;

                                                        // Works out the box width in EMU between the from
                                                        // and to markers.
                                                        markerId[0] = int.Parse(pFMarker.ColumnId.Text);
                                                        markerId[1] = int.Parse(pTMarker.ColumnId.Text);

                                                        // When both markers share a column, the width is
                                                        // just the difference of their offsets.
                                                        if (markerId[0] == markerId[1])
                                                        {
                                                            org_cx = ((long.Parse(pTMarker.ColumnOffset.Text)) - (long.Parse(pFMarker.ColumnOffset.Text)));
                                                        }
                                                        else
                                                        {
                                                            // Adds up every column from the from marker to the
                                                            // to marker. For example, from column 1 at offset
                                                            // 100,000 to column 3 at offset 200,000 with 609,600
                                                            // EMU columns gives 509,600 plus 609,600 plus
                                                            // 200,000, which is 1,319,200.
                                                            for (int i = markerId[0]; i <= markerId[1]; i++)
                                                            {
                                                                long cx2 = (long)Math.Truncate(_GetCellWidthInPixelValue(i + 1) * 914400.0 / DpiFactor);

                                                                // The first column counts only the part right of the
                                                                // from offset.
                                                                if (i == markerId[0])
                                                                {
                                                                    cx2 -= long.Parse(pFMarker.ColumnOffset.Text);
                                                                }
                                                                else if (i == markerId[1])
                                                                {
                                                                    // The last column counts only up to the to offset,
                                                                    // not its full width.
                                                                    cx2 = long.Parse(pTMarker.ColumnOffset.Text);
                                                                }

                                                                org_cx += cx2;
                                                            }
                                                        }

                                                        // Box height is built the same way from row heights.
                                                        markerId[0] = int.Parse(pFMarker.RowId.Text);
                                                        markerId[1] = int.Parse(pTMarker.RowId.Text);

                                                        if (markerId[0] == markerId[1])
                                                        {
                                                            org_cy = (long.Parse(pTMarker.RowOffset.Text) - long.Parse(pFMarker.RowOffset.Text));
                                                        }
                                                        else
                                                        {
                                                            // Adds up rows from the from row to the to row, with
                                                            // the first row reduced by the from offset and the
                                                            // last row cut at the to offset.
                                                            for (int i = markerId[0]; i <= markerId[1]; i++)
                                                            {
                                                                // Row heights go from points to EMU at 12700 per
                                                                // point, as in the one-cell case.
                                                                long cy2 = (long)Math.Truncate((GetCellHeight(i + 1)) * 12700);

                                                                if (i == markerId[0])
                                                                {
                                                                    cy2 -= long.Parse(pFMarker.RowOffset.Text);
                                                                }
                                                                else if (i == markerId[1])
                                                                {
                                                                    cy2 = long.Parse(pTMarker.RowOffset.Text);
                                                                }

                                                                org_cy += cy2;
                                                            }
                                                        }

                                                        // If the image is wider than the box, the width is
                                                        // kept and the height shrinks; otherwise the height
                                                        // is kept and the width shrinks.
                                                        if (((double)cx / cy) > ((double)org_cx / org_cy))
                                                        {
                                                            cy = (long)((double)org_cx * cy / cx);
                                                            cx = org_cx;

                                                            // Half of the height lost, rounded, is how far the
                                                            // top edge moves down to centre the picture.
                                                            long new_RowOffset = (long)((org_cy - cy) / 2.0 + 0.5);

                                                            // Pass 0 moves the from marker down by the centring
                                                            // offset; pass 1 then walks the new height from that
                                                            // moved from marker to place the to marker. The
                                                            // passes must run in this order, because pass 1
                                                            // reads the from marker that pass 0 has just
                                                            // written.
                                                            for (int j = 0; j < 2; j++)
                                                            {
                                                                markerId[0] = int.Parse(pFMarker.RowId.Text);

                                                                int i = markerId[0];

                                                                // Pass 0 spends the centring offset and pass 1
                                                                // spends the scaled height; a value of 0 leaves that
                                                                // marker where it is.
                                                                long restOffset = (j == 0 ? new_RowOffset : cy);

                                                                while (restOffset > 0)
                                                                {
                                                                    // Row height in EMU, with the starting row reduced
                                                                    // by the from marker's offset, as in the one-cell
                                                                    // walk.
                                                                    long cy2 = (long)Math.Truncate((GetCellHeight(i + 1)) * 12700);

                                                                    if (i == markerId[0])
                                                                    {
                                                                        cy2 -= long.Parse(pFMarker.RowOffset.Text);
                                                                    }

                                                                    if (cy2 >= restOffset)
                                                                    {
                                                                        // When the end falls in the starting row, the from
                                                                        // offset is added back so the stored offset counts
                                                                        // from the row's top.
                                                                        if (i == markerId[0])
                                                                        {
                                                                            restOffset += long.Parse(pFMarker.RowOffset.Text);
                                                                        }

                                                                        // Pass 0 writes the new top edge into the from
                                                                        // marker and pass 1 writes the bottom edge into the
                                                                        // to marker.
                                                                        if (j == 0)
                                                                        {
                                                                            pFMarker.RowId.Text = i.ToString();
                                                                            pFMarker.RowOffset.Text = restOffset.ToString();
                                                                            break;
                                                                        }
                                                                        else
                                                                        {
                                                                            pTMarker.RowId.Text = i.ToString();
                                                                            pTMarker.RowOffset.Text = restOffset.ToString();
                                                                            break;
                                                                        }
                                                                    }

                                                                    restOffset -= cy2;
                                                                    i++;
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // In the taller-image case the height is kept and
                                                            // the width shrinks, so only the column markers
                                                            // move.
                                                            cx = (long)((double)org_cy * cx / cy);
                                                            cy = org_cy;

                                                            // Half of the width lost, rounded, is how far the
                                                            // left edge moves right.
                                                            long new_ColumnOffset = (long)((org_cx - cx) / 2.0 + 0.5);

                                                            // The same two passes run on columns: first the from
                                                            // marker shifts right by the centring offset, then
                                                            // the to marker is placed the scaled width away from
                                                            // it.
                                                            for (int j = 0; j < 2; j++)
                                                            {
                                                                markerId[0] = int.Parse(pFMarker.ColumnId.Text);

                                                                int i = markerId[0];

                                                                long restOffset = (j == 0 ? new_ColumnOffset : cx);

                                                                while (restOffset > 0)
                                                                {
                                                                    // Column width in EMU, from pixels divided by DPI
                                                                    // times 914400.
                                                                    long cx2 = (long)Math.Truncate(_GetCellWidthInPixelValue(i + 1) / DpiFactor * 914400);

                                                                    if (i == markerId[0])
                                                                    {
                                                                        cx2 -= long.Parse(pFMarker.ColumnOffset.Text);
                                                                    }

                                                                    if (cx2 >= restOffset)
                                                                    {
                                                                        if (i == markerId[0])
                                                                        {
                                                                            restOffset += long.Parse(pFMarker.ColumnOffset.Text);
                                                                        }

                                                                        // Pass 0 updates the from column and pass 1 the to
                                                                        // column.
                                                                        if (j == 0)
                                                                        {
                                                                            pFMarker.ColumnId.Text = i.ToString();
                                                                            pFMarker.ColumnOffset.Text = restOffset.ToString();
                                                                            break;
                                                                        }
                                                                        else
                                                                        {
                                                                            pTMarker.ColumnId.Text = i.ToString();
                                                                            pTMarker.ColumnOffset.Text = restOffset.ToString();
                                                                            break;
                                                                        }
                                                                    }

                                                                    restOffset -= cx2;
                                                                    i++;
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                                else if (Type == 3)
                                                {
                                                    //	セルの左上の座標を元にして再配置する
                                                    {
                                                        // Type 3 keeps the from marker in place and moves
                                                        // only the to marker so the box matches the image's
                                                        // natural size.
                                                        int[] markerId = new int[2];

                                                        markerId[0] = int.Parse(pFMarker.ColumnId.Text);

                                                        int i = markerId[0];

                                                        // Walks the image width across columns from the from
                                                        // marker; cx is used up as the walk goes.
                                                        while (cx > 0)
                                                        {
                                                            // The starting column's width is reduced by the from
                                                            // offset, so the walk measures from the picture's
                                                            // left edge.
                                                            long cx2 = (long)Math.Truncate(_GetCellWidthInPixelValue(i + 1) / DpiFactor * 914400);

                                                            if (i == markerId[0])
                                                            {
                                                                cx2 -= long.Parse(pFMarker.ColumnOffset.Text);
                                                            }

                                                            // The right edge falls in this column, so the to
                                                            // marker is placed here.
                                                            if (cx2 >= cx)
                                                            {
                                                                pTMarker.ColumnId.Text = i.ToString();

                                                                // If the to marker ends in the from column, the from
                                                                // offset is added so the stored offset counts from
                                                                // the column's left edge, not from the picture's
                                                                // edge.
                                                                if (pFMarker.ColumnId.Text == pTMarker.ColumnId.Text)
                                                                {
                                                                    cx += long.Parse(pFMarker.ColumnOffset.Text);
                                                                };

                                                                pTMarker.ColumnOffset.Text = cx.ToString();
                                                                break;
                                                            }

                                                            cx -= cx2;
                                                            i++;
                                                        }

                                                        // The same walk then places the to marker's row from
                                                        // the image height.
                                                        markerId[0] = int.Parse(pFMarker.RowId.Text);

                                                        i = markerId[0];

                                                        // Walks the image height down the rows from the from
                                                        // marker's row.
                                                        while (cy > 0)
                                                        {
                                                            long cy2 = (long)Math.Truncate((GetCellHeight(i + 1)) * 12700);

                                                            if (i == markerId[0])
                                                            {
                                                                cy2 -= long.Parse(pFMarker.RowOffset.Text);
                                                            }

                                                            // The bottom edge falls in this row; the to marker's
                                                            // row id is written before the same-row test below
                                                            // reads it.
                                                            if (cy2 >= cy)
                                                            {
                                                                pTMarker.RowId.Text = i.ToString();

                                                                // Same-row case: the from offset is added so the to
                                                                // offset is measured from the top of the row.
                                                                if (pFMarker.RowId.Text == pTMarker.RowId.Text)
                                                                {
                                                                    cy += long.Parse(pFMarker.RowOffset.Text);
                                                                }

                                                                pTMarker.RowOffset.Text = cy.ToString();
                                                                break;
                                                            }

                                                            cy -= cy2;
                                                            i++;
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                        // Writes the edited drawing tree back into the drawing
                                        // part; without this the marker, extent and shape changes
                                        // would not reach the package.
                                        using (System.IO.Stream partStream = drawingsPart.GetStream())
                                        {
                                            description.Save(partStream);
                                        }

                                        // Marks success and leaves the image-part loop for this
                                        // picture.
                                        nRes = 1;
                                        break;
                                    }
                                }
                            }

                            //	シェイプを再作成したときは、他の置換処理をしない
                            if (nRes == 1)
                            {
                                // Leaves the image-part loop once a replacement has been saved.
                                break;
                            }

                        } // foreach (var imagePart in imageParts)

                    } //	if ( imageName.Length > 0 )
                }
            }
            catch
            {
                // Any exception, such as a missing or unreadable image file, a marker offset that
                // does not parse, or a BlipFill with no Blip, yields 0; edits already made to the
                // parts or the drawing tree before the exception are not undone here.
                nRes = 0;
            }

            return nRes;
        }
    }
}
