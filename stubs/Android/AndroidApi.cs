// Stand-in for the Xamarin.Android API (Android.*, Android.Support.*) that the Droid head calls, run by the device stand-in (Dispositivo).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0 }
}

namespace Android.OS
{
    public class Bundle
    {
        internal readonly Dictionary<string, string> Valores = new Dictionary<string, string>();
        public ICollection<string> KeySet() => Valores.Keys;
        public string GetString(string key) => Valores.TryGetValue(key, out var valor) ? valor : null;
    }

    public enum BuildVersionCodes { Q = 29 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Fixed at API 29 here, whatever the host; Android reports the device's own level, so
            /// any check for 26 or later always takes its channel branch under this stub.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Q;
        }
    }
}

namespace Android.Content
{
    public abstract class Context
    {
        public const string NotificationService = "notification";
        public AssetManager Assets { get; } = new AssetManager();
        /// <summary>
        /// Only the notification service is known here, and any other name gives null, unlike
        /// Android, which returns the matching system service.
        /// </summary>
        public object GetSystemService(string name) => name == NotificationService ? Dispositivo.Actual.Notificaciones : null;
    }

    [Flags]
    public enum ActivityFlags { SingleTop = 0x20000000 }

    public class Intent
    {
        internal readonly Type Clase;
        internal readonly OS.Bundle Datos = new OS.Bundle();
        public Intent(Context context, Type type) { Clase = type; }
        public OS.Bundle Extras => Datos.Valores.Count > 0 ? Datos : null;
        public Intent PutExtras(OS.Bundle extras)
        {
            foreach (var par in extras.Valores)
                Datos.Valores[par.Key] = par.Value;
            return this;
        }
        /// <summary>
        /// The flags are ignored and the intent comes back unchanged, unlike Android, which stores
        /// them on the intent.
        /// </summary>
        public Intent SetFlags(ActivityFlags flags) => this;
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation { Portrait = 1 }
}

namespace Android.Content.Res
{
    public class AssetManager
    {
        // The head's Assets folder, copied beside the program; a missing file fails as on Android.
        internal byte[] Leer(string ruta)
        {
            var archivo = System.IO.Path.Combine(AppContext.BaseDirectory, "Assets", ruta);
            if (!File.Exists(archivo))
                throw new FileNotFoundException("Font asset not found " + ruta, ruta);
            return File.ReadAllBytes(archivo);
        }
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public Content.PM.ScreenOrientation ScreenOrientation { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
    }

    public class Application : Context
    {
        public static Context Context { get; internal set; }
        protected Application(IntPtr javaReference, Runtime.JniHandleOwnership transfer) { }
        public virtual void OnCreate() { }
    }

    public class Activity : Context
    {
        public Intent Intent { get; internal set; }
        protected virtual void OnCreate(OS.Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        public void StartActivity(Intent intent) => Dispositivo.Actual.IniciarActividad(intent);
        internal void Crear()
        {
            OnCreate(null);
            OnStart();
            OnResume();
        }
    }

    public class Dialog
    {
        readonly List<View> vistas = new List<View>();
        bool cancelable = true;
        public Dialog(Context context) { Dispositivo.VerificarHilo(); }
        public Window Window { get; } = new Window();
        public bool IsShowing { get; private set; }
        /// <summary>
        /// Always true here, whatever the feature; Android reports whether the feature was granted.
        /// </summary>
        public bool RequestWindowFeature(int featureId) => true;
        public void SetCancelable(bool flag) => cancelable = flag;
        public void SetCanceledOnTouchOutside(bool cancel) { }
        public void AddContentView(View view, ViewGroup.LayoutParams @params) => vistas.Add(view);
        public void Show()
        {
            IsShowing = true;
            Dispositivo.Actual.MostrarDialogo(this);
        }
        public void Dismiss()
        {
            IsShowing = false;
            Dispositivo.Actual.Dialogos.Remove(this);
        }
        internal bool Cancelable => cancelable;
        internal string Texto() => string.Join(" ", vistas.SelectMany(v => v.Textos()).Where(t => t.Length > 0));
    }

