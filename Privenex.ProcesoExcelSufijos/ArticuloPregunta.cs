/*
 * Pairs an article's NCM and suffixes read from Excel with the catalog's, plus a save flag.
 */
using System.Security.Cryptography;

namespace Privenex.ProcesoExcelSufijos
{
    public class ArticuloPregunta
    {

        public string Catalogo { get; set; }
        public string NroArticulo { get; set; }
        public string NcmExcel { get; set; }
        public string SufijosExcel { get; set; }
        public string NcmCatalogo { get; set; }
        public string SufijosCatalogo { get; set; }
        public bool SufijosExcelInvalidos { get; set; }

        /// <summary>
        /// Inverse of Grabar with no storage of its own.
        /// </summary>
        public bool NoGrabar { get { return !Grabar; } set { Grabar = !value; } }
        public bool Grabar { get; set; }
    }
}
