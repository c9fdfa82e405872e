/*
 * Reads and rewrites the suffix configuration of each code through the shared database context:
 * field rows in CamposSufijosExcel, plus true values and composition aliases in two child tables
 * keyed by NCM and Sufijo. Both SelectCampos overloads run the field query first and then fill
 * each field's ValoresVerdaderos and AliasComposicion lists, so the fields come back with their
 * child lists filled. InsertCamposSufijos works one code at a time: it clears that code's rows and
 * then writes each field followed by its child rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Privenex.ProcesoExcelSufijos.DA
{
    public class ProcesoExcelSufijosDA
    {
        readonly ContextoDb db;

        public ProcesoExcelSufijosDA(ContextoDb db)
        {
            // A missing context fails here at construction instead of on the first query.
            this.db = db ?? throw new ArgumentNullException(nameof(db));
        }

        /// <summary>
        /// Loads every field together with its true values and aliases, running two extra queries
        /// per field.
        /// </summary>
        public List<CampoSufijo> SelectCampos()
        {
            List<CampoSufijo> campos = db.Query<CampoSufijo>("SELECT * FROM CamposSufijosExcel").ToList();
            foreach (CampoSufijo c in campos)
            {
                // Child rows are matched on both NCM and Sufijo, so the same suffix used under two
                // codes keeps separate lists.
                c.ValoresVerdaderos = db.Query<string>("SELECT ValorVerdadero FROM ValoresVerdaderosSufijosExcel WHERE NCM=@NCM AND Sufijo=@Sufijo", new { c.NCM, c.Sufijo }).ToList();
                c.AliasComposicion = db.Query<string>("SELECT Valor FROM AliasComposicionSufijosExcel WHERE NCM=@NCM AND Sufijo=@Sufijo", new { c.NCM, c.Sufijo }).ToList();
            }
            return campos;
        }

        /// <summary>
        /// Same loading as the overload above, limited to one code; a code with no rows gives an
        /// empty list and runs no child queries.
        /// </summary>
        public List<CampoSufijo> SelectCampos(string Ncm)
        {
            List<CampoSufijo> campos = db.Query<CampoSufijo>("SELECT * FROM CamposSufijosExcel WHERE NCM=@Ncm", new { Ncm }).ToList();
            foreach (CampoSufijo c in campos)
            {
                c.ValoresVerdaderos = db.Query<string>("SELECT ValorVerdadero FROM ValoresVerdaderosSufijosExcel WHERE NCM=@NCM AND Sufijo=@Sufijo", new { c.NCM, c.Sufijo }).ToList();
                c.AliasComposicion = db.Query<string>("SELECT Valor FROM AliasComposicionSufijosExcel WHERE NCM=@NCM AND Sufijo=@Sufijo", new { c.NCM, c.Sufijo }).ToList();
            }
            return campos;
        }

        /// <summary>
        /// Replaces the whole configuration of each code present in the input; codes that are not
        /// present stay untouched.
        /// </summary>
        public void InsertCamposSufijos(IEnumerable<CampoSufijo> campoSufijos)
        {
            // Grouping by NCM means each code is deleted once even when its fields are spread
            // through the input; an empty input runs no statement.
            foreach (var gruposPorNcm in campoSufijos.GroupBy(c => c.NCM))
            {
                // Child rows are deleted before fields, so no true value or alias is left pointing
                // to a removed field.
                db.Execute("DELETE FROM ValoresVerdaderosSufijosExcel WHERE NCM=@Ncm", new { Ncm = gruposPorNcm.Key });
                db.Execute("DELETE FROM AliasComposicionSufijosExcel WHERE NCM=@Ncm", new { Ncm = gruposPorNcm.Key });
                db.Execute("DELETE FROM CamposSufijosExcel WHERE NCM=@Ncm", new { Ncm = gruposPorNcm.Key });

                foreach (var campoSufijo in gruposPorNcm)
                {
                    // Only the field's own columns go here; its two lists are written to the child
                    // tables just below.
                    db.Execute("INSERT INTO CamposSufijosExcel ([NCM],[Sufijo],[Columna],[PorDefecto],[MatcheoValoresVerdaderos],[EsComposicion]) VALUES (@NCM,@Sufijo,@Columna,@PorDefecto,@MatcheoValoresVerdaderos,@EsComposicion)",
new { campoSufijo.NCM, campoSufijo.Sufijo, campoSufijo.Columna, campoSufijo.PorDefecto, campoSufijo.MatcheoValoresVerdaderos, campoSufijo.EsComposicion });

                    // A null list writes nothing, the same as an empty one, so after a reload
                    // SelectCampos returns an empty list where null was passed in.
                    if (campoSufijo.ValoresVerdaderos != null)
                    {
                        // Duplicates that differ only in case under the current culture are stored
                        // once.
                        foreach (var valorVerdadero in campoSufijo.ValoresVerdaderos.Distinct(StringComparer.CurrentCultureIgnoreCase))
                        {
                            db.Execute(
                                "INSERT INTO [dbo].[ValoresVerdaderosSufijosExcel] (NCM,Sufijo,ValorVerdadero) VALUES (@NCM,@Sufijo,@ValorVerdadero)",
                                new { campoSufijo.NCM, campoSufijo.Sufijo, ValorVerdadero = valorVerdadero });
                        }
                    }

                    if (campoSufijo.AliasComposicion != null)
                    {
                        // Aliases are deduplicated the same way as true values.
                        foreach (var alias in campoSufijo.AliasComposicion.Distinct(StringComparer.CurrentCultureIgnoreCase))
                        {
                            db.Execute(
                                "INSERT INTO [dbo].[AliasComposicionSufijosExcel] (NCM,Sufijo,Valor) VALUES (@NCM,@Sufijo,@Valor)",
                                new { campoSufijo.NCM, campoSufijo.Sufijo, Valor = alias });
                        }
                    }
                }
            }
        }
    }
}
