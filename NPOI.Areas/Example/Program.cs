using System;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace NPOI.Example
{
    /// <summary>
    /// Writes a 3x3 area in an .xls and an .xlsx workbook, borders and colours it, reads it back
    /// and saves area.xls and area.xlsx in the folder given (the current one by default).
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            string folder = args.Length > 0 ? args[0] : ".";

            HSSFWorkbook xls = new HSSFWorkbook();
            HSSFSheet xlsSheet = (HSSFSheet)xls.CreateSheet("Area");
            Show(xls, (w, h, r, c) => new HSSFArea(xls, xlsSheet, w, h, r, c), Path.Combine(folder, "area.xls"));

            XSSFWorkbook xlsx = new XSSFWorkbook();
            XSSFSheet xlsxSheet = (XSSFSheet)xlsx.CreateSheet("Area");
            Show(xlsx, (w, h, r, c) => new XSSFArea(xlsx, xlsxSheet, w, h, r, c), Path.Combine(folder, "area.xlsx"));
        }

        // Area(width, height, first row, first column) over the workbook's sheet.
        static void Show(IWorkbook book, Func<int, int, int, int, IArea> Area, string file)
        {
            Area(3, 1, 1, 1).WriteStringArray(new string[,] { { "Item", "Amount", "Date" } });
            Area(1, 2, 2, 1).WriteStringArray(new string[,] { { "Tea" }, { "Coffee" } });
            Area(1, 2, 2, 2).WriteDoubleArray(new double[,] { { 12.5 }, { 8.25 } });
            Area(1, 2, 2, 3).WriteDateArray(new DateTime[,] { { new DateTime(2024, 3, 1) }, { new DateTime(2024, 3, 2) } }, 14);

            IArea area = Area(3, 3, 1, 1);
            area.BorderArea(BorderStyle.Thin, BorderStyle.Thin, BorderStyle.Thin, BorderStyle.Thin, 8, 8, 8, 8);
            // One style is kept per colour, so each column of the body gets its own colour.
            area.ColorArea(new byte[] { 255, 255, 255, 255, 204, 204, 255, 204, 204 },
                           new byte[] { 255, 255, 255, 255, 236, 255, 255, 236, 255 },
                           new byte[] { 0, 0, 0, 255, 255, 204, 255, 255, 204 });

            string[,] cells = area.ReadAnything("yyyy-MM-dd", "0.00");
            for (int r = 0; r < area.AreaHeight; r++)
                Console.WriteLine(string.Join(" | ", cells[r, 0], cells[r, 1], cells[r, 2]));

            using (FileStream fs = File.Create(file))
                book.Write(fs);
            Console.WriteLine("Saved " + file);
        }
    }
}
