/*
 * Entity with a nullable long Id describing one AutoCompartido record: employee, Tipo and Estatus,
 * seats, time, weekdays, vehicle, start and end points, route and address, and its passengers.
 */
using System;
using System.Collections.Generic;
using ZenlaTix.VO.Base;

namespace ZenlaTix.VO.AutoCompartido
{
    public class AutoCompartidoViajeVO : EntidadVO<long?>
    {
        public long? EmpleadoId { get; set; }
        public string EmpleadoDesc { get; set; }
        public AutoCompartidoTipo Tipo { get; set; }
        public AutoCompartidoEstatus Estatus { get; set; }
        /// <summary>
        /// A byte, so it holds 0 to 255.
        /// </summary>
        public byte Espacios { get; set; }
        public DateTime? Hora { get; set; }
        /// <summary>
        /// Weekdays as seven independent flags.
        /// </summary>
        public DiasCompartirAutoVO Dias { get; set; }
        public int? MarcaAutoId { get; set; }
        public string MarcaAutoDesc { get; set; }
        public long? ModeloAutoId { get; set; }
        public string ModeloAutoDesc { get; set; }
        public string OtraMarcaModeloAuto { get; set; }
        public int? ColorId { get; set; }
        public string ColorDesc { get; set; }
        public string Placa { get; set; }
        public long? PartidaUbi { get; set; }
        public long? Partida { get; set; }
        public string PartidaDesc { get; set; }
        public string PuntoPartida { get; set; }
        public string PuntoPartidaEsp { get; set; }
        public long? LlegadaUbi { get; set; }
        public long? Llegada { get; set; }
        public string LlegadaDesc { get; set; }
        public string PuntoLlegada { get; set; }
        public string NombreRuta { get; set; }
        public string Ruta { get; set; }
        public string Municipio { get; set; }
        public string Colonia { get; set; }
        public string CodigoPostal { get; set; }
        /// <summary>
        /// Each item can be wrapped in an AutoCompartidoPasajeroViewItem for display.
        /// </summary>
        public List<AutoCompartidoPasajeroVO> PasajerosList { get; set; }
    }
}
