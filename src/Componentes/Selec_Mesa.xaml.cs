using AppRest.Regras;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static AppRest.Regras.Globais;

namespace AppRest.Componentes
{
    public partial class Selec_Mesa : ContentPage
    {
        /// <summary>
        /// Shared by every sync started from this page's toolbar button.
        /// </summary>
        private clsSincronizacao oSincronizacao = new clsSincronizacao();

        public Selec_Mesa()
        {
            // The toolbar item is added before InitializeComponent, so it sits at index 0, and
            // OnAppearing relies on that position.
            BackgroundColor = Color.FromRgb(179, 229, 252);

            /// Botão do ToolbarItem
            ToolbarItems.Add(new ToolbarItem { Icon = imgSincronizar, Command = new Command(Sincronizar) });
            // Loads the page markup after the toolbar item has already been added.
            InitializeComponent();
        }

        /// <summary>
        /// The first toolbar item is assumed to be the sync button; it is swapped for a new one
        /// each time the page appears.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            /// Remove o item Sincronizar
            this.ToolbarItems.RemoveAt(0);

            /// Adiciona novamente o item
            this.ToolbarItems.Add(new ToolbarItem { Icon = imgSincronizar, Command = new Command(Sincronizar) });
        }

        /// <summary>
        /// Permite a interceptação do botão BACK nativo
        /// </summary>
        /// <returns></returns>
        protected override bool OnBackButtonPressed()
        {
            ///Esta função retornando True e criada para bloquear o uso do botao 
            ///de voltar nativo  do Android
            return true;

        }
        /// <summary>
        /// Descrição/Finalidade: Seleciona a opção de operação como Mesa e carrega a tela de pesquisa de Código
        /// </summary>
        private async void cmdMesa_Clicked(object sender, EventArgs e)
        {
            try
            {


                /// Mantem a cor de selecão na tela
                Device.BeginInvokeOnMainThread(() =>
                {
                    cmdMesa.BackgroundColor = Color.Green;
                });


                // The true argument is the one difference from the call in Selec_Operacao, which
                // passes false.
                await this.Navigation.PushAsync(new Ident_Mesa(optTipo_Operacao.optTP_Mesa, true));
            }
            catch (Exception f)
            {
                await DisplayAlert("Erro em [cmdMesa_Clicked]", f.Message, "OK");
            }
            finally
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // The finally block restores the default orange whether navigation succeeded
                    // or failed.
                    cmdMesa.BackgroundColor = Color.FromHex("#f58220");
                });
            }
        }

        /// <summary>
        /// Descrição/Finalidade: Seleciona a opção de operação como Comanda e carrega a tela de pesquisa de Código
        /// </summary>
        private async void cmdComanda_Clicked(object sender, EventArgs e)
        {
            try
            {
                /// Mantem a cor de selecão na tela
                Device.BeginInvokeOnMainThread(() =>
                {
                    cmdComanda.BackgroundColor = Color.Green;
                });

                await this.Navigation.PushAsync(new Ident_Mesa(optTipo_Operacao.optTP_Comanda, true));

            }
            catch (Exception f)
            {
                await DisplayAlert("Erro em [cmdComanda_Clicked]", f.Message, "OK");
            }
            finally
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    cmdComanda.BackgroundColor = Color.FromHex("#f58220");
                });
            }
        }
        /// <summary>
        /// Runs when the toolbar button is pressed, and only after the user confirms.
        /// </summary>
        private async void Sincronizar()
        {
            try
            {
                bool bOpcao = await DisplayAlert("RealizaRestaurante", "Deseja realmente sincronizar os pedidos pendentes?\r\n"
                                                    + "O procedimento pode demorar alguns segundos.", "Sim", "Não");
                if (bOpcao == true)
                {
                    /// Verifica a conxeão com a internet
                    await oSincronizacao.AcessoWebAPI(true, "");

                    /// Verifica o SAT
                    if (Modalidade_Atual == 1)
                        await oSincronizacao.SincronizaValidacao_SAT(true);


                    /// Envia os pedidos, Mesa/Comandas e as Contas Fechadas
                    await oSincronizacao.SincronizaPedidos_Pendentes();

                    /// Verifica a conxeão com a internet
                    await oSincronizacao.AcessoWebAPI(true, "");

                    /// Sincroniza os produtos
                    await oSincronizacao.SincronizaProdutos(null);


                    // The button is recreated on the main thread, again assuming it is at index 0.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        /// Remove o item Sincronizar
                        this.ToolbarItems.RemoveAt(0);

                        /// Adiciona novamente o item
                        this.ToolbarItems.Add(new ToolbarItem { Icon = imgSincronizar, Command = new Command(Sincronizar) });
                    });
                }
            }
            catch (Exception f)
            {
                await DisplayAlert("Erro em [Sincronizar]", f.Message, "OK");
            }
        }
    }
}
