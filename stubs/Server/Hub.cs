// Stand-in for the ZenlaTix backend's SignalR 2 chat hubs (ChatHub, AbpCommonHub) over serverSentEvents: not the real service.
using System.Net;
using System.Text.Json.Nodes;
using System.Threading.Channels;
using static Db;

static class Hub
{
    class Conn
    {
        public required string Token;
        public required long Uid;
        public bool Open;
        public readonly Channel<string> Queue = Channel.CreateUnbounded<string>();
    }

    static readonly Dictionary<string, Conn> conns = [];
    static long messageId;

    static IResult Reply(JsonObject o) => Results.Text(o.ToJsonString(Json), "application/json");

    static Conn? Find(HttpContext ctx)
    {
        lock (Gate)
            return conns.GetValueOrDefault(ctx.Request.Query["connectionToken"].ToString());
    }

    public static bool IsOnline(long uid) => conns.Values.Any(c => c.Uid == uid && c.Open);

    /// <summary>Pushes a hub call to every connection of the user; the caller holds the lock.</summary>
    public static void Push(long uid, string method, params object?[] args)
    {
        var msg = new JsonObject
        {
            ["C"] = "d-" + Interlocked.Increment(ref messageId),
            ["M"] = new JsonArray(new JsonObject
            {
                ["H"] = "ChatHub", ["M"] = method,
                ["A"] = new JsonArray(args.Select(a => System.Text.Json.JsonSerializer.SerializeToNode(a, Json)).ToArray())
            })
        }.ToJsonString(Json);
        foreach (var c in conns.Values.Where(c => c.Uid == uid))
            c.Queue.Writer.TryWrite(msg);
    }

    static void Connected(long uid, bool online)
    {
        foreach (var (_, f) in Amigos.Where(a => a.Item1 == uid))
            Push(f, "getUserConnectNotification", Ident(ById(Users, uid)!), online);
    }

    public static void Map(WebApplication app)
    {
        app.MapGet("/signalr/negotiate", (HttpContext ctx) =>
        {
            var user = UserOf(ctx.Request);
            if (user == null)
                return Results.StatusCode(401);
            var c = new Conn { Token = Guid.NewGuid().ToString("N"), Uid = N(user["id"])!.Value };
            lock (Gate)
                conns[c.Token] = c;
            return Reply(new JsonObject
            {
                ["Url"] = "/signalr", ["ConnectionToken"] = c.Token, ["ConnectionId"] = Guid.NewGuid().ToString(), ["KeepAliveTimeout"] = 20,
                ["DisconnectTimeout"] = 30, ["TryWebSockets"] = false, ["ProtocolVersion"] = "2.1", ["TransportConnectTimeout"] = 5
            });
        });
        // Both routes ignore the transport query value and always answer as a server-sent event
        // stream, whereas a SignalR 2 server serves whichever transport the client names.
        app.MapGet("/signalr/connect", Stream);
        app.MapGet("/signalr/reconnect", Stream);
        // start never looks up the connection token, so any or no token is answered with started,
        // whereas a SignalR 2 server validates the token on this request.
        app.MapGet("/signalr/start", () => Reply(new JsonObject { ["Response"] = "started" }));
        app.MapGet("/signalr/ping", () => Reply(new JsonObject { ["Response"] = "pong" }));
        app.MapPost("/signalr/abort", (HttpContext ctx) =>
        {
            lock (Gate)
                if (Find(ctx) is Conn c)
                {
                    conns.Remove(c.Token);
                    c.Queue.Writer.TryComplete();
                }
            return Results.Ok();
        });
        app.MapPost("/signalr/send", async (HttpContext ctx) =>
        {
            var raw = await new StreamReader(ctx.Request.Body).ReadToEndAsync();
            var c = Find(ctx);
            if (c == null)
                return Results.BadRequest();
            var inv = Camel(JsonNode.Parse(WebUtility.UrlDecode(raw.StartsWith("data=") ? raw[5..] : raw)))!.AsObject();
            var reply = new JsonObject { ["I"] = S(inv["i"]) };
            try
            {
                lock (Gate)
                    reply["R"] = Invoke(c, $"{S(inv["h"])}.{S(inv["m"])}".ToLowerInvariant(), inv["a"]?.AsArray() ?? []);
            }
            catch (Refused e)
            {
                reply["E"] = e.Message;
                reply["H"] = true;
            }
            return Reply(reply);
        });
    }

    static JsonNode? Invoke(Conn c, string method, JsonArray args)
    {
        switch (method)
        {
            case "abpcommonhub.register":
                return null;
            case "chathub.sendmessage":
                var input = args.FirstOrDefault() as JsonObject ?? throw new Refused("Falta el mensaje.");
                var target = ById(Users, N(input["userId"])) ?? throw new Refused("No se encontró el usuario destino.");
                var text = S(input["message"]);
                if (string.IsNullOrWhiteSpace(text))
                    throw new Refused("El mensaje está vacío.");
                var sender = ById(Users, c.Uid)!;
                var tid = N(target["id"])!.Value;
                if (tid == c.Uid)
                    throw new Refused("No puedes enviarte mensajes.");
                Amistad(c.Uid, tid, true);
                var now = Now();
                foreach (var (owner, other, side) in new[] { (sender, target, 1), (target, sender, 2) })
                {
                    var m = new JsonObject
                    {
                        ["id"] = NextId(), ["userId"] = N(owner["id"]), ["tenantId"] = N(owner["tenantId"]), ["targetUserId"] = N(other["id"]),
                        ["targetTenantId"] = N(other["tenantId"]), ["side"] = side, ["readState"] = side == 1 ? 2 : 1, ["message"] = text,
                        ["creationTime"] = now, ["creationTimeMobile"] = now
                    };
                    Mensajes.Add(m);
                    Push(N(owner["id"])!.Value, "getChatMessage", m);
                }
                return "";
            default:
                throw new Refused($"El método {method} no existe.");
        }
    }

    static async Task Stream(HttpContext ctx)
    {
        var c = Find(ctx);
        if (c == null)
        {
            ctx.Response.StatusCode = 400;
            return;
        }
        var stop = CancellationTokenSource.CreateLinkedTokenSource(ctx.RequestAborted,
            ctx.RequestServices.GetRequiredService<IHostApplicationLifetime>().ApplicationStopping).Token;
        ctx.Response.ContentType = "text/event-stream";
        ctx.Response.Headers.CacheControl = "no-cache";
        async Task Write(string data)
        {
            await ctx.Response.WriteAsync("data: " + data + "\n\n", stop);
            await ctx.Response.Body.FlushAsync(stop);
        }
        lock (Gate)
        {
            if (!IsOnline(c.Uid))
                Connected(c.Uid, true);
            c.Open = true;
        }
        try
        {
            await Write("{\"C\":\"d-0\",\"S\":1,\"M\":[]}");
            while (true)
            {
                using var wait = CancellationTokenSource.CreateLinkedTokenSource(stop);
                wait.CancelAfter(TimeSpan.FromSeconds(10));
                try
                {
                    if (!await c.Queue.Reader.WaitToReadAsync(wait.Token))
                        break;
                    while (c.Queue.Reader.TryRead(out var m))
                        await Write(m);
                }
                catch (OperationCanceledException) when (!stop.IsCancellationRequested)
                {
                    await Write("{}");
                }
            }
        }
        catch (Exception e) when (e is OperationCanceledException or IOException)
        {
        }
        finally
        {
            lock (Gate)
            {
                c.Open = false;
                if (!IsOnline(c.Uid))
                    Connected(c.Uid, false);
            }
        }
    }
}
