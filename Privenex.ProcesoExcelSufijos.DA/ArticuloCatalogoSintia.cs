/*
 * Holds one catalog article as a plain mutable record: each public property reads and writes its
 * own private field directly, with no validation, conversion, defaulting or change notification.
 * Nothing ties the properties together, so a setter never updates another value, and keeping
 * related numbers or codes consistent is up to the code that fills the object. There is no
 * constructor, so a new instance starts with null strings, zero numbers, a zero tieneLNA and
 * DateTime.MinValue in fecha until each setter is called.
 */
using System;

namespace Privenex.ProcesoExcelSufijos.DA
{
    /// <summary>
    /// Equals and GetHashCode are not overridden, so two instances with identical field values are
    /// still different objects in dictionaries, sets and LINQ Distinct.
    /// </summary>
    public class ArticuloCatalogoSintia
    {
        #region propiedades

        /// <summary>
        /// Each backing field is read and written only through the property of the same name
        /// without the leading underscore.
        /// </summary>
        private string _IdCatalogo;
        private string _IDARTICULO;
        private string _ncm;
        private string _IdUnidad;
        /// <summary>
        /// Stored as double, so a quantity such as 0.1 is held approximately; after arithmetic,
        /// compare against a small tolerance rather than with ==.
        /// </summary>
        private double _Cantidad;
        /// <summary>
        /// Unit price and quantity are kept separately and no total is computed here, so any
        /// product of Cantidad and Preciounitario must be calculated and rounded by the caller.
        /// </summary>
        private double _Preciounitario;
        private string _Estadistica;
        /// <summary>
        /// A double kept next to the string Estadistica; the class does not relate the two, so
        /// setting one leaves the other as it was.
        /// </summary>
        private double _valorrelacionestadistica;
        private string _IdPais;
        private string _EstadoMerc;
        /// <summary>
        /// Held as one string with no parsing on assignment; any structure inside it is handled by
        /// the code that reads it.
        /// </summary>
        private string _Sufijos;
        private string _descripcion;
        private string _Biendeuso;
        private string _codprorrateo;
        private string _insumostemp;
        private string _insumosacons;
        private string _cancelaciones;
        /// <summary>
        /// Unlike Cantidad, cancCantidad, cancnroitem and cancnrosubitem are strings, so numeric
        /// text is stored unparsed and must be converted, with handling for bad input, by whoever
        /// uses it.
        /// </summary>
        private string _cancCantidad;
        private string _cancnroitem;
        private string _cancnrosubitem;
        private string _deresp;
        /// <summary>
        /// valorderesp is also a string, so any number it carries is neither checked nor parsed
        /// when assigned.
        /// </summary>
        private string _valorderesp;
        private string _lapi;
        /// <summary>
        /// KGNETO and ArtKgUnitario are separate doubles, and changing Cantidad recomputes neither,
        /// so a caller that derives one from another must keep them in step.
        /// </summary>
        private double _KGNETO;
        private double _FOB;
        private string _ITFILLER;
        private string _otros;
        private string _codigoean;
        private double _ArtKgUnitario;
        private string _ONCCACategoria;
        private string _ONCCACortes;
        private string _usuario;
        /// <summary>
        /// DateTime is a value type, so fecha is never null: an unset date reads as
        /// DateTime.MinValue, and callers that must tell an unset date from a real one have to
        /// check for that value.
        /// </summary>
        private DateTime _fecha;
        private string _estado;
        private string _idpaisproc;
        private string _naladisa;
        private string _Descripcion_Maria;
        /// <summary>
        /// observacion1 to observacion9 are nine independent string slots with no indexer or
        /// collection over them, so code that handles all of them must name each property.
        /// </summary>
        private string _observacion1;
        private string _observacion2;
        private string _observacion3;
        private string _observacion4;
        private string _observacion5;
        private string _observacion6;
        private string _observacion7;
        private string _observacion8;
        private string _observacion9;
        /// <summary>
        /// These two identifiers are stored apart from ncm and naladisa; the class does not check
        /// that each pair refers to the same code.
        /// </summary>
        private string _IDNormasOrigenNCM;
        private string _IDNormasOrigenNALADISA;

