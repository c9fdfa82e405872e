using System;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace Privenex.LibReporteExcel4
{
    /// <summary>
    /// Defines one output column: header text, the data key it reads, an optional Excel number
    /// format, and an optional text formatter. The formatter is set only by the typed report.
    /// </summary>
    public class ColumnaReporteExcel
    {
        private string _propiedad;
        /// <summary>
        /// El nombre de la columna que aparecera en el encabezado de la hoja
        /// </summary>
        public string Nombre{ get; set; }
        /// <summary>
        /// El nombre de la propiedad que viene en los datos de la columna
        /// </summary>
        public string Propiedad
        {
            get
            {
                return _propiedad;
            }
            set
            {
                // Null becomes an empty string and surrounding spaces are dropped, so the getter
                // never returns null and blank property names are treated as empty columns by the
                // readers.
                _propiedad = (value ?? "").Trim() ;
            }
        }
        /// <summary>
        /// el formato de la celda Excel, un valor como "0.00" indica que damos formato numerico a la columna
        /// </summary>
        public string FormatoCeldaExcel { get; set; }

        /// <summary>
        /// Función para obtener el texto en que se formateara la columna, manda de parametro la el valor que viene en la propiedad
        /// </summary>
        internal Func<object,string> FuncFormato { get; set; }

        /// <summary>
        /// Construye una definicion de columna de datos
        /// </summary>
        /// <param name="Nombre">El nombre de la columna que aparecera en el encabezado de la hoja</param>
        /// <param name="Propiedad">El nombre de la propiedad que viene en los datos de la columna</param>
        /// <param name="FormatoCeldaExcel">el formato de la celda Excel, un valor como "0.00" indica que damos formato numerico a la columna</param>
        public ColumnaReporteExcel(string Nombre,string Propiedad ,string FormatoCeldaExcel)
        {
            this.Nombre = Nombre;
            this.Propiedad = Propiedad;
            // Null or empty leaves the choice of format to the value type at write time.
            this.FormatoCeldaExcel = FormatoCeldaExcel;
        }
    }
}
