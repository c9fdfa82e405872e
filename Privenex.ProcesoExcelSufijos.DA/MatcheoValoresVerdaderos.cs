/*
 * Enumerates two matching modes: an exact match or a containment match.
 */
namespace Privenex.ProcesoExcelSufijos.DA
{
    public enum MatcheoValoresVerdaderos
    {
        Exacto,
        Contiene,
    }
}