        /// <summary>
        /// An int rather than a bool, so any integer is accepted; nothing here restricts it to 0
        /// and 1.
        /// </summary>
        private int _tieneLNA;
        private string _anexoLNA;
        /// <summary>
        /// Setting anexoLNA does not move its old value here; code that wants anexoLNAanterior to
        /// hold the previous value must copy it before assigning the new one.
        /// </summary>
        private string _anexoLNAanterior;

        #endregion

        #region propPublicas

        /// <summary>
        /// Null and empty identifiers are accepted as they are; no trimming or format check happens
        /// on assignment.
        /// </summary>
        public string IdCatalogo
        {
            get
            {
                return _IdCatalogo;
            }
            set
            {
                _IdCatalogo = value;

            }
        }

        public string IDARTICULO
        {
            get
            {
                return _IDARTICULO;

            }
            set
            {
                _IDARTICULO = value;
            }
        }

        public string ncm
        {
            get
            {
                return _ncm;

            }
            set
            {
                _ncm = value;
            }
        }

        public string IdUnidad
        {
            get
            {
                return _IdUnidad;

            }
            set
            {
                _IdUnidad = value;
            }
        }

        public double Cantidad
        {
            get
            {
                return _Cantidad;

            }
            set
            {
                _Cantidad = value;
            }
        }

        public double Preciounitario
        {
            get
            {
                return _Preciounitario;

            }
            set
            {
                _Preciounitario = value;
            }
        }

        public string Estadistica
        {
            get
            {
                return _Estadistica;

            }
            set
            {
                _Estadistica = value;
            }
        }

        public double valorrelacionestadistica
        {
            get
            {
                return _valorrelacionestadistica;

            }
            set
            {
                _valorrelacionestadistica = value;
            }
        }

        public string IdPais
        {
            get
            {
                return _IdPais;

            }
            set
            {
                _IdPais = value;
            }
        }

        public string EstadoMerc
        {
            get
            {
                return _EstadoMerc;

            }
            set
            {
                _EstadoMerc = value;
            }
        }

        public string Sufijos
        {
            get
            {
                return _Sufijos;

            }
            set
            {
                _Sufijos = value;
            }
        }

        public string descripcion
        {
            get
            {
                return _descripcion;

            }
            set
            {
                _descripcion = value;
            }
        }

        public string Biendeuso
        {
            get
            {
                return _Biendeuso;

            }
            set
            {
                _Biendeuso = value;
            }
        }

        public string codprorrateo
        {
            get
            {
                return _codprorrateo;

            }
            set
            {
                _codprorrateo = value;
            }
        }

        public string insumostemp
        {
            get
            {
                return _insumostemp;

            }
            set
            {
                _insumostemp = value;
            }
        }

        public string insumosacons
        {
            get
            {
                return _insumosacons;

            }
            set
            {
                _insumosacons = value;
            }
        }

        public string cancelaciones
        {
            get
            {
                return _cancelaciones;

            }
            set
            {
                _cancelaciones = value;
            }
        }

        public string cancCantidad
        {
            get
            {
                return _cancCantidad;

            }
            set
            {
                _cancCantidad = value;
            }
        }

        public string cancnroitem
        {
            get
            {
                return _cancnroitem;

            }
            set
            {
                _cancnroitem = value;
            }
        }

        public string cancnrosubitem
        {
            get
            {
                return _cancnrosubitem;

            }
            set
            {
                _cancnrosubitem = value;
            }
        }

        public string deresp
        {
            get
            {
                return _deresp;

            }
            set
            {
                _deresp = value;
            }
        }

        public string valorderesp
        {
            get
            {
                return _valorderesp;

            }
            set
            {
                _valorderesp = value;
            }
        }

        public string lapi
        {
            get
            {
                return _lapi;

            }
            set
            {
                _lapi = value;
            }
        }

        /// <summary>
        /// Returns exactly the stored double; no unit conversion or rounding is applied on read or
        /// write.
        /// </summary>
        public double KGNETO
        {
            get
            {
                return _KGNETO;

            }
            set
            {
                _KGNETO = value;
            }
        }

        public double FOB
        {
            get
            {
                return _FOB;

            }
            set
            {
                _FOB = value;
            }
        }

