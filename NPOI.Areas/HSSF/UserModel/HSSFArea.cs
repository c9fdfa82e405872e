/*
 * Moves data between two-dimensional arrays indexed [row, column] and a fixed rectangle of cells
 * on an HSSF sheet, anchored at a start row and column. The write methods take their extent from
 * the array's own dimensions, while colouring, bordering and reading use the stored width and
 * height. Writers and stylers create any missing row or cell before touching it; readers put a
 * per-type placeholder (NaN, empty string or 1 January 1904 UTC) in place of absent rows. Existing
 * styles are not edited: new ones are cloned in the workbook and shared among all cells that need
 * the same result.
 */
using System;
using System.Collections.Generic;

using NPOI.SS.UserModel;

namespace NPOI.HSSF.UserModel
{
        public class HSSFArea : IArea
        {
            public const int INITIAL_CAPACITY = 5;

            /// <summary>
            /// Area size in columns and rows, fixed at construction and exposed read-only through
            /// the IArea properties.
            /// </summary>
            int _AreaWidth;
            int _AreaHeight;
            /// <summary>
            /// Zero-based sheet coordinates of the top-left cell; every row or column access adds
            /// these offsets to the loop index.
            /// </summary>
            int _StartRowNum;
            int _StartColNum;

            /// <summary>
            /// Styles are created in book and assigned to cells of sheet.
            /// </summary>
            HSSFWorkbook book;
            HSSFSheet sheet;

            /// <summary>
            /// Stores the arguments without checking them; nothing is read from or written to the
            /// sheet until a method runs.
            /// </summary>
            public HSSFArea(HSSFWorkbook book, HSSFSheet sheet, int AreaWidth, int AreaHeight, int StartRowNum, int StartColNum)
            {
                this.book = book;
                this.sheet = sheet;
                this._AreaWidth = AreaWidth;
                this._AreaHeight = AreaHeight;
                this._StartRowNum = StartRowNum;
                this._StartColNum = StartColNum;

            }

            /// <summary>
            /// Writes Double2DCells[x, y] to the cell x rows below and y columns right of the
            /// start, covering the array's full extent even where it is larger than the stored area
            /// size.
            /// </summary>
            public void WriteDoubleArray(double[,] Double2DCells)
            {
                
                book.CreateCellStyle();
                for (int x = 0; x < Double2DCells.GetLength(0); x++)
                {
                    IRow r = sheet.GetRow(_StartRowNum + x);
                    if (r == null)
                        r = sheet.CreateRow(_StartRowNum + x);
                    for (int y = 0; y < Double2DCells.GetLength(1); y++)
                    {
                        ICell c = r.GetCell(_StartColNum + y);
                        if(c==null)
                            c = r.CreateCell(_StartColNum + y);
                        try
                        {
                            // NaN and infinite entries skip SetCellValue, so for those cells only
                            // the type is switched to Numeric; ReadDoubleArea in turn reports any
                            // cell without a number as NaN.
                            if (!double.IsNaN(Double2DCells[x, y]) && !double.IsInfinity(Double2DCells[x, y]))
                                c.SetCellValue(Double2DCells[x, y]);
                            c.SetCellType(CellType.Numeric);
                        }
                        catch (InvalidOperationException)
                        {
                               // If setting the value or type throws InvalidOperationException,
                               // the type change is tried again on its own; an exception from this
                               // second attempt is not caught.
                               c.SetCellType(CellType.Numeric);
                            
                        }
                    }
                }

            }

