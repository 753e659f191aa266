/*
 * Finds or adds font, border and number-format entries in the current document's workbook
 * stylesheet, and reads number formats back by id. Each add method checks that
 * documents[m_curtDocID] has a workbook part and gets the stylesheet through _GetStylesheet(true).
 * It then scans the existing children for an entry that matches the input field by field. If one
 * matches, it returns that entry's position or id; if none does, it appends the input, resets
 * Count from the child count and saves the stylesheet. _CompareColor supplies the colour
 * comparison for fonts and borders, and _GetNumberFormat only looks up entries and never adds one.
 */
using System;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Spreadsheet;

namespace OOXML_SSD_LIB
{
  public partial class OOXmlSsdLib
  {
    //----------------------------------------------------------------
    //@param	inFont : The font information that you add for styles.
    //@return	success:the index of fonts added, fail:-1
    private static int _AddFont(Font inFont)
    {
      // -1 is the failure value returned on every early exit; it later holds the index of a
      // matching font.
      int result = -1;

      // Every method here reads the shared current-document slot, so a document must already be
      // selected and hold a workbook part.
      if ( documents[m_curtDocID].workbookPart == null )
        return result;

      Stylesheet stylesheet = _GetStylesheet(true);
      if ( stylesheet == null )
        return result;

      Font now = null;
      Fonts fonts = stylesheet.Fonts;
      if ( fonts != null )
      {
        // Count() and ElementAt re-enumerate the Font children on every pass, so i is the position
        // among Font elements only, which is the index this method returns.
        for (int i=0 ; i<fonts.Elements<Font>().Count() ; i++)
        {
          now = fonts.Elements<Font>().ElementAt(i);
          // Both fonts must carry a FontName element because .Val is read without a null check;
          // the case-insensitive compare makes "Arial" match "arial".
          if ( String.Compare( now.FontName.Val, inFont.FontName.Val, true ) == 0 )
          {
            // A missing FontSize counts as 0, so a font without a size matches only another font
            // without a size or one sized 0.
            double nowSize = 0;
            double inFontSize = 0;
            if ( now.FontSize != null )
              nowSize = now.FontSize.Val;
            if ( inFont.FontSize != null )
              inFontSize = inFont.FontSize.Val;

            if (nowSize ==  inFontSize &&_CompareColor( now.Color, inFont.Color ) )
            {
              bool success = true;
              // Cases 0 to 5 check Bold, Italic, Outline, Shadow, Strike and Extend in turn. Each
              // flag is encoded as -1 when absent, 1 when present without Val (a bare element
              // means on), or 0/1 from Val. For example, Bold with no Val and Bold with Val=true
              // both give 1 and match, but a missing Bold (-1) does not match Bold with Val=false
              // (0).
              for (int n=0 ; n<6 ; n++ )
              {
                int x1 = -1;
                int x2 = -1;
                switch ( n )
                {
                  case 0:
                    if (now.Bold != null)
                    {
                      x1 =1;
                      if (now.Bold.Val != null)
                        x1 = (bool)now.Bold.Val?1:0;
                    }
                    if (inFont.Bold != null)
                    {
                      x2 =1;
                      if (inFont.Bold.Val != null)
                        x2 = (bool)inFont.Bold.Val?1:0;
                    }
                    break;
                  case 1:
                    if (now.Italic != null)
                    {
                      x1 =1;
                      if (now.Italic.Val != null)
                        x1 = (bool)now.Italic.Val?1:0;
                    }
                    if (inFont.Italic != null)
                    {
                      x2 =1;
                      if (inFont.Italic.Val != null)
                        x2 = (bool)inFont.Italic.Val?1:0;
                    }
                    break;
                  case 2:
                    if (now.Outline != null)
                    {
                      x1 =1;
                      if (now.Outline.Val != null)
                        x1 = (bool)now.Outline.Val?1:0;
                    }
                    if (inFont.Outline != null)
                    {
                      x2 =1;
                      if (inFont.Outline.Val != null)
                        x2 = (bool)inFont.Outline.Val?1:0;
                    }
                    break;
                  case 3:
                    if (now.Shadow != null)
                    {
                      x1 =1;
                      if (now.Shadow.Val != null)
                        x1 = (bool)now.Shadow.Val?1:0;
                    }
                    if (inFont.Shadow != null)
                    {
                      x2 =1;
                      if (inFont.Shadow.Val != null)
                        x2 = (bool)inFont.Shadow.Val?1:0;
                    }
                    break;
                  case 4:
                    if (now.Strike != null)
                    {
                      x1 =1;
                      if (now.Strike.Val != null)
                        x1 = (bool)now.Strike.Val?1:0;
                    }
                    if (inFont.Strike != null)
                    {
                      x2 =1;
                      if (inFont.Strike.Val != null)
                        x2 = (bool)inFont.Strike.Val?1:0;
                    }
                    break;
                  case 5:
                    if (now.Extend != null)
                    {
                      x1 =1;
                      if (now.Extend.Val != null)
                        x1 = (bool)now.Extend.Val?1:0;
                    }
                    if (inFont.Extend != null)
                    {
                      x2 =1;
                      if (inFont.Extend.Val != null)
                        x2 = (bool)inFont.Extend.Val?1:0;
                    }
                    break;
                }
                // The first flag that differs ends the flag loop and leaves success false, so the
                // remaining checks are skipped for this candidate.
                if (x1 != x2)
                {
                  success = false;
                  break;
                }
              }
              if (success)
              {
                string s1 = "";
                string s2 = "";
                // A bare Underline element counts as Single, so an element with no value matches
                // one whose value is single, while a missing element stays "" and matches neither.
                if (now.Underline != null)
                {
                  s1 = UnderlineValues.Single.ToString();
                  if (now.Underline.Val != null)
                    s1 = now.Underline.Val.ToString();
                }
                if (inFont.Underline != null)
                {
                  s2 = UnderlineValues.Single.ToString();
                  if (inFont.Underline.Val != null)
                    s2 = inFont.Underline.Val.ToString();
                }
                if (s1 == s2)
                {
                  // The strings are reset so the underline result does not carry into the scheme
                  // comparison.
                  s1 = s2 = "";
                  // A FontScheme element without Val counts as Major; a missing element counts as
                  // "".
                  if (now.FontScheme != null)
                  {
                    s1 = FontSchemeValues.Major.ToString();
                    if (now.FontScheme.Val != null)
                      s1 = now.FontScheme.Val.ToString();
                  }
                  if (inFont.FontScheme != null)
                  {
                    s2 = FontSchemeValues.Major.ToString();
                    if (inFont.FontScheme.Val != null)
                      s2 = inFont.FontScheme.Val.ToString();
                  }
                  if (s1 == s2)
                  {
                    // Char set and family numbering use -1 for "absent", which never equals a
                    // stored value because these values are not negative.
                    int x1, x2;
                    x1 = x2 = -1;
                    if (now.FontCharSet != null && now.FontCharSet.Val != null)
                      x1 = now.FontCharSet.Val;
                    if (inFont.FontCharSet != null && inFont.FontCharSet.Val != null)
                      x2 = inFont.FontCharSet.Val;
                    if (x1 == x2)
                    {
                      x1 = x2 = -1;
                      if (now.FontFamilyNumbering != null && now.FontFamilyNumbering.Val != null)
                        x1 = now.FontFamilyNumbering.Val;
                      if (inFont.FontFamilyNumbering != null && inFont.FontFamilyNumbering.Val != null)
                        x2 = inFont.FontFamilyNumbering.Val;
                      if (x1 == x2)
                      {
                        s1 = s2 = "";
                        // A VerticalTextAlignment element without Val counts as Baseline, just as
                        // underline and scheme fall back to their defaults.
                        if (now.VerticalTextAlignment != null)
                        {
                          s1 = VerticalAlignmentRunValues.Baseline.ToString();
                          if (now.VerticalTextAlignment.Val != null)
                            s1 = now.VerticalTextAlignment.Val.ToString();
                        }
                        if (inFont.VerticalTextAlignment != null)
                        {
                          s2 = VerticalAlignmentRunValues.Baseline.ToString();
                          if (inFont.VerticalTextAlignment.Val != null)
                            s2 = inFont.VerticalTextAlignment.Val.ToString();
                        }
                        if (s1 == s2)
                        {
                          // Only a font that passed every check above reaches here, and the break
                          // stops at the first such match, so the lowest matching index wins.
                          result = i;//The font already exists.
                          break;
                        }
                      }
                    }
                  }
                }
              }
            }
          }
        }
        // When no match is found, control falls through to the append below with result still -1.
        if (result != -1)
          return result; //return the index of the same as inFont.
      }
      else
      {
        // When the stylesheet has no Fonts collection, one is created, appended to the stylesheet,
        // and given Count 0 before the new font is added.
        fonts = new Fonts();
        if (fonts == null)
          return result;
        stylesheet.Append( fonts );
        fonts.Count = UInt32Value.FromUInt32((UInt32)fonts.ChildElements.Count);
      }

      // inFont itself becomes a child of the collection, so the caller's element object is the one
      // stored in the stylesheet.
      fonts.Append( inFont );
      // The new index is read from Count before Count is refreshed, which is right only while
      // Count equals the number of Font children. For example, with 3 fonts and Count 3, the
      // appended font gets index 3 and Count becomes 4.
      result = (int)fonts.Count.Value;
      fonts.Count = UInt32Value.FromUInt32((UInt32)fonts.ChildElements.Count);
      // Save writes the changed stylesheet back to its part; without it the added entry would not
      // persist.
      stylesheet.Save();

      return result;
    }