        public string ITFILLER
        {
            get
            {
                return _ITFILLER;

            }
            set
            {
                _ITFILLER = value;
            }
        }

        public string otros
        {
            get
            {
                return _otros;

            }
            set
            {
                _otros = value;
            }
        }

        public string codigoean
        {
            get
            {
                return _codigoean;

            }
            set
            {
                _codigoean = value;
            }
        }

        public double ArtKgUnitario
        {
            get
            {
                return _ArtKgUnitario;

            }
            set
            {
                _ArtKgUnitario = value;
            }
        }

        public string ONCCACategoria
        {
            get
            {
                return _ONCCACategoria;

            }
            set
            {
                _ONCCACategoria = value;
            }
        }

        public string ONCCACortes
        {
            get
            {
                return _ONCCACortes;

            }
            set
            {
                _ONCCACortes = value;
            }
        }

        public string usuario
        {
            get
            {
                return _usuario;

            }
            set
            {
                _usuario = value;
            }
        }

        /// <summary>
        /// The Kind and time of day of the assigned DateTime are kept as given; nothing here
        /// converts to local or UTC time.
        /// </summary>
        public DateTime fecha
        {
            get
            {
                return _fecha;

            }
            set
            {
                _fecha = value;
            }
        }

        public string estado
        {
            get
            {
                return _estado;

            }
            set
            {
                _estado = value;
            }
        }

        public string idpaisproc
        {
            get
            {
                return _idpaisproc;

            }
            set
            {
                _idpaisproc = value;
            }
        }

        public string naladisa
        {
            get
            {
                return _naladisa;

            }
            set
            {
                _naladisa = value;
            }
        }

        /// <summary>
        /// Independent of descripcion: the two text properties are stored separately and neither
        /// falls back to the other when null.
        /// </summary>
        public string Descripcion_Maria
        {
            get
            {
                return _Descripcion_Maria;

            }
            set
            {
                _Descripcion_Maria = value;
            }
        }

        public string observacion1
        {
            get
            {
                return _observacion1;

            }
            set
            {
                _observacion1 = value;
            }
        }

        public string observacion2
        {
            get
            {
                return _observacion2;

            }
            set
            {
                _observacion2 = value;
            }
        }

        public string observacion3
        {
            get
            {
                return _observacion3;

            }
            set
            {
                _observacion3 = value;
            }
        }

        public string observacion4
        {
            get
            {
                return _observacion4;

            }
            set
            {
                _observacion4 = value;
            }
        }

        public string observacion5
        {
            get
            {
                return _observacion5;

            }
            set
            {
                _observacion5 = value;
            }
        }

        public string observacion6
        {
            get
            {
                return _observacion6;

            }
            set
            {
                _observacion6 = value;
            }
        }

        public string observacion7
        {
            get
            {
                return _observacion7;

            }
            set
            {
                _observacion7 = value;
            }
        }

        public string observacion8
        {
            get
            {
                return _observacion8;

            }
            set
            {
                _observacion8 = value;
            }
        }

        public string observacion9
        {
            get
            {
                return _observacion9;

            }
            set
            {
                _observacion9 = value;
            }
        }

        public string IDNormasOrigenNCM
        {
            get
            {
                return _IDNormasOrigenNCM;

            }
            set
            {
                _IDNormasOrigenNCM = value;
            }
        }

        public string IDNormasOrigenNALADISA
        {
            get
            {
                return _IDNormasOrigenNALADISA;

            }
            set
            {
                _IDNormasOrigenNALADISA = value;
            }
        }

        /// <summary>
        /// The last three properties use the compact accessor form but behave like the others, a
        /// direct read and write of the backing field.
        /// </summary>
        public int tieneLNA
        {
            get { return _tieneLNA; }
            set { _tieneLNA = value; }
        }

        public string anexoLNA
        {
            get { return _anexoLNA; }
            set { _anexoLNA = value; }
        }

        /// <summary>
        /// Only returns what a caller stored, and is null on a new instance.
        /// </summary>
        public string anexoLNAanterior
        {
            get { return _anexoLNAanterior; }
            set { _anexoLNAanterior = value; }
        }
        #endregion
    }
}
