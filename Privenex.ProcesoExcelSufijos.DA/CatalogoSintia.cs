/*
 * Holds a catalog id, description and sufijoAA, and IdYDescripcion joins id and description with "
 * - ".
 */
namespace Privenex.ProcesoExcelSufijos.DA
{
    public class CatalogoSintia
    {
        public string idcatalogo { get; set; }
        public string descripcion { get; set; }

        public string sufijoAA { get; set; }

        public string IdYDescripcion
        {
            get { return this.idcatalogo + " - " + this.descripcion; }
        }
    }
}
