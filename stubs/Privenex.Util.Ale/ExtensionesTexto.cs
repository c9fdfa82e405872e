// Stand-in: replaces the maker's utility library Privenex.Util.Ale, which is not here. Only the
// member the program calls.
using System.Globalization;
using System.Linq;
using System.Text;

namespace Privenex.Util.Ale
{
    public static class ExtensionesTexto
    {
        /// <summary>
        /// Devuelve el texto sin tildes ni diéresis: "algodón" da "algodon".
        /// </summary>
        public static string SacarTildes(this string texto)
        {
            if (texto == null)
                return null;
            var sinMarcas = texto.Normalize(NormalizationForm.FormD)
                .Where(c => CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark);
            return new string(sinMarcas.ToArray()).Normalize(NormalizationForm.FormC);
        }
    }
}
