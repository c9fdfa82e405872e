/*
 * Exercises the area helpers over NPOI workbooks in both the .xls (HSSF) and the .xlsx (XSSF)
 * format, running each theory once per format. Each test writes through an IArea placed by width,
 * height, top row and left column. It then saves and reloads the workbook in memory and reads the
 * cells back. Reading after the reload checks what survives serialisation, not just in-memory
 * objects. The tests cover reading as doubles, dates, strings and formatted text, and check that
 * bordering and colouring keep each cell's other style parts.
 */
using System;
using System.IO;
using System.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Xunit;

namespace NPOI.Areas.Tests
{
    public class AreaTests
    {
        /// <summary>
        /// This is the value ReadDateArea gives for every cell that holds no date, including
        /// numbers, text and missing cells.
        /// </summary>
        static readonly DateTime NoDate = new DateTime(1904, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        /// <summary>
        /// D1 has a time of day and D2 does not, so the formatted output shows both "12:00" and
        /// "00:00".
        /// </summary>
        static readonly DateTime D1 = new DateTime(2024, 3, 1, 12, 0, 0), D2 = new DateTime(1999, 12, 31);

        static IWorkbook NewBook(bool xls)
        {
            IWorkbook b = xls ? (IWorkbook)new HSSFWorkbook() : new XSSFWorkbook();
            b.CreateSheet("A");
            return b;
        }

        /// <summary>
        /// The arguments are width, height, then the zero-based top row and left column. For
        /// example, (3, 1, 1, 1) covers B2:D2. The workbook's type picks the HSSF or the XSSF area.
        /// </summary>
        static IArea Area(IWorkbook b, int w, int h, int r, int c)
        {
            return b is HSSFWorkbook hb
                ? (IArea)new HSSFArea(hb, (HSSFSheet)hb.GetSheetAt(0), w, h, r, c)
                : new XSSFArea((XSSFWorkbook)b, (XSSFSheet)b.GetSheetAt(0), w, h, r, c);
        }

        /// <summary>
        /// Writes the workbook out and opens a new one from a copy of the bytes. Callers must
        /// replace their own reference with the result, as the tests do with b = Reload(b).
        /// </summary>
        static IWorkbook Reload(IWorkbook b)
        {
            var ms = new MemoryStream();
            b.Write(ms);
            return WorkbookFactory.Create(new MemoryStream(ms.ToArray()));
        }

        /// <summary>
        /// This throws if the row was never created, so it is only used on rows known to exist.
        /// </summary>
        static ICell CellAt(IWorkbook b, int r, int c) => b.GetSheetAt(0).GetRow(r).GetCell(c);

        // D1 (.xls) and D2 (.xlsx): 3 wide x 5 high from B2: text, numbers, dates and a blank,
        // formulas and a missing cell, then a missing row. Each date cell keeps its own style (bold,
        // italic, and on row 7 bold again after italic) under the date format. Reading past the
        // missing row leaves the area's height as it was.
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void WritesAndReadsTheArea(bool xls)
        {
            // The invariant culture fixes the "." decimal separator in "1.50" and "1000000.00" and
            // the date text, whatever the machine's settings.
            System.Globalization.CultureInfo.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
            var b = NewBook(xls);
            Area(b, 3, 1, 1, 1).WriteStringArray(new[,] { { "a", "b", "c" } });
            Area(b, 3, 1, 2, 1).WriteDoubleArray(new[,] { { 1.5, -2, 1e6 } });
            // Rows 3 and 6 are created before the dates are written, so WriteDateArray finds cells
            // that already have their own styles and must merge the date format into each of them.
            var dateRow = b.GetSheetAt(0).CreateRow(3);
            var boldAgainRow = b.GetSheetAt(0).CreateRow(6);
            // The true pass builds a bold, non-italic style for column 1 (and columns 1 and 3 on
            // row 6). The false pass builds an italic style for column 2.
            foreach (var bold in new[] { true, false })
            {
                IFont font = b.CreateFont();
                font.IsBold = bold;
                font.IsItalic = !bold;
                ICellStyle style = b.CreateCellStyle();
                style.SetFont(font);
                dateRow.CreateCell(bold ? 1 : 2).CellStyle = style;
                foreach (var c in bold ? new[] { 1, 3 } : new[] { 2 })
                    boldAgainRow.CreateCell(c).CellStyle = style;
            }
            Area(b, 2, 1, 3, 1).WriteDateArray(new[,] { { D1, D2 } }, 14);
            Area(b, 3, 1, 6, 1).WriteDateArray(new[,] { { D1, D2, D1 } }, 14);
            // Adds an empty cell at D4, the blank cell in the date row.
            CellAt(b, 3, 1).Row.CreateCell(3);
            var row = b.GetSheetAt(0).CreateRow(4);
            // B5 holds B3*2, which is 1.5 * 2 = 3. C5 holds a text formula that evaluates to "xy".
            row.CreateCell(1).SetCellFormula("B3*2");
            row.CreateCell(2).SetCellFormula("\"x\"&\"y\"");
            // Evaluating before the reload stores the cached results, which the reads below
            // return.
            b.GetCreationHelper().CreateFormulaEvaluator().EvaluateAll();
            b = Reload(b);
            // A height of 5 covers sheet rows 1 to 5, and row 5 was never created, so it is the
            // missing row.
            var area = Area(b, 3, 5, 1, 1);
            Assert.Equal(new[] { "True False 14", "False True 14" }, new[] { 1, 2 }.Select(c => CellAt(b, 3, c).CellStyle)
                .Select(st => $"{st.GetFont(b).IsBold} {st.GetFont(b).IsItalic} {st.DataFormat}"));
            Assert.Equal(new[] { "True False 14", "False True 14", "True False 14" }, new[] { 1, 2, 3 }.Select(c => CellAt(b, 6, c).CellStyle)
                .Select(st => $"{st.GetFont(b).IsBold} {st.GetFont(b).IsItalic} {st.DataFormat}"));
            // NaN marks the cells that ReadDoubleArea does not turn into a number. s1 and s2 are
            // the Excel serial numbers of D1 and D2.
            double n = double.NaN, s1 = DateUtil.GetExcelDate(D1), s2 = DateUtil.GetExcelDate(D2);

            // With both flags true, the dates give their serial numbers and the formula gives 3.
            // With both false, those cells become NaN too, as the next line shows. Text, blank and
            // missing cells are NaN either way.
            Assert.Equal(new[,] { { n, n, n }, { 1.5, -2, 1e6 }, { s1, s2, n }, { 3, n, n }, { n, n, n } }, area.ReadDoubleArea(true, true));
            Assert.Equal(new[,] { { n, n, n }, { 1.5, -2, 1e6 }, { n, n, n }, { n, n, n }, { n, n, n } }, area.ReadDoubleArea(false, false));
            Assert.Equal(new[,] { { NoDate, NoDate, NoDate }, { NoDate, NoDate, NoDate }, { D1, D2, NoDate }, { NoDate, NoDate, NoDate }, { NoDate, NoDate, NoDate } }, area.ReadDateArea());
            // With true, formula cells give their cached text ("xy") and numeric ones give "".
            Assert.Equal(new[,] { { "a", "b", "c" }, { "", "", "" }, { "", "", "" }, { "", "xy", "" }, { "", "", "" } }, area.ReadStringArea(true));
            // With false, the formula's own text is returned instead of its result.
            Assert.Equal(new[] { "B3*2", "\"x\"&\"y\"" }, new[] { area.ReadStringArea(false)[3, 0], area.ReadStringArea(false)[3, 1] });
            // Numbers use "0.00", dates use the date pattern and formulas give their text. The
            // blank D4 and the missing D5 both come out as "0".
            Assert.Equal(new[,] { { "a", "b", "c" }, { "1.50", "-2.00", "1000000.00" }, { "2024-03-01 12:00", "1999-12-31 00:00", "0" }, { "B3*2", "\"x\"&\"y\"", "0" } },
                Area(b, 3, 4, 1, 1).ReadAnything("yyyy-MM-dd HH:mm", "0.00"));
            var tall = Area(b, 3, 9, 1, 1);
            // Cast walks the 2D array row by row, so Skip(12).Take(3) is result row 4, the missing
            // sheet row 5, which reads as empty strings.
            Assert.Equal(new[] { "", "", "" }, tall.ReadAnything("yyyy-MM-dd HH:mm", "0.00").Cast<string>().Skip(12).Take(3));
            Assert.Equal(9, tall.ReadStringArea(true).GetLength(0));
        }

        // Each distinct style gets its own bordered copy: a date cell keeps its format, a bold cell
        // its font, and a missing cell is created with the border.
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void BorderAreaKeepsOtherFormatting(bool xls)
        {
            var b = NewBook(xls);
            // A1 gets a date with format 14, B1 gets a bold style, and C1 is left missing.
            Area(b, 1, 1, 0, 0).WriteDateArray(new[,] { { D1 } }, 14);
            var bold = b.CreateCellStyle();
            var font = b.CreateFont();
            font.IsBold = true;
            bold.SetFont(font);
            CellAt(b, 0, 0).Row.CreateCell(1).CellStyle = bold;
            // The four style arguments go to top, bottom, left and right. As the assertions show,
            // colour 12 becomes the top colour and 10 the bottom, while 13 and 14 go to left and
            // right.
            Area(b, 3, 1, 0, 0).BorderArea(BorderStyle.Thin, BorderStyle.Double, BorderStyle.Dashed, BorderStyle.Thick, 10, 12, 13, 14);
            b = Reload(b);

            for (int c = 0; c < 3; c++)
            {
                var e = CellAt(b, 0, c).CellStyle;
                Assert.Equal(new object[] { BorderStyle.Thin, BorderStyle.Double, BorderStyle.Dashed, BorderStyle.Thick, (short)12, (short)10, (short)13, (short)14 },
                    new object[] { e.BorderTop, e.BorderBottom, e.BorderLeft, e.BorderRight, e.TopBorderColor, e.BottomBorderColor, e.LeftBorderColor, e.RightBorderColor });
            }
            Assert.Equal(14, CellAt(b, 0, 0).CellStyle.DataFormat);
            Assert.True(CellAt(b, 0, 1).CellStyle.GetFont(b).IsBold);
            Assert.False(CellAt(b, 0, 2).CellStyle.GetFont(b).IsBold);
        }

        // A palette colour, two new colours (one repeated, which shares one style) and, in a second
        // call, a third new colour that must not take the slots of the first call's colours.
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ColorAreaGivesEachCellItsColour(bool xls)
        {
            var b = NewBook(xls);
            Area(b, 1, 1, 0, 0).WriteDateArray(new[,] { { D1 } }, 14);
            // The three arrays give red, green and blue for each cell in row order over the 2x2
            // block: A1 (1,2,3), B1 (255,0,0), A2 (10,20,30), B2 (1,2,3).
            Area(b, 2, 2, 0, 0).ColorArea(new byte[] { 1, 255, 10, 1 }, new byte[] { 2, 0, 20, 2 }, new byte[] { 3, 0, 30, 3 });
            Area(b, 1, 1, 2, 0).ColorArea(new byte[] { 40 }, new byte[] { 50 }, new byte[] { 60 });
            b = Reload(b);

            Func<int, int, byte[]> fill = (r, c) =>
            {
                var e = CellAt(b, r, c).CellStyle;
                Assert.Equal(FillPattern.SolidForeground, e.FillPattern);
                // In .xls the fill is a palette index looked up in the custom palette. In .xlsx
                // the colour carries its own RGB bytes.
                return xls ? ((HSSFWorkbook)b).GetCustomPalette().GetColor(e.FillForegroundColor).GetTriplet()
                           : ((XSSFColor)e.FillForegroundColorColor).RGB;
            };
            Assert.Equal(new byte[] { 1, 2, 3 }, fill(0, 0));
            Assert.Equal(new byte[] { 255, 0, 0 }, fill(0, 1));
            Assert.Equal(new byte[] { 10, 20, 30 }, fill(1, 0));
            Assert.Equal(new byte[] { 1, 2, 3 }, fill(1, 1));
            // The repeated colour (1,2,3) on A1 and B2 must reuse a single style rather than
            // create two.
            Assert.Equal(CellAt(b, 0, 0).CellStyle.Index, CellAt(b, 1, 1).CellStyle.Index);
            Assert.Equal(new byte[] { 40, 50, 60 }, fill(2, 0));
            // The date format written first survives the fill on A1.
            Assert.Equal(14, CellAt(b, 0, 0).CellStyle.DataFormat);
        }
    }
}
