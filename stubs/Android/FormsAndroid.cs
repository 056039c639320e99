// Stand-in for the Xamarin.Forms Android platform (Forms.Init, FormsAppCompatActivity, renderer base classes, ExportRenderer, ToAndroid), running Xamarin.Forms headless on the device stand-in.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android;
using Xamarin.Forms.Internals;
using AContext = Android.Content.Context;

namespace Xamarin.Forms
{
    public static class Forms
    {
        static bool inicializado;

        public static AContext Context { get; private set; }

        public static void Init(AContext activity, global::Android.OS.Bundle bundle)
        {
            Context = activity;
            Device.PlatformServices = new ServiciosPlataforma(activity.GetType().Assembly);
            Device.Info = new InfoDispositivo();
            // The idiom is always Phone here, whatever the device.
            Device.SetIdiom(TargetIdiom.Phone);
            if (inicializado)
                return;
            inicializado = true;
            DependencyService.Register<ISystemResourcesProvider, RecursosSistema>();
            Internals.Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }

    sealed class RecursosSistema : ISystemResourcesProvider
    {
        /// <summary>
        /// Always an empty dictionary, so no platform system styles are present.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    sealed class InfoDispositivo : DeviceInfo
    {
        /// <summary>
        /// Fixed sizes and scale rather than the device's real metrics.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 3;
    }

    sealed class Tictac : Ticker
    {
        bool activo;
        protected override void EnableTimer()
        {
            activo = true;
            Device.StartTimer(TimeSpan.FromMilliseconds(16), () => { if (activo) SendSignals(-1); return activo; });
        }
        protected override void DisableTimer() => activo = false;
    }

    sealed class ServiciosPlataforma : IPlatformServices
    {
        static readonly HttpClient http = new HttpClient();
        readonly Assembly[] ensamblados;

        // The app, the head and Xamarin.Forms: the head and the assemblies it references that use Xamarin.Forms.
        public ServiciosPlataforma(Assembly cabecera)
        {
            var forms = typeof(Element).Assembly;
            ensamblados = new[] { forms, cabecera }.Concat(cabecera.GetReferencedAssemblies().Select(Assembly.Load)
                .Where(a => a.GetReferencedAssemblies().Any(r => r.Name == forms.GetName().Name))).Distinct().ToArray();
        }

        public bool IsInvokeRequired => !Dispositivo.Actual.Bucle.EnHilo;
        public string RuntimePlatform => Device.Android;
        /// <summary>
        /// Always Light, instead of following the device's theme.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public void BeginInvokeOnMainThread(Action action) => Dispositivo.Actual.Bucle.Post(_ => action(), null);
        public void StartTimer(TimeSpan interval, Func<bool> callback) => Dispositivo.Actual.Bucle.Temporizador(interval, callback);
        public Ticker CreateTicker() => new Tictac();
        public Assembly[] GetAssemblies() => ensamblados;
        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) => string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        /// <summary>
        /// Every name gives Color.Default in this stub.
        /// </summary>
        public Color GetNamedColor(string name) => Color.Default;
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => http.GetStreamAsync(uri, cancellationToken);
        /// <summary>
        /// Isolated storage and quitting throw NotSupportedException in this stub.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
        /// <summary>
        /// The URI is only written to the device log, not opened.
        /// </summary>
        public void OpenUriAction(Uri uri) => Dispositivo.Actual.Registrar("open uri: " + uri);
        public void QuitApplication() => throw new NotSupportedException();
        /// <summary>
        /// An empty SizeRequest rather than a measured native size.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Title: return 24;
                case NamedSize.Caption: return 12;
                case NamedSize.Body:
                case NamedSize.Subtitle: return 16;
                default: return 14;
            }
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        internal Application Aplicacion { get; private set; }

        protected void LoadApplication(Application application)
        {
            Aplicacion = application;
            Dispositivo.Actual.PaginaPrincipal(application.MainPage);
            application.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                    Dispositivo.Actual.PaginaPrincipal(application.MainPage);
            };
        }

        protected override void OnStart()
        {
            base.OnStart();
            Aplicacion?.SendStart();
        }
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }
        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    interface IRenderizador
    {
        void Asignar(VisualElement elemento);
        global::Android.Views.View Vista { get; }
    }

    public abstract class ViewRenderer<TView, TNativeView> : IRegisterable, IRenderizador where TView : View where TNativeView : global::Android.Views.View
    {
        protected ViewRenderer(AContext context) { Context = context; }
        public AContext Context { get; }
        public TView Element { get; private set; }
        public TNativeView Control { get; private set; }
        global::Android.Views.View IRenderizador.Vista => Control;

        /// <summary>
        /// Unlike the real ViewRenderer, which waits for SetNativeControl, the first element change
        /// here creates a TNativeView from Context through its constructor.
        /// </summary>
        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
            if (Control == null)
                Control = (TNativeView)Activator.CreateInstance(typeof(TNativeView), Context);
        }

        void IRenderizador.Asignar(VisualElement elemento)
        {
            var anterior = Element;
            Element = (TView)elemento;
            OnElementChanged(new ElementChangedEventArgs<TView>(anterior, Element));
        }
    }

    public class LabelRenderer : ViewRenderer<Label, global::Android.Widget.TextView>
    {
        public LabelRenderer(AContext context) : base(context) { }
    }

    public class ButtonRenderer : ViewRenderer<Button, global::Android.Widget.Button>
    {
        public ButtonRenderer(AContext context) : base(context) { }
    }

    public class EntryRenderer : ViewRenderer<Entry, global::Android.Widget.EditText>
    {
        public EntryRenderer(AContext context) : base(context) { }
    }

    public class EditorRenderer : ViewRenderer<Editor, global::Android.Widget.EditText>
    {
        public EditorRenderer(AContext context) : base(context) { }
    }

    public class PickerRenderer : ViewRenderer<Picker, global::Android.Widget.EditText>
    {
        public PickerRenderer(AContext context) : base(context) { }
    }

    public class TimePickerRenderer : ViewRenderer<TimePicker, global::Android.Widget.EditText>
    {
        public TimePickerRenderer(AContext context) : base(context) { }
    }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color self) =>
            new global::Android.Graphics.Color((byte)(int)(255 * self.R), (byte)(int)(255 * self.G), (byte)(int)(255 * self.B), (byte)(int)(255 * self.A));
    }
}