    public class PendingIntent
    {
    }

    [Flags]
    public enum NotificationDefaults { Sound = 1, Vibrate = 2, Lights = 4 }

    public enum NotificationPriority { High = 1 }

    public enum NotificationImportance { High = 4 }

    public class NotificationChannel
    {
        internal readonly string Id;
        /// <summary>
        /// Only the id is kept; the name and importance are dropped, while Android's channel keeps
        /// both.
        /// </summary>
        public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; }
    }

    public class Notification
    {
        internal readonly string Titulo, Texto, Canal;
        internal IDictionary<string, object> Datos;
        internal Notification(string titulo, string texto, string canal) { Titulo = titulo; Texto = texto; Canal = canal; }

        public class Style
        {
        }

        public class BigTextStyle : Style
        {
            public BigTextStyle BigText(string cs) => this;
        }

        public class Builder
        {
            readonly string canal;
            string titulo, texto;
            public Builder(Context context, string channelId) { canal = channelId; }
            public Builder SetContentTitle(string title) { titulo = title; return this; }
            public Builder SetContentText(string text) { texto = text; return this; }
            /// <summary>
            /// Style, small icon, auto-cancel and content intent are ignored by this builder; only
            /// the title, text and channel reach the built notification.
            /// </summary>
            public Builder SetStyle(Style style) => this;
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetAutoCancel(bool autoCancel) => this;
            public Builder SetContentIntent(PendingIntent intent) => this;
            public Notification Build() => new Notification(titulo, texto, canal);
        }
    }

    public class NotificationManager
    {
        internal readonly HashSet<string> Canales = new HashSet<string>();
        internal readonly SortedDictionary<int, Notification> Mostradas = new SortedDictionary<int, Notification>();
        public static NotificationManager FromContext(Context context) => (NotificationManager)context.GetSystemService(Context.NotificationService);
        public void CreateNotificationChannel(NotificationChannel channel) => Canales.Add(channel.Id);
        // From API 26 a notification without an existing channel is dropped, as Android does.
        public void Notify(int id, Notification notification) => Dispositivo.Actual.EnPrincipal(() =>
        {
            // The check runs through EnPrincipal, so a call from another thread takes effect only
            // once the device's main queue is pumped, while Android accepts the call from any
            // thread at once.
            if ((int)OS.Build.VERSION.SdkInt >= 26 && (notification.Canal == null || !Canales.Contains(notification.Canal)))
                Dispositivo.Actual.Registrar("notification dropped: no channel \"" + notification.Canal + "\"");
            else
                Mostradas[id] = notification;
        });
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        public byte R, G, B, A;
        public Color(byte r, byte g, byte b, byte a) { R = r; G = g; B = b; A = a; }
        public static Color Transparent => new Color(0, 0, 0, 0);
    }

    public class Typeface
    {
        internal readonly string Archivo;
        Typeface(string archivo) { Archivo = archivo; }
        public static Typeface CreateFromAsset(AssetManager mgr, string path)
        {
            var datos = mgr.Leer(path);
            // A TrueType / OpenType file starts with 0x00010000, "OTTO" or "true".
            var firma = BitConverter.ToUInt32(datos.Take(4).Reverse().ToArray(), 0);
            if (firma != 0x00010000 && firma != 0x4F54544F && firma != 0x74727565)
                throw new Exception("native typeface cannot be made: " + path);
            return new Typeface(path);
        }
    }

    public class Paint
    {
        public enum Style { Fill }
        public Color Color { get; set; }
        public void SetStyle(Style style) { }
    }
}

namespace Android.Graphics.Drawables
{
    public abstract class Drawable
    {
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color) { }
    }

    public class ShapeDrawable : Drawable
    {
        public ShapeDrawable(Shapes.Shape s) { }
        public Paint Paint { get; } = new Paint();
    }

    public class GradientDrawable : Drawable
    {
    }
}

namespace Android.Graphics.Drawables.Shapes
{
    public abstract class Shape
    {
    }

