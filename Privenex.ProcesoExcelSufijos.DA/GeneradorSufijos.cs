/*
 * Builds a hyphen-separated suffix string for one spreadsheet row from the suffix definitions of
 * the row's NCM code. The constructor indexes the models by code. GenerarSufijos first emits every
 * two-letter suffix with a bracketed value taken from its mapped column, then at most one
 * four-letter suffix per two-character prefix. A four-letter suffix is chosen either by parsing a
 * percentage composition text or by matching cell values against each field's true-values, with a
 * fallback when nothing matches. The local append helpers share one builder and a first-item flag,
 * so output order follows loop order.
 */
using Privenex.Util.Ale;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Privenex.ProcesoExcelSufijos.DA
{
    public class GeneradorSufijos
    {
        readonly Dictionary<string, NcmModel> ncmModels;
        readonly CultureInfo culturaArg = new CultureInfo("es-AR");
        readonly Regex regexSufijoZ = new Regex(@"[0-9]+([\.\,][0-9]+)?");
        readonly Regex regexComposicion = new Regex(@"([0-9]+([\.\,][0-9]+)?)%([^0-9]*)");

        public GeneradorSufijos(IEnumerable<NcmModel> ncmModels)
        {
            if (ncmModels == null)
                throw new ArgumentNullException(nameof(ncmModels));

            // ToDictionary throws ArgumentException when two models share the same Ncm, so each
            // code must appear once.
            this.ncmModels = ncmModels.ToDictionary(n => n.Ncm);
        }

        /// <summary>
        /// Returns null for an unknown code, unlike GenerarSufijos, whose dictionary indexer throws
        /// KeyNotFoundException for one.
        /// </summary>
        public NcmModel GetNcmModel(string ncm)
        {
            if (ncmModels.TryGetValue(ncm, out NcmModel ncmModel))
                return ncmModel;
            else
                return null;
        }

        /// <summary>
        /// Result shape is like ZA(000031)-CO(ROJO)-TE01- and always ends with a hyphen; it is just
        /// "-" when nothing is appended.
        /// </summary>
        public string GenerarSufijos(string ncm, DataRow dataRow)
        {
            var ncmModel = ncmModels[ncm];

            // Distinct keeps first-appearance order, so four-letter groups are emitted in the
            // order their first suffix appears in Sufijos.
            var prefijos4Letras = ncmModel.Sufijos.Where(n => n.SUFIJO.Length == 4).Select(n => n.SUFIJO.Substring(0, 2)).Distinct().ToList();
            var sufijos2 = ncmModel.Sufijos.Where(n => n.SUFIJO.Length == 2).Select(n => n.SUFIJO).ToList();

            var sb = new StringBuilder();
            // Shared by both helpers: the first appended item gets no leading hyphen, and every
            // later one does.
            var primero = true;

            void AppendSufijo2Letras(string sufijo, string contenido)
            {
                if (primero)
                    primero = false;
                else
                    sb.Append("-");

                sb.Append($"{sufijo}({contenido})");
            };

            void AppendSufijo4Letras(string sufijo)
            {
                if (primero)
                    primero = false;
                else
                    sb.Append("-");

                sb.Append($"{sufijo}");
            };

            foreach (var sufijo2Letras in sufijos2)
            {
                var campo = ncmModel.CamposSufijos.FirstOrDefault(c => c.Sufijo == sufijo2Letras);
                // A two-letter suffix with no mapped field, or whose column is absent from the
                // table, is skipped without output.
                if (campo != null && dataRow.Table.Columns.Contains(campo.Columna))
                {
                    string valor = dataRow[campo.Columna].ToString();

                    // Z suffixes take the largest number in the text, rounded up and zero-padded
                    // to six digits; "12,5 x 30.2" gives 12.5 and 30.2, ceiling 31, content
                    // 000031, and text without digits gives 000000.
                    if (sufijo2Letras[0] == 'Z')
                    {
                        decimal maxValor = 0;
                        // Each match is read as es-AR first (comma decimal, no thousands
                        // separator) and falls back to invariant culture (dot decimal) when that
                        // fails; matches that parse under neither are ignored.
                        foreach (Match match in regexSufijoZ.Matches(valor))
                        {
                            if (decimal.TryParse(match.Value, NumberStyles.AllowDecimalPoint, culturaArg, out decimal t))
                            {
                                if (t > maxValor)
                                    maxValor = t;
                            }
                            else if (decimal.TryParse(match.Value, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal t2))
                            {
                                if (t2 > maxValor)
                                    maxValor = t2;
                            }
                        }
                        AppendSufijo2Letras(sufijo2Letras, ((int)Math.Ceiling(maxValor)).ToString().PadLeft(6, '0'));
                    }
                    else
                    {
                        // Other two-letter suffixes copy the cell text unchanged, which is empty
                        // for DBNull.
                        AppendSufijo2Letras(sufijo2Letras, valor);
                    }
                }
            }

            foreach (var prefijo in prefijos4Letras)
            {
                // Fields are matched on the first two characters of their suffix, so this includes
                // any field in CamposSufijos with the prefix, not only those listed in Sufijos.
                IEnumerable<CampoSufijo> camposSufijos = ncmModel.CamposSufijos.Where(c => c.Sufijo.Substring(0, 2) == prefijo);

                var campoComposicion = camposSufijos.FirstOrDefault(c => c.EsComposicion);
                if (campoComposicion != null)
                {
                    // If the composition column is missing, nothing at all is appended for this
                    // prefix.
                    if (dataRow.Table.Columns.Contains(campoComposicion.Columna))
                    {
                        var valor = (Convert.ToString(dataRow[campoComposicion.Columna]) ?? "");
                        valor = valor.SacarTildes().ToUpper();
                        var matches = new List<(decimal porcentaje, string nombre)>();

                        foreach (Match match in regexComposicion.Matches(valor))
                        {
                            var porcentajeString = match.Groups[1].Value;

                            decimal porcentaje = 0;
                            // Comma or dot decimal, as for Z suffixes.
                            if (decimal.TryParse(porcentajeString, NumberStyles.AllowDecimalPoint, culturaArg, out decimal t1))
                            {
                                porcentaje = t1;
                            }
                            else if (decimal.TryParse(porcentajeString, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal t2))
                            {
                                porcentaje = t2;
                            }

                            // Group 3 runs from the % sign up to the next digit, so "60% ALGODON
                            // 40% POLIESTER" yields (60, ALGODON) and (40, POLIESTER); a
                            // percentage with no following name is dropped.
                            string nombre = match.Groups[3].Value?.Trim();

                            if (string.IsNullOrEmpty(nombre) == false)
                                matches.Add((porcentaje, nombre));
                        }

                        // A single-component composition, or any component at 100 or more, skips
                        // matching and falls through to the prefix-plus-00 suffix.
                        if (matches.Count > 1)
                        {
                            if (matches.Any(m => m.porcentaje >= 100) == false)
                            {
                                var gruposPorPorcentaje = matches
                                    .GroupBy(m => m.porcentaje)
                                    .OrderByDescending(g => g.Key);

                                // Takes the second-highest percentage group, the secondary
                                // components; in the example above that is 40 with POLIESTER. If
                                // every component shares one percentage, that single group is used
                                // instead.
                                var maxPorcentajeSecundarios =
                                    gruposPorPorcentaje.Count() > 1 ?
                                    gruposPorPorcentaje.Skip(1).First() :
                                    gruposPorPorcentaje.First();

                                // Fields are tried in descending suffix order; DETALLE is compared
                                // as stored, while aliases are normalized like the composition
                                // text before an exact comparison.
                                foreach (var campo in camposSufijos.OrderByDescending(c => c.Sufijo))
                                {
                                    // Si el sufijo termina en 00, lo ponemos sí o sí
                                    if (campo.Sufijo.EndsWith("00"))
                                    {
                                        AppendSufijo4Letras(campo.Sufijo);
                                        // The goto skips the fallback append below, so exactly one
                                        // four-letter suffix is added for this prefix.
                                        goto siguiente;
                                    }
                                    foreach (var matchSecundario in maxPorcentajeSecundarios)
                                    {
                                        var nombreValorSufijo = ncmModel.Sufijos.FirstOrDefault(s => s.SUFIJO == campo.Sufijo)?.DETALLE;
                                        // Comparamos el nombre del match de composicion con los que estan mencionadas en el campo del sufijo
                                        if (nombreValorSufijo?.Contains(matchSecundario.nombre) != true)
                                        {
                                            // Si no estan, comparamos con los alias
                                            if (campo.AliasComposicion?.Select(a => a.SacarTildes().ToUpper()).Contains(matchSecundario.nombre) != true)
                                            {
                                                continue;
                                            }
                                        }
                                        AppendSufijo4Letras(campo.Sufijo);
                                        goto siguiente;
                                    }
                                }
                            }
                        }

                        // Reached when no field matched or the composition was not usable; the
                        // suffix is built from the prefix even if no field with it is defined.
                        AppendSufijo4Letras(campoComposicion.Sufijo.Substring(0, 2) + "00");
                    }
                }
                else
                {
                    // Columns are scanned in table order and, within a column, fields in
                    // CamposSufijos order; the first field whose true-values match is appended and
                    // ends this prefix.
                    foreach (DataColumn columna in dataRow.Table.Columns)
                    {
                        // Filtrar los campos que matchean con esta columna, en donde hay un sufijo para cada valor verdadero
                        foreach (var campo in camposSufijos.Where(c => c.Columna == columna.ColumnName))
                        {
                            string valor = (Convert.ToString(dataRow[columna.ColumnName]) ?? "");
                            valor = valor.SacarTildes().ToUpper();
                            if (campo.MatcheoValoresVerdaderos == MatcheoValoresVerdaderos.Contiene)
                            {
                                // Substring match after normalization, so an empty true-value
                                // matches any cell; a null ValoresVerdaderos never matches.
                                if (campo.ValoresVerdaderos?.Select(s => s.SacarTildes().ToUpper()).Any(v => valor.Contains(v)) != true)
                                    continue;

                                AppendSufijo4Letras(campo.Sufijo);
                                goto siguiente;
                            }
                            else
                            {
                                // Exact mode: the normalized cell must equal one normalized
                                // true-value.
                                if (campo.ValoresVerdaderos?.Select(s => s.SacarTildes().ToUpper()).Contains(valor) == true)
                                {
                                    AppendSufijo4Letras(campo.Sufijo);
                                    goto siguiente;
                                }
                            }
                        }
                    }

                    // Si no matchea nigun valor verdadero, agregamos el sufijo de por defecto, si existe
                    var sufijoPorDefecto = camposSufijos.FirstOrDefault(c => c.PorDefecto)?.Sufijo;
                    // When nothing matched and no field is marked as default, this prefix
                    // contributes nothing.
                    if (string.IsNullOrWhiteSpace(sufijoPorDefecto) == false)
                    {
                        AppendSufijo4Letras(sufijoPorDefecto);
                    }
                }

            siguiente:;
            }

            // Added unconditionally, so the result ends with a hyphen even when no suffix was
            // appended.
            sb.Append("-");

            return sb.ToString();
        }

    }
}
