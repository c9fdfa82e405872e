/*
 * Reads and writes catalog articles, suffix codes and NCM codes through Dapper queries on a
 * ContextoDb. Suffix validation checks that the flags in a dash-separated suffix string match the
 * flags required for a position. The required flags come from the ObtenerSufijos stored procedure,
 * plus one synthetic "00" entry per flag prefix. NCM validation turns several written forms of the
 * code into a dotted form and confirms it exists in the ncm table. Each rejected NCM is logged as
 * a Warning through a logger that may be absent.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;

namespace Privenex.ProcesoExcelSufijos.DA
{
    public class SintiaDA
    {
        private readonly ContextoDb db;
        private readonly ILogger logger;

        /// <summary>
        /// The database context is required and a null one throws ArgumentNullException; without a
        /// factory the logger stays null, which is why every logging call below uses the
        /// null-conditional operator.
        /// </summary>
        public SintiaDA(ContextoDb db, ILoggerFactory loggerFactory = null)
        {
            this.db = db ?? throw new ArgumentNullException(nameof(db));
            this.logger = loggerFactory?.CrearLogger(nameof(SintiaDA));
        }

        public List<CatalogoSintia> SelectCatalogos()
        {
            return db.Query<CatalogoSintia>("SELECT * FROM catalogo").ToList();
        }
        public ArticuloCatalogoSintia SelectArticuloCatalogo(string Catalogo, string NroArticulo)
        {
            // Returns null when the catalog has no article with that identifier pair.
            return db.QueryFirstOrDefault<ArticuloCatalogoSintia>("SELECT * FROM catarticulos WHERE IdCatalogo=@Catalogo AND IDARTICULO=@NroArticulo", new { Catalogo, NroArticulo });
        }
        public void InsertSufijoEnArticuloCatalogo(string Catalogo, string NroArticulo, string Ncm, string Sufijos)
        {
            // Works as an upsert keyed on catalog and article: an existing row gets its NCM and
            // suffixes replaced, otherwise a new row is inserted, and both paths record the fixed
            // process user and the server's current time.
            db.Execute(@"IF EXISTS (SELECT * FROM catarticulos WHERE IdCatalogo=@Catalogo AND IDARTICULO=@NroArticulo) BEGIN
                UPDATE catarticulos SET ncm=@Ncm,Sufijos=@Sufijos,usuario='Proceso Sufijos',fecha=GETDATE() WHERE IdCatalogo=@Catalogo AND IDARTICULO=@NroArticulo END ELSE
                BEGIN INSERT catarticulos(IdCatalogo, IDARTICULO,ncm, Sufijos,usuario,fecha) VALUES(@Catalogo, @NroArticulo,@Ncm, @Sufijos,'Proceso Sufijos',GETDATE()) END", new { Catalogo, NroArticulo, Ncm, Sufijos });
        }

        /// <summary>
        /// Returns true only when the distinct two-character prefixes in Sufijos equal the distinct
        /// prefixes of the required suffixes; for required "AB01", "AB02" and "CD00" the flags are
        /// AB and CD, so "AB(x)01-CD00" passes while "CD00" alone fails on count.
        /// </summary>
        public bool ValidarSufijos(string Posicion, string Sufijos, IEnumerable<Sufijo> SufijosAValidar = null)
        {
            // When the caller passes no list, the stored procedure is queried, which also brings
            // in the synthetic "00" entries.
            SufijosAValidar = SufijosAValidar ?? SelectSufijos(Posicion);
            var FlagsSufijos = SufijosAValidar.Select(s => s.SUFIJO.Substring(0, 2)).Distinct().ToArray();

            // An empty or blank suffix string is valid only for a position that requires no flags.
            if (string.IsNullOrWhiteSpace(Sufijos))
            {
                return FlagsSufijos.Length == 0;
            }

            // The parenthesis check runs before splitting because a dash inside parentheses would
            // otherwise cut a flag in two.
            if (!ValidarParentesisGuiones(Sufijos))
            {
                return false;
            }

            var flags = Sufijos.Split(new[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < flags.Length; i++)
            {
                // Flags that begin with A or Z must carry non-blank text between parentheses; the
                // lazy pattern looks only at the first parenthesized group.
                if (flags[i][0] == 'A' || flags[i][0] == 'Z')
                {
                    var texto_entre_parentesis = Regex.Match(flags[i], @"\((.+?)\)");
                    if (!texto_entre_parentesis.Success || string.IsNullOrWhiteSpace(texto_entre_parentesis.Groups[1].Value))
                    {
                        return false;
                    }
                }
                // A flag shorter than two characters is kept whole, so it matches no required
                // prefix.
                flags[i] = flags[i].Substring(0, Math.Min(2, flags[i].Length));
            }
            // Repeated prefixes collapse into one, so "AB01-AB02" supplies just the flag AB before
            // the counts are compared.
            flags = flags.Distinct().ToArray();
            if (flags.Length != FlagsSufijos.Length)
            {
                return false;
            }
            // Both arrays are sorted with the same comparer, so the position-by-position
            // comparison below works as a set equality test.
            Array.Sort(flags, StringComparer.InvariantCulture);
            Array.Sort(FlagsSufijos, StringComparer.InvariantCulture);
            for (int i = 0; i < flags.Length; i++)
            {
                if (flags[i] != FlagsSufijos[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Rejects a ')' with no open parenthesis, and a '(' or '-' inside an open parenthesis, so
        /// "A(x-y)" fails; a '(' left open at the end of the string still passes.
        /// </summary>
        private static bool ValidarParentesisGuiones(string sufijos)
        {
            bool tengoUnParentesis = false;
            for (int i = 0; i < sufijos.Length; i++)
            {
                if (!tengoUnParentesis)
                {
                    if (sufijos[i] == '(')
                    {
                        tengoUnParentesis = true;
                    }
                    else if (sufijos[i] == ')')
                    {
                        return false;
                    }
                }
                else
                {
                    if (sufijos[i] == '(' || sufijos[i] == '-')
                    {
                        return false;
                    }
                    else if (sufijos[i] == ')')
                    {
                        tengoUnParentesis = false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Appends an entry for each two-character prefix found among the four-character codes;
        /// "AB01" and "AB02" add one "AB00" entry whose detail is "NINGUNO".
        /// </summary>
        public List<Sufijo> SelectSufijos(string Posicion)
        {
            List<Sufijo> Sufijos = db.Query<Sufijo>("ObtenerSufijos", new { Posicion }, commandType: CommandType.StoredProcedure).ToList();
            // GroupBy reads the whole list before yielding its first group, so the Add calls in
            // the loop do not disturb the enumeration.
            IEnumerable<IGrouping<string, Sufijo>> GruposSufijos = Sufijos.Where(s => s.SUFIJO.Length == 4).GroupBy(s => s.SUFIJO.Substring(0, 2));
            foreach (IGrouping<string, Sufijo> grupo in GruposSufijos)
            {
                Sufijos.Add(new Sufijo() { SUFIJO = grupo.Key + "00", DETALLE = "NINGUNO" });
            }

            return Sufijos;
        }
        
        private bool ExisteNcm(string Ncm)
        {
            // The stored code is rebuilt by joining column 001, a dot, column 002 and column 003,
            // and that text must equal the argument exactly.
            var existe = db.QueryFirst<bool>("SELECT CASE WHEN EXISTS (SELECT * FROM ncm WHERE [001]+'.'+[002]+[003]=@Ncm) THEN 1 ELSE 0 END", new { Ncm });
            if (!existe)
            {
                logger?.EscribirLog(NivelLog.Warning, $"Ncm {Ncm} no se encontró en la tabla ncm");
            }
            return existe;
        }

        /// <summary>
        /// Looks up the first two parts; when nothing is found, ncmCompleto still falls back to
        /// parte1 + "." + parte2 so that the warning and the caller have a value.
        /// </summary>
        private bool ValidarNcmDb(string parte1, string parte2, out string ncmCompleto)
        {
            var resultado = db.QueryFirstOrDefault<string>("SELECT [001]+'.'+[002]+[003] FROM ncm WHERE [001]=@parte1 AND [002]=@parte2", new { parte1, parte2 });
            ncmCompleto = string.IsNullOrWhiteSpace(resultado) ? parte1 + "." + parte2 : resultado;

            if (string.IsNullOrWhiteSpace(resultado))
            {
                logger?.EscribirLog(NivelLog.Warning, $"Ncm {ncmCompleto} no se encontró en la tabla ncm");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Commas become dots first, then the length of the string selects one of four accepted
        /// formats; any failure returns false and logs a warning.
        /// </summary>
        public bool ValidarNcm(string ncm, out string ncmCompleto)
        {
            ncmCompleto = null;
            if (ncm == null)
            {
                return false;
            }
            ncm = ncm.Replace(",", ".");

            switch (ncm.Length)
            {
                // Eleven digits, for example "12345678901", split into "1234.56.78" and "901", and
                // the table supplies the full code.
                case 11:
                    {
                        if (ncm.Where(c => !char.IsDigit(c)).Any())
                        {
                            logger?.EscribirLog(NivelLog.Warning, $"Ncm {ncm} es invalido porque tiene caracteres que no son digitos");
                            return false;
                        }
                        var parte1 = string.Concat(ncm.Substring(0, 4), ".",
                                ncm.Substring(4, 2), ".",
                                ncm.Substring(6, 2));
                        var parte2 = ncm.Substring(8, 3);
                        return ValidarNcmDb(parte1, parte2, out ncmCompleto);
                    }
                // Only the first ten characters must be digits; "1234567890AB" becomes
                // "1234.56.78.90AB" and is checked for an exact match.
                case 12:
                    {
                        if (ncm.Substring(0, 10).Where(c => !char.IsDigit(c)).Any())
                        {
                            logger?.EscribirLog(NivelLog.Warning, $"Ncm {ncm} es invalido porque tiene caracteres que no son digitos");
                            return false;
                        }
                        ncmCompleto = string.Concat(ncm.Substring(0, 4), ".",
                                ncm.Substring(4, 2), ".",
                                ncm.Substring(6, 2), ".",
                                ncm.Substring(8, 4));
                        return ExisteNcm(ncmCompleto);
                    }
                // A dotted form such as "1234.56.78.901" splits into "1234.56.78" and "901";
                // "1234,56,78,901" reaches this case after the comma replacement.
                case 14:
                    {
                        if (ncm[4] != '.' || ncm[7] != '.' || ncm[10] != '.')
                        {
                            logger?.EscribirLog(NivelLog.Warning, $"Ncm {ncm} es invalido porque tiene puntos en posiciones incorrectas");
                            return false;
                        }
                        var numeros = ncm.Replace(".", "");
                        if (numeros.Where(c => !char.IsDigit(c)).Any())
                        {
                            logger?.EscribirLog(NivelLog.Warning, $"Ncm {ncm} es invalido porque tiene caracteres que no son digitos");
                            return false;
                        }
                        var parte1 = ncm.Substring(0, 10);
                        var parte2 = ncm.Substring(11, 3);
                        return ValidarNcmDb(parte1, parte2, out ncmCompleto);
                    }
                // The dots and digits are checked only in the first fourteen characters, so the
                // final character is free, and the string is searched as given.
                case 15:
                    {
                        if (ncm[4] != '.' || ncm[7] != '.' || ncm[10] != '.')
                        {
                            logger?.EscribirLog(NivelLog.Warning, $"Ncm {ncm} es invalido porque tiene puntos en posiciones incorrectas");
                            return false;
                        }
                        var numeros = ncm.Substring(0, 14).Replace(".", "");
                        if (numeros.Where(c => !char.IsDigit(c)).Any())
                        {
                            logger?.EscribirLog(NivelLog.Warning, $"Ncm {ncm} es invalido porque tiene caracteres que no son digitos");
                            return false;
                        }
                        ncmCompleto = ncm;
                        return ExisteNcm(ncm);
                    }
            }
            // Any other length fails, with ncmCompleto left null.
            logger?.EscribirLog(NivelLog.Warning, $"Ncm {ncm} no tiene la cantidad de caracteres correcta");
            ncmCompleto = null;
            return false;
        }
    }
}
