namespace ZenlaTix.Util
{
    /// <summary>
    /// Values start at 1, so 0 matches no event.
    /// </summary>
    public enum PushActionRouterEvento
    {
        SolicitudAuto = 1,
        AutorizaSolicitud = 2,
        RechazaSolicitud = 3, // cuando el dueño del auto cancela a las solicitudes de los otros pasajeros
        CancelaSolicitud = 4, // cuando el dueño del auto cancela un viaje compartido
        PasajeroCancelaSolicitud = 5, // cuando el pasajero cancela la solicitud de viaje.
        DejarCompartir = 6,
        MensajeChat = 7,
        ModificaViaje = 8
    }
}