            /// <summary>
            /// Stores each DateTime as a numeric cell and gives the cell a copy of its current
            /// style whose DataFormat is set to the DateFormat index, so the cell keeps its other
            /// formatting.
            /// </summary>
            public void WriteDateArray(DateTime[,] Date2DCells, short DateFormat)
            {
                List<ICellStyle> Styles = new List<ICellStyle>();
                ICellStyle trackstyle = book.CreateCellStyle();
                ICellStyle style = book.CreateCellStyle();
               

                for (int x = 0; x < Date2DCells.GetLength(0); x++)
                {
                    IRow r = sheet.GetRow(_StartRowNum + x);
                    if (r == null)
                        r = sheet.CreateRow(_StartRowNum + x);
                    for (int y = 0; y < Date2DCells.GetLength(1); y++)
                    {
                        ICell c = r.GetCell(_StartColNum + y);
                        if (c == null)
                            c = r.CreateCell(_StartColNum + y);
                        
                        c.SetCellValue(Date2DCells[x, y]);
                        c.SetCellType(CellType.Numeric);
                        trackstyle = c.CellStyle;
                        // Styles holds each source style followed by its cloned date style, so a
                        // cell already carrying a clone is not re-cloned, and a source style met
                        // again takes its own clone.
                        if (!Styles.Contains(trackstyle))
                        {
                            Styles.Add(trackstyle);
                            style = book.CreateCellStyle();
                            style.CloneStyleFrom(trackstyle);
                            style.DataFormat = DateFormat;
                            Styles.Add(style);
                        }
                        else
                        {
                            // Example: two cells both on style S. The first misses, so Styles
                            // becomes [S, S'] and that cell gets S'. The second finds S at
                            // position 0, which is even, so it takes Styles[1] = S'. A cell
                            // already on S' finds it at position 1, which is odd, and keeps it.
                            int Pos = Styles.IndexOf(trackstyle);
                            style = Styles[Pos % 2 == 0 ? Pos + 1 : Pos];
                        }
                        c.CellStyle = style;
                        
                    }
                }

            }

            /// <summary>
            /// Sets each string value and then forces the cell type to String, over the array's own
            /// extent rather than the stored area size.
            /// </summary>
            public void WriteStringArray(string[,] String2DCells)
            {

                for (int x = 0; x < String2DCells.GetLength(0); x++)
                {
                    IRow r = sheet.GetRow(_StartRowNum + x);
                    if (r == null)
                        r = sheet.CreateRow(_StartRowNum + x);
                    for (int y = 0; y < String2DCells.GetLength(1); y++)
                    {
                        ICell c = r.GetCell(_StartColNum + y);
                        if (c == null)
                            c = r.CreateCell(_StartColNum + y);
                        c.SetCellValue(String2DCells[x, y]);
                        c.SetCellType(CellType.String);
                    }
                }

            }

            /// <summary>
            /// R, G and B are read in step, one entry per cell in row-major order. An .xls cell
            /// takes its fill from the workbook's palette: each RGB is found there, or set over the
            /// highest palette slot that no coloured style uses yet. One style is kept per colour.
            /// </summary>
            public void ColorArea(byte[] R, byte[] G, byte[] B)
            {
                // Palette slots belong to the whole workbook, so an RGB written into a slot
                // applies to every style that refers to that slot index.
                HSSFPalette palette = book.GetCustomPalette();
                Dictionary<short, ICellStyle> ColorStyles = new Dictionary<short, ICellStyle>();
                //existing coloured styles are reused and their palette slots are kept
                for (int i = 0; i < book.NumCellStyles; i++)
                {
                    ICellStyle s = book.GetCellStyleAt(i);
                    // Keyed by fill colour index; when several solid-fill styles share an index,
                    // the one with the lowest style index is kept and later reused for that
                    // colour.
                    if (s.FillPattern == FillPattern.SolidForeground && !ColorStyles.ContainsKey(s.FillForegroundColor))
                        ColorStyles.Add(s.FillForegroundColor, s);
                }
                // 0x3F is the last of the palette's 56 slots (8 to 0x3F).
                short FreeIndex = 0x3F;
                // Counter indexes R, G and B and advances once per cell in row-major order, so
                // each array needs at least AreaWidth * AreaHeight entries or the indexing throws.
                int Counter = 0;

                for (int x = 0; x < _AreaHeight; x++)
                {
                    IRow r = sheet.GetRow(_StartRowNum + x);
                    if (r == null)
                        r = sheet.CreateRow(_StartRowNum + x);
                    for (int y = 0; y < _AreaWidth; y++)
                    {
                        ICell c = r.GetCell(_StartColNum + y);
                        if (c == null)
                            c = r.CreateCell(_StartColNum + y);
                        NPOI.HSSF.Util.HSSFColor color = palette.FindColor(R[Counter], G[Counter], B[Counter]);
                        if (color == null)
                        {
                            // Steps down past slots that a coloured style already owns. The slot
                            // chosen here is added to ColorStyles just below, so the next
                            // unmatched colour moves lower. Example: with no coloured styles, the
                            // first new RGB lands in 0x3F and a second, different one in 0x3E.
                            while (ColorStyles.ContainsKey(FreeIndex))
                                FreeIndex--;
                            palette.SetColorAtIndex(FreeIndex, R[Counter], G[Counter], B[Counter]);
                            color = palette.GetColor(FreeIndex);
                        }
                        Counter++;
                        ICellStyle style;
                        // One style per palette index: the first cell that needs a colour supplies
                        // the style to clone, and every later cell of that colour takes that same
                        // style whatever formatting it had.
                        if (!ColorStyles.TryGetValue(color.Indexed, out style))
                        {
                            style = book.CreateCellStyle();
                            style.CloneStyleFrom(c.CellStyle);
                            style.FillForegroundColor = color.Indexed;
                            style.FillPattern = FillPattern.SolidForeground;
                            ColorStyles.Add(color.Indexed, style);
                        }
                        c.CellStyle = style;
                    }
                }
            }