    public class RectShape : Shape
    {
    }
}

namespace Android.Net
{
    public class Uri
    {
    }
}

namespace Android.Media
{
    public enum RingtoneType { Notification = 2 }

    public static class RingtoneManager
    {
        /// <summary>
        /// Returns an empty Uri that points nowhere, unlike Android, which gives the default
        /// notification sound.
        /// </summary>
        public static Net.Uri GetDefaultUri(RingtoneType type) => new Net.Uri();
    }
}

namespace Android.Util
{
    public enum ComplexUnitType { Sp = 2 }
}

namespace Android.Views
{
    public enum WindowFeatures { NoTitle = 1 }

    public class View
    {
        public View(Context context) { }
        public Drawable Background { get; set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public int PaddingTop { get; private set; }
        public int PaddingRight { get; private set; }
        public int PaddingBottom { get; private set; }
        /// <summary>
        /// The left padding is dropped here; Android keeps all four sides.
        /// </summary>
        public void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingTop = top;
            PaddingRight = right;
            PaddingBottom = bottom;
        }
        internal virtual IEnumerable<string> Textos() => Enumerable.Empty<string>();
    }

    public class ViewGroup : View
    {
        readonly List<View> hijos = new List<View>();
        public ViewGroup(Context context) : base(context) { }
        public void AddView(View child) => hijos.Add(child);
        internal override IEnumerable<string> Textos() => hijos.SelectMany(h => h.Textos());

        public class LayoutParams
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;
            /// <summary>
            /// Width and height are not stored here, unlike Android.
            /// </summary>
            public LayoutParams(int width, int height) { }
        }
    }

    public class WindowManagerLayoutParams : ViewGroup.LayoutParams
    {
        internal WindowManagerLayoutParams() : base(MatchParent, MatchParent) { }
    }

    public class Window
    {
        /// <summary>
        /// Window sizing and background are no-ops here, where Android applies them to the dialog
        /// window.
        /// </summary>
        public void SetLayout(int width, int height) { }
        public void SetBackgroundDrawable(Drawable drawable) { }
    }
}

namespace Android.Widget
{
    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast
    {
        readonly string texto;
        Toast(string texto) { this.texto = texto; }
        public static Toast MakeText(Context context, string text, ToastLength duration)
        {
            Dispositivo.VerificarHilo();
            return new Toast(text);
        }
        /// <summary>
        /// Nothing appears on screen: the text goes to the device's event log and to its Toasts
        /// list instead.
        /// </summary>
        public void Show() => Dispositivo.Actual.Registrar("toast: " + texto, texto);
    }

    public class TextView : View
    {
        public TextView(Context context) : base(context) { }
        public string Text { get; set; } = "";
        public Typeface Typeface { get; set; }
        public void SetTextSize(Util.ComplexUnitType unit, float size) { }
        internal override IEnumerable<string> Textos() => new[] { Text ?? "" };
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context) { }
        public bool Indeterminate { get; set; }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
    }
}

namespace Android.Support.V4.App
{
    public class NotificationCompat
    {
        public class Style
        {
        }

        public class BigTextStyle : Style
        {
            public BigTextStyle BigText(string cs) => this;
        }

        public class Builder
        {
            string titulo, texto;
            public Builder(Context context) { }
            public Builder SetContentTitle(string title) { titulo = title; return this; }
            public Builder SetContentText(string text) { texto = text; return this; }
            public Builder SetStyle(Style style) => this;
            public Builder SetDefaults(int defaults) => this;
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetSound(Net.Uri sound) => this;
            public Builder SetPriority(int priority) => this;
            public Builder SetAutoCancel(bool autoCancel) => this;
            public Builder SetContentIntent(PendingIntent intent) => this;
            public Notification Build() => new Notification(titulo, texto, null);
        }
    }
}

namespace Android.Support.V7.App
{
    public class NotificationCompat : V4.App.NotificationCompat
    {
        public new class Builder : V4.App.NotificationCompat.Builder
        {
            public Builder(Context context) : base(context) { }
        }
    }
}

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
    }
}
