/*
 * Reads and writes a rectangular block of cells on one XSSF sheet, whose top-left corner and size
 * are fixed when the object is built. The read methods walk the block row by row and return a
 * two-dimensional array indexed [row offset, column offset]. They fill absent rows and unsuitable
 * cells with a placeholder: NaN, empty text or a fixed 1904 date. The write and styling methods
 * first create any missing rows and cells, so they change the sheet's structure as a side effect.
 * ColorArea, WriteDateArray and BorderArea add cell styles to the shared workbook, and reuse
 * styles through lists that each call builds for itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NPOI.SS.UserModel;
using System.Drawing;

namespace NPOI.XSSF.UserModel
{
    /// <summary>
    /// The area holds no cell data of its own; every call goes back to the sheet, so results
    /// reflect the sheet as it is at the time of the call.
    /// </summary>
    public class XSSFArea : IArea
    {
        /// <summary>
        /// Not used by the area itself.
        /// </summary>
        public const int INITIAL_CAPACITY = 5;

        /// <summary>
        /// Number of columns and rows covered by the read, colour and border methods; the write
        /// methods use the size of their input array instead.
        /// </summary>
        private int _AreaWidth;
        private int _AreaHeight;
        /// <summary>
        /// Sheet row and column where the block begins; block cell (r, c) is sheet row _StartRowNum
        /// + r, column _StartColNum + c.
        /// </summary>
        private int _StartRowNum;
        private int _StartColNum;

        /// <summary>
        /// Workbook in which every new cell style is created and whose style table ColorArea and
        /// BorderArea search; those styles are then set on cells of sheet.
        /// </summary>
        private XSSFWorkbook book;
        private XSSFSheet sheet;

        /// <summary>
        /// The values are stored as given without checks; a negative width or height makes the
        /// array-returning reads throw when they allocate their result.
        /// </summary>
        public XSSFArea(XSSFWorkbook book, XSSFSheet sheet, int AreaWidth, int AreaHeight, int StartRowNum, int StartColNum)
        {
            this.book = book;
            this.sheet = sheet;
            _AreaWidth = AreaWidth;
            _AreaHeight = AreaHeight;
            _StartRowNum = StartRowNum;
            _StartColNum = StartColNum;
        }

        public double[,] ReadDoubleArea(bool IncludeDates, bool ReturnFormulaResults)
        {
            double[,] ret = new double[_AreaHeight, _AreaWidth];

            for (int r = 0; r < _AreaHeight; r++)
            {
                // An absent row is not created here; all of its entries become NaN in the else
                // branch below.
                if (sheet.GetRow(r + _StartRowNum) != null)
                {
                    for (int c = 0; c < _AreaWidth; c++)
                    {
                        // CREATE_NULL_AS_BLANK hands back a blank cell for a missing one, so cell
                        // is never null and missing cells fall through to the NaN branch.
                        ICell cell = sheet.GetRow(r + _StartRowNum).GetCell(c + _StartColNum, MissingCellPolicy.CREATE_NULL_AS_BLANK);
                        if (cell.CellType == CellType.Numeric)
                        {
                            //Get the value and check to see if it is a date or a number and check to see if we should return it

                            if (DateUtil.IsCellDateFormatted(cell))
                            {
                                // A date is stored as an Excel serial number, so with IncludeDates
                                // the raw serial value is returned, not a converted date.
                                if (IncludeDates)
                                {
                                    ret[r, c] = cell.NumericCellValue;
                                }
                                else
                                {
                                    ret[r, c] = double.NaN;
                                }
                            }
                            else
                            {
                                ret[r, c] = cell.NumericCellValue;
                            }
                        }
                        else if (cell.CellType == CellType.Formula && ReturnFormulaResults != false)
                        {
                            // Reached only when ReturnFormulaResults is true, in which case the
                            // formula's cached numeric result is read; if that read throws
                            // InvalidOperationException the entry becomes NaN. With the flag
                            // false, formulas fall through to NaN.
                            try
                            {
                                ret[r, c] = cell.NumericCellValue;
                            }
                            catch (InvalidOperationException)
                            {
                                ret[r, c] = double.NaN;
                            }
                        }
                        else
                        {
                            // Text, boolean, error and blank cells all map to NaN, so a NaN entry
                            // cannot be told apart from an excluded date or an absent row.
                            ret[r, c] = double.NaN;
                        }
                    }
                }
                else
                {
                    for (int c = 0; c < _AreaWidth; c++)
                    {
                        ret[r, c] = double.NaN;
                    }
                }
            }
            return ret;
        }

        public string[,] ReadStringArea(bool ReturnFormulaResults)
        {
            string[,] ret = new string[_AreaHeight, _AreaWidth];

            for (int r = 0; r < _AreaHeight; r++)
            {
                if (sheet.GetRow(r + _StartRowNum) != null)
                {
                    for (int c = 0; c < _AreaWidth; c++)
                    {
                        ICell cell = sheet.GetRow(r + _StartRowNum).GetCell(c + _StartColNum, MissingCellPolicy.CREATE_NULL_AS_BLANK);
                        if (cell.CellType == CellType.String)
                        {
                            ret[r, c] = cell.StringCellValue;
                        }
                        else if (cell.CellType == CellType.Formula)
                        {
                            //Return either the formula or returns
                            try
                            {
                                // With ReturnFormulaResults the cached result is read as text;
                                // otherwise the formula's expression is returned. If either read
                                // throws InvalidOperationException, the entry becomes an empty
                                // string.
                                ret[r, c] = ReturnFormulaResults ? cell.StringCellValue : cell.CellFormula;
                            }
                            catch (InvalidOperationException)
                            {
                                ret[r, c] = "";
                            }
                        }
                        else
                        {
                            // Numeric, date, boolean and blank cells give empty text rather than
                            // their values; ReadAnything is the method that formats numbers and
                            // dates.
                            ret[r, c] = "";
                        }
                    }
                }
                else
                {
                    for (int c = 0; c < _AreaWidth; c++)
                    {
                        ret[r, c] = "";
                    }
                }
            }
            return ret;
        }

        public DateTime[,] ReadDateArea()
        {
            // Entries start at DateTime.MinValue, but every position is overwritten below, either
            // with a cell's date or with the 1904 placeholder.
            DateTime[,] ret = new DateTime[_AreaHeight, _AreaWidth];

            for (int r = 0; r < _AreaHeight; r++)
            {
                if (sheet.GetRow(r + _StartRowNum) != null)
                {
                    for (int c = 0; c < _AreaWidth; c++)
                    {
                        ICell cell = sheet.GetRow(r + _StartRowNum).GetCell(c + _StartColNum, MissingCellPolicy.CREATE_NULL_AS_BLANK);
                        // Only numeric cells with a date format qualify; formula cells are not
                        // evaluated, even when their result is a date.
                        if (cell.CellType == CellType.Numeric && DateUtil.IsCellDateFormatted(cell) && cell.CellType != CellType.Blank)
                        {
                            ret[r, c] = cell.DateCellValue.Value;
                        }
                        else
                        {
                            // Non-date cells and absent rows get midnight, 1 January 1904 UTC, so
                            // callers must treat that value as no date, and a real cell holding
                            // that exact date reads the same as an empty one.
                            ret[r, c] = new DateTime(1904, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                        }
                    }
                }
                else
                {
                    for (int c = 0; c < _AreaWidth; c++)
                    {
                        ret[r, c] = new DateTime(1904, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                    }
                }
            }
            return ret;
        }

        public string[,] ReadAnything(string DateTimeFormat, string NumberFormat)
        {
            // Each position is written only by a matching case below; cell types with no case,
            // such as Boolean or Error, leave the entry null.
            string[,] ret = new string[_AreaHeight, _AreaWidth];

            for (int r = 0; r < _AreaHeight; r++)
            {
                for (int c = 0; c < _AreaWidth; c++)
                {
                    // An absent row reads as empty text, as in ReadStringArea.
                    if (sheet.GetRow(r + _StartRowNum) == null)
                    {
                        ret[r, c] = "";
                        continue;
                    }
                    ICell cell = sheet.GetRow(r + _StartRowNum).GetCell(c + _StartColNum, MissingCellPolicy.CREATE_NULL_AS_BLANK);

                    switch (cell.CellType)
                    {
                        case CellType.Blank:
                            ret[r, c] = cell.NumericCellValue.ToString();
                            break;
                        case CellType.Formula:
                            // A formula cell gives its expression text and never a cached result,
                            // unlike ReadStringArea with ReturnFormulaResults set.
                            ret[r, c] = cell.CellFormula;
                            break;
                        case CellType.Numeric:
                            if (DateUtil.IsCellDateFormatted(cell))
                            {
                                // DateTimeFormat is a .NET date format string applied with the
                                // current culture.
                                ret[r, c] = cell.DateCellValue.Value.ToString(DateTimeFormat);
                            }
                            else
                            {
                                // NumberFormat is a .NET numeric format string, so "0.00" turns
                                // 3.14159 into "3.14", with the decimal separator taken from the
                                // current culture; a null format gives the general form.
                                ret[r, c] = cell.NumericCellValue.ToString(NumberFormat);
                            }
                            break;
                        case CellType.String:
                            ret[r, c] = cell.StringCellValue;
                            break;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// R, G and B are read in step, one entry per cell in row-major order, so each needs at
        /// least AreaWidth * AreaHeight entries; in a 2-row, 3-column area the cell at row 1,
        /// column 2 uses index 1 * 3 + 2 = 5. Shorter arrays throw IndexOutOfRangeException partway
        /// through, after earlier cells are already coloured.
        /// </summary>
        public void ColorArea(byte[] R, byte[] G, byte[] B)
        {
            //Create a list of coloured styles that we can examine later   
            List<XSSFCellStyle> ColorStyles = new List<XSSFCellStyle>();
            // NewStyle is the working style. It is rebuilt from each cell's own style, and it is
            // handed to a cell and replaced with a fresh one only when no listed style has the
            // same colour.
            XSSFCellStyle NewStyle = (XSSFCellStyle)book.CreateCellStyle();
            int Counter = 0;

            //Add any existing coloured styles to the list so we don't create duplicate styles
            int Size = book.GetStylesSource().NumCellStyles;
            // Styles whose colour lookup throws are skipped by the empty catch, so only styles
            // with a readable foreground colour become candidates for reuse.
            for (int i = 0; i < Size; i++)
            {
                try
                {
                    if (book.GetStylesSource().GetStyleAt(i).FillForegroundColorColor != null)
                    {
                        ColorStyles.Add((XSSFCellStyle)book.GetStylesSource().GetStyleAt(i));
                    }
                }
                catch
                {
                }

            }

            for (int r = 0; r < _AreaHeight; r++)
            {
                XSSFRow XLrow = (XSSFRow)sheet.GetRow(_StartRowNum + r);
                if (XLrow == null)
                {
                    XLrow = (XSSFRow)sheet.CreateRow(_StartRowNum + r);
                }
                for (int c = 0; c < _AreaWidth; c++)
                {
                    XSSFCell XLCell = (XSSFCell)XLrow.GetCell(_StartColNum + c);
                    if (XLCell == null)
                    {
                        XLCell = (XSSFCell)XLrow.CreateCell(_StartColNum + c);
                    }

                    // Cloning first carries the cell's font, borders and number format onto the
                    // working style; only the fill is changed afterwards.
                    NewStyle.CloneStyleFrom(XLCell.CellStyle);

                    //Set and create the new format, pattern and colour
                    byte[] color = new byte[3] { R[Counter], G[Counter], B[Counter] };
                    
                    NewStyle.FillForegroundColorColor = new XSSFColor(color);
                    NewStyle.FillPattern = FillPattern.SolidForeground;
                    Counter += 1;

                    //Loop through the existing styles and check to see if it already exists when we get a colour match
                    int Pos = -1;
                    // The empty catch skips any listed style whose colour cannot be read, so a
                    // failing entry counts as no match and the search goes on.
                    for (int i = 0; i <= ColorStyles.Count - 1; i++)
                    {
                        try
                        {
                            if (ColorStyles[i].FillForegroundColorColor.RGB == NewStyle.FillForegroundColorColor.RGB)
                            {
                                Pos = i;
                                break;
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }

                    //If it we should use it then use it. Otherwise create a new style and stick it in the list.
                    if (Pos != -1)
                    {
                        //Use the place we found it to set the style of the new cell
                        XLCell.CellStyle = ColorStyles[Pos];
                    }
                    else
                    {
                        //Add the new style to the list and set the new cell style
                        ColorStyles.Add(NewStyle);
                        XLCell.CellStyle = book.CreateCellStyle();
                        XLCell.CellStyle = NewStyle;
                        // The working style now belongs to the cell and to the list, so a fresh
                        // one is made for the next cell to clone into.
                        NewStyle = (XSSFCellStyle)book.CreateCellStyle();
                    }
                }
            }
        }

        /// <summary>
        /// Writes as many rows and columns as Double2DCells has, starting at the area's corner,
        /// whatever AreaWidth and AreaHeight say; existing rows and cells are reused and missing
        /// ones are created.
        /// </summary>
        public void WriteDoubleArray(double[,] Double2DCells) 
        {
            book.CreateCellStyle();

            for (int r = 0; r < Double2DCells.GetLength(0); r++)
            {
                IRow XLrow = sheet.GetRow(_StartRowNum + r);
                if (XLrow == null)
                {
                    XLrow = sheet.CreateRow(_StartRowNum + r);
                }
                for (int c = 0; c < Double2DCells.GetLength(1); c++)
                {
                    ICell XLCell = XLrow.GetCell(_StartColNum + c);
                    if (XLCell == null)
                    {
                        XLCell = XLrow.CreateCell(_StartColNum + c);
                    }
                    try
                    {
                        // NaN and infinite entries are not written, so for an input row {1.5, NaN}
                        // the first cell gets 1.5 and the second keeps its earlier value before
                        // its type is switched to numeric.
                        if (double.IsNaN(Double2DCells[r, c]) == false && double.IsInfinity(Double2DCells[r, c]) == false)
                        {
                            XLCell.SetCellValue(Double2DCells[r, c]);
                        }

                        XLCell.SetCellType(CellType.Numeric);
                    }
                    catch (System.InvalidOperationException)
                    {
                        // If the type switch throws InvalidOperationException it is attempted once
                        // more outside the try, and a second failure propagates to the caller.
                        XLCell.SetCellType(CellType.Numeric);
                    }

                }
            }
        }
        /// <summary>
        /// DateFormat is a data-format index applied to every written cell through cloned styles,
        /// so each cell keeps the rest of its formatting. As with the other writes, the size comes
        /// from Date2DCells, not from the area.
        /// </summary>
        public void WriteDateArray(DateTime[,] Date2DCells, short DateFormat)
        {
            //Create a new cell style and stick it in a list
            List<ICellStyle> Styles = new List<ICellStyle>();

            //Create 2 new cell formats
            ICellStyle CellStyle = book.CreateCellStyle();
            ICellStyle NewStyle = book.CreateCellStyle();
            for (int r = 0; r < Date2DCells.GetLength(0); r++)
            {
                IRow XLrow = sheet.GetRow(_StartRowNum + r);
                if (XLrow == null)
                {
                    XLrow = sheet.CreateRow(_StartRowNum + r);
                }
                for (int c = 0; c < Date2DCells.GetLength(1); c++)
                {
                    ICell XLCell = XLrow.GetCell(_StartColNum + c);
                    if (XLCell == null)
                    {
                        XLCell = XLrow.CreateCell(_StartColNum + c);
                    }

                    // The DateTime is stored as a serial number, and the numeric type lets the
                    // date format set below govern how it is displayed.
                    XLCell.SetCellValue(Date2DCells[r, c]);
                    XLCell.SetCellType(CellType.Numeric);
                    CellStyle = XLCell.CellStyle;

                    // A date-formatted clone is created the first time each existing style is met.
                    // Both the original and the clone go into the list, so a cell already carrying
                    // one of these clones makes no further copy, and a style met again takes the
                    // clone listed right after it.
                    if (!Styles.Contains(CellStyle))
                    {
                        Styles.Add(CellStyle);
                        NewStyle = book.CreateCellStyle();
                        NewStyle.CloneStyleFrom(CellStyle);
                        NewStyle.DataFormat = DateFormat;
                        Styles.Add(NewStyle);
                    }
                    else
                    {
                        // Example: the first cell with style A leaves the list as [A, A'] and gets
                        // A'; a later cell with A finds it at 0, which is even, and takes index 1,
                        // A'; a cell already holding A' finds it at 1, which is odd, and keeps A'.
                        int Pos = Styles.IndexOf(CellStyle);
                        NewStyle = Styles[Pos % 2 == 0 ? Pos + 1 : Pos];
                    }
                    XLCell.CellStyle = NewStyle;
                }
            }
        }
        /// <summary>
        /// Sizes come from String2DCells, not from the area; each cell receives the text and is
        /// then given string type, replacing any number or formula it held.
        /// </summary>
        public void WriteStringArray(string[,] String2DCells)
        {
            for (int r = 0; r < String2DCells.GetLength(0); r++)
            {
                IRow XLrow = sheet.GetRow(_StartRowNum + r);
                if (XLrow == null)
                {
                    XLrow = sheet.CreateRow(_StartRowNum + r);
                }
                for (int c = 0; c < String2DCells.GetLength(1); c++)
                {
                    ICell XLCell = XLrow.GetCell(_StartColNum + c);
                    if (XLCell == null)
                    {
                        XLCell = XLrow.CreateCell(_StartColNum + c);
                    }
                    XLCell.SetCellValue(String2DCells[r, c]);
                    XLCell.SetCellType(CellType.String);
                }
            }
        }

        /// <summary>
        /// Gives every cell in the area the same four border styles and colours while keeping its
        /// other formatting, by cloning each distinct style once rather than once per cell. The
        /// colours are colour-index bytes, and the bottom colour comes before the top one in the
        /// parameter list.
        /// </summary>
        public void BorderArea(NPOI.SS.UserModel.BorderStyle BorderTopStyle, NPOI.SS.UserModel.BorderStyle BorderBottomStyle, NPOI.SS.UserModel.BorderStyle BorderLeftStyle, NPOI.SS.UserModel.BorderStyle BorderRightStyle, byte BorderBottomColor, byte BorderTopColor, byte BorderLeftColor, byte BorderRightcolor)
        {
            //First get an array of the unique styles for this area
            List<int> Styles = new List<int>();
            // One slot per cell, so these arrays can hold every style index even when each cell
            // has a different style.
            int[] tmpStyleArray = new int[_AreaWidth*_AreaHeight];
            int[] NewStyleArray = new int[_AreaWidth*_AreaHeight];
            short[,] FullStyleArray = new short[_AreaHeight,_AreaWidth];

            int SourcePos = 0;
            for (int r = 0; r < _AreaHeight; r++)
            {
                IRow XLrow = sheet.GetRow(_StartRowNum + r);
                if (XLrow == null)
                {
                    XLrow = sheet.CreateRow(_StartRowNum + r);
                }
                for (int c = 0; c < _AreaWidth; c++)
                {
                    ICell XLCell = XLrow.GetCell(_StartColNum + c);
                    if (XLCell == null)
                    {
                        XLCell = XLrow.CreateCell(_StartColNum + c);
                    }
                    // Style indices are recorded both flat, to find the distinct ones, and by grid
                    // position, to map each cell back to its clone later.
                    tmpStyleArray[SourcePos++] = XLCell.CellStyle.Index;
                    FullStyleArray[r, c] = XLCell.CellStyle.Index;
                }
            }

            // Styles keeps first-seen order, so position i in Styles corresponds to position i in
            // NewStyleArray.
            foreach (int s in tmpStyleArray)
            {
                if (!Styles.Contains(s)) { Styles.Add(s); }
            }

            {
                {
                    //Create an array to hold the new styles then go through the array of styles
                    //turning everything into styles we can shove into the array for use.
                    {
                        short ArrayPos = 0;
                        foreach (int s in Styles)
                        {
                            XSSFCellStyle xlStyle = (XSSFCellStyle)book.CreateCellStyle();
                            // The clone of style s gets all four borders and colours, and its
                            // Index is stored at the same position that s holds in Styles.
                            xlStyle = (XSSFCellStyle)((XSSFCellStyle)book.GetCellStyleAt(s)).Clone();
                            xlStyle.BorderTop = BorderTopStyle;
                            xlStyle.BorderBottom = BorderBottomStyle;
                            xlStyle.BorderLeft = BorderLeftStyle;
                            xlStyle.BorderRight = BorderRightStyle;
                            xlStyle.TopBorderColor = BorderTopColor;
                            xlStyle.BottomBorderColor = BorderBottomColor;
                            xlStyle.LeftBorderColor = BorderLeftColor;
                            xlStyle.RightBorderColor = BorderRightcolor;
                            NewStyleArray[ArrayPos++] = xlStyle.Index;
                        }

                        //With the new styles now lets go through the cells and update them
                        {
                            // Every row and cell exists by this point because the first pass
                            // created any that were missing, so no null checks are made here.
                            for (int r = 0; r < _AreaHeight; r++)
                            {
                                IRow XLrow = sheet.GetRow(_StartRowNum + r);
                                for (int c = 0; c < _AreaWidth; c++)
                                {
                                    ICell XLCell = XLrow.GetCell(_StartColNum + c);
                                    // Example: cells with styles 3, 3 and 7 give Styles [3, 7]; if
                                    // the clones have indices 20 and 21, both cells with style 3
                                    // get 20 and the cell with 7 gets 21.
                                    XLCell.CellStyle = book.GetCellStyleAt(NewStyleArray[Styles.IndexOf(FullStyleArray[r, c])]);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Size and corner have getters only, so an area covers the same block for its whole
        /// lifetime.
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
    }
}
