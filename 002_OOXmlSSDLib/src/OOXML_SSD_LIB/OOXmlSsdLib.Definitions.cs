/*
 * Holds the per-document state struct and a per-range style record, plus static helpers of the
 * partial OOXmlSsdLib class for built-in number formats, colour strings, font checks and column
 * widths. The helpers share static state: documents[m_curtDocID] selects the current document's
 * stData, and m_DpiX/m_DpiY cache the screen DPI on the first font measurement.
 * _InitializeStandardFormats fills numStFormats from _GetNumberFormatCode. _GetColor resolves a
 * spreadsheet Color through auto, rgb, indexed, theme and then tint, calling _GetIndexedColorValue
 * and _GetThemeColorIndex. _GetCellWidthInPixelValue returns 0 until DefaultCharWidth has been set
 * to a positive value.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Collections.Generic;
using Microsoft.VisualBasic;


//DocumentFormat.OpenXml 等の参照が必要です。

using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using DocumentFormat.OpenXml.Validation;
using DocumentFormat.OpenXml.Office.CustomUI;
using DocumentFormat.OpenXml.Office2010.CustomUI;
using A = DocumentFormat.OpenXml.Drawing;
using DGP = DocumentFormat.OpenXml.Drawing.Diagrams;


#pragma warning disable CS1591

namespace OOXML_SSD_LIB {
	#region 構造体定義
	
	//構造体要素データ
	public struct stData
	{
		/// <summary>
		/// The helpers reach these parts through documents[m_curtDocID], so each open document
		/// keeps its own copy.
		/// </summary>
		public SpreadsheetDocument Document;
		public WorkbookPart workbookPart;
		public WorksheetPart worksheetPart;
		public SharedStringTablePart sharedStringPart;
		public string DefaultFont;	//Normalフォント見つかれば
		public double DefaultFontSize;
		public double DefaultRowHeight;
		public double DefaultColumnWidth;
		public double DefaultCharWidth;
		public uint curtSheetID;	//現SheetのID
		/// <summary>
		/// Filled by _InitializeStandardFormats with only those built-in ids that have a non-empty
		/// code.
		/// </summary>
		public List<NumberingFormat> numStFormats;
	}

	//範囲内のセル版書式データ
	public struct stAreaDataCFromat
	{
		public int FontID;
		public int BorderID;
		public int FillID;
		public int NumFormID;
		public int FormIndex;
		public int VerticalType;
		public int HorizontalType;
		public int WrapText;
		
		public uint OrgStyleID;
		public uint NewStyleID;
	}

	#endregion

	public partial class OOXmlSsdLib
	{
		#region 変数定義
		public enum CellReferencePartEnum
		{
			None,
			Column,
			Row,
			Both,
		};

		/// <summary>
		/// The 26 capital letters followed by a space, 27 entries in all.
		/// </summary>
		static List<char> Letters = new List<char>() { 'A', 'B', 'C', 'D', 'E', 'F', 'G', 'H', 'I', 'J', 'K', 'L', 'M', 'N', 'O', 'P', 'Q', 'R', 'S', 'T', 'U', 'V', 'W', 'X', 'Y', 'Z', ' ' };
		#endregion

		#region 個別関数
		//セルの表示形式から「表示形式コード」を取得
		private static string _GetNumberFormatCode(int NumberFormatId)
		{
			// Returns "" for id 0 and for every id without a case (6 to 8, 23 to 26, 41 to 44, 59
			// and above), so an empty result means there is no built-in code; the do/while(false)
			// runs exactly once.
			string strNumFormat = "";
			
			do{
				switch ( NumberFormatId ) {
					case 0:
						strNumFormat = "";	//(Null)
						break;
					case 1:
						strNumFormat = "0";
						break;
					case 2:
						strNumFormat = "0.00";
						break;
					case 3:
						strNumFormat = "#,##0";
						break;
					case 4:
						strNumFormat = "#,##0.00";
						break;
					case 5:
						// Yen currency, with the minus sign escaped by a backslash so it prints as
						// a literal in the negative section.
						strNumFormat = "\"¥\"#,##0;\"¥\"\\-#,##0";
						break;
					case 9:
						strNumFormat = "0%";
						break;
					case 10:
						strNumFormat = "0.00%";
						break;
					case 11:
						strNumFormat = "0.00E+00";
						break;
					case 12:
						strNumFormat = "# ?/?";
						break;
					case 13:
						strNumFormat = "# ??/??";
						break;
					case 14:
						strNumFormat = "yyyy/m/d";
						break;
					case 15:
						strNumFormat = "d-mmm-yy";	//16-Mar-94
						break;
					case 16:
						strNumFormat = "d-mmm";	//16-Mar
						break;
					case 17:
						strNumFormat = "mmm-yy";	//Mar-94
						break;
					case 18:
						// "tt" is the .NET AM/PM designator.
						strNumFormat = "h:mm tt";	//AM/PM
						break;
					case 19:
						strNumFormat = "h:mm:ss tt";
						break;
					case 20:
						strNumFormat = "h:mm";
						break;
					case 21:
						strNumFormat = "h:mm:ss";
						break;
					case 22:
						strNumFormat = "m/d/yyyy h:mm";
						break;
					case 27:
						// Ids 27, 36, 50 and 57 all give this same era date code; the [$-411]
						// prefix selects the Japanese locale.
						strNumFormat = "[$-411]ge.m.d";
						break;
					case 28:
						strNumFormat = "[$-411]ggge年m月d日";
						break;
					case 29:
						strNumFormat = "[$-411]ggge年m月d日";
						break;
					case 30:
						strNumFormat = "m/d/yy";
						break;
					case 31:
						strNumFormat = "yyyy年m月d日";
						break;
					case 32:
						strNumFormat = "h時mm分";
						break;
					case 33:
						strNumFormat = "h時mm分ss秒";
						break;
					case 34:
						strNumFormat = "yyyy年m月";
						break;
					case 35:
						strNumFormat = "m月d日";
						break;
					case 36:
						strNumFormat = "[$-411]ge.m.d";
						break;
					case 37:
						strNumFormat = "#,##0 ;(#,##0)";
						break;
					case 38:
						strNumFormat = "#,##0 ;[Red](#,##0)";
						break;
					case 39:
						strNumFormat = "#,##0.00;(#,##0.00)";
						break;
					case 40:
						strNumFormat = "#,##0.00;[Red](#,##0.00)";
						break;
					case 45:
						strNumFormat = "mm:ss";	//mm:ss
						break;
					case 46:
						strNumFormat = "[h]:mm:ss";
						break;
					case 47:
						strNumFormat = "mmss.0";
						break;
					case 48:
						strNumFormat = "##0.0E+0";
						break;
					case 49:
						strNumFormat = "@";	//文字列なら
						break;
					case 50:
						strNumFormat = "[$-411]ge.m.d";
						break;
					case 51:
						strNumFormat = "[$-411]ggge年m月d日";
						break;
					case 52:
						strNumFormat = "yyyy年m月";
						break;
					case 53:
						strNumFormat = "m月d日";
						break;
					case 54:
						strNumFormat = "[$-411]ggge年m月d日";
						break;
					case 55:
						strNumFormat = "yyyy年m月";
						break;
					case 56:
						strNumFormat = "m月d日";
						break;
					case 57:
						strNumFormat = "[$-411]ge.m.d";
						break;
					case 58:
						strNumFormat = "[$-411]ggge年m月d日";
						break;
					}
			} while ( false );
	
			return strNumFormat;
	
		}

		//組込み表示形式（ID 0～163）の一覧を作成
		private static void _InitializeStandardFormats()
		{
			// Replaces any earlier list, then scans ids 0 to 163; for example id 49 is added with
			// "@", while ids 0 and 6 are skipped because their codes are empty.
			documents[ m_curtDocID ].numStFormats = new List<NumberingFormat>();
			for( int i = 0; i < 164; i++ )
			{
				string code = _GetNumberFormatCode( i );
				if( code.Length > 0 )
				{
					documents[ m_curtDocID ].numStFormats.Add( new NumberingFormat() { NumberFormatId = ( uint )i, FormatCode = code } );
				}
			}
		}


		//フォントの1文字あたり幅（ポイント）
		private static double _GetCharWidth( string FontName, double FontSize )
		{
			double nRetVal = 0.0;
			
			System.Drawing.Font objFont = new System.Drawing.Font(FontName,(float)FontSize);
			if( objFont == null )
			{
				return nRetVal;
			}

			Graphics	objGraphic;
			Bitmap	objBitmap = new Bitmap(200,200);
			objGraphic = Graphics.FromImage( objBitmap );
			if( objGraphic == null )
			{
				return nRetVal;
			}
			
			// A negative DPI marks "not yet read", so only the first call reads it from the
			// bitmap's Graphics, and later calls keep that value.
			if ( m_DpiX < 0 || m_DpiY < 0 ) {
				m_DpiX = objGraphic.DpiX;	//Dot/inc
				m_DpiY = objGraphic.DpiY;	//現実以上に大きく表示される（推定72
			}

			using (StringFormat strfmt = new StringFormat(StringFormat.GenericTypographic)) {
				// The width is the widest of the digits 0 to 9; GenericTypographic leaves out the
				// padding MeasureString normally adds, and 72 is the layout width.
				for (int i = 0; i < 10; i++) {
					double dWidth = objGraphic.MeasureString( i.ToString(), objFont, 72, strfmt).Width;

					if( nRetVal < dWidth ) {
						nRetVal = dWidth;			//最大値
					}
				}
			}
			objGraphic.Dispose();
			objBitmap.Dispose();
			objFont.Dispose();

			return nRetVal;
		}

		//セル幅を取得
		private static double _GetCellWidthInPixelValue( int colIndex )
		{
			double nRetVal = 0.0;
			
			// Returns 0 when no positive default character width is known or when the column width
			// is 0.
			if( documents[ m_curtDocID ].DefaultCharWidth <= 0 )
			{
				return nRetVal;
			}
			double	dWidth = GetCellWidth( colIndex );
			if( dWidth == 0.0 )
			{
				return nRetVal;
			}


			double dCharWidth = Math.Truncate( documents[ m_curtDocID ].DefaultCharWidth );	//[規定のフォント幅]
			// Pixels = trunc(((256*w + trunc(128/c)) / 256) * c), with c already truncated; for
			// w=8.43 and c=7: 128/7 gives 18, 2158.08+18=2176.08, divided by 256 is 8.5003, times
			// 7 is 59.50, so 59.
			nRetVal = Math.Truncate( ( 256 * dWidth + Math.Truncate( 128 / dCharWidth ) ) / 256 * dCharWidth );	//幅（ピクセル

			return nRetVal;
		}
		

		private static void _GetColor( DocumentFormat.OpenXml.Spreadsheet.Color col, ref string strColor )
		{
			// Black as 6 hex digits with no alpha is the result when no attribute below applies.
			strColor = "000000";

			// An auto colour takes the system WindowText colour, written as 8 hex digits AARRGGBB.
			if( col.Auto!=null && col.Auto == true )
			{
				//Excelの場合、フォント用のデフォルトの属性がAutoになっている場合は、注意！
				strColor = System.Drawing.SystemColors.WindowText.A.ToString("X02");	//透明度
				strColor += System.Drawing.SystemColors.WindowText.R.ToString("X02");
				strColor += System.Drawing.SystemColors.WindowText.G.ToString("X02");
				strColor += System.Drawing.SystemColors.WindowText.B.ToString("X02");
				
			}
			// Rgb is checked after Auto, so an explicit rgb value replaces the auto colour.
			if( col.Rgb != null )
			{
				strColor = col.Rgb.Value;
			}
			
			if( col.Indexed != null )
			{
				// A resolved indexed colour returns at once, skipping theme and tint; an unknown
				// index falls through with the colour unchanged.
				if( _GetIndexedColorValue((int)col.Indexed.Value,ref strColor) == 1 )
				{
					return;
				}
			}
			if( col.Theme != null)
			{
				//色IDに対応するテーマがないと落ちる
				try
				{
					// Any exception here, such as a missing theme part or an index past the
					// scheme, returns the colour found so far and skips tint; only an srgbClr
					// value replaces it.
					A.Color2Type theme = documents[ m_curtDocID ].workbookPart.ThemePart.Theme.ThemeElements.ColorScheme.ChildElements[ _GetThemeColorIndex( col.Theme.Value ) ] as A.Color2Type;
					if( theme.RgbColorModelHex != null )
					{
						strColor = theme.RgbColorModelHex.Val;
					}
				}
				catch
				{
					return;
				}
			}
		
			if( col.Tint!=null)
			{
				
				double dVal = col.Tint.Value;
				// Reads the last 6 hex digits, so both RRGGBB and AARRGGBB input work, but the
				// rebuilt result is always 6 digits and drops the alpha.
				if( dVal!= 0 && strColor.Length >= 6 )
				{
					double[] iVal = new double[3];
					for(int i=0;i<3;i++)
					{
						iVal[i] = Convert.ToInt32(strColor.Substring(strColor.Length-6+i*2,2),16);
						if( dVal<0)
						{
							// A negative tint darkens: c*(1+t); for example 128 with t=-0.25 gives
							// 96 (0x60).
							iVal[i] = iVal[i] * (1.0 + dVal);
						}
						else if( dVal>0)
						{
							// A positive tint moves toward 255: c*(1-t)+255*t; for example 128
							// with t=0.5 gives 64+127.5=191.5.
							iVal[i] = iVal[i] * (1.0 - dVal) + (255-255 * (1.0 - dVal));
						}
					}
					strColor = "";
					for(int i=0;i<3;i++)
					{
						// Rounds half up and caps at 255, so 191.5 becomes 192 (C0).
						int val = ( int )(iVal[i]+0.5);
						if( val >= 256)
						{
							//最大255としておく
							val = 255;
						}
						strColor += ( val ).ToString("X02");
					}
					
				}
			}
			
		}


		//テーマの色番号（0=>lt1,1=>dk1,2=>lt2,3=>dk2,...）をcolorSchemeの並び（dk1,lt1,dk2,lt2,...）の位置に変換
		private static int _GetThemeColorIndex( uint theme )
		{
			// XOR with 1 swaps 0 with 1 and 2 with 3, for example theme 1 gives 0 and theme 3
			// gives 2; values of 4 and above pass through unchanged.
			return ( theme < 4 ) ? ( int )( theme ^ 1 ) : ( int )theme;
		}


		//インデックス色（indexed）をARGB形式の文字列に変換（0=>不明なインデックス,1=>変換済み
		private static int _GetIndexedColorValue( int index, ref string color )
		{
			// Returns 0 with the colour left untouched when the index cannot be resolved.
			int nRetVal = 0;
			//SpreadsheetMLの既定パレット（RRGGBB）
			string[] palette = {
				"000000", "FFFFFF", "FF0000", "00FF00", "0000FF", "FFFF00", "FF00FF", "00FFFF",
				"000000", "FFFFFF", "FF0000", "00FF00", "0000FF", "FFFF00", "FF00FF", "00FFFF",
				"800000", "008000", "000080", "808000", "800080", "008080", "C0C0C0", "808080",
				"9999FF", "993366", "FFFFCC", "CCFFFF", "660066", "FF8080", "0066CC", "CCCCFF",
				"000080", "FF00FF", "FFFF00", "00FFFF", "800080", "800000", "008080", "0000FF",
				"00CCFF", "CCFFFF", "CCFFCC", "FFFF99", "99CCFF", "FF99CC", "CC99FF", "FFCC99",
				"3366FF", "33CCCC", "99CC00", "FFCC00", "FF9900", "FF6600", "666699", "969696",
				"003366", "339966", "003300", "333300", "993300", "993366", "333399", "333333"
			};

			// Indexes 64 and 65 always map to the current system colours, whatever palette the
			// workbook has.
			if( index == 64 || index == 65 )
			{
				//システムの前景色・背景色
				System.Drawing.Color sysColor = ( index == 64 ) ? System.Drawing.SystemColors.WindowText : System.Drawing.SystemColors.Window;
				color = sysColor.A.ToString("X02") + sysColor.R.ToString("X02") + sysColor.G.ToString("X02") + sysColor.B.ToString("X02");
				return 1;
			}

			// When the workbook defines its own indexed colours, that branch always returns, so an
			// index past the custom list, or an entry without rgb, gives 0 rather than falling
			// back to the default palette.
			Stylesheet ss = _GetStylesheet( false );
			if( ss != null && ss.Colors != null && ss.Colors.IndexedColors != null )
			{
				//ブック独自のパレット
				int i = 0;
				foreach( RgbColor rgb in ss.Colors.IndexedColors.Elements<RgbColor>() )
				{
					if( i == index && rgb.Rgb != null )
					{
						color = rgb.Rgb.Value;
						nRetVal = 1;
						break;
					}
					i++;
				}
				return nRetVal;
			}

			// The default palette has 64 entries and gets an opaque FF alpha prefix, so index 10
			// gives FFFF0000.
			if( index >= 0 && index < palette.Length )
			{
				color = "FF" + palette[ index ];
				nRetVal = 1;
			}
			return nRetVal;
		}


		//対象環境に指定フォントがあるかチェック（0=>No Font,1=>Installed
		private static int _CheckFontName( string FontName )
		{
			int nRetVal = 0;
			// An empty name gives 0; otherwise the match against each installed family name is
			// exact and case-sensitive.
			if( FontName.Length == 0 )
			{
				return nRetVal;
			}
			
			System.Drawing.Text.InstalledFontCollection fonts = new System.Drawing.Text.InstalledFontCollection();
			if( fonts == null )
			{
				return nRetVal;
			}
			
			//Installed
			foreach (System.Drawing.FontFamily ff in fonts.Families)
			{
				if( FontName == ff.Name )
				{
					nRetVal = 1;
					break;
				}
			}
			fonts.Dispose();

			return nRetVal;
		}

		/// <summary>
		/// Passing true for type appends to the file and false overwrites it; the text is written
		/// in Encoding.Default and every exception is ignored.
		/// </summary>
		private static void _DebugWrite( string path, string text, bool type )
		{
			try{
				using( StreamWriter objFile = new StreamWriter( path, type, System.Text.Encoding.Default) ) {
					if( objFile != null ) {
						objFile.Write( text );
						objFile.Close();
					}
				}
			} catch {
				
			}
	
		}


	#endregion


		//構造体
		private struct stFormulaString
		{
			public string Value;
			public int Type;

			public stFormulaString( string value, int type )
			{
				this.Value = value;
				this.Type = type;
			}

			/// <summary>
			/// The lower-case properties read and write the same public fields, so both spellings
			/// always see the same values.
			/// </summary>
			public string value{ get { return this.Value; } set { this.Value = value; } }
			public int type{ get { return this.Type; } set { this.Type = value; } }
		}
	}
}
