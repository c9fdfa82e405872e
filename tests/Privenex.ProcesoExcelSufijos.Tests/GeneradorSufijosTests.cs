using Privenex.ProcesoExcelSufijos.DA;
using System.Collections.Generic;
using System.Data;
using Xunit;

namespace Privenex.ProcesoExcelSufijos.Tests
{
	/// <summary>
	/// Reglas de GeneradorSufijos.GenerarSufijos sobre una fila del excel
	/// </summary>
	public class GeneradorSufijosTests
	{
		private static Sufijo S(string sufijo, string detalle) => new Sufijo { SUFIJO = sufijo, DETALLE = detalle };

		private static readonly NcmModel ncm = new NcmModel
		{
			Ncm = "5208.52.00.100X",
			Sufijos = new List<Sufijo> { S("AA", "MARCA"), S("ZA", "MEDIDA"), S("BA01", "ALGODON"), S("BA02", "POLIESTER"), S("BA03", "LINO"), S("BA00", "NINGUNO"), S("BB01", "HOMBRE"), S("BB02", "MUJER"), S("BB00", "NINGUNO") },
			CamposSufijos = new List<CampoSufijo>
			{
				new CampoSufijo { Sufijo = "AA", Columna = "Marca" },
				new CampoSufijo { Sufijo = "ZA", Columna = "Medida" },
				// Composición con un alias en BA01
				new CampoSufijo { Sufijo = "BA01", Columna = "Composicion", EsComposicion = true, AliasComposicion = new List<string> { "Cotton" } },
				new CampoSufijo { Sufijo = "BA02", Columna = "Composicion", EsComposicion = true },
				new CampoSufijo { Sufijo = "BA03", Columna = "Composicion", EsComposicion = true },
				new CampoSufijo { Sufijo = "BA00", Columna = "Composicion", EsComposicion = true },
				// Valores verdaderos, y BB00 por defecto
				new CampoSufijo { Sufijo = "BB01", Columna = "Genero", MatcheoValoresVerdaderos = MatcheoValoresVerdaderos.Exacto, ValoresVerdaderos = new List<string> { "Hombre", "Masculino" } },
				new CampoSufijo { Sufijo = "BB02", Columna = "Genero", MatcheoValoresVerdaderos = MatcheoValoresVerdaderos.Contiene, ValoresVerdaderos = new List<string> { "mujer" } },
				new CampoSufijo { Sufijo = "BB00", PorDefecto = true },
			}
		};

		[Theory]
		// Z: el mayor número, redondeado hacia arriba; composición: el segundo porcentaje; Exacto sin importar mayusculas
		[InlineData("ACME", "Tela 12,5 x 40", "60% algodón 40% poliéster", "Masculino", "AA(ACME)-ZA(000040)-BA02-BB01-")]
		// Texto vacio, sin número; el segundo porcentaje por alias; Contiene
		[InlineData("", "sin medida", "50% LANA 30% COTTON 20% SEDA", "ropa de MUJER", "AA()-ZA(000000)-BA01-BB02-")]
		// Un solo material cae en "00"; ningún valor verdadero da el por defecto; el punto también es decimal
		[InlineData("X", "1.5", "100% LINO", "otro", "AA(X)-ZA(000002)-BA00-BB00-")]
		// Porcentajes con punto decimal
		[InlineData("X", "2", "60.5% ALGODON 39.5% POLIESTER", "Hombre", "AA(X)-ZA(000002)-BA02-BB01-")]
		// Todos con el mismo porcentaje: ese grupo; Exacto no acepta el valor contenido
		[InlineData("X", "3,2", "50% LINO 50% SEDA", "Hombre joven", "AA(X)-ZA(000004)-BA03-BB00-")]
		// Un material que ningún sufijo nombra cae en "00"
		[InlineData("X", "0", "60% ALGODON 40% SEDA", "hombre", "AA(X)-ZA(000000)-BA00-BB01-")]
		public void GenerarSufijos_AplicaLasReglasDeCadaSufijo(string marca, string medida, string composicion, string genero, string esperado)
		{
			var dt = new DataTable();
			foreach (var columna in new[] { "Articulo", "Marca", "Medida", "Composicion", "Genero" })
				dt.Columns.Add(columna, typeof(string));
			var fila = dt.Rows.Add("ART-1", marca, medida, composicion, genero);

			Assert.Equal(esperado, new GeneradorSufijos(new[] { ncm }).GenerarSufijos(ncm.Ncm, fila));
		}
	}
}
