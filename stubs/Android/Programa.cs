// Stand-in for the Android device's start: the head's program entry runs the device console (compiled into the head).
static class Programa
{
    static void Main(string[] args) => Android.Dispositivo.Consola(args);
}
