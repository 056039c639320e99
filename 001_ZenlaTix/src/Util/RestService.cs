/*
 * Calls a JSON-over-HTTP backend, covering login, password reset, privacy notice, device
 * registration, shared car trips, content, chat and combo lookups. Each public method hands a
 * value object or a small dictionary to ExecutePost<T>. That method builds the absolute URI from a
 * configured base URL and serializes the body. It then passes them to the string ExecutePost,
 * which checks the network, attaches the bearer token, sends, retries once after re-login on a
 * 401, and runs ValidateRestResponse. The reply is deserialized into a ResponseVO envelope whose
 * Success flag the public method checks before unwrapping Result. The instance's HttpClient and
 * session are shared by every call, and a re-login writes the fresh token back into that session.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ZenlaTix.VO.Base;
using ZenlaTix.VO.Contenido;
using System.Collections.Generic;
using ZenlaTix.VO;
using ZenlaTix.VO.Usuario;
using ZenlaTix.VO.AutoCompartido;
using ZenlaTix.VO.Chat;
using ZenlaTix.VO.Combo;
using ZenlaTix.VO.AvisoPrivacidad;
using ZenlaTix.VO.Catalogo;

namespace ZenlaTix.Util
{
    /// <summary>
    /// Thin wrapper over the service. Each public method POSTs to one endpoint and throws
    /// TelvirexException when the envelope's Success is not true. On success it returns Result, or
    /// Result.Items for paged lists.
    /// </summary>
    public class RestService
    {
        /// <summary>
        /// One HttpClient per service instance, reused by every request; its DefaultRequestHeaders
        /// carry the Authorization header from one call to the next.
        /// </summary>
        HttpClient client;

        /// <summary>
        /// Source of the bearer token and of the credentials for re-login; the 401 retry path reads
        /// sesion.Token and sesion.Usuario.
        /// </summary>
        SesionVO sesion;

        /// <summary>
        /// Builds a service with no session, so this instance attaches no bearer token.
        /// CheckLoginAsync, SendPasswordResetLinkAsync and ResetPasswordAsync run with reLogin
        /// false and so never reach the session-based retry.
        /// </summary>
        public RestService() : this(null) { }

        public RestService(SesionVO sesion)
        {
            this.sesion = sesion;
            client = new HttpClient();
            // Caps a buffered response body at 2,560,000 bytes (about 2.5 MB). A larger reply
            // makes PostAsync throw HttpRequestException, which the string ExecutePost turns into
            // its generic connection-failure TelvirexException.
            client.MaxResponseContentBufferSize = 2560000;
        }

        /// <summary>
        /// Returns the token string from the envelope's Result; the 401 handler in the string
        /// ExecutePost stores it in sesion.Token.
        /// </summary>
        public async Task<string> CheckLoginAsync(RequestVO request)
        {
            // reLogin is false because this method is the re-login step itself. A 401 here goes to
            // ValidateRestResponse and throws instead of calling back into CheckLoginAsync.
            var response = await ExecutePost<ResponseVO<string>>(
                "api/Account/Authenticate",
                request, reLogin: false);
            // The != true test counts any Success other than exactly true as failure, and the
            // server's Error message and details, separated by a newline, become the exception
            // text. The same check follows every call below.
            if (response.Success != true) {
                throw new TelvirexException(TelvirexExceptionResult.ErrorControlado, response.Error.Message + Environment.NewLine + response.Error.Details);
            }
            return response.Result;
        }

        public async Task<UsuarioLoginInfoVO> GetLoginInformacion()
        {
            // A null request with no dict gives an empty-string body. reLogin true lets an expired
            // token be renewed once and the call repeated.
            var response = await ExecutePost<ResponseVO<UsuarioLoginInfoVO>>(
                                "api/services/app/Session/GetCurrentLoginInformations",
                                null, reLogin: true);
            if (response.Success != true)
            {
                throw new TelvirexException(TelvirexExceptionResult.ErrorControlado, response.Error.Message + Environment.NewLine + response.Error.Details);
            }
            return response.Result;
        }

        public async Task SendPasswordResetLinkAsync(SendPasswordResetLinkVO request)
        {
            // The path has no "api/" prefix, unlike the app-service calls, and reLogin keeps its
            // default of false, so a 401 here is not retried.
            var response = await ExecutePost<ResponseVO<object>>(
                "Account/SendUserPasswordResetLink", request);
            if (response.Success != true) {
                throw new TelvirexException(TelvirexExceptionResult.ErrorControlado, response.Error.Message + Environment.NewLine + response.Error.Details);
            }
        }

		public async Task<string> ResetPasswordAsync(ResetPasswordVO request) 
        {
            // Also uses reLogin false by default; on success it returns the string Result
            // unchanged.
            var response = await ExecutePost<ResponseVO<string>>(
                "Account/ResetPassword", request);
            if (response.Success != true) {
                throw new TelvirexException(TelvirexExceptionResult.ErrorControlado, response.Error.Message + Environment.NewLine + response.Error.Details);
            }
            return response.Result;
        }

        #region Aviso de privacidad

        public async Task<AvisoPrivacidadVO> GetAvisoPrivacidadUsuario()
		{
			// Sends a default RequestVO instead of null, so the body is that object's JSON rather
			// than an empty string.
			var responseVO = await ExecutePost<ResponseVO<AvisoPrivacidadVO>>(
                "api/services/app/AvisoPrivacidad/GetAvisoPrivacidadUsuario",
                new RequestVO(), reLogin: true);
			if (responseVO.Success != true)
			{
                throw new TelvirexException(TelvirexExceptionResult.ErrorControlado, responseVO.Error.Message + Environment.NewLine + responseVO.Error.Details);
			}
            return responseVO.Result;
		}

        public async Task<long?> AceptarAvisoPrivacidadUsuario(AvisoPrivacidadVO request)
        {
            var responseVO = await ExecutePost<ResponseVO<long?>>(
                                     "api/services/app/AvisoPrivacidad/AceptarAvisoPrivacidad",
                                    request, reLogin: true);
            if (responseVO.Success != true)
            {
                throw new TelvirexException(TelvirexExceptionResult.ErrorControlado, responseVO.Error.Message + Environment.NewLine + responseVO.Error.Details);
            }
            return responseVO.Result;
        }
        #endregion

        #region Notificaciones

		public async Task RegistrarDispositivo(UsuarioARNVO request) 
        {
            // The Result is typed as object because only success matters here; after the Success
            // check it is only passed to WriteLine.
            var response = await ExecutePost<ResponseVO<object>>(
                "api/services/app/UsuarioARN/RegisterDevice", request, reLogin: true);
            if (response.Success != true)
            {
                throw new TelvirexException(TelvirexExceptionResult.ErrorControlado, response.Error.Message + Environment.NewLine + response.Error.Details);
            }
            WriteLine(response.Result);
        }

        #endregion

        #region Auto compartido

        /// <summary>
        /// Takes two round trips: it fetches the trip, then, if one exists, fetches its passengers
        /// and attaches them to the returned object.
        /// </summary>
        public async Task<AutoCompartidoViajeVO> GetAutoCompartidoHaciaTorre()
        {
            var responseVO = await ExecutePost<ResponseVO<AutoCompartidoViajeVO>>(
                                     "api/services/app/CompartirAuto/GetAutoCompartidoHaciaTorre",
                                    new RequestVO() { ConvertirFechas = true }, reLogin: true);
            if (responseVO.Success != true)
            {
                throw new TelvirexException(TelvirexExceptionResult.ErrorControlado, responseVO.Error.Message + Environment.NewLine + responseVO.Error.Details);
            }
            if (responseVO.Result != null) {
                // Requires the returned trip to carry an Id; Id.Value throws
                // InvalidOperationException when Id is null. A failure of the passenger call
                // propagates and no trip is returned.
                responseVO.Result.PasajerosList = await GetAutoCompartidoPasajeroList(new EntidadVO<long>() { Id = responseVO.Result.Id.Value });
            }

            // Returns null when the server reports no trip, and no passenger request is made in
            // that case.
            return responseVO.Result;
        }

        /// <summary>
        /// Mirrors GetAutoCompartidoHaciaTorre for the opposite direction, with the same two-step
        /// fetch and the same Id requirement.
        /// </summary>
        public async Task<AutoCompartidoViajeVO> GetAutoCompartidoDesdeTorre()
        {
            var responseVO = await ExecutePost<ResponseVO<AutoCompartidoViajeVO>>(
                "api/services/app/CompartirAuto/GetAutoCompartidoDesdeTorre",
                new RequestVO() { ConvertirFechas = true }, reLogin: true);
            if (responseVO.Success != true)
            {
                throw new TelvirexException(TelvirexExceptionResult.ErrorControlado, responseVO.Error.Message + Environment.NewLine + responseVO.Error.Details);
            }
            if (responseVO.Result != null)
            {
                responseVO.Result.PasajerosList = await GetAutoCompartidoPasajeroList(new EntidadVO<long>() { Id = responseVO.Result.Id.Value });
            }

            return responseVO.Result;
        }

        /// <summary>
        /// Returns the server's long? Result, which may be null, after the Success check.
        /// </summary>
        public async Task<long?> SaveAutoCompartido(AutoCompartidoViajeVO request)
        {
            var response = await ExecutePost<ResponseVO<long?>>(
                "api/services/app/CompartirAuto/SaveAutoCompartido",
                request, reLogin: true);
            if (response.Success != true)
            {
                throw new TelvirexException(TelvirexExceptionResult.ErrorControlado, response.Error.Message + Environment.NewLine + response.Error.Details);
            }
            return response.Result;
        }

		public async Task<long?> CancelarAutoCompartido(EntidadVO<long> request) 
        {
            var response = await ExecutePost<ResponseVO<long?>>(
                "api/services/app/CompartirAuto/CancelarAutoCompartido",
                request, reLogin: true);
            if (response.Success != true)
            {
                throw new TelvirexException(TelvirexExceptionResult.ErrorControlado, response.Error.Message + Environment.NewLine + response.Error.Details);
            }
            return response.Result;
        }

        public async Task<List<AutoCompartidoViajeVO>> GetBuscarAutoCompartidoList(AutoCompartidoFiltroVO request)
        {
            // The search endpoint wraps its rows in a paged ResponseListVO, so only Result.Items
            // is returned.
            var response = await ExecutePost<ResponseVO<ResponseListVO<List<AutoCompartidoViajeVO>>>>(
                "api/services/app/CompartirAuto/BuscarAutosCompartidos",
                request, reLogin: true);
            if (response.Success != true)
            {
                throw new TelvirexException(TelvirexExceptionResult.ErrorControlado, response.Error.Message + Environment.NewLine + response.Error.Details);
            }
            return response.Result.Items;
        }

        public async Task<long?> SolicitarCompartirPasajero(EntidadVO<long> request)
        {
            var response = await ExecutePost<ResponseVO<long?>>(
                "api/services/app/CompartirAuto/SolicitarCompartirPasajero",
                request, reLogin: true);
            if (response.Success != true)
            {
                throw new TelvirexException(TelvirexExceptionResult.ErrorControlado, response.Error.Message + Environment.NewLine + response.Error.Details);
            }
            return response.Result;
        }

        /// <summary>
        /// Unlike the search call, this endpoint returns a plain list in Result, with no paged
        /// wrapper.
        /// </summary>
        public async Task<List<AutoCompartidoViajeVO>> GetMisViajesList()
        {
            var response = await ExecutePost<ResponseVO<List<AutoCompartidoViajeVO>>>(
                "api/services/app/CompartirAuto/GetMisAutosSolicitados",
                new RequestVO() { ConvertirFechas = true }, reLogin: true);
            if (response.Success != true)
            {
                throw new TelvirexException(TelvirexExceptionResult.ErrorControlado, response.Error.Message + Environment.NewLine + response.Error.Details);
            }
            return response.Result;
        }

        /// <summary>
        /// Also called by both GetAutoCompartido methods to fill PasajerosList, using the trip Id
        /// as the EntidadVO key.
        /// </summary>
        public async Task<List<AutoCompartidoPasajeroVO>> GetAutoCompartidoPasajeroList(EntidadVO<long> request)
        {
            var response = await ExecutePost<ResponseVO<List<AutoCompartidoPasajeroVO>>>(
                                "api/services/app/CompartirAuto/GetPasajeros",
                                request, reLogin: true);
            if (response.Success != true)
            {
                throw new TelvirexException(TelvirexExceptionResult.ErrorControlado, response.Error.Message + Environment.NewLine + response.Error.Details);
            }
            return response.Result;
        }

		/// <summary>
		/// Authorize, reject and cancel all send only an EntidadVO&lt;long&gt; key and return the
		/// server's long? Result.
		/// </summary>
		public async Task<long?> AutorizarAutoCompartidoPasajero(EntidadVO<long> request) 
        {
            var response = await ExecutePost<ResponseVO<long?>>(
                "api/services/app/CompartirAuto/AutorizarComparticion",
                request, reLogin: true);
            if (response.Success != true)
            {
                throw new TelvirexException(TelvirexExceptionResult.ErrorControlado, response.Error.Message + Environment.NewLine + response.Error.Details);
            }
            return response.Result;
        }

        public async Task<long?> RechazarAutoCompartidoPasajero(EntidadVO<long> request)
        {
            var response = await ExecutePost<ResponseVO<long?>>(
                "api/services/app/CompartirAuto/RechazarComparticion",
                request, reLogin: true);
            if (response.Success != true)
            {
                throw new TelvirexException(TelvirexExceptionResult.ErrorControlado, response.Error.Message + Environment.NewLine + response.Error.Details);
            }
            return response.Result;
        }

		public async Task<long?> CancelarAutoCompartidoPasajero(EntidadVO<long> request) 
        {
            var response = await ExecutePost<ResponseVO<long?>>(
                "api/services/app/CompartirAuto/CancelarComparticion",
                request, reLogin: true);
            if (response.Success != true)
            {
                throw new TelvirexException(TelvirexExceptionResult.ErrorControlado, response.Error.Message + Environment.NewLine + response.Error.Details);
            }
            return response.Result;
        }

        /// <summary>
        /// Uses a separate endpoint from CancelarAutoCompartidoPasajero: PasajeroCancelaSolicitud
        /// versus CancelarComparticion.
        /// </summary>
        public async Task<long?> CancelarAutoCompartidoPasajeroSolicitud(EntidadVO<long> request)
        {
            var response = await ExecutePost<ResponseVO<long?>>(
                                "api/services/app/CompartirAuto/PasajeroCancelaSolicitud",
                                request, reLogin: true);
            if (response.Success != true)
            {
                throw new TelvirexException(TelvirexExceptionResult.ErrorControlado, response.Error.Message + Environment.NewLine + response.Error.Details);
            }
            return response.Result;
        }

        #endregion

        #region Contenido

		/// <summary>
		/// No request body; returns the full list of active categories in one call.
		/// </summary>
		public async Task<List<CategoriaContenidoVO>> GetCategoriaContenidoActivoList() 
        {
            var response = await ExecutePost<ResponseVO<List<CategoriaContenidoVO>>>(
                "api/services/app/CategoriaContenido/GetCategoriasContenidosActivasAll", null, reLogin: true);
            if (response.Success != true)
            {
                throw new TelvirexException(TelvirexExceptionResult.ErrorControlado, response.Error.Message + Environment.NewLine + response.Error.Details);
            }
            return response.Result;
        }

        public async Task<ContenidoVO> GetContenido(EntidadVO<long> request)
		{
			var response = await ExecutePost<ResponseVO<ContenidoVO>>(
                 "api/services/app/Contenido/GetContenido", request, reLogin: true);
			if (response.Success != true)
			{
				throw new TelvirexException(TelvirexExceptionResult.ErrorControlado, response.Error.Message + Environment.NewLine + response.Error.Details);
			}
			return response.Result;
		}

        /// <summary>
        /// Overwrites TipoCategoria on the caller's filter object. Reusing one filter across
        /// GetPrimerDiaList, GetLugarInteresList and GetAvisoOportunoList keeps whichever category
        /// was set last.
        /// </summary>
        public async Task<List<ContenidoVO>> GetPrimerDiaList(ContenidoFiltroVO request)
		{
            // Casts the enum to int because TipoCategoria takes the numeric category, which is
            // then sent in the JSON body.
            request.TipoCategoria = (int)CategoriaContenidoTipo.MiPrimerDia;
			return await GetContenidoList(request);
		}

        public async Task<List<ContenidoVO>> GetLugarInteresList(ContenidoFiltroVO request)
		{
            request.TipoCategoria = (int)CategoriaContenidoTipo.LugaresDeInteres;
			return await GetContenidoList(request);
		}

        public async Task<List<ContenidoVO>> GetAvisoOportunoList(ContenidoFiltroVO request)
		{
            request.TipoCategoria = (int)CategoriaContenidoTipo.AvisoOportuno;
			return await GetContenidoList(request);
		}

        /// <summary>
        /// Sends no RequestVO, so ExecutePost&lt;T&gt; serializes the dictionary instead and the
        /// body is a one-key object {"tipo": n}, where n is the MiPrimerDia numeric value.
        /// </summary>
        public async Task<bool> GetIsPrimerDiaHabilitado()
        {
            var dict = new Dictionary<string, object>();
            dict.Add("tipo", (int)CategoriaContenidoTipo.MiPrimerDia);
            
            var response = await ExecutePost<ResponseVO<bool>>(
                                "api/services/app/Contenido/GetIsContenidoHabilitado",
                                null, reLogin: true, dict: dict);
            if(response.Success != true) {
                throw new TelvirexException (TelvirexExceptionResult.ErrorControlado, response.Error.Message + Environment.NewLine + response.Error.Details);
            }
            return response.Result;
        }

		/// <summary>
		/// Shared by the three category wrappers, which differ only in the TipoCategoria they set
		/// before calling here.
		/// </summary>
		private async Task<List<ContenidoVO>> GetContenidoList(ContenidoFiltroVO request) 
        {
            var response = await ExecutePost<ResponseVO<ResponseListVO<List<ContenidoVO>>>>(
                                "api/services/app/Contenido/GetContenidosList",
                                request, reLogin: true);
            if (response.Success != true)
            {
                throw new TelvirexException(TelvirexExceptionResult.ErrorControlado, response.Error.Message + Environment.NewLine + response.Error.Details);
            }
            // Returns only the Items of the paged envelope.
            return response.Result.Items;
        }
        #endregion

        #region Chat

		public async Task<List<ChatContactoVO>> GetChatContactoList() 
        {
            var response = await ExecutePost<ResponseVO<List<ChatContactoVO>>>(
                "api/services/app/Chat/GetChatContactos", null, reLogin: true);
            if (response.Success != true)
            {
                throw new TelvirexException(TelvirexExceptionResult.ErrorControlado, response.Error.Message + Environment.NewLine + response.Error.Details);
            }
            return response.Result;
        }

        /// <summary>
        /// The filter is passed where ExecutePost&lt;T&gt; expects a RequestVO, so BaseGridVO has
        /// to derive from RequestVO; the user list comes back paged.
        /// </summary>
        public async Task<List<ChatUsuarioVO>> GetChatUsuarioList(BaseGridVO filtroVO)
        {
            var response = await ExecutePost<ResponseVO<ResponseListVO<List<ChatUsuarioVO>>>>(
                                "api/services/app/CommonLookup/FindUsers",
                                filtroVO, reLogin: true);
            if (response.Success != true)
            {
                throw new TelvirexException(TelvirexExceptionResult.ErrorControlado, response.Error.Message + Environment.NewLine + response.Error.Details);
            }
            return response.Result.Items;
        }

        /// <summary>
        /// Returns the contact the server builds for the new friendship request.
        /// </summary>
        public async Task<ChatContactoVO> CreateChatRelacionAmistad(ChatRelacionAmistadVO miVO)
		{
			var response = await ExecutePost<ResponseVO<ChatContactoVO>>(
                                 "api/services/app/Friendship/CreateFriendshipRequest",
                                miVO, reLogin: true);
			if (response.Success != true)
			{
                throw new TelvirexException(TelvirexExceptionResult.ErrorControlado, response.Error.Message + Environment.NewLine + response.Error.Details);
			}
			return response.Result;
		}

        /// <summary>
        /// Message history is paged; only the current page's Items are returned.
        /// </summary>
        public async Task<List<ChatMensajeVO>> GetChatMensajeList(ChatMensajeFiltroVO filtroVO)
        {
            var response = await ExecutePost<ResponseVO<ResponseListVO<List<ChatMensajeVO>>>>(
                                "api/services/app/Chat/GetUserChatMessages",
                                filtroVO, reLogin: true);
            if (response.Success != true)
            {
                throw new TelvirexException(TelvirexExceptionResult.ErrorControlado, response.Error.Message + Environment.NewLine + response.Error.Details);
            }
            return response.Result.Items;
        }

		/// <summary>
		/// The Result deserializes into a plain object, so its runtime type is whatever Json.NET
		/// builds from the JSON value.
		/// </summary>
		public async Task<object> MarkChatMensajes(ChatMensajeVO miVO) 
        {
            var response = await ExecutePost<ResponseVO<object>>(
                 "api/services/app/Chat/MarkAllUnreadMessagesOfUserAsRead",
                                miVO, reLogin: true);
            if (response.Success != true)
            {
                throw new TelvirexException(TelvirexExceptionResult.ErrorControlado, response.Error.Message + Environment.NewLine + response.Error.Details);
            }
            return response.Result;
        }

        #endregion

        #region Combos
        public async Task<List<ComboItemVO>> GetDepartamentoForCombobox()
		{
			// With no request and no dict, the body is an empty string; only the Items of the
			// paged envelope are returned.
			var response = await ExecutePost<ResponseVO<ResponseListVO<List<ComboItemVO>>>>(
                "api/services/app/Departamento/GetDepartamentoForCombobox",
                null, reLogin: true);
			if (response.Success != true)
			{
				throw new TelvirexException(TelvirexExceptionResult.ErrorControlado, response.Error.Message + Environment.NewLine + response.Error.Details);
			}
			return response.Result.Items;
		}

        /// <summary>
        /// Takes an int key, unlike the long keys elsewhere, and returns a plain list rather than a
        /// paged one.
        /// </summary>
        public async Task<List<DepartamentoPisoVO>> GetDepartamentoPisoList(EntidadVO<int> request) 
        {
            var response = await ExecutePost<ResponseVO<List<DepartamentoPisoVO>>>(
                "api/services/app/Departamento/GetPisosList", request, reLogin: true);
            if (response.Success != true)
            {
                throw new TelvirexException(TelvirexExceptionResult.ErrorControlado, response.Error.Message + Environment.NewLine + response.Error.Details);
            }
            return response.Result;
        }

        public async Task<DepartamentoPisoVO> GetDepartamentoPiso(EntidadVO<long> request)
        {
            var response = await ExecutePost<ResponseVO<DepartamentoPisoVO>>(
                 "api/services/app/Departamento/GetPiso", request, reLogin: true);
            if (response.Success != true)
            {
                throw new TelvirexException(TelvirexExceptionResult.ErrorControlado, response.Error.Message + Environment.NewLine + response.Error.Details);
            }
            return response.Result;
        }

        public async Task<EmpleadoVO> GetEmpleado(EntidadVO<long> request)
		{
			var response = await ExecutePost<ResponseVO<EmpleadoVO>>(
                "api/services/app/Empleado/GetEmpleado",
                request, reLogin: true);
			if (response.Success != true)
			{
				throw new TelvirexException(TelvirexExceptionResult.ErrorControlado, response.Error.Message + Environment.NewLine + response.Error.Details);
			}
			return response.Result;
		}

        public async Task<List<ComboItemVO>> GetMarcasForCombobox() 
        {
            var response = await ExecutePost<ResponseVO<ResponseListVO<List<ComboItemVO>>>>(
                "api/services/app/MarcaAuto/GetMarcaAutoForCombobox",
                null, reLogin: true);
            if (response.Success != true)
            {
                throw new TelvirexException(TelvirexExceptionResult.ErrorControlado, response.Error.Message + Environment.NewLine + response.Error.Details);
            }
            return response.Result.Items;
        }

        public async Task<List<ComboItemVO>> GetColoresForCombobox()
        {
            var response = await ExecutePost<ResponseVO<ResponseListVO<List<ComboItemVO>>>>(
                "api/services/app/Color/GetColorForCombobox",
                null, reLogin: true);
            if (response.Success != true)
            {
                throw new TelvirexException(TelvirexExceptionResult.ErrorControlado, response.Error.Message + Environment.NewLine + response.Error.Details);
            }
            return response.Result.Items;
        }

        public async Task<List<ComboItemVO>> GetModelosForCombobox(int marca)
        {
            // The brand id travels as a one-key JSON body. For example, marca 5 gives {"marca":5}.
            var dict = new Dictionary<string, object>();
            dict.Add("marca", marca);

            var response = await ExecutePost<ResponseVO<ResponseListVO<List<ComboItemVO>>>>(
                "api/services/app/ModeloAuto/GetModeloAutoForCombobox",
                null, reLogin: true, dict: dict);
            if (response.Success != true)
            {
                throw new TelvirexException(TelvirexExceptionResult.ErrorControlado, response.Error.Message + Environment.NewLine + response.Error.Details);
            }
            return response.Result.Items;
        }

		public async Task<List<ComboItemVO>> GetUbicacionesForCombobox() 
        {
            var response = await ExecutePost<ResponseVO<ResponseListVO<List<ComboItemVO>>>>(
                "api/services/app/Ubicacion/GetUbicacionesForCombobox",
                null, reLogin: true);
            if (response.Success != true)
            {
                throw new TelvirexException(TelvirexExceptionResult.ErrorControlado, response.Error.Message + Environment.NewLine + response.Error.Details);
            }
            return response.Result.Items;
        }

		/// <summary>
		/// Same pattern as GetModelosForCombobox; a location id of 12 is sent as {"ubicacion":12}.
		/// </summary>
		public async Task<List<ComboItemVO>> GetOficinasForCombobox(long ubicacion) 
        {
            var dict = new Dictionary<string, object>();
            dict.Add("ubicacion", ubicacion);

            var response = await ExecutePost<ResponseVO<ResponseListVO<List<ComboItemVO>>>>(
                "api/services/app/Oficina/GetOficinaForCombobox",
                null, reLogin: true, dict: dict);
            if (response.Success != true)
            {
                throw new TelvirexException(TelvirexExceptionResult.ErrorControlado, response.Error.Message + Environment.NewLine + response.Error.Details);
            }
            return response.Result.Items;
        }

        #endregion

        /// <summary>
        /// Reads the base URL from local configuration on every call, so changing the stored
        /// URL_REST value affects the next request without rebuilding the service.
        /// </summary>
        private async Task<T> ExecutePost<T>(string url, RequestVO request, bool reLogin = false, Dictionary<string, object> dict = null)
        {
            var configuracion = new BD.Facade.ConfiguracionFacade().GetConfiguracionPorCodigo(BD.IConfiguracion.URL_REST);
            // Valor must be non-empty, since an empty string makes the index -1 and throws
            // IndexOutOfRangeException.
            var lastChar = configuracion.Valor[configuracion.Valor.Length - 1];
            configuracion.Valor = configuracion.Valor + (lastChar != '/' ? "/" : "");
            Uri uri = new Uri(configuracion.Valor + url);
            string param = "";
            // A request object takes precedence: when both request and dict are given, the dict is
            // ignored. With neither, or with an empty dict, the body stays "".
            if (request != null)
            {
                param = JsonConvert.SerializeObject(request);
            } 
            else if (dict != null && dict.Count > 0)
            {
                param = JsonConvert.SerializeObject(dict);
            }
            // The body is deserialized straight into T. A non-JSON body that passed validation
            // surfaces as a Json.NET exception rather than a TelvirexException.
            return JsonConvert.DeserializeObject<T>(
                await ExecutePost(uri, param, reLogin)
            );
        }

        /// <summary>
        /// Does the transport work for ExecutePost&lt;T&gt; and returns the raw response text, or
        /// throws. Only WebException and HttpRequestException are translated here;
        /// TelvirexExceptions from validation or re-login pass through unchanged.
        /// </summary>
        private async Task<string> ExecutePost(Uri uri, string json, bool reLogin)
        {
            // Checks connectivity before any request is built, so an offline device fails fast
            // with a TelvirexException and nothing is sent.
            if (!RedUtil.RedHabilitada())
            {
                throw new TelvirexException("Sin conexión a la red. Por favor intente más tarde.");
            }

            // A new StringContent is created on each call, including the retry, so the re-sent
            // request does not reuse the first request's content.
            var content = new StringContent(json, Encoding.UTF8, "application/json");
            var responseString = "";

            try
            {
                // add token to request headers
                if (sesion != null && sesion.Token != null)
                {
                    // Setting the default header changes it for every later request on this
                    // client. When the session or token is null the header is left untouched, so a
                    // header set by an earlier call stays in place.
                    client.DefaultRequestHeaders.Authorization =
                        new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", sesion.Token);
                }

                var response = await client.PostAsync(uri, content);

                // Retries at most once: the recursive call passes reLogin false, so a second 401
                // goes through ValidateRestResponse and throws. The first response's body is never
                // read.
                if (reLogin && response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    //if it fails try to login
                    sesion.Token = await CheckLoginAsync(sesion.Usuario);
                    // The retry picks up the token just stored in sesion.Token, because the
                    // recursive call rebuilds the Authorization header from it.
                    responseString = await ExecutePost(uri, json, reLogin: false);
                }
                else
                {
                    responseString = await response.Content.ReadAsStringAsync();
                    // Validation runs only on the direct path. On the retry path the recursive
                    // call has already validated its own response.
                    ValidateRestResponse(response, responseString);
                }
            }
            catch (System.Net.WebException ex)
            {
                // Maps a WebException to a plain Exception, not a TelvirexException, with one
                // message for a refused connection and another for every other status.
                if (ex.Status == System.Net.WebExceptionStatus.ConnectFailure)
                {
                    throw new Exception("No fue posible conectarse al servidor.");
                }
                else
                {
                    throw new Exception("Hubo un error al realizar la conexión.");
                }
            }
            catch (HttpRequestException ex)
            {
                // Walks down to the innermost exception so the logged message is the root cause;
                // the caller only receives a fixed connection-failure TelvirexException.
                Exception exception = ex;
                while (exception.InnerException != null) {
                    exception = exception.InnerException;
                }
                WriteLine(exception.Message);
                throw new TelvirexException(TelvirexExceptionResult.ErrorControlado, "No se pudo establecer una conexión con el servidor.");
            }
            return responseString;

        }


		/// <summary>
		/// Passes any 2xx status through. It also lets a 400 or 500 through when the body is a JSON
		/// envelope carrying an Error, so the caller's Success check throws with the server's own
		/// message.
		/// </summary>
		private void ValidateRestResponse(HttpResponseMessage response, string data) 
        {
            if (!response.IsSuccessStatusCode)
            {
                string errorResult = string.Format("Ocurrio el error: {0} {1}", (int)response.StatusCode, response.ReasonPhrase);
                WriteLine(errorResult);
                WriteLine(data);
                // MediaType excludes parameters, so "application/json; charset=utf-8" still
                // matches. Checking the content type first keeps an HTML error page out of the
                // JSON deserializer.
                if (
                    (response.StatusCode == System.Net.HttpStatusCode.InternalServerError ||
                     response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                    && response.Content.Headers.ContentType?.MediaType == "application/json"
                    && JsonConvert.DeserializeObject<ResponseVO<object>>(data)?.Error != null)
                {
                    return;
                }
                // Every other failure gets one generic message. For example, a 404, or a 500 with
                // a text/html body, both land here.
                throw new TelvirexException("No fue posible obtener una respuesta del servidor. Posiblemente no tenga acceso a Internet o el servidor no esté disponible.");
            }
        }

		void WriteLine(object message)
		{
		}
	}
}
