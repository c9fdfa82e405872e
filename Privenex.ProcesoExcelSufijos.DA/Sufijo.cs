/*
 * Suffix record; SintiaDA treats the first two SUFIJO characters as its flag.
 */
namespace Privenex.ProcesoExcelSufijos.DA
{
    public class Sufijo
    {
        public string SIM { get; set; }
        public string SUFIJO { get; set; }
        public string NORMA { get; set; }
        public string DETALLE { get; set; }

    }
}
