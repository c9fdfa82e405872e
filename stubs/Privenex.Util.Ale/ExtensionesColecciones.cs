// Stand-in: replaces the maker's utility library Privenex.Util.Ale, which is not here. Only the
// member the program calls.
using System.ComponentModel;

namespace Privenex.Util.Ale
{
    public static class ExtensionesColecciones
    {
        /// <summary>
        /// Reemplaza el elemento viejo por el nuevo en la misma posicion de la lista
        /// </summary>
        public static void Replace<T>(this BindingList<T> lista, T viejo, T nuevo)
        {
            lista[lista.IndexOf(viejo)] = nuevo;
        }
    }
}
