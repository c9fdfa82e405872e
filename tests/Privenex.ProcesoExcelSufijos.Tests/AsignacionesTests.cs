/*
 * Drives the suffix-assignment forms through AyudaSufijos and checks the NcmModel and CampoSufijo
 * objects, or the database rows, that result. Each Conducir call gets an action that opens a
 * window and a list of (title, action) pairs for the windows that follow. The first test edits two
 * suffixes and confirms saving with one left invalid. It checks that the mass edit reaches another
 * NCM with the same suffix, then deletes a composition. ValidarCampo is called through reflection,
 * the export runs through the save dialog, and the last test edits rows stored in a fresh
 * database.
 */
using NPOI.SS.UserModel;
using Privenex.ProcesoExcelSufijos.DA;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Privenex.ProcesoExcelSufijos.Tests
{
	/// <summary>
	/// Asignación de sufijos de un NCM, exportación de sus sufijos y "Modificar Asignaciones"
	/// </summary>
	public class AsignacionesTests
	{
		private static Sufijo S(string sufijo, string detalle) => new Sufijo { SIM = "5208.52.00.100X", SUFIJO = sufijo, DETALLE = detalle };

		/// <summary>
		/// The six suffixes are the two-letter AA and ZA plus the four-letter group BA00 to BA03,
		/// which the forms treat as one group. campos may be null, as in the export test.
		/// </summary>
		private static NcmModel Ncm5208(List<CampoSufijo> campos) => new NcmModel
		{
			Ncm = "5208.52.00.100X",
			Sufijos = new List<Sufijo> { S("AA", "MARCA"), S("BA01", "ALGODON"), S("BA02", "POLIESTER"), S("BA03", "LINO"), S("ZA", "OTRAS CARACTERISTICAS"), S("BA00", "NINGUNO") },
			CamposSufijos = campos,
			Articulos = new List<string> { "ART-1" }
		};

		/// <summary>
		/// The table's column names are the choices the assignment dialog offers, so "Marca" and
		/// "Composicion" can be picked below.
		/// </summary>
		private static FormIngresarNCM FormNcms(params NcmModel[] ncms)
		{
			var dt = new DataTable();
			foreach (var columna in new[] { "Articulo", "NCM", "Marca", "Detalle", "Composicion" })
				dt.Columns.Add(columna, typeof(string));
			return AyudaSufijos.Crear<FormIngresarNCM>(dt, ncms.ToList(), new string[0], "NCM");
		}

		/// <summary>
		/// A step for the "Asignación de sufijos" window that double-clicks the grid row for the
		/// given suffix, opening its assignment dialog.
		/// </summary>
		private static (string, Action<Form>) Editar(string sufijo) =>
			("Asignación de sufijos", f => AyudaSufijos.DobleClick<CampoSufijo>(f, c => c.Sufijo == sufijo));

		[Fact]
		public void EditarAsignaciones_DevuelveElNcmConLoEditadoYLoAplicaALosOtrosNcms()
		{
			AyudaSufijos.FormPrincipal();
			var ncm = Ncm5208(new List<CampoSufijo>());
			// otro already has BA02 mapped to "Vieja", so the mass edit must replace that entry
			// with a copy rather than add a second one.
			var otro = new NcmModel { Ncm = "6109.10.00.000C", Sufijos = new List<Sufijo> { S("AA", "MARCA"), S("BA02", "POLIESTER") }, CamposSufijos = new List<CampoSufijo> { new CampoSufijo { NCM = "6109.10.00.000C", Sufijo = "BA02", Columna = "Vieja" } } };
			// sinBA has no BA02, so the mass edit must leave it untouched.
			var sinBA = new NcmModel { Ncm = "8471.30.12.100A", Sufijos = new List<Sufijo> { S("AA", "MARCA") }, CamposSufijos = new List<CampoSufijo>() };
			(DialogResult dr, NcmModel nuevoNcm) r = default;

			using (var formNcms = FormNcms(ncm, otro, sinBA))
			{
				AyudaSufijos.Conducir(() => r = FormCamposSufijos.Mostrar(formNcms, ncm),
					Editar("AA"),
					("Asignación del sufijo AA", f =>
					{
						AyudaSufijos.Campo<ComboBox>(f, "comboColumna").SelectedItem = "Marca";
						AyudaSufijos.Campo<Button>(f, "btnAceptar").PerformClick();
					}),
					Editar("BA02"),
					("Asignación del sufijo BA02", f =>
					{
						AyudaSufijos.Campo<ComboBox>(f, "comboColumna").SelectedItem = "Composicion";
						AyudaSufijos.Campo<CheckBox>(f, "checkEsComposicion").Checked = true;
						// The alias text is one alias per line, and it comes back joined with
						// commas as "POLY,PES".
						AyudaSufijos.Campo<TextBox>(f, "textAliasComposicion").Text = "POLY\r\nPES";
						AyudaSufijos.Campo<CheckBox>(f, "checkModificarMasivo").Checked = true;
						AyudaSufijos.Campo<Button>(f, "btnAceptar").PerformClick();
					}),
					("Asignación de sufijos", f =>
					{
						// ZA sin columna queda en rojo
						var grilla = AyudaSufijos.Campo<DataGridView>(f, "dataGridView1");
						grilla.Refresh();
						// The grid lists suffixes in code order. Only ZA, which has no column, is
						// painted red.
						Assert.Equal(new[] { "AA", "BA00", "BA01", "BA02", "BA03", "ZA:Red" },
							grilla.Rows.Cast<DataGridViewRow>().Select(g => ((CampoSufijo)g.DataBoundItem).Sufijo + (g.DefaultCellStyle.BackColor == Color.Red ? ":Red" : "")));
						AyudaSufijos.Llamar(f, "btnIngresar_Click", f, EventArgs.Empty);
					}),
					// Pregunta si se guarda con sufijos invalidos
					("", f => f.DialogResult = DialogResult.Yes));
			}

			Assert.Equal(DialogResult.OK, r.dr);
			Assert.True(r.nuevoNcm.Modificado);
			// ZA, left without a column, is missing from the result. Setting BA02 as a composition
			// marks the whole BA group, but only BA02 keeps the alias.
			Assert.Equal(new[] { "AA Marca False ", "BA00 Composicion True ", "BA01 Composicion True ", "BA02 Composicion True POLY,PES", "BA03 Composicion True " },
				r.nuevoNcm.CamposSufijos.Select(c => $"{c.Sufijo} {c.Columna} {c.EsComposicion} {c.AliasComposicionString}"));
			// ModificarMasivo: el otro NCM con BA02 toma una copia, con su NCM
			var copia = otro.CamposSufijos.Single();
			Assert.Equal("6109.10.00.000C BA02 Composicion True POLY,PES", $"{copia.NCM} {copia.Sufijo} {copia.Columna} {copia.EsComposicion} {copia.AliasComposicionString}");
			Assert.True(otro.Modificado);
			Assert.False(sinBA.Modificado);
			Assert.Empty(sinBA.CamposSufijos);

			// Supr sobre un sufijo de la composición la borra en todo el grupo; cada fila guarda su descripción
			using (var formNcms = FormNcms(r.nuevoNcm))
			{
				AyudaSufijos.Conducir(() => FormCamposSufijos.Mostrar(formNcms, r.nuevoNcm),
					("Asignación de sufijos", f =>
					{
						var grilla = AyudaSufijos.Seleccionar<CampoSufijo>(f, c => c.Sufijo == "BA01");
						// Delete on BA01 clears the whole BA group: each row loses its column and
						// its composition flag but keeps the description from its suffix.
						AyudaSufijos.Llamar(f, "ProcessCmdKey", new Message(), Keys.Delete);
						Assert.Equal(new[] { "BA00 NINGUNO False ", "BA01 ALGODON False ", "BA02 POLIESTER False ", "BA03 LINO False " },
							grilla.Rows.Cast<DataGridViewRow>().Select(g => (CampoSufijo)g.DataBoundItem).Where(c => c.Sufijo.StartsWith("BA"))
								.Select(c => $"{c.Sufijo} {c.Descripcion} {c.EsComposicion} {c.Columna}"));
						f.DialogResult = DialogResult.Cancel;
					}));
			}
		}

		[Theory]
		[InlineData("por defecto", "AA,ZA")]
		[InlineData("composicion", "AA,ZA")]
		[InlineData("composicion mezclada", "AA,BA00,BA01,BA02,BA03,ZA")]
		[InlineData("columna sin valores", "AA,BA00,BA01,BA02,BA03,ZA")]
		[InlineData("valores verdaderos", "AA,ZA")]
		public void ValidarCampo_JuzgaJuntosLosSufijosDeCuatroLetrasDeUnGrupo(string caso, string invalidos)
		{
			// Only the BA group gets entries, so AA and ZA are invalid in every case. Each case
			// then decides whether all four BA entries pass together or fail together.
			var campos = new[] { "BA00", "BA01", "BA02", "BA03" }.Select(s => new CampoSufijo { NCM = "5208.52.00.100X", Sufijo = s }).ToList();
			switch (caso)
			{
				case "por defecto":
					// A single default entry (BA02) is enough to make the whole group valid.
					campos[2].PorDefecto = true;
					break;
				case "composicion":
				case "composicion mezclada":
					campos.ForEach(c => { c.Columna = "Composicion"; c.EsComposicion = true; });
					if (caso == "composicion mezclada")
						campos[3].EsComposicion = false;
					campos[3].ValoresVerdaderos = new List<string> { "LINO" };
					break;
				case "columna sin valores":
				case "valores verdaderos":
					campos.ForEach(c => { c.Columna = "Genero"; c.ValoresVerdaderos = new List<string> { c.Sufijo }; });
					if (caso == "columna sin valores")
						campos[2].ValoresVerdaderos = null;
					break;
			}

			using (var formNcms = FormNcms())
			using (var form = AyudaSufijos.Crear<FormCamposSufijos>(formNcms, Ncm5208(campos)))
			{
				// The private bindingList holds an entry for every suffix, including AA and ZA,
				// which is why they appear in the results.
				var lista = AyudaSufijos.Campo<System.ComponentModel.BindingList<CampoSufijo>>(form, "bindingList");
				Assert.Equal(invalidos, string.Join(",", lista.Where(c => !(bool)AyudaSufijos.Llamar(form, "ValidarCampo", c)).Select(c => c.Sufijo)));
			}
		}

		[Theory]
		[InlineData(".xls")]
		[InlineData(".xlsx")]
		public void ExportarSufijosAExcel_EscribeCodigoYDescripcionDeCadaSufijo(string extension)
		{
			AyudaSufijos.FormPrincipal();
			var path = Path.Combine(Path.GetTempPath(), $"sufijos-{Guid.NewGuid():N}{extension}");
			using (var formNcms = FormNcms())
			{
				AyudaSufijos.Conducir(() => FormCamposSufijos.Mostrar(formNcms, Ncm5208(null)),
					("Asignación de sufijos", f =>
					{
						AyudaSufijos.Llamar(f, "btnExportarSufijosAExcel_Click", f, EventArgs.Empty);
						f.DialogResult = DialogResult.Cancel;
					}),
					("", f =>
					{
						// The file-name box is found by its default text ending in ".xls", and the
						// temporary path is typed over it.
						Controles(f).OfType<ComboBox>().Single(c => c.Text.EndsWith(".xls")).Text = path;
						Controles(f).OfType<Button>().Single(b => b.Text == "Save").PerformClick();
					}),
					// Donde no hay con qué abrir el archivo, se muestra el error
					("?Error", f => f.DialogResult = DialogResult.OK));
			}

			using (var libro = WorkbookFactory.Create(path))
			{
				Assert.Equal(extension == ".xlsx", libro is NPOI.XSSF.UserModel.XSSFWorkbook);
				var hoja = libro.GetSheet("Hoja 1");
				// Missing rows are dropped, and everything before the header row is skipped.
				var filas = Enumerable.Range(0, hoja.LastRowNum + 1).Select(i => hoja.GetRow(i)).Where(f => f != null)
					.Select(f => $"{f.GetCell(0)?.StringCellValue}|{f.GetCell(1)?.StringCellValue}")
					.SkipWhile(f => f != "Codigo|Descripción");
				// The export is ordered by code, so BA00 comes before BA01 even though Ncm5208
				// lists it last.
				Assert.Equal(new[] { "Codigo|Descripción", "AA|MARCA", "BA00|NINGUNO", "BA01|ALGODON", "BA02|POLIESTER", "BA03|LINO", "ZA|OTRAS CARACTERISTICAS" }, filas);
			}
		}

		[Fact]
		public void ModificarAsignaciones_GrabaLoEditadoAlAceptar()
		{
			var cs = AyudaSufijos.CrearBase();
			using (var ctx = new ContextoDb(cs))
			{
				// Saves the stored assignments for 5208 before the form reads them from the
				// database.
				new ProcesoExcelSufijosDA(ctx).InsertCamposSufijos(CargarExcelTests.CamposGuardados("5208.52.00.100X"));
				ctx.GuardarCambios();
			}

			using (var form1 = new Form1())
			{
				AyudaSufijos.Conducir(() => AyudaSufijos.Llamar(form1, "btnModificarMapeo_Click", form1, EventArgs.Empty),
					("NCMs", f => AyudaSufijos.DobleClick<NcmModel>(f, n => n.Ncm == "5208.52.00.100X")),
					Editar("AA"),
					("Asignación del sufijo AA", f =>
					{
						// Sin excel la columna se escribe
						AyudaSufijos.Campo<ComboBox>(f, "comboColumna").Text = "Fabricante";
						AyudaSufijos.Campo<Button>(f, "btnAceptar").PerformClick();
					}),
					("Asignación de sufijos", f => AyudaSufijos.Llamar(f, "btnIngresar_Click", f, EventArgs.Empty)),
					("NCMs", f => AyudaSufijos.Campo<Button>(f, "btnAceptar").PerformClick()));
			}

			using (var ctx = new ContextoDb(cs))
			{
				// Only AA changes, to "Fabricante"; the other rows keep their stored values.
				// Sorting keeps the check from depending on the order SelectCampos returns.
				Assert.Equal(new[] { "AA Fabricante False", "BA00 Composicion True", "BA01 Composicion True", "BA02 Composicion True", "BA03 Composicion True", "ZA Detalle False" },
					new ProcesoExcelSufijosDA(ctx).SelectCampos("5208.52.00.100X").Select(c => $"{c.Sufijo} {c.Columna} {c.EsComposicion}").OrderBy(c => c));
			}
		}

		/// <summary>
		/// Flattens every descendant control depth-first, so controls of the save dialog can be
		/// found without knowing their field names.
		/// </summary>
		private static IEnumerable<Control> Controles(Control c) => c.Controls.Cast<Control>().SelectMany(h => new[] { h }.Concat(Controles(h)));
	}
}
