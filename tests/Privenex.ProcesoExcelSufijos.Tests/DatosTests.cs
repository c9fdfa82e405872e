/*
 * Tests that check the SQL behaviour of SintiaDA and ProcesoExcelSufijosDA against a database
 * created by AyudaSufijos.CrearBase. xUnit builds a new instance of the class for each test, so
 * every test gets its own database. Each test opens a ContextoDb, calls the data-access methods,
 * and checks the results either through the same context or, after GuardarCambios, through a new
 * one.
 */
using Privenex.ProcesoExcelSufijos.DA;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Privenex.ProcesoExcelSufijos.Tests
{
	/// <summary>
	/// El SQL que mandan SintiaDA y ProcesoExcelSufijosDA, contra una base nueva del stand-in de SQL Server
	/// </summary>
	public class DatosTests
	{
		/// <summary>
		/// Initialised per instance, so no two tests share rows.
		/// </summary>
		private readonly string cs = AyudaSufijos.CrearBase();

		/// <summary>
		/// Dotted, undotted, comma-separated or letterless forms all complete to "8471.30.12.100A".
		/// An unknown code or a wrong letter returns false but still yields the dotted form, while
		/// a hyphen or too few digits yields null.
		/// </summary>
		[Theory]
		[InlineData("84713012100", true, "8471.30.12.100A")]
		[InlineData("84713012100A", true, "8471.30.12.100A")]
		[InlineData("8471.30.12.100", true, "8471.30.12.100A")]
		[InlineData("8471,30,12,100A", true, "8471.30.12.100A")]
		[InlineData("8471.30.12.999", false, "8471.30.12.999")]
		[InlineData("8471.30.12.100B", false, "8471.30.12.100B")]
		[InlineData("8471-30.12.100", false, null)]
		[InlineData("8471301210", false, null)]
		public void ValidarNcm_AceptaCadaFormaQueEstaEnLaTablaNcm(string ncm, bool valido, string ncmCompleto)
		{
			using (var ctx = new ContextoDb(cs))
			{
				Assert.Equal(valido, new SintiaDA(ctx).ValidarNcm(ncm, out var completo));
				Assert.Equal(ncmCompleto, completo);
			}
		}

		[Fact]
		public void SelectSufijos_AgregaElCeroCeroDeCadaGrupoDeCuatroLetras()
		{
			using (var ctx = new ContextoDb(cs))
			{
				var sufijos = new SintiaDA(ctx).SelectSufijos("6109.10.00.000C");

				// The stored suffixes come first, then a "00" entry is appended for each
				// four-letter group in order of appearance, e.g. BA01/BA02 give BA00 and BB01/BB02
				// give BB00.
				Assert.Equal(new[] { "AA", "BA01", "BA02", "BB01", "BB02", "BA00", "BB00" }, sufijos.Select(s => s.SUFIJO));
				Assert.Equal("ALGODON", sufijos[1].DETALLE);
				Assert.Equal("NINGUNO", sufijos.Last().DETALLE);
			}
		}

		[Theory]
		[InlineData("AA(X)-BA01-BB00-", true)]
		// Un flag de una letra no es ninguno de los prefijos
		[InlineData("AA(X)-B-BB00-", false)]
		public void ValidarSufijos_ComparaLosPrefijosConLosDeLaPosicion(string sufijos, bool valido)
		{
			using (var ctx = new ContextoDb(cs))
			{
				// Each flag's prefix is checked against the prefixes allowed at its position for
				// this NCM.
				Assert.Equal(valido, new SintiaDA(ctx).ValidarSufijos("6109.10.00.000C", sufijos));
			}
		}

		[Fact]
		public void InsertSufijoEnArticuloCatalogo_ActualizaElArticuloQueExisteEInsertaElQueNo()
		{
			using (var ctx = new ContextoDb(cs))
			{
				var sintia = new SintiaDA(ctx);
				// ART-001 already exists and must be updated in place, while ART-NUEVO does not
				// exist and must be inserted.
				sintia.InsertSufijoEnArticuloCatalogo("001", "ART-001", "6109.10.00.000C", "AA(X)-BA01-BB02-");
				sintia.InsertSufijoEnArticuloCatalogo("001", "ART-NUEVO", "8471.30.12.100A", "AA(Y)-ZA(Z)-");

				foreach (var (articulo, ncm, sufijos) in new[] { ("ART-001", "6109.10.00.000C", "AA(X)-BA01-BB02-"), ("ART-NUEVO", "8471.30.12.100A", "AA(Y)-ZA(Z)-") })
				{
					var a = sintia.SelectArticuloCatalogo("001", articulo);
					// Both paths stamp the same user name and the current time.
					Assert.Equal((ncm, sufijos, "Proceso Sufijos"), (a.ncm, a.Sufijos, a.usuario));
					Assert.True(a.fecha.Year >= 2025);
				}
				// The row count fixes the table size, so an update that inserted a duplicate row
				// would fail here.
				Assert.Equal(3, ctx.QueryFirst<int>("SELECT COUNT(*) FROM catarticulos"));
			}
		}

		[Fact]
		public void InsertCamposSufijos_ReemplazaLasAsignacionesDelNcmYGuardarCambiosLasConfirma()
		{
			var campoOtroNcm = new CampoSufijo { NCM = "8471.30.12.100A", Sufijo = "AA", Columna = "Marca" };
			using (var ctx = new ContextoDb(cs))
			{
				var da = new ProcesoExcelSufijosDA(ctx);
				da.InsertCamposSufijos(new[]
				{
					campoOtroNcm,
					new CampoSufijo { NCM = "6109.10.00.000C", Sufijo = "AA", Columna = "Marca" },
					new CampoSufijo { NCM = "6109.10.00.000C", Sufijo = "BA01", Columna = "Tela", ValoresVerdaderos = new List<string> { "algodon", "ALGODON" } },
				});
				ctx.GuardarCambios();
				// This second call for 6109 replaces all of that NCM's committed assignments, so
				// AA and BA01 disappear while 8471's AA is untouched.
				da.InsertCamposSufijos(new[]
				{
					new CampoSufijo { NCM = "6109.10.00.000C", Sufijo = "BA02", Columna = "Composicion", EsComposicion = true, AliasComposicion = new List<string> { "POLY" }, MatcheoValoresVerdaderos = MatcheoValoresVerdaderos.Contiene, PorDefecto = true },
				});
				ctx.GuardarCambios();
				// Sin GuardarCambios, Dispose descarta lo pendiente
				da.InsertCamposSufijos(new[] { new CampoSufijo { NCM = "8471.30.12.100A", Sufijo = "ZA", Columna = "Modelo" } });
			}

			using (var ctx = new ContextoDb(cs))
			{
				var campos = new ProcesoExcelSufijosDA(ctx).SelectCampos().OrderBy(c => c.NCM).ToList();

				Assert.Equal(new[] { ("6109.10.00.000C", "BA02"), ("8471.30.12.100A", "AA") }, campos.Select(c => (c.NCM, c.Sufijo)));
				var ba02 = campos[0];
				// BA02 had no true values, so its joined string is empty, while its single alias
				// joins to "POLY".
				Assert.Equal(("Composicion", true, true, MatcheoValoresVerdaderos.Contiene, "POLY", ""), (ba02.Columna, ba02.EsComposicion, ba02.PorDefecto, ba02.MatcheoValoresVerdaderos.Value, ba02.AliasComposicionString, ba02.ValoresVerdaderosString));
				// A matching mode that was never set reads back as null, not as a default member.
				Assert.Null(campos[1].MatcheoValoresVerdaderos);
				// The true values saved for BA01 are deleted together with its assignment.
				Assert.Empty(ctx.Query<string>("SELECT ValorVerdadero FROM ValoresVerdaderosSufijosExcel"));
			}
		}
	}
}
