/*
 * Shows the mesas or comandas whose identification matches the text typed in txtPesquisa, fetched
 * online, and opens the Pedido page for the one tapped. Text changes and pull-to-refresh both call
 * Carregar_Mesas_Comandas. That method runs the connection check, reads the global bOnline flag,
 * and asks oSincronizacao to search. It then reads the results from the global
 * Listagem_Pesquisa_Mesas_Comandas, not from a return value. Each load replaces the ItemsSource
 * and rebuilds the item template.
 */
using AppRest.Regras;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using static AppRest.Regras.Globais;

namespace AppRest.Componentes
{
    public partial class Pesq_Ident_Mesa : ContentPage
    {
        /// <summary>
        /// Set once by the constructor, and turned into the numeric type code sent with each
        /// search.
        /// </summary>
        private optTipo_Operacao optTP_Operacao_Atual;
        /// <summary>
        /// One instance per page, used by both the connection check and the search.
        /// </summary>
        private clsSincronizacao oSincronizacao = new clsSincronizacao();

        public Pesq_Ident_Mesa(string sTexto_Busca, optTipo_Operacao _optTP_Operacao_Atual)
        {
            InitializeComponent();

            optTP_Operacao_Atual = _optTP_Operacao_Atual;

            // SetarDados is async void and not awaited, so its own try/catch is the only place an
            // error from filling the search box is shown.
            SetarDados(sTexto_Busca);
        }

        /// <summary>
        /// Seta os dados dos objetos na tela
        /// </summary>
        /// <param name="sTexto_Busca"></param>
        private async void SetarDados(string sTexto_Busca)
        {
            try
            {
                txtPesquisa.Text = sTexto_Busca;
            }
            catch (Exception f)
            {
                await DisplayAlert("Erro em [SetarDados]", f.Message, "OK");
            }
        }

        /// <summary>
        /// Carrega as mesas ou comandas a partir do texto pesquisado
        /// </summary>
        private async Task Carregar_Mesas_Comandas(string sTexto_Busca)
        {
            // The list starts empty, so when offline or when the text is null or empty, the
            // ListView is cleared rather than left with old results.
            List<clsDB_Mesa_Comanda> oLista_Mesas_Comandas = new List<clsDB_Mesa_Comanda>();
            Label oLabel = new Label();
            // Mapped below: optTP_Mesa gives 0, optTP_Comanda gives 1, and any other value, such
            // as optTP_Mesa_Comanda, keeps -1.
            int iTipo_Operacao = -1;

            // Verifica_Conexao_Internet catches its own errors and shows an alert without
            // rethrowing, so the search goes on and decides only by bOnline.
            try
            {
                /// Verifica a conxeão com a internet
                await Verifica_Conexao_Internet();

                /// Somente realiza a pesquisa se estiver conectado
                if (bOnline == true)
                {

                    /// Seta o tipo de operação
                    if (optTP_Operacao_Atual == optTipo_Operacao.optTP_Mesa)
                        iTipo_Operacao = 0;
                    else if (optTP_Operacao_Atual == optTipo_Operacao.optTP_Comanda)
                        iTipo_Operacao = 1;
                    else
                        iTipo_Operacao = -1;

                    // Empty or null text skips the server call and leaves the empty list.
                    if (!string.IsNullOrEmpty(sTexto_Busca))
                    {
                        // The call returns no list; the results are read from the global
                        // Listagem_Pesquisa_Mesas_Comandas two lines later.
                        await oSincronizacao.SincronizaPesquisar_Mesas_Comandas(sTexto_Busca, iTipo_Operacao);

                        // A reply for a text that has since been changed is dropped, so a slower
                        // earlier search cannot overwrite the list.
                        if (sTexto_Busca != txtPesquisa.Text) return;

                        // Takes a reference to the shared global list, not a copy made here.
                        oLista_Mesas_Comandas = Listagem_Pesquisa_Mesas_Comandas;
                    }
                }
                else
                    await DisplayAlert("RealizaRest", "É necessário estar conectado a internet para pesquisar as mesas/comandas.", "OK");


                // Also reached after the offline alert, and then it binds the empty list.
                lstMesas_Comandas.ItemsSource = oLista_Mesas_Comandas.OrderByDescending(i => i.Identificacao);

                /// Formata os itens do objeto listview
                FormataListview_Mesas_Comandas();

            }
            catch (Exception f)
            {
                await DisplayAlert("Erro em [Carregar_Mesas_Comandas]", f.Message, "OK");
            }
        }

