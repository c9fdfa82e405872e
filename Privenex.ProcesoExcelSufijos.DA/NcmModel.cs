/*
 * Holds one NCM code with its suffix list and field mappings, and Valido reports whether those
 * mappings are complete enough to produce each suffix group.
 */
using System.Collections.Generic;
using System.Linq;

namespace Privenex.ProcesoExcelSufijos.DA
{
    public class NcmModel
    {
        public string Ncm { get; set; }

        public List<Sufijo> Sufijos { get; set; }

        public List<CampoSufijo> CamposSufijos { get; set; }

        public bool PonerEnRojo { get; set; }

        public bool Modificado { get; set; }

        public List<string> Articulos { get; set; }

        public bool Valido()
        {
            if (string.IsNullOrWhiteSpace(Ncm))
                return false;

            // A null or empty Sufijos list counts as valid.
            if (Sufijos?.Any() != true)
                return true;

            foreach (var sufijo in Sufijos.Where(s => s.SUFIJO.Length == 2))
            {
                var m = CamposSufijos.FirstOrDefault(c => c.Sufijo == sufijo.SUFIJO);

                if (m == null)
                    return false;

                if (string.IsNullOrWhiteSpace(m.Columna))
                    return false;
            }

            foreach (var grupo in Sufijos.Where(s => s.SUFIJO.Length == 4).GroupBy(s => s.SUFIJO.Substring(0, 2)))
            {
                // Only fields whose suffix equals one of the group's four-letter suffixes count
                // here, unlike the prefix match used when generating.
                var campos = CamposSufijos.Where(c => grupo.Select(g => g.SUFIJO).Contains(c.Sufijo)).ToList();

                // A group mixing composition and non-composition fields is invalid; an
                // all-composition group passes without further checks.
                if (campos.Any(c => c.EsComposicion))
                {
                    if (campos.All(c => c.EsComposicion))
                        continue;

                    return false;
                }
                // A group with a default field passes; without one it needs at least one field,
                // and every field not ending in 00 needs a column and at least one true-value.
                if (campos.Any(c => c.PorDefecto) == false)
                {
                    if (campos.Any() == false)
                        return false;

                    if (campos.Any(c => c.Sufijo.EndsWith("00") == false && (string.IsNullOrWhiteSpace(c.Columna) || c.ValoresVerdaderos?.Any() != true)))
                        return false;
                }
            }

            return true;
        }
    }
}
