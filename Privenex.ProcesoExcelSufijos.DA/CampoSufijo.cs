/*
 * Describes one suffix field and its settings, and raises PropertyChanged when Columna, PorDefecto
 * or EsComposicion are assigned so bound views refresh. The other properties change silently, and
 * the two String properties join their lists with commas, giving an empty string for a null list.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Privenex.ProcesoExcelSufijos.DA
{
    public class CampoSufijo : INotifyPropertyChanged
    {
        public string NCM { get; set; }
        public string Sufijo { get; set; }
        public string Descripcion { get; set; }
        public string Columna
        {
            get { return _columna; }
            set
            {
                // The field is stored before notifying, so handlers that read Columna see the new
                // value; the event fires on every set, even when the value is unchanged.
                _columna = value;
                NotifyPropertyChanged("Columna");
            }
        }
        private string _columna;
        public bool PorDefecto {
            get { return _porDefecto; }
            set
            {
                _porDefecto = value;
                NotifyPropertyChanged("PorDefecto");
            }
        }
        private bool _porDefecto;
        public MatcheoValoresVerdaderos? MatcheoValoresVerdaderos { get; set; }
        public List<string> ValoresVerdaderos { get; set; }
        public List<string> AliasComposicion { get; set; }

        public bool EsComposicion {
            get { return _esComposicion; }
            set
            {
                _esComposicion = value;
                NotifyPropertyChanged("EsComposicion");
            }
        }
        private bool _esComposicion;

        /// <summary>
        /// Computed on each read, so a list of "a" and "b" gives "a,b"; no event is raised when
        /// list contents change.
        /// </summary>
        public string ValoresVerdaderosString => string.Join(",", ValoresVerdaderos ?? Enumerable.Empty<string>());
        public string AliasComposicionString => string.Join(",", AliasComposicion ?? Enumerable.Empty<string>());

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
