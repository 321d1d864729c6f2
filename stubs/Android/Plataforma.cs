// Stand-in for the Android device under Xamarin.Forms: one main thread that pumps a queue under its
// own SynchronizationContext, and the platform services Forms asks for, with no renderer.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Android.Simulador
{
    /// <summary>The UI thread: everything of the app runs here, one action at a time.</summary>
    public static class Principal
    {
        static readonly BlockingCollection<Action> Fila = new BlockingCollection<Action>();
        static Thread Linha;
        static int Pendentes;
        static int Operacoes;
        static long Ultima_Atividade = Environment.TickCount64;

        sealed class Contexto : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) { Enfileirar(() => d(state)); }
            public override void Send(SendOrPostCallback d, object state) { Executar(() => { d(state); return true; }); }
            public override SynchronizationContext CreateCopy() { return this; }
            // An async void method that has not finished yet counts as work still going on.
            public override void OperationStarted() { Interlocked.Increment(ref Operacoes); }
            public override void OperationCompleted() { Interlocked.Decrement(ref Operacoes); }
        }

        public static bool Nela { get { return Thread.CurrentThread == Linha; } }

        public static void Iniciar()
        {
            Linha = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new Contexto());
                foreach (Action oAcao in Fila.GetConsumingEnumerable())
                {
                    // On Android an exception thrown on the main thread ends the app; here it is
                    // printed to standard error and the loop goes on with the next action.
                    try { oAcao(); }
                    catch (Exception ex) { Console.Error.WriteLine(ex); }
                    finally
                    {
                        Ultima_Atividade = Environment.TickCount64;
                        Interlocked.Decrement(ref Pendentes);
                    }
                }
            }) { IsBackground = true, Name = "main" };
            Linha.Start();
        }

        public static void Enfileirar(Action oAcao)
        {
            Interlocked.Increment(ref Pendentes);
            Ultima_Atividade = Environment.TickCount64;
            Fila.Add(oAcao);
        }

        /// <summary>Runs the function on the main thread and waits for its result.</summary>
        public static T Executar<T>(Func<T> fFuncao)
        {
            if (Nela) return fFuncao();
            T oResultado = default(T);
            Exception oErro = null;
            using (var oFim = new ManualResetEventSlim())
            {
                Enfileirar(() =>
                {
                    try { oResultado = fFuncao(); }
                    catch (Exception ex) { oErro = ex; }
                    finally { oFim.Set(); }
                });
                oFim.Wait();
            }
            if (oErro != null) throw oErro;
            return oResultado;
        }

        /// <summary>
        /// Waits until nothing has been queued for a short while and no async handler is still
        /// running (or a dialog waits for an answer, or the quiet has lasted long).
        /// </summary>
        public static void Aguardar(Func<bool> fEsperando_Resposta)
        {
            long iLimite = Environment.TickCount64 + 20000;
            while (Environment.TickCount64 < iLimite)
            {
                Thread.Sleep(25);
                long iQuieto = Environment.TickCount64 - Ultima_Atividade;
                if (Volatile.Read(ref Pendentes) > 0 || iQuieto < 250) continue;
                if (Volatile.Read(ref Operacoes) == 0 || iQuieto > 2000 || fEsperando_Resposta()) return;
            }
        }
    }

    sealed class Ticker_Sem_Animacao : Ticker
    {
        // With the system's animations off, Forms ends each animation at once (ProgressTo).
        public override bool SystemEnabled { get { return false; } }
        protected override void EnableTimer() { }
        protected override void DisableTimer() { }
    }

    sealed class Informacoes : DeviceInfo
    {
        /// <summary>
        /// Fixed at 1080×1920 pixels, 360×640 at scale 3; on Android these come from the device's
        /// display.
        /// </summary>
        public override Size PixelScreenSize { get { return new Size(1080, 1920); } }
        public override Size ScaledScreenSize { get { return new Size(360, 640); } }
        public override double ScalingFactor { get { return 3; } }
    }

    sealed class Recursos : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() { return new ResourceDictionary(); }
    }

    public sealed class Plataforma : IPlatformServices
    {
        public static void Iniciar()
        {
            // The app's private storage (Personal) exists on a device from the start.
            Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create);
            // The device's locale.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("pt-BR");
            Device.PlatformServices = new Plataforma();
            Device.Info = new Informacoes();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, Recursos>();
        }

        public bool IsInvokeRequired { get { return !Principal.Nela; } }
        public string RuntimePlatform { get { return Device.Android; } }
        /// <summary>
        /// Always Light; Forms on Android reads the system's night mode.
        /// </summary>
        public OSAppTheme RequestedTheme { get { return OSAppTheme.Light; } }

        public void BeginInvokeOnMainThread(Action action) { Principal.Enfileirar(action); }
        public Ticker CreateTicker() { return new Ticker_Sem_Animacao(); }
        public System.Reflection.Assembly[] GetAssemblies() { return AppDomain.CurrentDomain.GetAssemblies(); }
        public string GetHash(string input) { return GetMD5Hash(input); }
        public string GetMD5Hash(string input) { return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))); }
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) { return 14 + 2 * (int)size; }
        public Color GetNamedColor(string name) { return Color.Default; }
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) { return new HttpClient().GetStreamAsync(uri, cancellationToken); }
        /// <summary>
        /// Throws here, where Forms on Android returns the app's isolated storage.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() { throw new NotSupportedException(); }
        /// <summary>
        /// Does nothing; on Android, Forms opens the URI in another app.
        /// </summary>
        public void OpenUriAction(Uri uri) { }
        public void QuitApplication() { Environment.Exit(0); }
        /// <summary>
        /// Every view measures 100×40 whatever its content or constraints; on Android the renderer
        /// measures the native view.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) { return new SizeRequest(new Size(100, 40)); }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer oTimer = null;
            oTimer = new Timer(_ => Principal.Enfileirar(() =>
            {
                if (!callback()) oTimer.Dispose();
            }), null, interval, interval);
        }
    }
}
