// Stand-in for the ZenlaTix app's backend (REST API): not the real service; in-memory data seeded from seed.json.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using static Db;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
// Always 127.0.0.1; only the port comes from the command line (--urls http://127.0.0.1:PORT).
var port = new Uri((builder.Configuration["urls"] ?? "http://127.0.0.1:5080").Split(';')[0].Replace("*", "localhost").Replace("+", "localhost")).Port;
builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
var app = builder.Build();
Load(Path.Combine(AppContext.BaseDirectory, "seed.json"));
// The admin switch of a content feature, e.g. --habilitados:1 false (or the variable habilitados__1=false): overrides the seed's flag.
foreach (var h in app.Configuration.GetSection("habilitados").GetChildren())
    Seed["habilitados"]![h.Key] = h.Value == "true";

app.Map("/", () => Results.Text("ZenlaTix server stand-in"));
app.MapPost("/api/Account/Authenticate", (HttpContext ctx) => Run(ctx, false, c =>
{
    var tenant = Tenant(c.B) ?? throw new Refused("Error de inicio de sesión", $"No existe el inquilino \"{S(c.B["tenancyName"])}\".");
    var user = FindUser(tenant, S(c.B["usernameOrEmailAddress"]));
    if (user == null || S(user["password"]) != S(c.B["password"]))
        throw new Refused("Error de inicio de sesión", "Usuario o contraseña incorrectos.");
    var token = Guid.NewGuid().ToString("N");
    Tokens[token] = N(user["id"])!.Value;
    return token;
}));
app.MapPost("/Account/SendUserPasswordResetLink", (HttpContext ctx) => Run(ctx, false, c =>
{
    var user = Tenant(c.B) is JsonObject tenant ? FindUser(tenant, S(c.B["userName"])) : null;
    return user == null ? throw new Refused("No se encontró el usuario.", "Verifica el nombre de usuario.") : null;
}));
app.MapPost("/Account/ResetPassword", (HttpContext ctx) => Run(ctx, false, c =>
{
    var user = Tenant(c.B) is JsonObject tenant ? FindUser(tenant, S(c.B["usernameOrEmailAddress"])) : null;
    if (user == null || S(user["password"]) != S(c.B["currentPassword"]))
        throw new Refused("No fue posible cambiar la contraseña.", "La contraseña actual no es correcta.");
    if (string.IsNullOrWhiteSpace(S(c.B["newPassword"])))
        throw new Refused("No fue posible cambiar la contraseña.", "La nueva contraseña es requerida.", 400);
    user["password"] = S(c.B["newPassword"]);
    return "Tu contraseña se cambió correctamente.";
}));
app.MapPost("/api/services/app/{svc}/{method}", (HttpContext ctx) =>
    Run(ctx, true, Api.GetValueOrDefault($"{ctx.Request.RouteValues["svc"]}/{ctx.Request.RouteValues["method"]}")));
Hub.Map(app);
app.Run();

class Refused(string message, string? details = null, int status = 500) : Exception(message)
{
    public string? Details { get; } = details;
    public int Status { get; } = status;
}

record Call(JsonObject U, JsonObject B)
{
    public long Uid => N(U["id"])!.Value;
    public JsonObject Emp => Empleados.FirstOrDefault(e => N(e["usuario"]) == Uid) ?? throw new Refused("El usuario no tiene un empleado asignado.");
    public long EmpId => N(Emp["id"])!.Value;
}