            /// <summary>
            /// Adds the given borders to every cell in the area while keeping each cell's other
            /// formatting, by making one bordered clone per distinct existing style. The colour
            /// arguments run bottom, top, left, right, unlike the style arguments.
            /// </summary>
            public void BorderArea(BorderStyle BorderTopStyle,
                                    BorderStyle BorderBottomStyle,
                                    BorderStyle BorderLeftStyle,
                                    BorderStyle BorderRightStyle,
                                    byte BorderBottomColor,
                                    byte BorderTopColor,
                                    byte BorderLeftColor,
                                    byte BorderRightcolor)
            {

                List<int> Styles = new List<int>();
                
                // lintStyleArray holds each cell's style index in row-major order for building
                // Styles; lintStyle2DCell holds the same values by position for the final pass.
                int[] lintStyleArray= new int [_AreaWidth * _AreaHeight];
                int[] lintClonedStyleArray = new int[_AreaWidth * _AreaHeight];

                short[,] lintStyle2DCell = new short[_AreaHeight, _AreaWidth];


                int position = 0;

                for (int x = 0; x < _AreaHeight; x++)
                {
                    //rows and columns are offset for users.
                    IRow r = sheet.GetRow(_StartRowNum + x);
                    if(r==null)
                        r = sheet.CreateRow(_StartRowNum + x);
                    for (int y = 0; y < _AreaWidth; y++)
                    {
                        ICell c = r.GetCell(_StartColNum + y);
                        if(c==null)
                            c = r.CreateCell(_StartColNum + y);
                        lintStyleArray[position++] = c.CellStyle.Index;
                        lintStyle2DCell[x, y] = c.CellStyle.Index;

                    }
                 }

                // Distinct style indexes, in first-seen order. Their position in Styles is the
                // slot of the matching clone in lintClonedStyleArray.
                foreach (int i in lintStyleArray)
                {
                    if(!Styles.Contains(i))
                        Styles.Add(i);
                 }

                
                // Clones are written in the same order as Styles. So lintClonedStyleArray[k] is the
                // bordered copy of style Styles[k], and only the first Styles.Count slots are
                // filled.
                short ptr = 0;
                //iterates through the created styles and creates clones with different border style
                
                foreach(int style in Styles){
                    HSSFCellStyle clonedStyle = (HSSFCellStyle)book.CreateCellStyle();
                    clonedStyle.CloneStyleFrom(book.GetCellStyleAt(style));
                    clonedStyle.BorderTop = BorderTopStyle;
                    clonedStyle.BorderBottom = BorderBottomStyle;
                    clonedStyle.BorderLeft = BorderLeftStyle;
                    clonedStyle.BorderRight = BorderRightStyle;
                    clonedStyle.TopBorderColor=BorderTopColor;
                    clonedStyle.BottomBorderColor = BorderBottomColor;
                    clonedStyle.LeftBorderColor = BorderLeftColor;
                    clonedStyle.RightBorderColor = BorderRightcolor;

                    lintClonedStyleArray[ptr++] = clonedStyle.Index;
                }
                // The first pass created every row and cell of the area, so GetRow and GetCell
                // here return non-null.
                for (int x = 0; x < _AreaHeight; x++)
                {
                    IRow r = sheet.GetRow(_StartRowNum + x);
                    for (int y = 0; y < _AreaWidth; y++)
                    {
                        ICell c = r.GetCell(_StartColNum + y);
                        // Example: three cells on styles 15, 15 and 20 give Styles [15, 20] and
                        // clones [c0, c1]; a cell on style 20 is found at position 1 and gets c1.
                        // The short value widens to int, so IndexOf matches the ints in Styles.
                        c.CellStyle = book.GetCellStyleAt(lintClonedStyleArray[Styles.IndexOf(lintStyle2DCell[x, y])]);
                        
                    }
                }

            }

