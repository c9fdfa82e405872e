/*
 * Chooses the workbook type that LibroReporteExcel creates: HSSF for Xls, XSSF for Xlsx.
 */
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace Privenex.LibReporteExcel4
{
    public enum FormatoExcel
    {
        Xls, Xlsx
    }
}