static class Db
{
    public static readonly object Gate = new();
    public static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web) { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    public static JsonObject Seed = new();
    public static List<JsonObject> Tenants = [], Users = [], Empleados = [], Categorias = [], Contenidos = [], Ubicaciones = [], Marcas = [];
    public static readonly List<JsonObject> Viajes = [], Pasajeros = [], Mensajes = [], Dispositivos = [];
    public static readonly HashSet<(long, long)> Amigos = [];
    public static readonly Dictionary<string, long> Tokens = [];
    public static readonly Dictionary<long, long> Aceptados = [];
    static long nextId = 1000;
    public static long NextId() => ++nextId;
    public static string Now() => DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);

    public static void Load(string path)
    {
        Seed = JsonNode.Parse(File.ReadAllText(path), null, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip })!.AsObject();
        (Tenants, Users, Empleados, Categorias, Contenidos, Ubicaciones, Marcas) = (L(Seed["tenants"]), L(Seed["users"]), L(Seed["empleados"]),
            L(Seed["categorias"]), L(Seed["contenidos"]), L(Seed["ubicaciones"]), L(Seed["marcas"]));
        foreach (var a in Seed["amistades"]!.AsArray())
            Amistad(N(a![0])!.Value, N(a[1])!.Value, false);
    }

    public static List<JsonObject> L(JsonNode? n) => n?.AsArray().Select(x => x!.AsObject()).ToList() ?? [];
    public static long? N(JsonNode? n) => n != null && double.TryParse(n.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? (long)d : null;
    public static string? S(JsonNode? n) => n?.ToString();
    public static bool Bo(JsonNode? n) => n?.ToString() == "true";
    public static bool Eq(string? a, string? b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
    public static JsonObject? ById(IEnumerable<JsonObject> l, long? id) => l.FirstOrDefault(x => N(x["id"]) == id);
    public static JsonObject Clone(JsonObject o) => o.DeepClone().AsObject();
    public static JsonObject? Tenant(JsonObject b) => Tenants.FirstOrDefault(t => Eq(S(t["tenancyName"]), S(b["tenancyName"])));
    public static JsonObject? FindUser(JsonObject tenant, string? name) => Users.FirstOrDefault(u => N(u["tenantId"]) == N(tenant["id"])
        && (Eq(S(u["userName"]), name) || Eq(S(u["emailAddress"]), name)));
    public static string FullName(JsonObject u) => $"{S(u["name"])} {S(u["surname"])}";
    public static string? Desc(IEnumerable<JsonObject> l, JsonNode? id) => S(ById(l, N(id))?["descripcion"]);
    public static IEnumerable<JsonObject> Oficinas => Ubicaciones.SelectMany(u => L(u["oficinas"]));

    public static JsonObject? UserOf(HttpRequest req)
    {
        var h = req.Headers.Authorization.ToString();
        lock (Gate)
            return h.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) && Tokens.TryGetValue(h[7..].Trim(), out var id) ? ById(Users, id) : null;
    }

    public static bool Has(string? f, JsonObject o, params string[] keys) => string.IsNullOrWhiteSpace(f) || keys.Any(k => S(o[k]) is string v
        && CultureInfo.InvariantCulture.CompareInfo.IndexOf(v, f.Trim(), CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace) >= 0);

    /// <summary>Sorting "Field [ASC|DESC]" (first term), then skipCount / maxResultCount (0 counts as the default 10).</summary>
    public static object Page(IEnumerable<JsonObject> q, JsonObject b)
    {
        var sort = (S(b["sorting"]) ?? "").Split(',')[0].Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (sort.Length > 0)
        {
            var key = char.ToLowerInvariant(sort[0][0]) + sort[0][1..];
            var cmp = Comparer<JsonNode?>.Create((x, y) => x?.GetValueKind() == JsonValueKind.Number && y?.GetValueKind() == JsonValueKind.Number
                ? N(x)!.Value.CompareTo(N(y)!.Value) : string.Compare(S(x), S(y), StringComparison.OrdinalIgnoreCase));
            q = sort.Length > 1 && Eq(sort[1], "DESC") ? q.OrderByDescending(o => o[key], cmp) : q.OrderBy(o => o[key], cmp);
        }
        var l = q.ToList();
        var max = (int)(N(b["maxResultCount"]) ?? 0);
        return new { totalCount = l.Count, items = l.Skip((int)(N(b["skipCount"]) ?? 0)).Take(max > 0 ? max : 10).ToList() };
    }

    public static object Combo(IEnumerable<JsonObject> l)
    {
        var items = l.Select(x => new { value = S(x["id"]), displayText = S(x["descripcion"]), isSelected = false }).ToList();
        return new { totalCount = items.Count, items };
    }

    public static IResult Fail(string message, string? details, int status, bool unauth = false) => Results.Json(new
    { success = false, result = (object?)null, error = new { code = 0, message, details }, unAuthorizedRequest = unauth }, Json, statusCode: status);

    /// <summary>Reads the body (PascalCase keys turned to camelCase), checks the token when asked, runs under the lock, answers the envelope.</summary>
    public static async Task Run(HttpContext ctx, bool auth, Func<Call, object?>? fn) => await (await Answer(ctx, auth, fn)).ExecuteAsync(ctx);

    static async Task<IResult> Answer(HttpContext ctx, bool auth, Func<Call, object?>? fn)
    {
        var user = UserOf(ctx.Request);
        if (auth && user == null)
            return Fail("El usuario actual no ha iniciado sesión.", null, 401, true);
        if (fn == null)
            return Fail("Servicio no encontrado.", ctx.Request.Path, 404);
        try
        {
            var text = await new StreamReader(ctx.Request.Body).ReadToEndAsync();
            JsonObject body;
            try { body = string.IsNullOrWhiteSpace(text) ? [] : Camel(JsonNode.Parse(text)) as JsonObject ?? []; }
            catch (JsonException) { throw new Refused("Solicitud inválida.", "El cuerpo no es JSON.", 400); }
            object? result;
            lock (Gate)
                result = fn(new Call(user ?? new JsonObject(), body));
            return Results.Json(new { success = true, result, error = (object?)null, unAuthorizedRequest = false }, Json);
        }
        catch (Exception e)
        {
            return e is Refused r ? Fail(r.Message, r.Details, r.Status) : Fail("Ocurrió un error interno.", e.Message, 500);
        }
    }

    public static JsonNode? Camel(JsonNode? n)
    {
        if (n is JsonObject o)
        {
            var r = new JsonObject();
            foreach (var p in o)
                r[p.Key.Length > 0 ? char.ToLowerInvariant(p.Key[0]) + p.Key[1..] : p.Key] = Camel(p.Value);
            return r;
        }
        return n is JsonArray a ? new JsonArray(a.Select(Camel).ToArray()) : n?.DeepClone();
    }

    public static void Amistad(long a, long b, bool push)
    {
        foreach (var (u, f) in new[] { (a, b), (b, a) })
            if (Amigos.Add((u, f)) && push)
                Hub.Push(u, "getFriendshipRequest", Contacto(u, f), u == a);
    }

    public static JsonObject Contacto(long uid, long fid)
    {
        var f = ById(Users, fid)!;
        return new JsonObject
        {
            ["friendUserId"] = fid, ["friendTenantId"] = N(f["tenantId"]), ["friendFullName"] = FullName(f),
            ["unreadMessageCount"] = Mensajes.Count(m => N(m["userId"]) == uid && N(m["targetUserId"]) == fid && N(m["readState"]) == 1),
            ["isOnline"] = Hub.IsOnline(fid), ["state"] = 1
        };
    }

    public static object Ident(JsonObject u) => new { tenantId = N(u["tenantId"]), userId = N(u["id"]) };

    public static JsonObject Empleado(long? id) => ById(Empleados, id) ?? throw new Refused("No se encontró el empleado.");

    #region Car sharing
    /// <summary>A passenger row still holding or asking for a seat (Solicitado, Autorizado).</summary>
    public static bool Activo(JsonNode? estatus) => N(estatus) is 0 or 1;
    public static List<JsonObject> Filas(JsonObject v) => Pasajeros.Where(p => N(p["autoCompartidoId"]) == N(v["id"])).ToList();
    public static int Libres(JsonObject v) => (int)(N(v["espacios"]) ?? 0) - Filas(v).Count(p => N(p["estatus"]) == 1);
    public static void Recalcular(JsonObject v)
    {
        if (N(v["estatus"]) != 9)
            v["estatus"] = Libres(v) > 0 ? 1 : 2;
    }
    public static JsonObject? MiViaje(Call c, long tipo) => Viajes.FirstOrDefault(v => N(v["empleadoId"]) == c.EmpId && N(v["tipo"]) == tipo && N(v["estatus"]) != 9);
    public static JsonObject? MiVista(Call c, long tipo) => MiViaje(c, tipo) is JsonObject v ? Vista(v, Filas(v).Where(p => N(p["estatus"]) != 9)) : null;
    public static JsonObject Vista(JsonObject v, IEnumerable<JsonObject> filas)
    {
        var r = Clone(v);
        r["pasajerosList"] = new JsonArray(filas.OrderBy(p => N(p["id"])).Select(p => (JsonNode)Clone(p)).ToArray());
        return r;
    }
    public static JsonObject ViajeDe(Call c, long? id) =>
        Viajes.FirstOrDefault(v => N(v["id"]) == id && N(v["empleadoId"]) == c.EmpId && N(v["estatus"]) != 9) ?? throw new Refused("El viaje no existe.");
    public static long Fila(Call c, JsonNode? id, Func<long, bool> desde, long a, string error)
    {
        var p = ById(Pasajeros, N(id)) ?? throw new Refused("La solicitud no existe.");
        var v = ViajeDe(c, N(p["autoCompartidoId"]));
        if (!desde(N(p["estatus"])!.Value))
            throw new Refused(error);
        if (a == 1 && Libres(v) <= 0)
            throw new Refused("El viaje ya no tiene lugares disponibles.");
        p["estatus"] = a;
        Recalcular(v);
        return N(p["id"])!.Value;
    }

    public static long Guardar(Call c)
    {
        var b = c.B;
        var tipo = N(b["tipo"]);
        if (tipo is not (1 or 2))
            throw new Refused("El tipo de viaje no es válido.", null, 400);
        var espacios = N(b["espacios"]) ?? 0;
        if (espacios < 1 || espacios > 10)
            throw new Refused("Los espacios deben ser de 1 a 10.", null, 400);
        if (b["dias"] is not JsonObject dias || !dias.Any(d => Bo(d.Value)))
            throw new Refused("Selecciona al menos un día.", null, 400);
        var v = MiViaje(c, tipo.Value);
        var id = N(b["id"]) ?? 0;
        if (id > 0 && N(v?["id"]) != id)
            throw new Refused("El viaje no existe.");
        if (v != null && espacios < Filas(v).Count(p => N(p["estatus"]) == 1))
            throw new Refused("Los espacios no pueden ser menos que los pasajeros autorizados.");
        b.Remove("pasajerosList");
        b.Remove("convertirFechas");
        b["id"] = v != null ? N(v["id"]) : NextId();
        b["empleadoId"] = c.EmpId;
        b["empleadoDesc"] = S(c.Emp["nombre"]);
        b["fechaComparte"] = S(v?["fechaComparte"]) ?? Now();
        b["estatus"] = 1;
        var marca = ById(Marcas, N(b["marcaAutoId"]));
        b["marcaAutoDesc"] = S(marca?["descripcion"]);
        b["modeloAutoDesc"] = marca == null ? null : Desc(L(marca["modelos"]), b["modeloAutoId"]);
        b["colorDesc"] = Desc(L(Seed["colores"]), b["colorId"]);
        b["llegadaDesc"] = Desc(Oficinas, b["llegada"]);
        b["partidaDesc"] = Desc(Oficinas, b["partida"]);
        if (v != null)
            Viajes[Viajes.IndexOf(v)] = b;
        else
            Viajes.Add(b);
        Recalcular(b);
        return N(b["id"])!.Value;
    }
    #endregion

    public static JsonObject? VerContenido(JsonObject? c)
    {
        var cat = ById(Categorias, N(c?["categoriaId"]));
        if (c == null || cat == null || !Bo(cat["isActive"]) || (N(c["estatus"]) ?? 1) != 1)
            return null;
        var r = Clone(c);
        r["tipo"] = N(cat["tipo"]);
        r["empleadoAvisoDesc"] = S(ById(Empleados, N(c["empleadoAvisoId"]))?["nombre"]);
        return r;
    }

    public static readonly Dictionary<string, Func<Call, object?>> Api = new(StringComparer.OrdinalIgnoreCase)
    {
        ["Session/GetCurrentLoginInformations"] = c => new
        {
            user = new { id = c.Uid, userName = S(c.U["userName"]), name = S(c.U["name"]), surname = S(c.U["surname"]), emailAddress = S(c.U["emailAddress"]), profilePictureId = (string?)null },
            tenant = ById(Tenants, N(c.U["tenantId"]))
        },
        ["AvisoPrivacidad/GetAvisoPrivacidadUsuario"] = c => new
        { id = N(Seed["avisoPrivacidad"]!["id"]), contenido = S(Seed["avisoPrivacidad"]!["contenido"]), isAceptado = Aceptados.ContainsKey(c.Uid) },
        ["AvisoPrivacidad/AceptarAvisoPrivacidad"] = c =>
        {
            if (N(c.B["id"]) != N(Seed["avisoPrivacidad"]!["id"]))
                throw new Refused("El aviso de privacidad no existe.");
            return Aceptados.TryGetValue(c.Uid, out var a) ? a : Aceptados[c.Uid] = NextId();
        },
        ["UsuarioARN/RegisterDevice"] = c =>
        {
            var reg = S(c.B["registrationId"]);
            if (string.IsNullOrWhiteSpace(reg) || N(c.B["plataforma"]) is not (1 or 2 or 3))
                throw new Refused("El dispositivo no es válido.", "Se requieren la plataforma y el identificador de registro.", 400);
            Dispositivos.RemoveAll(d => S(d["registrationId"]) == reg);
            var arn = $"arn:zenlatix:endpoint/{N(c.B["plataforma"])}/{reg}";
            Dispositivos.Add(new JsonObject { ["userId"] = c.Uid, ["plataforma"] = N(c.B["plataforma"]), ["registrationId"] = reg, ["arn"] = arn });
            return arn;
        },

        ["CompartirAuto/GetAutoCompartidoHaciaTorre"] = c => MiVista(c, 1),
        ["CompartirAuto/GetAutoCompartidoDesdeTorre"] = c => MiVista(c, 2),
        ["CompartirAuto/SaveAutoCompartido"] = c => Guardar(c),
        ["CompartirAuto/CancelarAutoCompartido"] = c =>
        {
            var v = ViajeDe(c, N(c.B["id"]));
            v["estatus"] = 9;
            foreach (var p in Filas(v).Where(p => Activo(p["estatus"])))
                p["estatus"] = 9;
            return N(v["id"]);
        },
        ["CompartirAuto/BuscarAutosCompartidos"] = c =>
        {
            var tipo = N(c.B["tipo"]);
            var oficina = N(c.B["oficina"]);
            var solo = c.B["soloDisponibles"] == null || Bo(c.B["soloDisponibles"]);
            var me = c.EmpId;
            return Page(Viajes.Where(v => N(v["tipo"]) == tipo && N(v["estatus"]) != 9 && N(v["empleadoId"]) != me && (!solo || Libres(v) > 0)
                    && (oficina == null || N(v[tipo == 1 ? "llegada" : "partida"]) == oficina)
                    && Has(S(c.B["filter"]), v, "nombreRuta", "ruta", "colonia", "municipio", "codigoPostal", "empleadoDesc", "puntoPartida", "puntoPartidaEsp", "puntoLlegada", "partidaDesc", "llegadaDesc"))
                .Select(v => Vista(v, Filas(v).Where(p => N(p["estatus"]) == 1))), c.B);
        },
        ["CompartirAuto/SolicitarCompartirPasajero"] = c =>
        {
            var v = Viajes.FirstOrDefault(x => N(x["id"]) == N(c.B["id"]) && N(x["estatus"]) != 9) ?? throw new Refused("El viaje no existe o ya no se comparte.");
            if (N(v["empleadoId"]) == c.EmpId)
                throw new Refused("No puedes solicitar un lugar en tu propio viaje.");
            if (Filas(v).Any(p => N(p["pasajeroId"]) == c.EmpId && Activo(p["estatus"])))
                throw new Refused("Ya solicitaste un lugar en este viaje.");
            if (Libres(v) <= 0)
                throw new Refused("El viaje ya no tiene lugares disponibles.");
            var fila = new JsonObject { ["id"] = NextId(), ["autoCompartidoId"] = N(v["id"]), ["pasajeroId"] = c.EmpId, ["pasajeroDesc"] = S(c.Emp["nombre"]), ["estatus"] = 0, ["fechaSolicitud"] = Now() };
            Pasajeros.Add(fila);
            return N(fila["id"]);
        },
        // My row travels as the only item of pasajerosList (the trip VO has no field of its own for it).
        ["CompartirAuto/GetMisAutosSolicitados"] = c => Pasajeros.Where(p => N(p["pasajeroId"]) == c.EmpId && N(p["estatus"]) != 9)
            .Select(p => (p, v: ById(Viajes, N(p["autoCompartidoId"]))!)).Where(x => N(x.v["estatus"]) != 9).Select(x => Vista(x.v, [x.p])).ToList(),
        ["CompartirAuto/GetPasajeros"] = c => Filas(ViajeDe(c, N(c.B["id"]))).Where(p => N(p["estatus"]) != 9).OrderBy(p => N(p["id"])).ToList(),
        ["CompartirAuto/AutorizarComparticion"] = c => Fila(c, c.B["id"], e => e == 0, 1, "Solo se puede autorizar una solicitud pendiente."),
        ["CompartirAuto/RechazarComparticion"] = c => Fila(c, c.B["id"], e => e == 0, 2, "Solo se puede rechazar una solicitud pendiente."),
        ["CompartirAuto/CancelarComparticion"] = c => Fila(c, c.B["id"], e => e is 0 or 1, 9, "La solicitud ya no está activa."),
        ["CompartirAuto/PasajeroCancelaSolicitud"] = c =>
        {
            var p = Pasajeros.FirstOrDefault(x => N(x["autoCompartidoId"]) == N(c.B["id"]) && N(x["pasajeroId"]) == c.EmpId && Activo(x["estatus"]))
                ?? throw new Refused("No tienes una solicitud activa en este viaje.");
            p["estatus"] = 9;
            Recalcular(ById(Viajes, N(p["autoCompartidoId"]))!);
            return N(p["id"]);
        },

        ["CategoriaContenido/GetCategoriasContenidosActivasAll"] = c => Categorias.Where(x => Bo(x["isActive"])).ToList(),
        ["Contenido/GetContenido"] = c => VerContenido(ById(Contenidos, N(c.B["id"]))),
        ["Contenido/GetContenidosList"] = c =>
        {
            var tipo = N(c.B["tipoCategoria"]);
            var cat = N(c.B["categoriaId"]);
            return Page(Contenidos.Select(VerContenido).OfType<JsonObject>().Where(x => (tipo is null or 0 || N(x["tipo"]) == tipo) && (cat == null || N(x["categoriaId"]) == cat)
                && Has(S(c.B["filter"]), x, "titulo", "resumen", "contenido")), c.B);
        },
        ["Contenido/GetIsContenidoHabilitado"] = c => Bo(Seed["habilitados"]![S(c.B["tipo"]) ?? ""]),

        ["Chat/GetChatContactos"] = c => Amigos.Where(a => a.Item1 == c.Uid).OrderBy(a => a.Item2).Select(a => Contacto(c.Uid, a.Item2)).ToList(),
        ["CommonLookup/FindUsers"] = c => Page(Users.Where(u => N(u["tenantId"]) == N(c.U["tenantId"]) && N(u["id"]) != c.Uid
                && Has(S(c.B["filter"]), u, "name", "surname", "userName", "emailAddress"))
            .Select(u => new JsonObject { ["name"] = FullName(u), ["value"] = S(u["id"]) }), c.B),
        ["Friendship/CreateFriendshipRequest"] = c =>
        {
            var f = ById(Users, N(c.B["userId"]));
            if (f == null || N(f["tenantId"]) != N(c.U["tenantId"]))
                throw new Refused("No se encontró el usuario.");
            if (N(f["id"]) == c.Uid)
                throw new Refused("No puedes agregarte como contacto.");
            Amistad(c.Uid, N(f["id"])!.Value, true);
            return Contacto(c.Uid, N(f["id"])!.Value);
        },
        ["Chat/GetUserChatMessages"] = c =>
        {
            var items = Mensajes.Where(m => N(m["userId"]) == c.Uid && N(m["targetUserId"]) == N(c.B["userId"])).OrderBy(m => N(m["id"])).ToList();
            return new { totalCount = items.Count, items };
        },
        ["Chat/MarkAllUnreadMessagesOfUserAsRead"] = c =>
        {
            var fid = N(c.B["userId"]);
            foreach (var m in Mensajes.Where(m => N(m["userId"]) == c.Uid && N(m["targetUserId"]) == fid && N(m["readState"]) == 1))
                m["readState"] = 2;
            if (fid != null)
                Hub.Push(fid.Value, "getallUnreadMessagesOfUserRead", Ident(c.U));
            return null;
        },

        ["Departamento/GetDepartamentoForCombobox"] = c => Combo(L(Seed["departamentos"])),
        ["Departamento/GetPisosList"] = c => L((ById(L(Seed["departamentos"]), N(c.B["id"])) ?? throw new Refused("El departamento no existe."))["pisos"]),
        ["Departamento/GetPiso"] = c => ById(L(Seed["departamentos"]).SelectMany(d => L(d["pisos"])), N(c.B["id"])),
        ["Empleado/GetEmpleado"] = c => Empleado(N(c.B["id"])),
        ["MarcaAuto/GetMarcaAutoForCombobox"] = c => Combo(Marcas),
        ["ModeloAuto/GetModeloAutoForCombobox"] = c => Combo(L(ById(Marcas, N(c.B["marca"]))?["modelos"])),
        ["Color/GetColorForCombobox"] = c => Combo(L(Seed["colores"])),
        ["Ubicacion/GetUbicacionesForCombobox"] = c => Combo(Ubicaciones),
        ["Oficina/GetOficinaForCombobox"] = c => Combo(L(ById(Ubicaciones, N(c.B["ubicacion"]))?["oficinas"])),
    };
}