            /// <summary>
            /// Returns an AreaHeight by AreaWidth array in which NaN marks each cell that yields no
            /// number: absent rows and cells, text, booleans, errors, date cells when IncludeDates
            /// is false, and formulas unless ReturnFormulaResults is set.
            /// </summary>
            public double[,] ReadDoubleArea(bool IncludeDates, bool ReturnFormulaResults)
            {
                double[,] Double2DCells = new double[_AreaHeight, _AreaWidth];
                for (int x = 0; x < _AreaHeight; x++)
                {
                    if (sheet.GetRow(x + _StartRowNum) != null)
                    {
                        for (int y = 0; y < _AreaWidth; y++)
                        {
                            // CREATE_NULL_AS_BLANK returns a blank cell in place of an absent one,
                            // so cell is not null and a missing cell falls through to NaN.
                            ICell cell = sheet.GetRow(x + _StartRowNum).GetCell(y + _StartColNum, MissingCellPolicy.CREATE_NULL_AS_BLANK);
                            if (cell.CellType == CellType.Numeric)
                            {
                                if (DateUtil.IsCellDateFormatted(cell))
                                {
                                    // A date cell stores a serial day number, so with IncludeDates
                                    // that raw serial is returned, not a converted date.
                                    if (IncludeDates) Double2DCells[x, y] = cell.NumericCellValue;
                                    else Double2DCells[x, y] = double.NaN;
                                }
                                else
                                {
                                    Double2DCells[x, y] = cell.NumericCellValue;
                                }
                            }
                            else if (cell.CellType == CellType.Formula && ReturnFormulaResults != false)
                            {
                                // For a formula cell NumericCellValue gives the cached result; a
                                // non-numeric result throws InvalidOperationException and is
                                // recorded as NaN.
                                try
                                {
                                    Double2DCells[x, y] = cell.NumericCellValue;
                                }
                                catch (InvalidOperationException)
                                {
                                        Double2DCells[x, y] = double.NaN;
                                    
                                }
                            }
                            else
                            {
                                Double2DCells[x, y] = double.NaN;
                            }
                        }
                    }
                    else
                    {
                        for (int y = 0; y < _AreaWidth; y++)
                        {
                            Double2DCells[x, y] = double.NaN;
                        }
                    }
                }

                return Double2DCells;
            }

            /// <summary>
            /// Only String cells and formulas yield text; numbers, dates, booleans, blanks and
            /// absent cells all become the empty string.
            /// </summary>
            public string[,] ReadStringArea(bool ReturnFormulaResults)
            {
                string[,] String2DCells = new string[_AreaHeight, _AreaWidth];
                for (int x = 0; x < _AreaHeight; x++)
                {
                    if (sheet.GetRow(x + _StartRowNum) != null)
                    {
                        for (int y = 0; y < _AreaWidth; y++)
                        {
                            ICell cell = sheet.GetRow(x + _StartRowNum).GetCell(y + _StartColNum, MissingCellPolicy.CREATE_NULL_AS_BLANK);
                            if (cell.CellType == CellType.String)
                            {
                                String2DCells[x, y] = cell.StringCellValue;
                            }
                            else if (cell.CellType == CellType.Formula)
                            {
                                try
                                {
                                    // With ReturnFormulaResults the cached string result is read,
                                    // and a result that is not a string throws and gives "";
                                    // without it the formula text is returned as written.
                                    if (ReturnFormulaResults) String2DCells[x, y] = cell.StringCellValue;
                                    else String2DCells[x, y] = cell.CellFormula;
                                }
                                catch (InvalidOperationException)
                                {
                                    String2DCells[x, y] = "";
                                }
                            }
                            else
                            {
                                String2DCells[x, y] = "";
                            }
                        }
                    }
                    else
                    {
                        for (int y = 0; y < _AreaWidth; y++)
                        {
                            String2DCells[x, y] = "";
                        }
                    }
                }

                return String2DCells;
            }

