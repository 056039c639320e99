/*
 * Holds one list row (key, header, optional detail text, icon and wrapped entity) and lets callers
 * raise change notifications by hand.
 */
using ZenlaTix.VO.Base;
using System.ComponentModel;

namespace ZenlaTix.Util
{
    public class ListViewItem : INotifyPropertyChanged
    {
        public ListViewItem()
        {

        }
        public ListViewItem(BaseVO miVO)
        {
            Entidad = miVO;
        }

        public int? Clave { get; set; }
        public string Encabezado { get; set; }
        public string Detalle { get; set; }

        public bool IsDetalle
        {
            get
            {
                return !Detalle.IsNullOrEmpty();
            }
        }
        /// <summary>
        /// Only the BaseVO constructor sets this, so the parameterless constructor leaves it null.
        /// </summary>
        public BaseVO Entidad { get; private set; }
        public char Icon { get; set; }
        public string IconText { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// No setter calls this, so callers must pass the changed property's name after each
        /// update.
        /// </summary>
        public void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