    //----------------------------------------------------------------
    //@param	inBorder : The border information that you add for styles.
    //@return	success:the index of borders added, fail:-1
    private static int _AddBorder(Border inBorder)
    {
      // -1 signals failure; otherwise it becomes the index of a matching or newly appended border.
      int result = -1;

      if ( documents[m_curtDocID].workbookPart == null )
        return result;

      Stylesheet stylesheet = _GetStylesheet(true);
      if ( stylesheet == null )
        return result;

      Border now = null;
      Borders borders = stylesheet.Borders;
      if ( borders != null )
      {
        // As with fonts, the index returned is the position among Border children, and it is
        // recounted on each pass.
        for (int i=0 ; i<borders.Elements<Border>().Count() ; i++)
        {
          now = borders.Elements<Border>().ElementAt(i);
          // The Outline attributes must both be present with the same value, or both be absent;
          // the object cast makes the else test a reference check that passes only when both are
          // null.
          if ( now.Outline != null && inBorder.Outline != null )
          {
            if ( now.Outline.Value != inBorder.Outline.Value )
              continue;
          }
          else if ( (object)now.Outline != (object)inBorder.Outline )
            continue;

          bool success = true;
          // Cases 0 to 8 compare the Top, Bottom, Left, Right, Diagonal, Start, End, Horizontal
          // and Vertical sides by style text and colour. A missing side and a side with no style
          // and no colour both give "" and null, so they count as equal.
          for (int n=0 ; n<9 ; n++ )
          {
            Color c1 = null;
            Color c2 = null;
            string s1 = "";
            string s2 = "";
            switch ( n )
            {
              case 0:
                if (inBorder.TopBorder != null)
                {
                  c2 = inBorder.TopBorder.Color;
                  if (inBorder.TopBorder.Style != null)
                    s2 = inBorder.TopBorder.Style.ToString();
                }
                if (now.TopBorder != null)
                {
                  c1 = now.TopBorder.Color;
                  if (now.TopBorder.Style != null)
                    s1 = now.TopBorder.Style.ToString();
                }
                break;
              case 1:
                if (inBorder.BottomBorder != null)
                {
                  c2 = inBorder.BottomBorder.Color;
                  if (inBorder.BottomBorder.Style != null)
                    s2 = inBorder.BottomBorder.Style.ToString();
                }
                if (now.BottomBorder != null)
                {
                  c1 = now.BottomBorder.Color;
                  if (now.BottomBorder.Style != null)
                    s1 = now.BottomBorder.Style.ToString();
                }
                break;
              case 2:
                if (inBorder.LeftBorder != null)
                {
                  c2 = inBorder.LeftBorder.Color;
                  if (inBorder.LeftBorder.Style != null)
                    s2 = inBorder.LeftBorder.Style.ToString();
                }
                if (now.LeftBorder != null)
                {
                  c1 = now.LeftBorder.Color;
                  if (now.LeftBorder.Style != null)
                    s1 = now.LeftBorder.Style.ToString();
                }
                break;
              case 3:
                if (inBorder.RightBorder != null)
                {
                  c2 = inBorder.RightBorder.Color;
                  if (inBorder.RightBorder.Style != null)
                    s2 = inBorder.RightBorder.Style.ToString();
                }
                if (now.RightBorder != null)
                {
                  c1 = now.RightBorder.Color;
                  if (now.RightBorder.Style != null)
                    s1 = now.RightBorder.Style.ToString();
                }
                break;
              case 4:
                if (inBorder.DiagonalBorder != null)
                {
                  c2 = inBorder.DiagonalBorder.Color;
                  if (inBorder.DiagonalBorder.Style != null)
                    s2 = inBorder.DiagonalBorder.Style.ToString();
                }
                if (now.DiagonalBorder != null)
                {
                  c1 = now.DiagonalBorder.Color;
                  if (now.DiagonalBorder.Style != null)
                    s1 = now.DiagonalBorder.Style.ToString();
                }
                break;
              case 5:
                if (inBorder.StartBorder != null)
                {
                  c2 = inBorder.StartBorder.Color;
                  if (inBorder.StartBorder.Style != null)
                    s2 = inBorder.StartBorder.Style.ToString();
                }
                if (now.StartBorder != null)
                {
                  c1 = now.StartBorder.Color;
                  if (now.StartBorder.Style != null)
                    s1 = now.StartBorder.Style.ToString();
                }
                break;
              case 6:
                if (inBorder.EndBorder != null)
                {
                  c2 = inBorder.EndBorder.Color;
                  if (inBorder.EndBorder.Style != null)
                    s2 = inBorder.EndBorder.Style.ToString();
                }
                if (now.EndBorder != null)
                {
                  c1 = now.EndBorder.Color;
                  if (now.EndBorder.Style != null)
                    s1 = now.EndBorder.Style.ToString();
                }
                break;
              case 7:
                if (inBorder.HorizontalBorder != null)
                {
                  c2 = inBorder.HorizontalBorder.Color;
                  if (inBorder.HorizontalBorder.Style != null)
                    s2 = inBorder.HorizontalBorder.Style.ToString();
                }
                if (now.HorizontalBorder != null)
                {
                  c1 = now.HorizontalBorder.Color;
                  if (now.HorizontalBorder.Style != null)
                    s1 = now.HorizontalBorder.Style.ToString();
                }
                break;
              case 8:
                if (inBorder.VerticalBorder != null)
                {
                  c2 = inBorder.VerticalBorder.Color;
                  if (inBorder.VerticalBorder.Style != null)
                    s2 = inBorder.VerticalBorder.Style.ToString();
                }
                if (now.VerticalBorder != null)
                {
                  c1 = now.VerticalBorder.Color;
                  if (now.VerticalBorder.Style != null)
                    s1 = now.VerticalBorder.Style.ToString();
                }
                break;
            }
            // The colour order passed does not matter here, because _CompareColor treats its
            // arguments symmetrically.
            if (s1 != s2 || !_CompareColor( c2, c1 ))
            {
              success = false;
              break;
            }
            else if (n == 4)
            {
              int n1, n2;
              n1 = n2 = -1;
              if (inBorder.DiagonalDown != null)
                n1 = inBorder.DiagonalDown.Value?1:0;
              if (now.DiagonalDown != null)
                n2 = now.DiagonalDown.Value?1:0;
              if (n1 != n2)
              {
                success = false;
                break;
              }
              n1 = n2 = -1;
              if (inBorder.DiagonalUp != null)
                n1 = inBorder.DiagonalUp.Value?1:0;
              if (now.DiagonalUp != null)
                n2 = now.DiagonalUp.Value?1:0;
              if (n1 != n2)
              {
                success = false;
                break;
              }
            }
          }
          if (success)
          {
            // The first border that matches on all nine sides and both diagonal flags is reused,
            // so inBorder is not appended.
            result = i;//The border already exists.
            break;
          }
        }
        if (result != -1)
          return result; //return the index of the same as inBorder.

      }
      else
      {
        // A new Borders collection is appended to the stylesheet with Count 0 before inBorder is
        // added.
        borders = new Borders();
        if (borders == null)
          return result;
        stylesheet.Append( borders );
        borders.Count = UInt32Value.FromUInt32((UInt32)borders.ChildElements.Count);
      }

      borders.Append( inBorder );
      // This uses the same index rule as for fonts: the old Count becomes the new entry's index,
      // so 2 existing borders give index 2.
      result = (int)borders.Count.Value;
      borders.Count = UInt32Value.FromUInt32((UInt32)borders.ChildElements.Count);
      stylesheet.Save();

      return result;
    }

