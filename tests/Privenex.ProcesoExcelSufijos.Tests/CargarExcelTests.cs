/*
 * Tests that write a small Excel workbook in both the legacy and the OOXML format, read it back
 * through ImportadorExcel, and then run Form1's whole load flow against a freshly created
 * database. CrearLibro writes the workbook to a temp file. CamposGuardados supplies the saved
 * suffix assignments, which the flow test inserts and commits before any dialog opens. The flow
 * test passes AyudaSufijos.Conducir the chained stages together with a list of labelled form
 * actions, in the order the dialogs are expected. A new context then reads back what was stored
 * for each article.
 */
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Privenex.ControlesPersonalisados;
using Privenex.ProcesoExcelSufijos.DA;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Privenex.ProcesoExcelSufijos.Tests
{
	/// <summary>
	/// "Cargar Excel": el libro, las hojas y los dialogos del flujo de carga, con el stand-in de SQL Server
	/// </summary>
	public class CargarExcelTests
	{
		/// <summary>
		/// Libro con una hoja vacia y la hoja "Articulos": los NCM de ART-100 y ART-200 son números, con una fila en blanco en el medio
		/// </summary>
		private static string CrearLibro(string extension)
		{
			// Only "xls" selects HSSF and any other extension gets XSSF, so both theory cases
			// cover the same rows in each format.
			IWorkbook libro = extension == "xls" ? (IWorkbook)new HSSFWorkbook() : new XSSFWorkbook();
			// An empty sheet comes first, so "Articulos" is not at index 0 and the sheet list must
			// keep workbook order.
			libro.CreateSheet("Otra");
			var hoja = libro.CreateSheet("Articulos");
			// ART-001 has a text NCM, ART-100 and ART-200 have numeric NCM cells, the all-blank
			// row must be skipped, and ART-300 has an NCM that cannot be completed.
			var filas = new[]
			{
				new object[] { "Articulo", "NCM", "Marca", "Detalle", "Composicion" },
				new object[] { "ART-001", "5208.52.00.100X", "ACME", "Tela 1,5 m", "60% ALGODON 40% POLIESTER" },
				new object[] { "ART-100", 52085200100d, "ACME", "Ancho 150", "100% LINO" },
				new object[] { "", "", "", "", "" },
				new object[] { "ART-200", 84713012100d, "HP", "", null },
				new object[] { "ART-300", "1234", "X", "", "" },
			};
			for (int i = 0; i < filas.Length; i++)
			{
				var fila = hoja.CreateRow(i);
				for (int j = 0; j < filas[i].Length; j++)
				{
					// Doubles become numeric cells and strings become text cells. A null creates
					// no cell at all, so ART-200 has no Composicion cell while its empty strings
					// still exist as empty text cells.
					if (filas[i][j] is double d)
						fila.CreateCell(j).SetCellValue(d);
					else if (filas[i][j] != null)
						fila.CreateCell(j).SetCellValue((string)filas[i][j]);
				}
			}
			// The "N" Guid format gives each theory case its own file, so the xls and xlsx runs
			// never share a path.
			var path = Path.Combine(Path.GetTempPath(), $"sufijos-{Guid.NewGuid():N}.{extension}");
			// Disposing the stream flushes the workbook to disk before the path is handed to
			// ImportadorExcel.
			using (var fs = File.Create(path))
				libro.Write(fs);
			return path;
		}

		/// <summary>
		/// Asignaciones guardadas del NCM 5208.52.00.100X: AA y ZA por columna, BA por composición
		/// </summary>
		internal static List<CampoSufijo> CamposGuardados(string ncm) => new List<CampoSufijo>
		{
			new CampoSufijo { NCM = ncm, Sufijo = "AA", Columna = "Marca" },
			new CampoSufijo { NCM = ncm, Sufijo = "ZA", Columna = "Detalle" },
			new CampoSufijo { NCM = ncm, Sufijo = "BA00", Columna = "Composicion", EsComposicion = true },
			new CampoSufijo { NCM = ncm, Sufijo = "BA01", Columna = "Composicion", EsComposicion = true },
			new CampoSufijo { NCM = ncm, Sufijo = "BA02", Columna = "Composicion", EsComposicion = true },
			new CampoSufijo { NCM = ncm, Sufijo = "BA03", Columna = "Composicion", EsComposicion = true },
		};

		[Theory]
		[InlineData("xls")]
		[InlineData("xlsx")]
		public void ImportadorExcel_LeeCadaCeldaComoElTextoQueMuestra(string extension)
		{
			var importador = new ImportadorExcel(CrearLibro(extension));

			Assert.Equal(new[] { "Otra", "Articulos" }, importador.GetNombresHojas());
			var dt = importador.GetDataTable("Articulos");
			Assert.Equal(new[] { "Articulo", "NCM", "Marca", "Detalle", "Composicion" }, dt.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
			// Only four rows come back from five data rows, because the blank row is dropped.
			Assert.Equal(new[] { "ART-001", "ART-100", "ART-200", "ART-300" }, dt.Rows.Cast<DataRow>().Select(r => r[0]));
			// The numeric cell 84713012100d reads back as the text "84713012100" with no exponent.
			// Both the missing cell and the empty text cell read back as "".
			Assert.Equal(new object[] { "ART-200", "84713012100", "HP", "", "" }, dt.Rows[2].ItemArray);
		}

		[Theory]
		// Con depurar, lo que se graba directo solo va al log; la lista de preguntas graba igual
		[InlineData(false, true, "AA(ACME)-ZA(000150)-BA00-", "AA(ACME)-ZA(000002)-BA02-")]
		[InlineData(true, true, null, "AA(ACME)-ZA(000002)-BA02-")]
		// Cancelar la lista de preguntas no graba nada del catalogo
		[InlineData(false, false, null, "AA(SIN MARCA)-ZA(TELA)-BA01")]
		public void CargarExcel_GrabaLosSufijosDeCadaArticulo(bool depurar, bool aceptarPreguntas, string sufijosArt100, string sufijosArt001)
		{
			// Assignments are committed with GuardarCambios before the form reads them, because a
			// context disposed without it discards pending changes.
			var cs = AyudaSufijos.CrearBase();
			using (var ctx = new ContextoDb(cs))
			{
				new ProcesoExcelSufijosDA(ctx).InsertCamposSufijos(CamposGuardados("5208.52.00.100X"));
				ctx.GuardarCambios();
			}
			var path = CrearLibro("xlsx");

			var pasos = new List<(string, Action<Form>)>
			{
				("Seleccionar hoja", f =>
				{
					AyudaSufijos.Campo<ComboBox>(f, "comboHojas").SelectedItem = "Articulos";
					AyudaSufijos.Campo<Button>(f, "btnAceptar").PerformClick();
				}),
				("Seleccionar columnas", f =>
				{
					var catalogos = AyudaSufijos.Campo<ComboBox>(f, "comboCatalogo");
					// Single throws unless exactly one catalog with idcatalogo "001" is offered.
					catalogos.SelectedItem = catalogos.Items.Cast<CatalogoSintia>().Single(c => c.idcatalogo == "001");
					AyudaSufijos.Campo<ComboBox>(f, "comboNroArticulo").SelectedItem = "Articulo";
					AyudaSufijos.Campo<ComboBox>(f, "comboNcm").SelectedItem = "NCM";
					AyudaSufijos.Campo<Button>(f, "btnAceptar").PerformClick();
				}),
				("NCMs", f =>
				{
					// 8471 no tiene asignación: en rojo, y no se graba
					var ncms = AyudaSufijos.Campo<DataGridView>(f, "dataGridView1").Rows.Cast<DataGridViewRow>().Select(r => (NcmModel)r.DataBoundItem);
					// ART-001's text NCM and ART-100's numeric one collapse into the single 5208
					// entry, while ART-300's "1234" appears only in the invalid list.
					Assert.Equal(new[] { "5208.52.00.100X:False", "8471.30.12.100A:True" }, ncms.Select(n => $"{n.Ncm}:{n.PonerEnRojo}"));
					Assert.Equal(new[] { "1234" }, AyudaSufijos.Campo<ListBox>(f, "listInvalidos").Items.Cast<string>());
					AyudaSufijos.Campo<CheckBox>(f, "checkDepurar").Checked = depurar;
					AyudaSufijos.Campo<Button>(f, "btnAceptar").PerformClick();
				}),
				("Articulos con sufijos", f =>
				{
					// Only ART-001, which already has catalog suffixes, is listed for
					// confirmation. Single fails if ART-100 or any other article also shows up.
					var fila = AyudaSufijos.Campo<DataGridView>(f, "dataGridView1").Rows.Cast<DataGridViewRow>().Single();
					var articulo = (ArticuloPregunta)fila.DataBoundItem;
					Assert.Equal("ART-001 AA(ACME)-ZA(000002)-BA02- AA(SIN MARCA)-ZA(TELA)-BA01", $"{articulo.NroArticulo} {articulo.SufijosExcel} {articulo.SufijosCatalogo}");
					// Writing the cell must push the value into the bound ArticuloPregunta at
					// once, which the following assert checks.
					fila.Cells["ColGrabar"].Value = true;
					Assert.True(articulo.Grabar);
					AyudaSufijos.Campo<Button>(f, aceptarPreguntas ? "btnAceptar" : "btnCancelar").PerformClick();
				}),
			};
			if (aceptarPreguntas)
				pasos.Add(("Todo OK", f => f.DialogResult = DialogResult.OK));

			using (var form1 = new Form1())
			using (var progreso = new ProgressDialog("", FormStartPosition.CenterScreen))
			{
				AyudaSufijos.Campo<OpenFileDialog>(form1, "openFileDialog1").FileName = path;
				AyudaSufijos.Conducir(() =>
				{
					// Las etapas de btnCargarExcel_Click, en el orden en que las une
					var (ok, dt) = ((bool, DataTable))AyudaSufijos.Llamar(form1, "ImportarExcel", path);
					var r = ((bool, List<NcmModel>, IEnumerable<string>, string))AyudaSufijos.Llamar(form1, "ProcesarNcms", dt, progreso);
					var (result, ncms, dep) = FormIngresarNCM.Mostrar(dt, r.Item2, r.Item3, r.Item4);
					Assert.Equal(DialogResult.OK, result);
					AyudaSufijos.Llamar(form1, "GuardarTodo", dt, ncms, dep, progreso);
				}, pasos.ToArray());
			}

			// A new context proves the values were committed, not merely pending in the context
			// used by the flow.
			using (var ctx = new ContextoDb(cs))
			{
				var sintiaDA = new SintiaDA(ctx);
				// The null-conditional is needed because in two of the cases ART-100 is never
				// stored.
				Assert.Equal(sufijosArt100, sintiaDA.SelectArticuloCatalogo("001", "ART-100")?.Sufijos);
				Assert.Equal(sufijosArt001, sintiaDA.SelectArticuloCatalogo("001", "ART-001").Sufijos);
				// ART-200's NCM has no saved assignment, so nothing is written for it in any case.
				Assert.Null(sintiaDA.SelectArticuloCatalogo("001", "ART-200"));
			}
		}
	}
}
