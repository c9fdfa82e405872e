using NPOI.SS.UserModel;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

namespace Privenex.ProcesoExcelSufijos
{
	/// <summary>
	/// Lee las hojas de un libro .xls o .xlsx
	/// </summary>
	public class ImportadorExcel
	{
		private readonly IWorkbook workbook;

		public ImportadorExcel(string path)
		{
			// WorkbookFactory reconoce si el archivo es .xls o .xlsx
			using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				workbook = WorkbookFactory.Create(fs);
			}
		}

		public List<string> GetNombresHojas()
		{
			return Enumerable.Range(0, workbook.NumberOfSheets).Select(i => workbook.GetSheetName(i)).ToList();
		}

		/// <summary>
		/// Devuelve la hoja como tabla: la primera fila da los nombres de las columnas, y cada celda se lee como el texto que muestra
		/// </summary>
		public DataTable GetDataTable(string nombreHoja)
		{
			var hoja = workbook.GetSheet(nombreHoja);
			var formateador = new DataFormatter();
			var evaluador = workbook.GetCreationHelper().CreateFormulaEvaluator();
			var dt = new DataTable(nombreHoja);

			var encabezado = hoja.GetRow(hoja.FirstRowNum);
			if (encabezado == null)
				return dt;

			// Indice de la celda en la hoja y columna de la tabla
			var columnas = new List<(int indice, DataColumn columna)>();
			foreach (var celda in encabezado.Cells)
			{
				columnas.Add((celda.ColumnIndex, dt.Columns.Add(formateador.FormatCellValue(celda, evaluador), typeof(string))));
			}

			for (int i = hoja.FirstRowNum + 1; i <= hoja.LastRowNum; i++)
			{
				var fila = hoja.GetRow(i);
				if (fila == null)
					continue;

				var valores = columnas.Select(c => formateador.FormatCellValue(fila.GetCell(c.indice), evaluador) ?? "").ToArray();
				// Las filas vacias no se cargan
				if (valores.All(v => v.Trim() == ""))
					continue;

				dt.Rows.Add(valores);
			}

			return dt;
		}
	}
}