    //----------------------------------------------------------------
    //@param	c1, c2 : The colors to compare.
    //@return	true:the same auto, indexed, rgb, theme and tint, false:different
    private static bool _CompareColor(Color c1, Color c2)
    {
      // Two null colours count as equal, while one null and one non-null count as different.
      if (c1 == null || c2 == null)
        return (c1 == null && c2 == null);

      // The values of Auto, Indexed, Rgb, Theme and Tint are boxed in that order, with null for
      // any attribute that is absent. object.Equals then compares value to value, so Rgb strings
      // must match exactly, including letter case, and Tint doubles must be identical.
      object[] v1 = { c1.Auto?.Value, c1.Indexed?.Value, c1.Rgb?.Value, c1.Theme?.Value, c1.Tint?.Value };
      object[] v2 = { c2.Auto?.Value, c2.Indexed?.Value, c2.Rgb?.Value, c2.Theme?.Value, c2.Tint?.Value };
      for (int n=0 ; n<v1.Length ; n++)
      {
        if (!object.Equals(v1[n], v2[n]))
          return false;
      }
      return true;
    }

    //----------------------------------------------------------------
    //@param	NumberFormatId : The number format id that you add for styles.
    //@param	FormatCode : The number format code that you add for styles.
    //@return	success:the number format id added, fail:-1
    private static int _AddNumberFormat(int NumberFormatId, string FormatCode)
    {
      //* The NumberFormatId that if it use for builtin number format,
      //  then the FormatCode should be NULL.
      //  So, you should to send FormatCode as {NULL} when you wanna use
      //  the method to add formatting.
      //  (For example:_AddNumberFormat(1, ""); ).
      int result = -1;
      // Ids below 176 are kept as the caller gives them, while ids from 176 up, and -1, lead to a
      // generated id in the loop below.
      int minIdVal = 176;
      string str = FormatCode;

      // Id 0 returns at once without reading or changing the stylesheet.
      if (NumberFormatId == 0)
        return 0;
      // FormatCode must not be null because its Length is read here; for example,
      // _AddNumberFormat(14, "") returns 14 without adding anything.
      if (NumberFormatId < minIdVal && FormatCode.Length == 0)
        return NumberFormatId;

      if ( documents[m_curtDocID].workbookPart == null )
        return result;

      Stylesheet stylesheet = _GetStylesheet(true);
      if ( stylesheet == null )
        return result;

      NumberingFormat now = null;
      NumberingFormats numberingFormats = stylesheet.NumberingFormats;
      if ( numberingFormats != null )
      {
        for (int i=0 ; i<numberingFormats.Elements<NumberingFormat>().Count() ; i++)
        {
          now = numberingFormats.Elements<NumberingFormat>().ElementAt(i);
          // When both the requested id and the stored id are below 176, the entries match by id
          // alone. Every other pair matches by exact format-code text, so a request of (-1,
          // "0.000") reuses a stored custom entry whose code is "0.000" and returns that entry's
          // id.
          if ( NumberFormatId < minIdVal && now.NumberFormatId.Value < minIdVal )
          {
            if (now.NumberFormatId.Value != NumberFormatId)
              continue;
            result = (int)now.NumberFormatId.Value;
            break;
          }
          else
          {
            string code = "";
            if (now.FormatCode != null)
              code = now.FormatCode;
            if (FormatCode == code)
            {
              result = (int)now.NumberFormatId.Value;
              break;
            }
          }
        }
        // Unlike fonts and borders, this method returns the numFmtId itself, not a position in the
        // collection.
        if (result != -1)
          return result; //return the id of the same number format.
      }
      else
      {
        // The new collection is set through the Stylesheet.NumberingFormats property rather than
        // appended like Fonts and Borders.
        numberingFormats = new NumberingFormats();
        if (numberingFormats == null)
          return result;
        numberingFormats.Count = 0;
        stylesheet.NumberingFormats = numberingFormats;
      }

      now = new NumberingFormat();
      if (now == null)
        return result;

      // For -1 or any id from 176 up, the requested id is not used; instead the smallest free id
      // counting up from 176 is chosen. For example, with stored ids 164, 176 and 177, cnt is 3,
      // so 176 and 177 are found and 178 is returned. The cap of 176+cnt always lands on an unused
      // id, because cnt entries cannot fill more than cnt ids.
      if (NumberFormatId == -1 || NumberFormatId >= minIdVal)
      {
        bool generate = true;
        int cnt = numberingFormats.Elements<NumberingFormat>().Count();
        result = minIdVal;
        while (generate)
        {
          int i=0;
          for ( ; i<cnt ; i++)
          {
            NumberingFormat item = numberingFormats.Elements<NumberingFormat>().ElementAt(i);
            if ( item.NumberFormatId.Value == result )
              break;
          }
          if (i >= cnt)
            generate = false;
          else
            result = result + 1;
          if (result >= (minIdVal+cnt))
            generate = false;
        }
      }
      else
      {
        // Ids from 1 to 175 that reach this point keep the caller's id and are stored with the
        // caller's code.
        result = NumberFormatId;
        if (str == "")
          str = _GetNumberFormatCode(NumberFormatId);
      }
      now.NumberFormatId = (UInt32)result;
      now.FormatCode = str;
      numberingFormats.Append( now );
      // Count is recomputed from ChildElements after the append, so it also holds if the stored
      // Count was off before.
      numberingFormats.Count = UInt32Value.FromUInt32((UInt32)numberingFormats.ChildElements.Count);
      stylesheet.Save();

      return result;
    }

