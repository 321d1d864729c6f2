/*
 * Lets the user enter the base address of the Web API, tests it, and stores it both in a global
 * setting and in a configuration record. On construction, the first stored record is loaded into
 * the text box. Confirming by the button or by the text box's Completed event runs the same
 * routine. That routine normalizes the text, calls the test, saves the record by update or insert,
 * and then leaves the page, returning either to the caller or to a newly inserted Login page
 * depending on the constructor flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppRest.Componentes
{
	public partial class Configuracao : ContentPage
	{
        Regras.clsSincronizacao oSincronizacao = new Regras.clsSincronizacao();
        /// <summary>
        /// Record being edited. SetarDados replaces it with the first stored record or a new one,
        /// and its ID decides between update and insert when saving.
        /// </summary>
        Regras.clsDB_Configuracao oConfiguracao = new Regras.clsDB_Configuracao();
        /// <summary>
        /// True when this page was opened from the login flow; it selects which navigation path
        /// runs after a successful save.
        /// </summary>
        bool _Chamou_Pelo_Login;

        public Configuracao (bool bChamou_Pelo_Login)
		{
            _Chamou_Pelo_Login = bChamou_Pelo_Login;
            InitializeComponent();
            SetarDados();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            txtURL_WebAPI.Focus();
        }

        private async void SetarDados()
        {
            List<Regras.clsDB_Configuracao> lstConfig = new List<Regras.clsDB_Configuracao>();

            try
            {
                lstConfig = Regras.clsDB_Configuracao.CarregarDados();

                if (lstConfig != null && lstConfig.Count() > 0)
                {
                    oConfiguracao = lstConfig[0];

                    txtURL_WebAPI.Text = oConfiguracao.URLBase_API.Replace("http://", "").Trim();
                }
                else
                {
                    oConfiguracao = new Regras.clsDB_Configuracao();
                }
            }
            catch (Exception eX)
            {
                await DisplayAlert("Erro em [SetarDados]", eX.Message, "OK");
            }
        }

        private async void cmdConfirmar_Clicked(object sender, EventArgs e)
        {
            try
            {
                await Definir_Configuracao();
            }
            catch (Exception eX)
            {
                await DisplayAlert("Erro em [cmdConfirmar_Clicked]", eX.Message, "OK");
            }
        }

        private async void txtURL_WebAPI_Completed(object sender, EventArgs e)
        {
            try
            {
                await Definir_Configuracao();
            }
            catch (Exception eX)
            {
                await DisplayAlert("Erro em [txtURL_WebAPI_Completed]", eX.Message, "OK");
            }
        }

        private async Task Definir_Configuracao()
        {
            string sUR_Base = "";

            try
            {
                if (string.IsNullOrWhiteSpace(txtURL_WebAPI.Text))
                {
                    await DisplayAlert("ValbeDor", "Informe a URL Base da WebAPI", "OK");
                    txtURL_WebAPI.Focus();
                    return;
                }

                if (txtURL_WebAPI.Text.Trim().Substring(txtURL_WebAPI.Text.Trim().Length - 1, 1).ToString() == "/")
                {
                    sUR_Base = txtURL_WebAPI.Text.Trim().Remove(txtURL_WebAPI.Text.Trim().Length - 1, 1);
                }
                else
                {
                    sUR_Base = txtURL_WebAPI.Text.Trim();
                }

                // If the test call throws, the catch below shows the message, and neither the
                // global value nor the record is changed.
                await Testar_Web_API(sUR_Base);

                Regras.Globais.URLBase_API = "http://" + sUR_Base.Trim();

                oConfiguracao.URLBase_API = "http://" + sUR_Base.Trim();

                if (oConfiguracao.ID > 0)
                {
                    Regras.clsDB_Configuracao.Alterar(oConfiguracao);
                }
                else
                {
                    Regras.clsDB_Configuracao.Inserir(oConfiguracao);
                }

                if (_Chamou_Pelo_Login)
                {
                    await Navigation.PopAsync();
                }
                else
                {
                    // When the page was not opened from login, a new Login page is placed beneath
                    // this one, so the pop below replaces this page with Login.
                    Navigation.InsertPageBefore(new Login(), this);
                    await Navigation.PopAsync();
                }
            }
            catch (Exception eX)
            {
                await DisplayAlert("Erro em [Definir_Configuracao]", eX.Message, "OK");
            }
            return;
        }

        private async Task Testar_Web_API(string sURL_Teste="")
        {
            await oSincronizacao.AcessoWebAPI(true, "http://" + sURL_Teste.Trim());
        }
    }
}
