/*
 * The same two Venta objects and the one summary dictionary feed both passes of the format loop.
 * Each pass creates its own LibroReporteExcel, adds the typed report and then the dictionary
 * report, and calls GenerarExcel last, so every column, formatter and footer is set before the
 * file is written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Privenex.LibReporteExcel4;

namespace Privenex.LibReporteExcel4.Ejemplo
{
    class Cliente
    {
        public string Nombre { get; set; }
    }

    class Venta
    {
        public Cliente Cliente { get; set; }
        public DateTime Fecha { get; set; }
        public decimal Importe { get; set; }
        public bool Pagada { get; set; }
    }

    /// <summary>
    /// Genera ventas.xlsx y ventas.xls en la carpeta indicada (la actual por defecto), cada uno con
    /// un reporte tipado y un reporte de diccionarios
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            string carpeta = args.Length > 0 ? args[0] : ".";
            var ventas = new List<Venta>
            {
                new Venta { Cliente = new Cliente { Nombre = "Ana" }, Fecha = new DateTime(2024, 3, 1), Importe = 1250.5m, Pagada = true },
                new Venta { Cliente = new Cliente { Nombre = "Luis" }, Fecha = new DateTime(2024, 3, 2), Importe = 80m, Pagada = false },
            };
            var resumen = new List<IDictionary<string, object>>
            {
                new Dictionary<string, object> { { "Mes", "Marzo" }, { "Ventas", 2 } },
            };

            foreach (var formato in new[] { FormatoExcel.Xlsx, FormatoExcel.Xls })
            {
                var libro = new LibroReporteExcel(formato);
                var reporte = libro.AgregarReporte(ventas, "Ventas", "Ventas de marzo");
                // The title comes first and the property path second; the dotted path makes the
                // column read Nombre from each sale's Cliente.
                reporte.AgregarColumna("Cliente", "Cliente.Nombre");
                reporte.AgregarColumna("Fecha");
                reporte.AgregarColumna("Importe", "Importe", "#,##0.00");
                reporte.AgregarColumna("Pagada");
                reporte.AgregarFormateador(new FormateadorBool("Sí", "No"));
                // The footer value is a literal, not computed here; it matches the sum of the two
                // sales, 1250.5 + 80 = 1330.5, so changing the list means changing this number
                // too.
                reporte.SetPie("Total", 1330.5m);

                var reporteResumen = libro.AgregarReporteDictionary(resumen, "Resumen");
                reporteResumen.AgregarColumna("Mes");
                reporteResumen.AgregarColumna("Ventas");

                // The extension comes from the enum member's name, so FormatoExcel.Xlsx gives
                // "ventas.xlsx" and FormatoExcel.Xls gives "ventas.xls".
                string archivo = Path.Combine(carpeta, "ventas." + formato.ToString().ToLower());
                libro.GenerarExcel(archivo);
                Console.WriteLine("Generado " + archivo);
            }
        }
    }
}