        /// <summary>
        /// Formata os Itens do ListView(Mesas/Comandas)
        /// </summary>
        private void FormataListview_Mesas_Comandas()
        {
            try
            {
                // A new template is built on each load; every cell binds Identificacao to a bold
                // label of size 30.
                lstMesas_Comandas.ItemTemplate = new DataTemplate(() =>
                {
                    Label lblIdentificacao = new Label();
                    lblIdentificacao.SetBinding(Label.TextProperty, "Identificacao");
                    lblIdentificacao.FontAttributes = FontAttributes.Bold;
                    lblIdentificacao.FontSize = 30;
                    lblIdentificacao.VerticalTextAlignment = TextAlignment.Center;

                    // Each cell is a horizontal stack with 5 units of padding at top and bottom,
                    // holding a vertically centred stack with the label.
                    return new ViewCell
                    {
                        View = new StackLayout
                        {
                            Padding = new Thickness(0, 5),
                            Orientation = StackOrientation.Horizontal,
                            Children =
                                    {
                                        new StackLayout //Label da Identificação
                                        {
                                            VerticalOptions = LayoutOptions.Center,
                                             Children =
                                                    {
                                                       lblIdentificacao
                                                    }
                                        }
                                    }
                        }
                    };

                }
                );
            }
            catch (Exception f)
            {
                DisplayAlert("Erro em [FormataListview_Mesas_Comandas]", f.Message, "OK");
            }
        }

        /// <summary>
        /// Every keystroke starts a separate online search; earlier searches are not cancelled, but
        /// their replies are dropped once the text has changed.
        /// </summary>
        private async void txtPesquisa_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Passes the text as it is now, which the stale-reply check in
                // Carregar_Mesas_Comandas compares against once the server answers.
                await Carregar_Mesas_Comandas(txtPesquisa.Text);
            }
            catch (Exception f)
            {
                await DisplayAlert("Erro em [txtPesquisa_TextChanged]", f.Message, "OK");
            }
        }

        /// <summary>
        /// Uses the list's SelectedItem, cast to clsDB_Mesa_Comanda, as the mesa or comanda passed
        /// to Pedido.
        /// </summary>
        private async void lstMesas_Comandas_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                /// Insere a pagina de Pedidos e sai da pesquisa
                this.Navigation.InsertPageBefore(new Pedido((clsDB_Mesa_Comanda)lstMesas_Comandas.SelectedItem), this);
                // The Pedido page is inserted under this page first, so this pop lands on it and
                // the search page leaves the navigation stack.
                await this.Navigation.PopAsync();
            }
            catch (Exception f)
            {
                await DisplayAlert("Erro em [lstMesas_Comandas_ItemTapped]", f.Message, "OK");
            }
        }

        private async void lstMesas_Comandas_Refreshing(object sender, EventArgs e)
        {
            try
            {
                // Pull-to-refresh reruns the search with the current text.
                await Carregar_Mesas_Comandas(txtPesquisa.Text);
            }
            catch (Exception f)
            {
                await DisplayAlert("Erro em [lstMesas_Comandas_Refreshing]", f.Message, "OK");
            }
            finally
            {
                // Runs even after an error, or after an early return for a changed text, so the
                // refresh spinner always stops.
                Device.BeginInvokeOnMainThread(() => { lstMesas_Comandas.IsRefreshing = false; });
            }
        }

        /// <summary>
        /// Verifica a conexão com a Web API
        /// </summary>
        private async Task Verifica_Conexao_Internet()
        {
            try
            {
                // Callers read the result through the global bOnline flag after this returns.
                await oSincronizacao.AcessoWebAPI(false, "");
            }
            catch (Exception f)
            {
                await DisplayAlert("Erro em [Verifica_Conexao_Internet]", f.Message, "OK");
            }
        }
    }
}
