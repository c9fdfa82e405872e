/*
 * Builds reports with LibroReporteExcel, from a typed list and from a list of dictionaries, and
 * writes the workbook as bytes or to a file. It then reopens the workbook with NPOI to check
 * values, formats and row layout. A report is set up before GenerarExcel by adding columns, given
 * as a header, a property path or key, and an optional format string, plus type formatters and a
 * footer. The second test shows that a formatter added after its column still applies to that
 * column.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NPOI.SS.UserModel;
using Privenex.LibReporteExcel4;
using Xunit;

namespace Privenex.LibReporteExcel4.Tests
{
    public class ReporteExcelTests
    {
        public class Cliente
        {
            public string Nombre { get; set; }
        }

        public class Venta
        {
            public Cliente Cliente { get; set; }
            public int Cantidad { get; set; }
            public decimal Importe { get; set; }
            public DateTime Fecha { get; set; }
            public bool Pagada { get; set; }
        }

        /// <summary>
        /// Turns a date into year-month text; for example, 1 March 2024 becomes "2024-03".
        /// </summary>
        class FormateadorFecha : FormateadorTipo<DateTime>
        {
            public override string Formatear(DateTime valor) { return valor.ToString("yyyy-MM"); }
        }

        /// <summary>
        /// The two sales have Importe 10.5 and 3, which add up to the 13.5 the footer passes in.
        /// </summary>
        static readonly List<Venta> Ventas = new List<Venta>
        {
            new Venta { Cliente = new Cliente { Nombre = "Ana" }, Cantidad = 2, Importe = 10.5m, Fecha = new DateTime(2024, 3, 1), Pagada = true },
            new Venta { Cliente = new Cliente { Nombre = "Luis" }, Cantidad = 1, Importe = 3m, Fecha = new DateTime(2024, 4, 2), Pagada = false },
        };

        /// <summary>
        /// indice picks the sheet, since a workbook with several reports holds one sheet per
        /// report.
        /// </summary>
        static ISheet Hoja(byte[] excel, int indice = 0)
        {
            return WorkbookFactory.Create(new MemoryStream(excel)).GetSheetAt(indice);
        }

        static ICell Celda(ISheet hoja, int fila, int columna)
        {
            return hoja.GetRow(fila).GetCell(columna);
        }

        // Titulo en la fila 0, encabezados, datos con la ruta anidada y el pie tras una fila vacia;
        // una propiedad puede ir en dos columnas con distinto formato.
        [Theory]
        [InlineData(FormatoExcel.Xlsx, "Ventas")]
        [InlineData(FormatoExcel.Xls, "")]
        public void GeneraElReporteTipado(FormatoExcel formato, string titulo)
        {
            var libro = new LibroReporteExcel(formato);
            var reporte = libro.AgregarReporte(Ventas, "Hoja", titulo);
            reporte.AgregarColumna("Cliente", "Cliente.Nombre");
            reporte.AgregarColumna("Importe", "Importe", "#,##0.00");
            reporte.AgregarFormateador(new FormateadorBool("Sí", "No"));
            reporte.AgregarColumna("Pagada");
            // The same Importe property goes into a second column, this time with the format "0".
            reporte.AgregarColumna("Entero", "Importe", "0");
            reporte.SetPie("Total", 13.5m);

            var hoja = Hoja(libro.GenerarExcel());
            // f is the header row: 1 when a title takes row 0, and 0 when the title is empty.
            int f = titulo == "" ? 0 : 1;
            if (f == 1)
                Assert.Equal("Ventas", Celda(hoja, 0, 0).StringCellValue);
            Assert.Equal(new[] { "Cliente", "Importe", "Pagada", "Entero" }, new[] { Celda(hoja, f, 0).StringCellValue, Celda(hoja, f, 1).StringCellValue, Celda(hoja, f, 2).StringCellValue, Celda(hoja, f, 3).StringCellValue });
            // Data rows follow the header in list order, so the second sale sits at f + 2.
            Assert.Equal("Luis", Celda(hoja, f + 2, 0).StringCellValue);
            Assert.Equal(3, Celda(hoja, f + 2, 1).NumericCellValue);
            Assert.Equal("#,##0.00", Celda(hoja, f + 2, 1).CellStyle.GetDataFormatString());
            // The "Entero" column still stores 10.5; the format "0" only changes how it is
            // displayed.
            Assert.Equal(10.5, Celda(hoja, f + 1, 3).NumericCellValue);
            Assert.Equal("0", Celda(hoja, f + 1, 3).CellStyle.GetDataFormatString());
            // FormateadorBool turns true into the text "Sí" rather than a boolean cell.
            Assert.Equal("Sí", Celda(hoja, f + 1, 2).StringCellValue);
            // The empty row between the data and the footer is never created, so GetRow returns
            // null.
            Assert.Null(hoja.GetRow(f + 3));
            Assert.Equal("Total", Celda(hoja, f + 4, 0).StringCellValue);
            Assert.Equal(13.5, Celda(hoja, f + 4, 1).NumericCellValue);
            Assert.Equal(f + 4, hoja.LastRowNum);
        }

        // El formateador del tipo gana a la funcion de la columna y a los formatos por defecto.
        [Fact]
        public void ElFormateadorVaAntesQueLaFuncionYLosFormatos()
        {
            var libro = new LibroReporteExcel(FormatoExcel.Xlsx);
            var reporte = libro.AgregarReporte(Ventas, "Hoja");
            reporte.AgregarColumnaConFuncionFormato<DateTime>("Fecha", d => "funcion");
            reporte.AgregarColumnaConFuncionFormato<decimal>("Importe", d => "importe");
            reporte.AgregarColumna("Cantidad");
            reporte.AgregarColumna("Pagada");
            reporte.AgregarFormateador(new FormateadorFecha());

            var hoja = Hoja(libro.GenerarExcel());
            // The DateTime formatter's "2024-03" beats the column function's "funcion".
            Assert.Equal("2024-03", Celda(hoja, 1, 0).StringCellValue);
            // No decimal formatter is registered, so the column's function gives the text.
            Assert.Equal("importe", Celda(hoja, 1, 1).StringCellValue);
            // The int column gets the default format "0", and the bool column stays a real
            // boolean.
            Assert.Equal("0", Celda(hoja, 1, 2).CellStyle.GetDataFormatString());
            Assert.True(Celda(hoja, 1, 3).BooleanCellValue);
        }

        [Fact]
        public void ElErrorDeLecturaNombraLaColumna()
        {
            var libro = new LibroReporteExcel(FormatoExcel.Xls);
            // This sale has no Cliente, so reading the Cliente.Nombre path meets a null.
            var reporte = libro.AgregarReporte(new List<Venta> { new Venta() }, "Hoja");
            reporte.AgregarColumna("Cliente.Nombre");

            // The error comes out as a plain Exception naming the column, with the
            // NullReferenceException as its inner exception.
            var ex = Assert.Throws<Exception>(() => libro.GenerarExcel());
            Assert.Equal("Error al intentar obtener valor de columna Cliente.Nombre", ex.Message);
            Assert.IsType<NullReferenceException>(ex.InnerException);
        }

        [Fact]
        public void SinColumnasFalla()
        {
            var libro = new LibroReporteExcel(FormatoExcel.Xlsx);
            libro.AgregarReporte(Ventas, "Hoja");
            Assert.Throws<InvalidOperationException>(() => libro.GenerarExcel());
        }

        // Reporte de diccionarios en una segunda hoja, grabado a archivo, con fecha, nulo y una columna vacia.
        [Fact]
        public void GeneraElReporteDeDiccionarios()
        {
            var libro = new LibroReporteExcel(FormatoExcel.Xls);
            libro.AgregarReporte(Ventas, "Ventas").AgregarColumna("Cantidad");
            // In a dictionary report, column paths are dictionary keys.
            var reporte = libro.AgregarReporteDictionary(new List<IDictionary<string, object>>
            {
                new Dictionary<string, object> { { "Mes", new DateTime(2024, 3, 1) }, { "Total", null } },
            }, "Resumen", "Resumen");
            reporte.AgregarColumna("Mes");
            reporte.AgregarColumna("Suma", "Total");
            reporte.AgregarColumnaVacia("Notas");
            // GetTempFileName already creates the file, so GenerarExcel writes over an existing
            // empty file.
            string archivo = Path.GetTempFileName();
            libro.GenerarExcel(archivo);

            var hoja = Hoja(File.ReadAllBytes(archivo), 1);
            File.Delete(archivo);
            Assert.Equal("Resumen", hoja.SheetName);
            Assert.Equal("Suma", Celda(hoja, 1, 1).StringCellValue);
            Assert.Equal(new DateTime(2024, 3, 1), Celda(hoja, 2, 0).DateCellValue);
            // A date read from a dictionary gets the default format "dd/MM/yyyy".
            Assert.Equal("dd/MM/yyyy", Celda(hoja, 2, 0).CellStyle.GetDataFormatString());
            // A null value leaves a blank cell, while the empty column below gets an empty string.
            Assert.Equal(CellType.Blank, Celda(hoja, 2, 1).CellType);
            Assert.Equal("", Celda(hoja, 2, 2).StringCellValue);
        }
    }
}
