using System;
using System.Linq;
using System.Collections.Generic;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace Privenex.LibReporteExcel4
{
    /// <summary>
    /// Owns one workbook and the sheets added to it. Shared styles live here because NPOI styles
    /// belong to a single workbook.
    /// </summary>
    public class LibroReporteExcel
    {
        private readonly List<ReporteExcel> _reportes;


        /// <summary>
        /// Obtiene y almacena en caché formatos de celda para poder reutilizar celdas
        /// </summary>
        private readonly Dictionary<string, ICellStyle> _cacheFormatosExcel;


        /// <summary>
        /// Sheets are generated in this list's order.
        /// </summary>
        public List<ReporteExcel> Reportes
        {
            get { return _reportes; }
        }

        /// <summary>
        /// Agrega un reporte a la lista de reportes del datasource actual
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="Datos"></param>
        /// <param name="NombreHoja"></param>
        /// <param name="TamañoColumnaAutomatico"></param>
        /// <returns></returns>
        public ReporteExcel<T> AgregarReporte<T>(IList<T> Datos, string NombreHoja, string Titulo = "",  bool TamañoColumnaAutomatico = true)
        {
           
            var reporte = new ReporteExcel<T>(this, Datos, NombreHoja , Titulo , TamañoColumnaAutomatico);

            _reportes.Add(reporte);

            return reporte;
        }

        public ReporteExcelDictionary AgregarReporteDictionary(IEnumerable<IDictionary<string, object>> Datos, string NombreHoja, string Titulo = "", bool TamañoColumnaAutomatico = true)
        {
            var reporte = new ReporteExcelDictionary(this, Datos, NombreHoja , Titulo , TamañoColumnaAutomatico);

            _reportes.Add(reporte);

            return reporte;
        }

        internal readonly ICellStyle estiloEncabezado;
        internal readonly ICellStyle estiloTitulo;
        private readonly FormatoExcel _formatoExcel;

        private readonly IWorkbook wb;


        public LibroReporteExcel(FormatoExcel formatoExcel)
        {
            _formatoExcel = formatoExcel;
            // Xls uses the HSSF workbook and Xlsx uses XSSF. Header and title styles are created
            // once here and shared by every sheet.
            switch (formatoExcel)
            {
                case FormatoExcel.Xls:
                    wb = new HSSFWorkbook();
                    estiloEncabezado = CrearEstiloFuente("Arial", 12, true);
                    estiloTitulo = CrearEstiloFuente("Arial", 16, true);
                    break;
                case FormatoExcel.Xlsx:
                    wb = new XSSFWorkbook();
                    estiloEncabezado = CrearEstiloFuente("Calibri",12,true);
                    estiloTitulo = CrearEstiloFuente("Calibri",16,true);
                    break;
                default:
                    throw new ArgumentException("El formato excel no es valido" , "formatoExcel");
            }

            _reportes = new List<ReporteExcel>();
            _cacheFormatosExcel = new Dictionary<string, ICellStyle>();
        }

        /// <summary>
        /// Crea una hoja de excel con el nombre indicado
        /// </summary>
        /// <param name="nombreHoja">El nombre que ha de tener la hoja de excel</param>
        /// <returns></returns>
        internal ISheet CrearHoja(string nombreHoja)
        {
            // CreateSheet throws on a duplicate sheet name, so each report needs its own name.
            return wb.CreateSheet(nombreHoja);
        }
        /// <summary>
        /// Agrega un estilo de fuente a los reportes excel generados
        /// </summary>
        /// <param name="nombreFuente">El nombre de la fuente que se ha utilizar por ejemplo Arial</param>
        /// <param name="tamaño">El tamaño de la fuente</param>
        /// <param name="negrita">Si es verdadero pone la fuente en negrita</param>
        /// <returns></returns>
        private ICellStyle CrearEstiloFuente(string nombreFuente, int tamaño, bool negrita)
        {
            var fuenteExcel = wb.CreateFont();
            fuenteExcel.FontName = nombreFuente;
            fuenteExcel.FontHeightInPoints = tamaño;
            fuenteExcel.IsBold = negrita;
            var estilo = wb.CreateCellStyle();
            estilo.SetFont(fuenteExcel);
            return estilo;
        }

        /// <summary>
        /// Obtiene un objeto CellStyle que tiene el formato indicado en la cadena indicada
        /// </summary>
        /// <param name="cadenaFormato">La cadena con el formato que se requiere</param>
        /// <returns>Un objeto CellStyle, este objeto puede ser reutilizado en varias celdas</returns>
        internal ICellStyle ObtenerCellStyleParaFormato(string cadenaFormato)
        {
            if(string.IsNullOrEmpty(cadenaFormato))
            {
                return null;
            }
            ICellStyle estilo;
            if(_cacheFormatosExcel.TryGetValue(cadenaFormato , out estilo))
            {
                return estilo;
            }
            IDataFormat format = wb.CreateDataFormat();
            estilo = wb.CreateCellStyle();
            estilo.DataFormat = format.GetFormat(cadenaFormato);
            // The cache holds only the number format; the font stays the default.
            _cacheFormatosExcel.Add(cadenaFormato , estilo);
            return estilo;
        }

        public void GenerarExcel(string pathArchivoExcel)
        {
            System.IO.File.WriteAllBytes(pathArchivoExcel, GenerarExcel());
        }

        /// <summary>
        /// Each call runs Generar again on the same workbook, recreating rows already written.
        /// Treat one call per instance as the expected use.
        /// </summary>
        public byte[] GenerarExcel()
        {
            foreach(var reporteExcel in _reportes)
            {
                reporteExcel.Generar();
            }
            using(var ms = new System.IO.MemoryStream())
            {
                wb.Write(ms);
                return ms.ToArray();
            }
        }
                
    }
}
