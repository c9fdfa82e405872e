using System;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Collections.Generic;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace Privenex.LibReporteExcel4
{
    /// <summary>
    /// Report over a typed list. Columns name properties of T, with dotted paths allowed for nested
    /// properties, e.g. "Cliente.Nombre".
    /// </summary>
    public class ReporteExcel<T> : ReporteExcel
    {

        private readonly IList<T> _datos;
        private Dictionary<string, Func<T, object>> _metodos;

        internal ReporteExcel(LibroReporteExcel libro,IList<T> Datos, string NombreHoja, string Titulo, bool TamañoColumnaAutomatico)
            : base(libro, NombreHoja, Titulo, TamañoColumnaAutomatico)
        {
            _datos = Datos;
        }

        /// <summary>
        /// Agrega una columna que se encarga de formatear el valor de la propiedad para grabar el valor en el Excel
        /// </summary>
        /// <typeparam name="TProp">El tipo de la propiedad del tipo T</typeparam>
        /// <param name="Propiedad">El nombre de la propiedad de T</param>
        /// <param name="Funcion">Una función para formatear el valor de la propiedad en texto</param>
        public void AgregarColumnaConFuncionFormato<TProp>(string Propiedad, Func<TProp, string> Funcion)
        {
            AgregarColumnaConFuncionFormato(Propiedad,Propiedad,Funcion);
        }

        /// <summary>
        /// Agrega una columna que se encarga de formatear el valor de la propiedad para grabar el valor en el Excel
        /// especificando el nombre de la columna del Excel
        /// </summary>
        /// <typeparam name="TProp">El tipo de la propiedad del tipo T</typeparam>
        /// <param name="Nombre"></param>
        /// <param name="Propiedad">El nombre de la propiedad del tipo T</param>
        /// <param name="Funcion">Una función para formatear el valor de la propiedad en texto</param>
        public void AgregarColumnaConFuncionFormato<TProp>(string Nombre,string Propiedad ,Func<TProp,string> Funcion)
        {
            try
            {
                var parameter = Expression.Parameter(typeof(T), "x");
                string[] Paths = Propiedad.Split('.');
                // Builds x.A.B step by step; an unknown property name throws here and is wrapped
                // below.
                var expr = (MemberExpression)Paths.Aggregate((Expression)parameter, Expression.Property);

                var propInfo = (System.Reflection.PropertyInfo)expr.Member;
                var tipoPropiedad = Nullable.GetUnderlyingType(propInfo.PropertyType) ?? propInfo.PropertyType;
                // The check fails early, when the column is added, instead of at cast time during
                // generation.
                if(!typeof(TProp).IsAssignableFrom(tipoPropiedad))
                {
                    throw new Exception(
                        string.Format("El tipo del parametro de la funcion es {0} no corresponde al tipo de la propiedad de la columa que es {1}",
                             typeof(TProp) , tipoPropiedad)                        
                        );
                }
                Columnas.Add(new ColumnaReporteExcel(Nombre, Propiedad, null)
                    {
                        FuncFormato = (obj)=>
                        {
                            // A null property value never reaches this cast, because GrabarValor
                            // skips null values.
                            return Funcion.Invoke((TProp)obj);
                        }
                    });
            }
            catch(Exception ex)
            {
                throw new Exception("Error al crear columna con funcion de formato" , ex);
            }
        }

        protected override int CantidadDatos
        {
            get { return _datos.Count; }
        }

        protected override object ObtenerPropiedad(int indice, string nombreColumna)
        {
            if(string.IsNullOrWhiteSpace(nombreColumna))
            {
                return "";
            }            
            // Keyed by property path, so duplicate paths share one compiled getter.
            return _metodos[nombreColumna].Invoke(_datos[indice]);
        }

        protected override void IniciandoGenerar()
        {
            // Rebuilt on each generation so columns added later are included.
            this._metodos = new Dictionary<string, Func<T, object>>();
            var parameter = Expression.Parameter(typeof(T), "x");
            
            for(int i=0;i<Columnas.Count ; ++i)
            {
                try
                {
                    if (!string.IsNullOrWhiteSpace(Columnas[i].Propiedad))
                    {
                        string[] Paths = Columnas[i].Propiedad.Split('.');
                        var expr = Paths.Aggregate((Expression)parameter, Expression.Property);
                        var getterExpr = Expression.Lambda<Func<T, object>>(
                            Expression.Convert(expr, typeof(object)),
                            parameter);
                        _metodos[Columnas[i].Propiedad] = getterExpr.Compile();
                    }
                }
                catch(Exception ex)
                {
                    throw new Exception("Error al generar metodo de propiedad " + Columnas[i].Propiedad  , ex);
                }
            }
        }
    }
}