    //----------------------------------------------------------------
    //@param	NumberFormatId : The number format id
    //@return	success:the NumberingFormat, fail:null
    private static DocumentFormat.OpenXml.Spreadsheet.NumberingFormat _GetNumberFormat(int NumberFormatId)
    {
      // A null result means no stored entry has the requested id.
      NumberingFormat result = null;

      // Id 0 returns null without looking at the stylesheet.
      if (NumberFormatId == 0)
        return result;

      if ( documents[m_curtDocID].workbookPart == null )
        return result;

      // The stylesheet is fetched with the same argument the add methods use, but this method
      // itself never appends to it or saves it.
      Stylesheet stylesheet = _GetStylesheet(true);
      if ( stylesheet == null )
        return result;

      NumberingFormat now = null;
      NumberingFormats numberingFormats = stylesheet.NumberingFormats;
      if ( numberingFormats != null )
      {
        for (int i=0 ; i<numberingFormats.Elements<NumberingFormat>().Count() ; i++)
        {
          now = numberingFormats.Elements<NumberingFormat>().ElementAt(i);
          // NumberFormatId is converted to a uint and compared with the int argument, so a
          // negative id never matches and the first entry with an equal id is returned.
          if ( (UInt32)now.NumberFormatId == NumberFormatId )
          {
            result = now;
            break;
          }
        }
      }

      return result;
    }


  }//end class OOXmlSsdLib
}
