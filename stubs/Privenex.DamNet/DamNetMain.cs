// Stand-in: replaces the maker's library Privenex.DamNet, which is not here. The connection of an
// entity is read from the running program's config (<connectionStrings><add name="ENTIDAD" .../>).
using System;
using System.Configuration;

namespace Privenex.DamNet
{
    public class DamNetMain
    {
        public DatosConexion getDatosConexion(string entidad)
        {
            var conexion = ConfigurationManager.ConnectionStrings[entidad]
                ?? throw new ConfigurationErrorsException("No hay conexion configurada para la entidad " + entidad);
            return new DatosConexion { ConnectionStringNet = conexion.ConnectionString };
        }
    }

    public class DatosConexion
    {
        public string ConnectionStringNet { get; set; }
    }
}
