using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace Privenex.LibReporteExcel4
{
    /// <summary>
    /// Permite formatear valores de clases especificas
    /// </summary>
    public interface IFormateadorTipo
    {
        /// <summary>
        /// Función para formatear de un objeto
        /// </summary>
        /// <param name="valor">El objeto</param>
        /// <returns>Cadena formateada</returns>
        string Formatear(object valor);
    }
    /// <summary>
    /// Clase base para formateadores de clases especificas
    /// </summary>
    /// <typeparam name="T">El tipo de la clase, no se permiten (por el momento) tipos nullables</typeparam>
    public abstract class FormateadorTipo<T> : IFormateadorTipo
    {
        /// <summary>
        /// Función para formatear de un objeto
        /// </summary>
        /// <param name="valor">El objeto</param>
        /// <returns>Cadena formateada</returns>
        public abstract string Formatear(T valor);

        /// <summary>
        /// The cast throws for values of another type. The caller picks the formatter by exact
        /// runtime type, so the types match.
        /// </summary>
        string IFormateadorTipo.Formatear(object valor)
        {
            return Formatear((T)valor);
        }
    }
    /// <summary>
    /// Formateador predefinido para formatear valores booleanos
    /// </summary>
    public class FormateadorBool : FormateadorTipo<bool>
    {
        private string valorTrue;
        private string valorFalse;
        /// <summary>
        /// Crea un formateador para valores booleanos que retorna el valor <c>valorTrue</c>
        /// para valores verdaderos y el valor <c>valorFalse</c>  para valores falsos 
        /// </summary>
        /// <param name="valorTrue">El valor a retornar para valores verdaderos</param>
        /// <param name="valorFalse">El valor a retornar para valores falsos</param>
        public FormateadorBool(string valorTrue,string valorFalse)
        {
            this.valorTrue = valorTrue;
            this.valorFalse = valorFalse;
        }
        /// <summary>
        /// Función para formatear de un objeto booleano
        /// </summary>
        /// <param name="valor">El objeto</param>
        /// <returns>Cadena formateada</returns>
        public override string Formatear(bool valor)
        {
            // Output is plain text, so the cell no longer holds a boolean value.
            return valor ? valorTrue : valorFalse;
        }
    }
}
