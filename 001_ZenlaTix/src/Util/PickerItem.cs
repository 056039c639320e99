/*
 * Pairs a key of type T with display text, so a picker lists the text while the selected item
 * keeps its key.
 */
namespace ZenlaTix.Util
{
    public class PickerItem<T>
    {
        public PickerItem(T clave, string descripcion)
        {
            Clave = clave;
            Descripcion = descripcion;
        }

        public T Clave { get; set; }
        public string Descripcion { get; set; }

        /// <summary>
        /// Pickers without ItemDisplayBinding show this text.
        /// </summary>
        public override string ToString()
        {
            return Descripcion;
        }
    }
}
