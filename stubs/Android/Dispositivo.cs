// Stand-in for the Android device: boots the head as Android does, runs its main thread, prints the screen as text and takes typed touches (console and tests).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;

using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Plugin.PushNotification;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Android
{
    public sealed class Dispositivo
    {
        static Assembly cabecera;
        internal readonly BuclePrincipal Bucle = new BuclePrincipal();
        internal readonly App.NotificationManager Notificaciones = new App.NotificationManager();
        internal readonly List<App.Dialog> Dialogos = new List<App.Dialog>();
        readonly List<object> alertas = new List<object>();
        readonly List<string> eventos = new List<string>();
        readonly List<App.Activity> actividades = new List<App.Activity>();
        readonly ConditionalWeakTable<Element, IRenderizador> renderizadores = new ConditionalWeakTable<Element, IRenderizador>();
        readonly HashSet<Cell> aparecidas = new HashSet<Cell>();
        readonly List<(ListView, Cell)> porAparecer = new List<(ListView, Cell)>();
        readonly Dictionary<string, (object Objeto, string Texto)> objetivos = new Dictionary<string, (object, string)>();
        List<Page> cadena = new List<Page>();
        int contador, parte, idNotificacion = 2000;

        public static Dispositivo Actual { get; private set; }
        // The app's private files folder, what Environment.SpecialFolder.Personal gives on Android; tests point it at a temp folder.
        public static string CarpetaDatos { get; set; } = System.IO.Path.Combine(AppContext.BaseDirectory, "files");
        public List<string> Toasts { get; } = new List<string>();
        public bool Activa { get; private set; }
        public Exception Fallo { get; private set; }
        public Page PaginaActual => Cadena().LastOrDefault();

        #region Arranque

        // A fresh process: the earlier boot's app, push plugin, services and main queue are dropped.
        public static Dispositivo Iniciar(IDictionary<string, object> extras = null) => Iniciar(extras, true);

        static Dispositivo Iniciar(IDictionary<string, object> extras, bool lanzar)
        {
            Actual?.Detener();
            PushNotificationManager.Reset();
            Ticker.SetDefault(null);
            Xamarin.Forms.Application.ClearCurrent();
            var servicios = (IDictionary)typeof(DependencyService).GetField("DependencyImplementations", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            foreach (var dato in servicios.Values.Cast<object>().Where(d => d != null))
                dato.GetType().GetProperty("GlobalInstance").SetValue(dato, null);
            Actual = new Dispositivo();
            Actual.Arrancar(extras, lanzar);
            return Actual;
        }

        void Arrancar(IDictionary<string, object> extras, bool lanzar)
        {
            Bucle.Adoptar();
            Red.Iniciar();
            Activa = true;
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Directory.CreateDirectory(CarpetaDatos).FullName);
            PushNotificationManager.NotificationPosted += AlPublicar;
            // Alerts and action sheets are never drawn; they are kept in order, the latest printed
            // by Pantalla and answered by the accept, cancel, choose or back commands, whereas
            // Android shows them as dialogs.
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (p, a) => alertas.Add(a));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (p, a) => alertas.Add(a));
            var tipos = Cabecera().GetTypes();
            var tipoApp = tipos.FirstOrDefault(t => t.IsDefined(typeof(App.ApplicationAttribute)));
            var aplicacion = (App.Application)Activator.CreateInstance(tipoApp, IntPtr.Zero, Runtime.JniHandleOwnership.DoNotTransfer);
            App.Application.Context = aplicacion;
            // An exception in the application's OnCreate is caught, stored in Fallo and the app
            // marked stopped, where on Android it would end the process.
            Correr(aplicacion.OnCreate);
            if (lanzar)
            {
                var intent = new Content.Intent(aplicacion, tipos.First(t => t.GetCustomAttribute<App.ActivityAttribute>()?.MainLauncher == true));
                // Every extra becomes a string through ToString, null staying null, because the
                // stub Bundle holds only strings; a real Android bundle keeps each value's type.
                foreach (var par in extras ?? new Dictionary<string, object>())
                    intent.Datos.Valores[par.Key] = par.Value?.ToString();
                IniciarActividad(intent);
            }
            Asentar();
        }

        // The head: the program itself, or the assembly beside it that uses this stand-in and holds the launcher activity.
        static Assembly Cabecera()
        {
            if (cabecera != null)
                return cabecera;
            var propio = typeof(Dispositivo).Assembly.GetName().Name;
            var candidatos = new[] { Assembly.GetEntryAssembly()?.Location }.Concat(Directory.GetFiles(AppContext.BaseDirectory, "*.dll"));
            foreach (var archivo in candidatos.Where(a => !string.IsNullOrEmpty(a)))
            {
                using (var pe = new PEReader(File.OpenRead(archivo)))
                {
                    if (!pe.HasMetadata)
                        continue;
                    var md = pe.GetMetadataReader();
                    if (!md.AssemblyReferences.Any(r => md.GetString(md.GetAssemblyReference(r).Name) == propio))
                        continue;
                }
                var ensamblado = Assembly.Load(AssemblyName.GetAssemblyName(archivo));
                if (ensamblado.GetTypes().Any(t => t.GetCustomAttribute<App.ActivityAttribute>()?.MainLauncher == true))
                    return cabecera = ensamblado;
            }
            throw new InvalidOperationException("no head with an [Activity(MainLauncher = true)] beside " + AppContext.BaseDirectory);
        }

        internal void IniciarActividad(Content.Intent intent) => Bucle.Post(_ =>
        {
            var anterior = actividades.LastOrDefault();
            if (anterior?.GetType().GetCustomAttribute<App.ActivityAttribute>()?.NoHistory == true)
                actividades.Remove(anterior);
            var actividad = (App.Activity)Activator.CreateInstance(intent.Clase);
            actividad.Intent = intent;
            actividades.Add(actividad);
            actividad.Crear();
        }, null);

        void Detener()
        {
            Activa = false;
            actividades.Clear();
            cadena = new List<Page>();
            alertas.Clear();
            Dialogos.Clear();
            PushNotificationManager.NotificationPosted -= AlPublicar;
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
        }

        void Fallar(Exception ex)
        {
            Fallo = ex;
            Registrar("*** the app stopped: " + ex);
            Detener();
        }

        #endregion

        #region Hilo principal

        internal static void VerificarHilo()
        {
            if (Actual == null || !Actual.Bucle.EnHilo)
                throw new Exception("Can't create handler inside thread that has not called Looper.prepare()");
        }

        string Correr(Action accion)
        {
            try
            {
                accion();
            }
            catch (Exception ex)
            {
                Fallar(ex);
            }
            return null;
        }

        // Runs the main queue until the condition holds or the time is over; a crash stops the app.
        public bool Esperar(Func<bool> condicion, double segundos = 10)
        {
            Bucle.Adoptar();
            return Bombear(condicion, segundos);
        }

        bool Bombear(Func<bool> listo, double segundos)
        {
            var limite = DateTime.UtcNow.AddSeconds(segundos);
            while (true)
            {
                try
                {
                    Actualizar();
                    if (listo())
                        return true;
                    if (!Activa || DateTime.UtcNow >= limite)
                        return false;
                    Bucle.Uno(50);
                }
                catch (Exception ex)
                {
                    Fallar(ex);
                }
            }
        }

        // Until the main thread has been idle for half a second, no page handler is still at work, no request waits for its answer
        // and no wait dialog is up (or an alert sits on it).
        void Asentar() => Bombear(() => DateTime.UtcNow - Bucle.Ultimo > TimeSpan.FromMilliseconds(500) && Red.Pendientes == 0 && Bucle.Vacia
            && (alertas.Count > 0 || Dialogos.Count == 0 && !Bucle.Ocupado()), 20);

        List<Page> Cadena()
        {
            var lista = new List<Page>();
            if (!Activa)
                return lista;
            Page pagina = (actividades.LastOrDefault() as FormsAppCompatActivity)?.Aplicacion?.MainPage;
            var modales = pagina?.Navigation.ModalStack;
            if (modales?.Count > 0)
                pagina = modales[modales.Count - 1];
            for (; pagina != null; pagina = (pagina as IPageContainer<Page>)?.CurrentPage)
                lista.Add(pagina);
            return lista;
        }

        // Appearing / Disappearing as the Android platform sends them when the page on top changes.
        void Actualizar()
        {
            for (int vuelta = 0; vuelta < 10; vuelta++)
            {
                var nueva = Cadena();
                if (nueva.SequenceEqual(cadena))
                    break;
                var anterior = cadena;
                cadena = nueva;
                Bucle.Ultimo = DateTime.UtcNow;
                foreach (var pagina in anterior.Except(nueva).Reverse())
                    pagina.SendDisappearing();
                foreach (var pagina in nueva.Except(anterior))
                {
                    pagina.IsPlatformEnabled = true;
                    pagina.SendAppearing();
                }
            }
            var celdas = porAparecer.ToList();
            porAparecer.Clear();
            foreach (var (lista, celda) in celdas.Where(_ => Activa))
                lista.SendCellAppearing(celda);
        }

        #endregion

        #region Pantalla

        internal void Registrar(string linea, string toast = null) => EnPrincipal(() =>
        {
            eventos.Add(linea);
            if (toast != null)
                Toasts.Add(toast);
        });

        internal void EnPrincipal(Action accion)
        {
            if (Bucle.EnHilo)
                accion();
            else
                Bucle.Post(_ => accion(), null);
        }

        internal void PaginaPrincipal(Page pagina) => Registrar("main page: " + (pagina is NavigationPage n ? $"NavigationPage({n.CurrentPage?.GetType().Name})" : pagina?.GetType().Name));

        internal void MostrarDialogo(App.Dialog dialogo)
        {
            Dialogos.Add(dialogo);
            Registrar("wait dialog shown " + Q(dialogo.Texto()));
        }

        void AlPublicar(IDictionary<string, object> datos)
        {
            string Valor(string clave) => datos.TryGetValue(clave, out var v) ? v?.ToString() : null;
            var notificacion = new App.Notification.Builder(App.Application.Context, PushNotificationManager.DefaultNotificationChannelId)
                .SetContentTitle(Valor("title")).SetContentText(Valor("message") ?? Valor("body")).Build();
            notificacion.Datos = datos;
            Notificaciones.Notify(idNotificacion++, notificacion);
        }

        public string Pantalla()
        {
            var sb = new StringBuilder();
            try
            {
                sb.Append(Pagina());
            }
            catch (Exception ex)
            {
                Fallar(ex);
            }
            foreach (var dialogo in Dialogos)
                sb.AppendLine("[wait dialog] " + Q(dialogo.Texto()));
            if (alertas.LastOrDefault() is AlertArguments a)
                sb.AppendLine($"[alert] {Q(a.Title)} {Q(a.Message)}" + (a.Accept == null ? "" : " accept: " + Q(a.Accept)) + " cancel: " + Q(a.Cancel));
            if (alertas.LastOrDefault() is ActionSheetArguments s)
                sb.AppendLine($"[action sheet] {Q(s.Title)} choose: {string.Join(" | ", new[] { s.Destruction }.Concat(s.Buttons).Where(b => b != null).Select(Q))} cancel: {Q(s.Cancel)}");
            foreach (var n in Notificaciones.Mostradas.Values)
                sb.AppendLine($"[notification] {Q(n.Titulo)} {Q(n.Texto)}");
            foreach (var linea in eventos)
                sb.AppendLine("· " + linea);
            eventos.Clear();
            return sb.ToString();
        }

        string Pagina()
        {
            Actualizar();
            objetivos.Clear();
            contador = 0;
            var sb = new StringBuilder();
            if (!Activa || actividades.Count == 0)
                sb.AppendLine("(home screen: the app is not on screen)");
            else if (cadena.Count == 0)
                sb.AppendLine($"[{actividades.Last().GetType().Name}]");
            else
            {
                var pagina = cadena.Last();
                var modal = cadena[0] != Xamarin.Forms.Application.Current?.MainPage ? " (modal)" : "";
                sb.AppendLine($"== {pagina.GetType().Name}{modal} {(string.IsNullOrEmpty(pagina.Title) ? "" : Q(pagina.Title))}");
                Recorrer(pagina, true, sb);
            }
            return sb.ToString();
        }

        void Recorrer(Element elemento, bool visible, StringBuilder sb)
        {
            Renderizar(elemento);
            visible &= (elemento as VisualElement)?.IsVisible != false;
            var texto = visible ? Texto(elemento) : null;
            if (texto != null)
            {
                objetivos[(++contador).ToString()] = (elemento, texto);
                sb.AppendLine($"{contador,3} {texto}");
            }
            if (elemento is ListView lista)
            {
                if (visible)
                    Filas(lista, contador, sb);
                return;
            }
            foreach (var hijo in elemento.LogicalChildren)
                Recorrer(hijo, visible, sb);
        }

        // Rows are numbered N.i, their tappable parts N.i.k; the first eight rows are on screen (ItemAppearing).
        void Filas(ListView lista, int n, StringBuilder sb)
        {
            var celdas = lista.TemplatedItems;
            for (int i = 0; i < celdas.Count; i++)
            {
                var celda = celdas[i];
                var fila = $"{n}.{i}";
                if (i < 8 && aparecidas.Add(celda))
                    porAparecer.Add((lista, celda));
                var partes = new List<string>();
                parte = 0;
                if (celda is TextCell tc)
                    partes.Add(Q(tc.Text) + (string.IsNullOrEmpty(tc.Detail) ? "" : " " + Q(tc.Detail)));
                if (celda is ViewCell vc && vc.View != null)
                    Partes(vc.View, fila, partes);
                objetivos[fila] = (celda, string.Join(" | ", partes));
                sb.AppendLine($"    {fila} {string.Join(" | ", partes)}{(celda.IsEnabled ? "" : " (disabled)")}");
            }
        }

        void Partes(Element elemento, string fila, List<string> partes)
        {
            Renderizar(elemento);
            if ((elemento as VisualElement)?.IsVisible == false)
                return;
            var texto = Texto(elemento);
            if (texto != null)
            {
                if (Tocable(elemento))
                {
                    objetivos[$"{fila}.{++parte}"] = (elemento, texto);
                    texto = $"[{parte}] {texto}";
                }
                partes.Add(texto.StartsWith("Label ") ? texto.Substring(6) : texto);
            }
            foreach (var hijo in elemento.LogicalChildren)
                Partes(hijo, fila, partes);
        }

        void Renderizar(Element elemento)
        {
            if (!(elemento is VisualElement visual) || renderizadores.TryGetValue(elemento, out _))
                return;
            var renderizador = Xamarin.Forms.Internals.Registrar.Registered.GetHandlerForObject<IRegisterable>(elemento, Forms.Context) as IRenderizador;
            renderizadores.Add(elemento, renderizador);
            renderizador?.Asignar(visual);
        }

        static bool Tocable(Element e) => e is Button || e is Switch || ConToque(e);
        static bool ConToque(Element e) => e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

        string Texto(Element e)
        {
            string t = null;
            switch (e)
            {
                case Label l: t = "Label " + Q(l.FormattedText?.ToString() ?? l.Text); break;
                case Entry en: t = "Entry " + Q(en.IsPassword ? new string('*', (en.Text ?? "").Length) : en.Text) + Marca(en.Placeholder); break;
                case Editor ed: t = "Editor " + Q(ed.Text) + Marca(ed.Placeholder); break;
                case SearchBar sb: t = "SearchBar " + Q(sb.Text) + Marca(sb.Placeholder); break;
                case Button b: t = "Button " + Q(b.Text); break;
                case Picker p: t = $"Picker [{p.Title}] = {Q(p.SelectedIndex >= 0 && p.SelectedIndex < p.Items.Count ? p.Items[p.SelectedIndex] : "")} {{{string.Join(" | ", p.Items.Select((x, i) => i + ":" + x))}}}"; break;
                case TimePicker tp: t = "TimePicker " + tp.Time.ToString(@"hh\:mm"); break;
                case Switch s: t = "Switch " + (s.IsToggled ? "on" : "off"); break;
                case Image i: t = "Image " + Fuente(i.Source); break;
                case WebView w: t = "WebView " + Q(Html(w.Source)); break;
                case ListView _: t = "ListView"; break;
                case ActivityIndicator a when a.IsRunning: t = "ActivityIndicator (running)"; break;
            }
            var toque = ConToque(e);
            if (t == null && !toque)
                return null;
            t = (t ?? e.GetType().Name) + (toque ? " (tap)" : "");
            if (e is VisualElement ve && !ve.IsEnabled)
                t += " (disabled)";
            if (renderizadores.TryGetValue(e, out var r) && r?.Vista is Widget.TextView tv && tv.Typeface != null)
                t += " {" + tv.Typeface.Archivo + "}";
            return t;
        }

        static string Marca(string placeholder) => string.IsNullOrEmpty(placeholder) ? "" : " [" + placeholder + "]";

        static string Q(string s) => "\"" + string.Concat((s ?? "").Select(c => c >= '\uE000' && c <= '\uF8FF' ? $"\\u{(int)c:x4}" : c == '\n' ? "\\n" : c.ToString())) + "\"";

        static string Fuente(ImageSource fuente)
        {
            switch (fuente)
            {
                case FileImageSource f: return f.File + (File.Exists(System.IO.Path.Combine(AppContext.BaseDirectory, "Resources", "drawable", f.File)) ? "" : " (missing)");
                case UriImageSource u: return u.Uri?.ToString();
                case null: return "(none)";
                default: return "(" + fuente.GetType().Name + ")";
            }
        }

        static string Html(WebViewSource fuente)
        {
            if (fuente is UrlWebViewSource url)
                return url.Url;
            var texto = Regex.Replace(WebUtility.HtmlDecode(Regex.Replace((fuente as HtmlWebViewSource)?.Html ?? "", "<[^>]*>", " ")), @"\s+", " ").Trim();
            return texto.Length > 400 ? texto.Substring(0, 400) + "…" : texto;
        }

        #endregion

        #region Comandos

        public string Ejecutar(string comando)
        {
            Bucle.Adoptar();
            comando = (comando ?? "").Trim();
            var espacio = comando.IndexOf(' ');
            var verbo = (espacio < 0 ? comando : comando.Substring(0, espacio)).ToLowerInvariant();
            var resto = espacio < 0 ? "" : comando.Substring(espacio + 1).Trim();
            if (verbo == "start")
                return Iniciar().Pantalla();
            if (verbo == "open" && actividades.Count == 0)
                return Iniciar(resto.Length > 0 ? Datos(resto) : UltimaNotificacion()).Pantalla();
            if (verbo == "push" && !Activa)
                return Iniciar(null, false).Ejecutar(comando);
            string error;
            try
            {
                error = Orden(verbo, resto);
            }
            catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is OverflowException)
            {
                error = "bad command: " + ex.Message;
            }
            Asentar();
            return (error == null ? "" : "! " + error + Environment.NewLine) + Pantalla();
        }

        string Orden(string verbo, string resto)
        {
            var alerta = alertas.LastOrDefault();
            switch (verbo)
            {
                case "":
                    return null;
                case "wait":
                    Bombear(() => false, double.Parse(resto, CultureInfo.InvariantCulture));
                    return null;
                case "push":
                    return Correr(() => PushNotificationManager.ReceiveNotification(Datos(resto)));
                case "open":
                    var datos = resto.Length > 0 ? Datos(resto) : UltimaNotificacion();
                    return datos == null ? "no notification to open" : Correr(() => PushNotificationManager.OpenNotification(datos));
                case "accept":
                case "cancel":
                case "choose":
                    return Responder(alerta, verbo, resto);
                case "back":
                    return Atras(alerta);
            }
            if (cadena.Count == 0)
                return "no page on screen";
            if (alerta != null)
                return "an alert is open: accept / cancel / choose text";
            if (Dialogos.Count > 0)
                return "the wait dialog covers the screen";
            Correr(() => Pagina());
            if (!Activa)
                return null;
            // The target: its number (N, N.i, N.i.k) or a quoted piece of its printed text.
            string clave, valor;
            if (resto.StartsWith("\""))
            {
                var fin = resto.IndexOf('"', 1);
                var buscado = resto.Substring(1, fin - 1);
                valor = resto.Substring(fin + 1).Trim();
                clave = (objetivos.FirstOrDefault(o => o.Value.Texto.Contains("\"" + buscado + "\"")).Key ?? objetivos.FirstOrDefault(o => o.Value.Texto.Contains(buscado)).Key) ?? "\"" + buscado + "\"";
            }
            else
            {
                var corte = resto.IndexOf(' ');
                clave = corte < 0 ? resto : resto.Substring(0, corte);
                valor = corte < 0 ? "" : resto.Substring(corte + 1);
            }
            if (verbo == "row")
                clave += "." + valor;
            if (!objetivos.TryGetValue(clave, out var encontrado))
                return "no element " + clave;
            var objetivo = encontrado.Objeto;
            // A disabled element or cell gives an error text instead of the touch being silently
            // ignored as on Android.
            if (objetivo is VisualElement visual && !visual.IsEnabled || objetivo is Cell c && !c.IsEnabled)
                return clave + " is disabled";
            switch (verbo)
            {
                case "tap":
                case "row":
                    return Tocar(objetivo, clave);
                case "type" when objetivo is InputView entrada && !entrada.IsReadOnly:
                    return Correr(() => entrada.Text = valor);
                case "pick" when objetivo is Picker selector:
                    var indice = int.Parse(valor);
                    return indice < -1 || indice >= selector.Items.Count ? "no item " + indice : Correr(() => selector.SelectedIndex = indice);
                case "time" when objetivo is TimePicker reloj:
                    var hora = TimeSpan.ParseExact(valor, @"h\:mm", CultureInfo.InvariantCulture);
                    return Correr(() => reloj.Time = hora);
                case "scroll" when objetivo is ListView lista:
                    var celdas = lista.TemplatedItems.ToList();
                    foreach (var celda in celdas.Where(x => aparecidas.Add(x) || x == celdas.Last()))
                        porAparecer.Add((lista, celda));
                    return null;
            }
            return $"cannot {verbo} {clave}";
        }

        string Tocar(object objetivo, string clave)
        {
            switch (objetivo)
            {
                case Button boton:
                    return Correr(boton.SendClicked);
                case Switch interruptor:
                    return Correr(() => interruptor.IsToggled = !interruptor.IsToggled);
                case Cell celda when celda.Parent is ListView lista:
                    return Correr(() => lista.NotifyRowTapped(int.Parse(clave.Split('.')[1]), celda));
                case View vista when Tocable(vista):
                    return Correr(() => vista.GestureRecognizers.OfType<TapGestureRecognizer>().ToList().ForEach(g => g.SendTapped(vista)));
            }
            return clave + " is not tappable";
        }

        string Responder(object alerta, string verbo, string texto)
        {
            if (alerta is AlertArguments a && verbo != "choose")
            {
                alertas.Remove(a);
                return Correr(() => a.SetResult(verbo == "accept" && a.Accept != null));
            }
            if (alerta is ActionSheetArguments s && verbo != "accept")
            {
                var eleccion = verbo == "cancel" ? s.Cancel : texto;
                if (verbo == "choose" && !s.Buttons.Contains(texto) && texto != s.Destruction)
                    return "no choice " + Q(texto);
                alertas.Remove(s);
                return Correr(() => s.SetResult(eleccion));
            }
            return alerta == null ? "no alert is open" : "cannot " + verbo + " here";
        }

        // The hardware back key: the alert, a cancelable dialog, the modal page, the navigation stack, else the activity closes.
        string Atras(object alerta)
        {
            if (alerta != null)
            {
                alertas.Remove(alerta);
                return Correr(() => { (alerta as AlertArguments)?.SetResult(false); (alerta as ActionSheetArguments)?.SetResult(null); });
            }
            if (Dialogos.Count > 0)
                return Dialogos.Last().Cancelable ? Correr(Dialogos.Last().Dismiss) : null;
            if (cadena.Count == 0)
                return "no page on screen";
            var raiz = cadena[0];
            return Correr(() =>
            {
                if (raiz.SendBackButtonPressed())
                    return;
                // Leaving the root page just empties the activity list, without the pause, stop or
                // destroy callbacks Android sends, and the process stays active, so Pantalla then
                // shows the home screen.
                if (raiz != Xamarin.Forms.Application.Current.MainPage)
                    raiz.Navigation.PopModalAsync();
                else
                    actividades.Clear();
            });
        }

        static Dictionary<string, object> Datos(string texto)
        {
            var datos = new Dictionary<string, object>();
            string clave = null;
            foreach (var palabra in texto.Split(' '))
            {
                var igual = palabra.IndexOf('=');
                if (igual > 0)
                    datos[clave = palabra.Substring(0, igual)] = palabra.Substring(igual + 1);
                else if (clave != null)
                    datos[clave] += " " + palabra;
            }
            return datos;
        }

        IDictionary<string, object> UltimaNotificacion()
        {
            var ultima = Notificaciones.Mostradas.LastOrDefault(n => n.Value.Datos != null);
            if (ultima.Value != null)
                Notificaciones.Mostradas.Remove(ultima.Key);
            return ultima.Value?.Datos;
        }

        // The console: one command a line from standard input, the screen after each; the main thread runs between lines.
        // Arguments key=value launch the app as from a tapped push.
        public static void Consola(string[] extras)
        {
            var lineas = new BlockingCollection<string>();
            new Thread(() =>
            {
                string leida;
                while ((leida = Console.ReadLine()) != null)
                    lineas.Add(leida);
                lineas.CompleteAdding();
            }) { IsBackground = true }.Start();
            Console.Write(Iniciar(extras.Length > 0 ? Datos(string.Join(" ", extras)) : null).Pantalla());
            while (true)
            {
                string linea = null;
                if (!Actual.Activa || !Actual.Bombear(() => lineas.TryTake(out linea) || lineas.IsCompleted, 3600))
                    lineas.TryTake(out linea, Actual.Activa ? 0 : -1);
                if (linea == null && lineas.IsCompleted || linea?.Trim() == "quit")
                    return;
                if (linea == null)
                    continue;
                if (Console.IsInputRedirected)
                    Console.WriteLine("> " + linea);
                if (!linea.TrimStart().StartsWith("#"))
                    Console.Write(Actual.Ejecutar(linea));
            }
        }

        #endregion
    }

    // Counts the HTTP requests still waiting for their answer's headers (a streaming answer counts as answered).
    sealed class Red : IObserver<System.Diagnostics.DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        internal static int Pendientes;
        static Red() => System.Diagnostics.DiagnosticListener.AllListeners.Subscribe(new Red());
        internal static void Iniciar() { }
        public void OnNext(System.Diagnostics.DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener")
                listener.Subscribe(this);
        }
        public void OnNext(KeyValuePair<string, object> evento)
        {
            if (evento.Key == "System.Net.Http.Request")
                Interlocked.Increment(ref Pendientes);
            else if (evento.Key == "System.Net.Http.Response")
                Interlocked.Decrement(ref Pendientes);
        }
        public void OnError(Exception error) { }
        public void OnCompleted() { }
    }

    /// <summary>
    /// Stands in for the Android main looper, but queued work runs only while a caller pumps it
    /// through Esperar, Ejecutar, Asentar or the console loop; on a device the looper runs on its
    /// own.
    /// </summary>
    sealed class BuclePrincipal : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback, object)> cola = new BlockingCollection<(SendOrPostCallback, object)>();
        readonly List<DateTime> operaciones = new List<DateTime>();
        int hilo;
        internal DateTime Ultimo = DateTime.UtcNow;
        internal bool EnHilo => Environment.CurrentManagedThreadId == hilo;
        internal bool Vacia => cola.Count == 0;

        internal void Adoptar()
        {
            hilo = Environment.CurrentManagedThreadId;
            SetSynchronizationContext(this);
        }

        public override void Post(SendOrPostCallback d, object state) => cola.Add((d, state));

        /// <summary>
        /// A Send from another thread blocks until some pump on the main thread reaches the posted
        /// item.
        /// </summary>
        public override void Send(SendOrPostCallback d, object state)
        {
            if (EnHilo)
            {
                d(state);
                return;
            }
            var hecho = new ManualResetEventSlim();
            Post(s => { try { d(s); } finally { hecho.Set(); } }, state);
            hecho.Wait();
        }

        public override SynchronizationContext CreateCopy() => this;

        // Async void methods begun on the main thread; one running for five seconds or more counts as a background loop.
        public override void OperationStarted()
        {
            lock (operaciones)
                operaciones.Add(DateTime.UtcNow);
        }

        public override void OperationCompleted()
        {
            lock (operaciones)
                if (operaciones.Count > 0)
                    operaciones.RemoveAt(operaciones.Count - 1);
        }

        internal bool Ocupado()
        {
            lock (operaciones)
                return operaciones.Any(t => DateTime.UtcNow - t < TimeSpan.FromSeconds(5));
        }

        internal void Uno(int milisegundos)
        {
            if (!cola.TryTake(out var trabajo, milisegundos))
                return;
            Ultimo = DateTime.UtcNow;
            trabajo.Item1(trabajo.Item2);
        }

        internal void Temporizador(TimeSpan intervalo, Func<bool> accion)
        {
            Timer reloj = null;
            reloj = new Timer(_ => Post(__ =>
            {
                if (accion())
                    reloj.Change(intervalo, Timeout.InfiniteTimeSpan);
                else
                    reloj.Dispose();
            }, null), null, intervalo, Timeout.InfiniteTimeSpan);
        }
    }
}
