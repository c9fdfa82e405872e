/*
 * Feeds a report from string-keyed dictionaries, one per row. The base Generar loop reads the row
 * count, then each cell by looking up the column's Propiedad as the key.
 */
using System.Linq;
using System.Collections.Generic;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace Privenex.LibReporteExcel4
{
    public class ReporteExcelDictionary : ReporteExcel
    {
        private readonly List<IDictionary<string, object>> _datos;

        internal ReporteExcelDictionary(LibroReporteExcel libro, IEnumerable<IDictionary<string, object>> datos, 
            string NombreHoja, string Titulo , bool TamañoColumnaAutomatico)
            : base(libro, NombreHoja, Titulo, TamañoColumnaAutomatico)
        {
            // Copied once so that rows can be indexed; a null sequence throws here.
            _datos = datos.ToList();
        }

        protected override int CantidadDatos
        {
            get { return _datos.Count; }
        }

        protected override object ObtenerPropiedad(int indice, string nombreColumna)
        {
            // An empty column gives "" for every row, as in the typed report.
            if (string.IsNullOrWhiteSpace(nombreColumna))
            {
                return "";
            }
            // A key missing from the row throws, and Generar wraps that error with the column
            // name.
            return _datos[indice][nombreColumna];
        }
    }
}
