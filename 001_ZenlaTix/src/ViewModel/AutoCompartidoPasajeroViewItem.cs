using ZenlaTix.Util;
using ZenlaTix.VO.AutoCompartido;

namespace ZenlaTix.ViewModel
{
    public class AutoCompartidoPasajeroViewItem : ListViewItem
    {
        public AutoCompartidoPasajeroViewItem(AutoCompartidoPasajeroVO miVO) : base(miVO)
        {
            Encabezado = miVO.PasajeroDesc;
            Detalle = miVO.Estatus.ToString();
        }

        /// <summary>
        /// Seat number of an authorized passenger; empty for the other statuses.
        /// </summary>
        public string NoLugar { get; set; }

        /// <summary>
        /// Only pending and authorized requests take actions (authorize, reject, cancel, chat).
        /// </summary>
        public bool IsAccion
        {
            get
            {
                var estatus = ((AutoCompartidoPasajeroVO)Entidad).Estatus;
                return estatus == AutoCompartidoPasajeroEstatus.Solicitado || estatus == AutoCompartidoPasajeroEstatus.Autorizado;
            }
        }
    }
}
