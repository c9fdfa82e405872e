using System;
using System.Collections.Generic;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace Privenex.LibReporteExcel4
{
    /// <summary>
    /// Base for one worksheet. Subclasses supply the row count and the value per row and column;
    /// this class writes the title, headers, rows and footer in that layout.
    /// </summary>
    public abstract class ReporteExcel
    {
        private readonly LibroReporteExcel _libro;
        private readonly List<ColumnaReporteExcel> _columnas;
        private readonly ISheet _hoja;
        /// <summary>
        /// Obtiene la lista de columnas del reporte
        /// </summary>
        public List<ColumnaReporteExcel> Columnas
        {
            get
            {
                return _columnas;
            }

        }
        /// <summary>
        /// Obtiene o Establece si el reporte calcula automaticamente su tamaño de columnas al generar el excel
        /// </summary>
        public bool TamañoColumnaAutomatico { get; set; }
        /// <summary>
        /// Obtiene o Establece el titulo del reporte
        /// </summary>
        public string Titulo { get; set; }
        /// <summary>
        /// El pie del reporte, del texto y valor
        /// </summary>
        private Pie _pie;

        private readonly Dictionary<Type, IFormateadorTipo> formateadores;

        public Dictionary<Type, IFormateadorTipo> Formateadores { get { return formateadores; } }

        /// <summary>
        /// Agrega un formateador de tipo determinade, solo un formateador sera invocado por cada tipo de elemento
        /// por lo tanto no se podran formatear tipos derivados de un tipo que actualmente tiene formateador asignado
        /// </summary>
        /// <typeparam name="T">El tipo al cual se le asigna el formateador</typeparam>
        /// <param name="formateador"></param>
        public void AgregarFormateador<T>(FormateadorTipo<T> formateador)
        {
            if (formateador == null)
            {
                throw new ArgumentNullException("formateador");
            }
            var tipoFormateador = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            // Nullable types are keyed by their underlying type because a boxed nullable reports
            // the underlying type from GetType. Adding a second formatter for the same type throws
            // from Dictionary.Add.
            formateadores.Add(tipoFormateador, formateador);
        }

        public void AgregarColumna(string Propiedad)
        {
            _columnas.Add(new ColumnaReporteExcel(Propiedad,Propiedad ,null));
        }
        public void AgregarColumna(string Nombre,string Propiedad)
        {
            _columnas.Add(new ColumnaReporteExcel(Nombre,Propiedad, null));
        }
        public void AgregarColumna(string Nombre, string Propiedad, string FormatoCeldaExcel)
        {
            _columnas.Add(new ColumnaReporteExcel(Nombre, Propiedad, FormatoCeldaExcel));
        }

        public void AgregarColumnaVacia(string Nombre)
        {
            // An empty property makes both reports return "" for every row.
            _columnas.Add(new ColumnaReporteExcel(Nombre , "", null));
        }
        /// <summary>
        /// Agrega un pie de reporte que se compone de un titulo y un valor
        /// el pie de reporte siempre se coloca al terminar los datos de la tabla y 
        /// ocupa la posición de las columnas especificadas en el reporte
        /// </summary>
        /// <param name="Titulo"></param>
        /// <param name="Valor"></param>
        public void SetPie(string Titulo,object Valor)
        {
            // Only one footer is kept; calling again replaces the previous one.
            _pie = new Pie() { titulo = Titulo, valor = Valor };
        }

        /// <summary>
        /// Obtiene la cantidad de elementos que contiene la lista del reporte
        /// </summary>
        protected abstract int CantidadDatos { get; }

        /// <summary>
        /// Obtiene el valor de la propiedad de una determinado indice
        /// </summary>
        /// <param name="indice">El indice del elemento en la lista principal de datos</param>
        /// <param name="nombreColumna">El nombre de la columna que se esta cargando, pues
        /// pueden aparecer propiedades repetidas en las columnas pero con distintos formatos</param>
        /// <returns></returns>
        protected abstract object ObtenerPropiedad(int indice, string nombreColumna);

        /// <summary>
        /// Se ejecuta antes de generar el Excel y puede servir para hacer configuraciones mediante reflection
        /// </summary>
        protected virtual void IniciandoGenerar()
        {
        }

        internal ReporteExcel(LibroReporteExcel libro, string NombreHoja, string Titulo, bool TamañoColumnaAutomatico)
        {
            _libro = libro;
            _columnas = new List<ColumnaReporteExcel>();
            this.Titulo = Titulo;
            this.TamañoColumnaAutomatico = TamañoColumnaAutomatico;
            _hoja = libro.CrearHoja(NombreHoja);
            this.formateadores = new Dictionary<Type, IFormateadorTipo>();
        }
        /// <summary>
        /// Layout with a title: row 0 title, row 1 headers, data from row 2. Without a title
        /// everything shifts up one row.
        /// </summary>
        internal void Generar()
        {
            if (Columnas.Count == 0)
            {
                throw new InvalidOperationException("No hay columnas para el reporte");
            }
            // Must run before any value is read, because the typed report builds its getters here.
            IniciandoGenerar();
            bool TieneTitulo = !string.IsNullOrEmpty(Titulo);
            // Row 0 is left free for the title, which is written only at the end.
            IRow fila = _hoja.CreateRow(TieneTitulo ? 1 : 0);
            for (var x = 0; x < Columnas.Count; x++)
            {
                ICell celda = fila.CreateCell(x);
                celda.SetCellValue(Columnas[x].Nombre);
                celda.CellStyle = _libro.estiloEncabezado;
            }

            int IndiceInicioFila = TieneTitulo ? 2 : 1;


            for (var x = 0; x < CantidadDatos; ++x)
            {
                fila = _hoja.CreateRow(x + IndiceInicioFila);

                for (var y = 0; y < Columnas.Count; ++y)
                {
                    ICell celda = fila.CreateCell(y);
                    object valor;
                    try
                    {
                        valor = ObtenerPropiedad(x, Columnas[y].Propiedad);
                    }
                    catch(Exception ex)
                    {
                        // Failures are wrapped with the column property so the failing column can
                        // be identified.
                        throw new Exception("Error al intentar obtener valor de columna " + 
                            Columnas[y].Propiedad, ex);
                    }
                    try
                    {
                        GrabarValor(Columnas[y], celda, valor);
                    }
                    catch(Exception ex)
                    {
                        throw new Exception("Error al grabar valor de columna " + Columnas[y].Propiedad +
                            " en celda", ex);
                    }
                }
            }
            //Agregamos el pie de reporte
            if(_pie != null)
            {
                // One blank row separates data from the footer. For example, with a title and 5
                // rows the data fill rows 2 to 6 and the footer goes on row 8. The title is in
                // column 0 and the value in column 1.
                fila = _hoja.CreateRow(IndiceInicioFila + CantidadDatos + 1);
                var celda = fila.CreateCell(0);
                celda.SetCellValue(_pie.titulo);
                celda.CellStyle = _libro.estiloEncabezado;
                celda = fila.CreateCell(1);
                // No column is passed, so the footer value gets no number or date style, only the
                // type formatters.
                GrabarValor(null, celda, _pie.valor);
            }

            // Auto-sizing runs before the title row exists, so a long title does not widen column
            // 0.
            if(TamañoColumnaAutomatico)
            {
                for(var i = 0 ; i < Columnas.Count; i++)
                {
                    _hoja.AutoSizeColumn(i);
                }
            }
            if (TieneTitulo)
            {
                fila = _hoja.CreateRow(0);
                ICell celda = fila.CreateCell(0);
                celda.SetCellValue(Titulo);
                celda.CellStyle = _libro.estiloTitulo;
            }
        }
        protected static bool IsNumber(object value)
        {
            return value is sbyte
                                || value is byte
                                || value is short
                                || value is ushort
                                || value is int
                                || value is uint
                                || value is long
                                || value is ulong
                                || value is float
                                || value is double
                                || value is decimal;
        }
        /// <summary>
        /// An explicit column format wins; otherwise a default is chosen from the value type.
        /// Returns null when neither applies, and the cell keeps its style.
        /// </summary>
        private ICellStyle ObtenerEstiloCelda(ColumnaReporteExcel columnaReporte, object valor)
        {
            if(columnaReporte != null)
            {
                string cadFormato;
                if(string.IsNullOrEmpty(columnaReporte.FormatoCeldaExcel))
                {
                    cadFormato = ObtenerFormatoCeldaPorDefecto(valor);
                }
                else
                {
                    cadFormato = columnaReporte.FormatoCeldaExcel;
                }
                if(!string.IsNullOrEmpty(cadFormato))
                {
                    return _libro.ObtenerCellStyleParaFormato(cadFormato);
                }
            }
            return null;
        }

        private void GrabarValor(ColumnaReporteExcel columnaReporte,ICell celda, object valor)
        {
            // Null values leave the cell created but empty.
            if (valor != null)
            {
                IFormateadorTipo formateadorValor;
                // Lookup is by exact runtime type, so derived types do not match a formatter
                // registered for a base type.
                if(this.formateadores.TryGetValue(valor.GetType() , out formateadorValor))
                {
                    celda.SetCellValue(formateadorValor.Formatear(valor));
                }
                else if (columnaReporte != null && columnaReporte.FuncFormato != null)
                {
                    celda.SetCellValue(columnaReporte.FuncFormato.Invoke(valor));                    
                }
                else if (IsNumber(valor))
                {
                    // All numeric types are written as double, so long, ulong and decimal values
                    // beyond double precision are rounded.
                    celda.SetCellValue(Convert.ToDouble(valor));

                    ICellStyle estiloCelda = ObtenerEstiloCelda(columnaReporte, valor);
                    if (estiloCelda != null)
                    {
                        celda.CellStyle = estiloCelda;
                    }


                }
                else if (valor is DateTime)
                {
                    celda.SetCellValue((DateTime)valor);

                    ICellStyle estiloCelda = ObtenerEstiloCelda(columnaReporte, valor);
                    if (estiloCelda != null)
                    {
                        celda.CellStyle = estiloCelda;
                    }
                }
                else if (valor is bool)
                {
                    celda.SetCellValue((bool)valor);

                    ICellStyle estiloCelda = ObtenerEstiloCelda(columnaReporte, valor);
                    if (estiloCelda != null)
                    {
                        celda.CellStyle = estiloCelda;
                    }
                }
                else
                {
                    celda.SetCellValue(valor.ToString());
                }
            }
        }
        private string ObtenerFormatoCeldaPorDefecto(object valor)
        {
            if (valor is DateTime)
            {
                return "dd/MM/yyyy";
            }
            else if (valor is bool)
            {
                // The bool cell is written as a boolean, not a number, so this format's numeric
                // conditions act only on how the cell value is shown: 1 (true) "Si", 0 "No".
                return @"[=1]""Si"";[=0]""No""";
            }
            else if (valor is byte || valor is ushort || valor is short || valor is uint
                || valor is int || valor is ulong || valor is long)
            {
                return "0";
            }
            else if (valor is float || valor is double || valor is decimal)
            {
                return "0.00";
            }
            else
            {
                return null;
            }
        }
        internal class Pie
        {
            internal string titulo;
            internal object valor;

        }
    }
}
