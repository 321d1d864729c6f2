using AppRest.Regras;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using static AppRest.Regras.Globais;

namespace AppRest.Componentes
{
    public partial class Selec_Empresa : ContentPage
    {
        /****************************************/
        /* CARREGA AS EMPRESAS CADASTRADAS      */
        /* NO BANCO DE DADOS LOCAL              */
        /****************************************/
        public Selec_Empresa()
        {
            // The list of companies is loaded once, from the local database, when the page is
            // built.
            InitializeComponent();

            /// Carrega as empresas
            CarregarEmpresas();
        }

        /// <summary>
        /// Carrega os dados da empresa e faz a selecão da mesma
        /// </summary>
        private void CarregarEmpresas()
        {
            List<clsDB_Empresa> oLista_Empresas = new List<clsDB_Empresa>();
            try
            {
                oLista_Empresas = clsDB_Empresa.CarregarDados();
                lstEmpresas.ItemsSource = oLista_Empresas;

                /// Formata o layout do listview e dos itens
                FormataListView();

            }
            catch (Exception f)
            {
                DisplayAlert("Erro em [CarregaEmpresas]", f.Message, "OK");
            }
            finally
            {
                // Only the local reference is cleared; ItemsSource still holds the list.
                oLista_Empresas = null;
            }
        }

        /// <summary>
        /// Seleção do item
        /// </summary>
        private async void lstEmpresas_SelectedItemChanged(object sender, EventArgs e)
        {
            // This new instance is replaced at once by the selected item; if nothing is selected,
            // the cast gives null and reading ID throws, which the catch below reports.
            clsDB_Empresa oEmpresa_Selecionada = new clsDB_Empresa();

            try
            {
                /// Recupera o item selecionado e grava a loja na variavel global
                oEmpresa_Selecionada = (clsDB_Empresa)lstEmpresas.SelectedItem;

                /// Seta as demais variaveis
                ID_Empresa_Atual = oEmpresa_Selecionada.ID;
                // These globals are set before the store parameters are checked, so they keep the
                // new company even when the method returns early below.
                Nome_Empresa_Atual = oEmpresa_Selecionada.RazaoSocial;
                UF_Empresa_Atual = oEmpresa_Selecionada.UF;
                Cidade_Empresa_Atual = oEmpresa_Selecionada.Cidade;
                Loja = oEmpresa_Selecionada.Loja;

                /// Carregar as configurações da loja
                clsDB_Parametros_Loja oParametros_Loja = Listagem_Parametros_Loja.Find(f => f.Loja == oEmpresa_Selecionada.Loja);

                // With no parameters for this store, selection ends silently, the page stays open
                // and the operation mode is unchanged.
                if (oParametros_Loja == null)
                {
                    return;  /// Ignora
                }

                /// Verifica se a modalidade está em branco
                if (oParametros_Loja.ID_Operacao_App < 0)
                {
                    // A negative ID_Operacao_App means no operation type is set, so the app does
                    // not move on.
                    await DisplayAlert("RealizaRest", "A empresa selecionada não possuí um Tipo de Operação. Verifique os parâmetros da Loja!", "OK");
                    return;
                }

                /// Seta a modalidade atual
                Modalidade_Atual = oParametros_Loja.ID_Operacao_App;

                /// Seta a permissão de letras na identificação
                Ind_Permitir_Letras_Identificacao = oParametros_Loja.Ind_Permitir_Letras_Identificacao_App;

                /// Verifica a exigência de comanda aberta e fechada
                Ind_Obrigar_Vendas_Somente_Comanda_Em_Aberto = oParametros_Loja.Ind_Obrigar_Vendas_Somente_Comanda_Em_Aberto;

                /// Carrega a listagem de produtos do dia
                Carrega_Lista_Produtos_Dia();

                /// Carrega a listagem de grupos e subgrupos
                Carrega_Lista_Grupos_Subgrupos_Dia();

                /// Exibe a tela do Tipo de Operação
                this.Navigation.InsertPageBefore(new Selec_Operacao(), this);
                // Selec_Operacao replaces this page in the stack, so Back cannot return to the
                // company list.
                await this.Navigation.PopAsync();

            }
            catch (Exception f)
            {
                await DisplayAlert("Erro em [lstEmpresas_SelectedItemChanged]", f.Message, "OK");
            }
            finally
            {
                oEmpresa_Selecionada = null;
            }
        }

        /// <summary>
        /// Realiza a formatação os itens da listagem de empresas
        /// </summary>
        private void FormataListView()
        {
            try
            {
                lstEmpresas.ItemTemplate = new DataTemplate(() =>
                {
                    //SETA OS DADOS DO LABEL
                    Label lblRazaoSocial = new Label();
                    lblRazaoSocial.SetBinding(Label.TextProperty, "RazaoSocial");
                    lblRazaoSocial.FontAttributes = FontAttributes.Bold;
                    lblRazaoSocial.FontSize = 16;
                    lblRazaoSocial.VerticalTextAlignment = TextAlignment.Center;

                    // The image file name must match a bundled resource, or the icon will not
                    // show.
                    var imgRestaurante = new Image { Source = "Restaurante.png" };

                    return new ViewCell
                    {
                        View = new StackLayout
                        {
                            Padding = new Thickness(0, 5),
                            Orientation = StackOrientation.Horizontal,
                            Children =
                                    {
                                        new StackLayout
                                        {
                                            HorizontalOptions = LayoutOptions.FillAndExpand,
                                            Orientation = StackOrientation.Horizontal,
                                            VerticalOptions = LayoutOptions.Center,
                                             Spacing = 0,
                                             Children =
                                                    {
                                                        new StackLayout // Imagem
                                                        {
                                                            Padding = new Thickness(6,1),
                                                            Children = {imgRestaurante}
                                                        },
                                                        new StackLayout //Labels da Identificação e Status
                                                        {
                                                            VerticalOptions = LayoutOptions.Center,
                                                            Children =
                                                                    {
                                                                        lblRazaoSocial
                                                                    }
                                                        }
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
                // Not awaited because this method is synchronous.
                DisplayAlert("Erro em FormataListView", f.Message, "OK");
            }
        }
    }
}
