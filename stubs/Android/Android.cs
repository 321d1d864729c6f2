// Stand-in for Mono.Android and Xamarin.Forms.Platform.Android: only the types and members that
// src/ calls. An activity is created and started as Android does it, and the Forms application it
// loads runs headless (Plataforma.cs) and is shown on the text screen (Tela.cs).
using System;
using System.Reflection;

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
        public global::Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }

    public class Activity : global::Android.Content.Context
    {
        protected virtual void OnCreate(global::Android.OS.Bundle savedInstanceState)
        {
        }

        /// <summary>Creates the activity of that type and starts it, as an Intent to it would.</summary>
        public void StartActivity(Type type)
        {
            ((Activity)Activator.CreateInstance(type)).Criar(null);
        }

        internal void Criar(global::Android.OS.Bundle savedInstanceState)
        {
            if (Application.Context == null)
            {
                Application.Context = this;
            }
            OnCreate(savedInstanceState);
        }
    }

    public static class Application
    {
        public static global::Android.Content.Context Context { get; internal set; }
    }
}

namespace Android.Content
{
    public class Context
    {
        public string PackageName
        {
            get { return Assembly.GetExecutingAssembly().GetName().Name.ToLowerInvariant(); }
        }

        public global::Android.Content.PM.PackageManager PackageManager
        {
            get { return new global::Android.Content.PM.PackageManager(); }
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400,
    }

    public class PackageInfo
    {
        public string PackageName { get; set; }
        public string VersionName { get; set; }
    }

    public class PackageManager
    {
        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            return new PackageInfo { PackageName = packageName, VersionName = Assembly.GetExecutingAssembly().GetName().Version.ToString() };
        }
    }
}

namespace Android.OS
{
    public class Bundle
    {
    }
}

// MainActivity imports these namespaces without using anything from them.
namespace Android.Runtime { internal static class Vazio { } }
namespace Android.Views { internal static class Vazio { } }
namespace Android.Widget { internal static class Vazio { } }

namespace AppRest.Droid
{
    /// <summary>The ids that the Android build generates from the layouts MainActivity names.</summary>
    public partial class Resource
    {
        public partial class Layout
        {
            public const int Tabbar = 0x7f030001;
            public const int Toolbar = 0x7f030002;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        protected void LoadApplication(global::Xamarin.Forms.Application application)
        {
            global::Android.Simulador.Tela.Carregar(application);
        }
    }
}

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static void Init(global::Android.Content.Context activity, global::Android.OS.Bundle bundle)
        {
            global::Android.Simulador.Plataforma.Iniciar();
        }
    }
}
