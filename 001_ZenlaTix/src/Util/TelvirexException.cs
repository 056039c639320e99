/*
 * Error carrying a message for the user; MensajeUsuario equals Message, and wrapping an exception
 * copies its message and keeps it as the inner exception.
 */
using System;

namespace ZenlaTix.Util
{
    public class TelvirexException : Exception
    {
        public string MensajeUsuario { get; private set; }

        public TelvirexException(string mensajeUsuario) : this(TelvirexExceptionResult.ErrorControlado, mensajeUsuario)
        {
        }

        public TelvirexException(TelvirexExceptionResult resultado, string mensajeUsuario) : base(mensajeUsuario)
        {
            MensajeUsuario = mensajeUsuario;
        }

        public TelvirexException(Exception ex) : base(ex.Message, ex)
        {
            MensajeUsuario = ex.Message;
        }
    }
}