            /// <summary>
            /// Only numeric cells with a date format produce a date; every other cell, including
            /// plain numbers, blanks and absent rows, reads as 1 January 1904 00:00 UTC, which
            /// serves as the marker for a non-date cell.
            /// </summary>
            public DateTime[,] ReadDateArea()
            {
                DateTime[,] Date2DCells = new DateTime[_AreaHeight, _AreaWidth];
                for (int x = 0; x < _AreaHeight; x++)
                {
                    if (sheet.GetRow(x + _StartRowNum) != null)
                    {
                        for (int y = 0; y < _AreaWidth; y++)
                        {
                            ICell cell = sheet.GetRow(x + _StartRowNum).GetCell(y + _StartColNum, MissingCellPolicy.CREATE_NULL_AS_BLANK);
                            if (cell.CellType == CellType.Numeric && DateUtil.IsCellDateFormatted(cell) && cell.CellType != CellType.Blank)
                            {
                                Date2DCells[x, y] = cell.DateCellValue.Value;
                            }
                            else
                            {
                                Date2DCells[x, y] = new DateTime(1904, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                            }
                        }
                    }
                    else
                    {
                        for (int y = 0; y < _AreaWidth; y++)
                        {
                            Date2DCells[x, y] = new DateTime(1904, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                        }
                    }
                }

                return Date2DCells;

            }

            /// <summary>
            /// Renders each cell as text: dates with DateTimeFormat, other numbers with
            /// NumberFormat, formulas as their formula text without evaluation, strings unchanged,
            /// and absent rows as empty strings. The returned array can have fewer rows than
            /// AreaHeight.
            /// </summary>
            public string[,] ReadAnything(string DateTimeFormat, string NumberFormat)
            {

                // Only the sheet's used rows are read, while the area keeps its height. With
                // LastRowNum 4 and height 10, 5 rows are read.
                int ReadHeight = this._AreaHeight;
                if (sheet.LastRowNum+1 < ReadHeight)
                    ReadHeight = sheet.LastRowNum + 1;

                string[,] Output2DCells = new string[ReadHeight,_AreaWidth];
                /**
                 * This internal method reads and returns a string array based on any cell
                 * type. If it's a blank type numeric cell, it will attempt to read-out 
                 * the cell as a double, otherwise it will only return the formula as a text string.
                 */
                for (int x = 0; x < ReadHeight; x++)
                {
                    IRow row = sheet.GetRow(x + _StartRowNum);
                    if (row == null)
                    {
                        for (int y = 0; y < _AreaWidth; y++)
                            Output2DCells[x, y] = "";
                        continue;
                    }
                    for (int y = 0; y < _AreaWidth; y++)
                    {
                        ICell cell = row.GetCell(y + _StartColNum, MissingCellPolicy.CREATE_NULL_AS_BLANK);
                        switch (cell.CellType)
                        {
                            case CellType.Blank:
                                // A blank cell, including an absent one returned by
                                // CREATE_NULL_AS_BLANK, is rendered from its NumericCellValue with
                                // default formatting rather than NumberFormat.
                                Output2DCells[x, y] = cell.NumericCellValue.ToString();
                                continue;
                            case CellType.Formula:
                                Output2DCells[x, y] = cell.CellFormula;
                                continue;
                            case CellType.Numeric:
                                if (DateUtil.IsCellDateFormatted(cell))
                                    Output2DCells[x, y] = cell.DateCellValue.Value.ToString(DateTimeFormat);
                                else
                                    Output2DCells[x, y] = cell.NumericCellValue.ToString(NumberFormat);
                                continue;
                            case CellType.String:
                                Output2DCells[x, y] = cell.StringCellValue;
                                continue;
                            // Boolean and error cells land here, so their entries stay null,
                            // unlike the empty strings written for absent rows.
                            default:
                                continue;
                        }
                    }



                }
                return Output2DCells;
            }

            #region IArea Members

            /// <summary>
            /// Read-only views of the constructor arguments; no method of this class changes them
            /// after construction.
            /// </summary>
            public int AreaHeight
            {
                get { return _AreaHeight; }
            }

            public int AreaWidth
            {
                get { return _AreaWidth; }
            }

            public int StartRowNum
            {
                get { return _StartRowNum; }
            }

            public int StartColNum
            {
                get { return _StartColNum; }
            }

            #endregion
        }
}
