/*
 * Fetches an XML update descriptor from the address in the UrlXmlActualizacion app setting and
 * returns the server's version with its download URL.
 */
using System;
using System.Security.Cryptography;

namespace Privenex.ProcesoExcelSufijos
{
    static public class Actualizador
    {
        static public ( Version, string ) ObtenerUltimaVersion ()
        {

            string UrlXmlActualizacion = System.Configuration.ConfigurationManager.AppSettings[ "UrlXmlActualizacion" ];

            using ( System.Net.WebClient wCli = new System.Net.WebClient() )
            {
                string verInfoXml = wCli.DownloadString( UrlXmlActualizacion );
                System.Xml.Linq.XDocument xmlDoc = System.Xml.Linq.XDocument.Parse( verInfoXml );

                // A missing newversion or url element, or an unparsable version, throws; nothing
                // here catches it.
                Version versionEnServidor = Version.Parse( xmlDoc.Root.Element( "newversion" ).Value );
                string urlDescarga = xmlDoc.Root.Element( "url" ).Value;

                return ( versionEnServidor, urlDescarga );
            }

        }

    }

}
