/*
 * On start, opens the global connection and loads the saved settings; if at least one record
 * exists, its API base URL is stored globally and the app opens on the login screen, otherwise on
 * the configuration screen.
 */
using AppRest.Componentes;
using AppRest.Regras;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppRest
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();
        }

        protected override void OnStart()
        {
            Globais.Conectar();

            if (Possui_Configuracao())
            {
                MainPage = new NavigationPage(new Login());
            } else
            {
                MainPage = new NavigationPage(new Configuracao(false));
            }
        }

        /// <summary>
        /// Returns true only when a non-empty settings list loads; a null list, an empty list or
        /// any exception gives false, so startup falls back to the configuration screen.
        /// </summary>
        private bool Possui_Configuracao()
        {
            bool tRetorno = false;

            try
            {
                Globais.Listagem_Configuracoes = clsDB_Configuracao.CarregarDados();

                if (Globais.Listagem_Configuracoes == null)
                {
                return tRetorno;
                } else if (Globais.Listagem_Configuracoes.Count == 0)
                {
                return tRetorno;
                }

                    // Only the first record's URL is used, even when several records exist.
                    Globais.URLBase_API = ((Globais.Listagem_Configuracoes[0].URLBase_API)).ToString();
                tRetorno = true;
                return tRetorno;
            } catch (Exception)
            {
                return tRetorno;
            }
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }
    }
}
