using System;

namespace ZenlaTix.Util
{
    public class TelvirexException : Exception
    {
        public TelvirexExceptionResult Resultado { get; private set; }
        public string MensajeUsuario { get; private set; }

        public TelvirexException(string mensajeUsuario) : this(TelvirexExceptionResult.ErrorControlado, mensajeUsuario)
        {
        }

        public TelvirexException(TelvirexExceptionResult resultado, string mensajeUsuario) : base(mensajeUsuario)
        {
            Resultado = resultado;
            MensajeUsuario = mensajeUsuario;
        }

        public TelvirexException(Exception ex) : base(ex.Message, ex)
        {
            Resultado = TelvirexExceptionResult.ErrorControlado;
            MensajeUsuario = ex.Message;
        }
    }
}
