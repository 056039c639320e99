/*
 * List row for an AutoCompartidoViajeVO: route name as heading, employee text as detail.
 */
using ZenlaTix.Util;
using ZenlaTix.VO.AutoCompartido;

namespace ZenlaTix.ViewModel
{
    public class AutoCompartidoViajeViewItem : ListViewItem
    {
        public AutoCompartidoViajeViewItem(AutoCompartidoViajeVO miVO) : base(miVO)
        {
            Encabezado = miVO.NombreRuta;
            Detalle = miVO.EmpleadoDesc;
        }
    }
}
