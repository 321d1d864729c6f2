/*
 * Lets the user pick complements and observations for one order item on a two-tab page, then
 * writes the picks back into that item's Complementos list. The constructor keeps the given item
 * and fills both tabs at once. Each candidate comes from the global group lists, filtered by the
 * item's IDGrupo, and starts marked if the item already holds a match. Tapping a row flips its
 * Selecionado flag. Either confirm button rebuilds the item's Complementos from the marked rows of
 * both tabs and returns to the previous page.
 */
using AppRest.Regras;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppRest.Componentes
{
    public partial class Pedido_Comp : TabbedPage
    {
        /// <summary>
        /// Complement rows built for the item's group, one per catalogued product; these same
        /// objects are bound to lstComplementos, so taps change them in place.
        /// </summary>
        List<clsDB_Pedido_Itens_Complementos> oLista_Complementos = new List<clsDB_Pedido_Itens_Complementos>();
        /// <summary>
        /// Observation rows for the item's group; bound to lstObservacoes the same way and also
        /// stored as clsDB_Pedido_Itens_Complementos.
        /// </summary>
        List<clsDB_Pedido_Itens_Complementos> oLista_Observacoes = new List<clsDB_Pedido_Itens_Complementos>();
        /// <summary>
        /// The item being edited; its Complementos list is the one the caller's item holds, so
        /// changes made here show up for the caller.
        /// </summary>
        clsDB_Pedido_Itens oItem_Atual = new clsDB_Pedido_Itens();


        /// <summary>
        /// The lists must be built before display, so loading runs in the constructor right after
        /// the XAML controls exist.
        /// </summary>
        public Pedido_Comp(ref clsDB_Pedido_Itens oItem_Pedido)
        {
            InitializeComponent(); NavigationPage.SetHasNavigationBar(this, false);

            oItem_Atual = oItem_Pedido;
            SetarDados();
        }

        public void SetarDados()
        {
            try
            {
                Carregar_Complementos_Observacoes();
            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em [SetarDados]", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Replaces, not merges: the item's Complementos is cleared, then filled with the marked
        /// complement rows followed by the marked observation rows, with the row objects added as
        /// they are.
        /// </summary>
        async Task Definir_Complementos_Observacoes()
        {
            try
            {
                // Buttons turn green while saving; the finally block restores their normal colour
                // even after an error.
                Device.BeginInvokeOnMainThread(() => { cmdConfirmar_Complementos.BackgroundColor = Color.Green; });
                Device.BeginInvokeOnMainThread(() => { cmdConfirmar_Observacoes.BackgroundColor = Color.Green; });

                // Clearing first drops unmarked rows and keeps the rebuilt list free of
                // duplicates.
                oItem_Atual.Complementos.Clear();
                foreach (var _complemento in oLista_Complementos)
                {
                    if (_complemento.Selecionado)
                        oItem_Atual.Complementos.Add(_complemento);
                }

                foreach (var _complemento in oLista_Observacoes)
                {
                    if (_complemento.Selecionado)
                        oItem_Atual.Complementos.Add(_complemento);
                }
            }
            catch (Exception e)
            {
                await DisplayAlert("Erro em [Definir_Complementos_Observacoes]", e.Message, "OK");
            }
            finally
            {
                Device.BeginInvokeOnMainThread(() => { cmdConfirmar_Complementos.BackgroundColor = Color.FromHex("#f58220"); });
                Device.BeginInvokeOnMainThread(() => { cmdConfirmar_Observacoes.BackgroundColor = Color.FromHex("#f58220"); });
            }
        }

        /// <summary>
        /// Call once only: rows are appended to the lists, never reset, so a second call would
        /// duplicate every entry.
        /// </summary>
        void Carregar_Complementos_Observacoes()
        {
            clsDB_Pedido_Itens_Complementos _complemento = new clsDB_Pedido_Itens_Complementos();
            clsDB_Pedido_Itens_Complementos _observacao = new clsDB_Pedido_Itens_Complementos();
            clsDB_Produto _produto = new clsDB_Produto();
            clsDB_Observacao_Mesa_Comanda _devObservacao = new clsDB_Observacao_Mesa_Comanda();
            clsDB_Pedido_Itens_Complementos _Itemcomplemento = new clsDB_Pedido_Itens_Complementos();
            clsDB_Pedido_Itens_Complementos _Itemobservacao = new clsDB_Pedido_Itens_Complementos();

            try
            {
                // Only complements tied to this item's group; an empty result leaves the tab
                // empty.
                foreach (var _oComplemento in Globais.Listagem_Complemento_Grupo_SubGrupo.FindAll(f => f.ID_GrupoSubGrupo == this.oItem_Atual.IDGrupo))
                {
                    // A complement whose product is not in Listagem_Produtos gets no row.
                    _produto = Globais.Listagem_Produtos.Find(p => p.ID == _oComplemento.ID_Produto);

                    // A prior pick is matched by product ID and decides whether the row starts
                    // marked.
                    _Itemcomplemento = oItem_Atual.Complementos.Find(c => c.ID_Produto == _oComplemento.ID_Produto);
                    if (_produto != null)
                    {
                        // The price is scaled by the item's quantity, e.g. quantity 2 and price
                        // 3.50 give Total 7.00; ID_Observacao_Complemento -1 marks the row as a
                        // complement.
                        _complemento = new clsDB_Pedido_Itens_Complementos { ID_Pedido_Item = oItem_Atual.ID, ID_Produto = _oComplemento.ID_Produto, Descricao_Produto = _produto.Descricao, Quantidade = oItem_Atual.Quantidade, Unitario = _produto.Preco, Total = oItem_Atual.Quantidade * _produto.Preco, ID_Observacao_Complemento = -1, Descricao_Observacao_Complemento = "", Selecionado = _Itemcomplemento != null, imgCheck = _Itemcomplemento != null ? "Marcado.png" : "Desmarcado.png" };
                        oLista_Complementos.Add(_complemento);
                    }

                }
                // Rows are shown in descending order of description; the sorted sequence still
                // holds the same row objects.
                lstComplementos.ItemsSource = oLista_Complementos.OrderByDescending(f => f.Descricao_Produto); Formata_Lista_Complementos();

                foreach (var _oObservacao in Globais.Listagem_Observacao_Grupo_SubGrupo.FindAll(f => f.ID_GrupoSubGrupo == this.oItem_Atual.IDGrupo))
                {
                    _devObservacao = Globais.Listagem_Observacoes.Find(o => o.ID == _oObservacao.ID_Observacao);
                    // Earlier observation picks are matched by observation ID, not product ID.
                    _Itemobservacao = oItem_Atual.Complementos.Find(o => o.ID_Observacao_Complemento == _oObservacao.ID_Observacao);

                    if (_devObservacao != null)
                    {
                        // Observations carry no price (Unitario and Total 0), and ID_Produto -1
                        // marks the row as an observation.
                        _observacao = new clsDB_Pedido_Itens_Complementos { ID_Pedido_Item = oItem_Atual.ID, ID_Produto = -1, Descricao_Produto = "", Quantidade = oItem_Atual.Quantidade, Unitario = 0, Total = 0, ID_Observacao_Complemento = _devObservacao.ID, Descricao_Observacao_Complemento = _devObservacao.Descricao, Selecionado = _Itemobservacao != null, imgCheck = _Itemobservacao != null ? "Marcado.png" : "Desmarcado.png" };
                        oLista_Observacoes.Add(_observacao);
                    }
                }
                lstObservacoes.ItemsSource = oLista_Observacoes.OrderByDescending(f => f.Descricao_Observacao_Complemento); Formata_Lista_Observacoes();

            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em [Carregar_Complementos]", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Row template with a check image on the left and the product description in bold on the
        /// right.
        /// </summary>
        void Formata_Lista_Complementos()
        {
            try
            {
                lstComplementos.ItemTemplate = new DataTemplate(() => {

                    var _lblDescCategoria = new Label();
                    _lblDescCategoria.SetBinding(Label.TextProperty, "Descricao_Produto");
                    _lblDescCategoria.FontAttributes = Xamarin.Forms.FontAttributes.Bold;
                    _lblDescCategoria.FontSize = 16;
                    _lblDescCategoria.VerticalTextAlignment = Xamarin.Forms.TextAlignment.Center;


                    var imgCheck = new Image();
                    // The image follows each row's imgCheck file name, "Marcado.png" or
                    // "Desmarcado.png", set when the row is built.
                    imgCheck.SetBinding(Image.SourceProperty, new Binding("imgCheck", BindingMode.TwoWay));

                    return new ViewCell
                    {
                        View = new StackLayout
                        {
                            Padding = new Thickness(0, 5),
                            Orientation = StackOrientation.Horizontal,
                            Children = {
                                                new StackLayout {
                                                        Orientation = StackOrientation.Horizontal,
                                                        HorizontalOptions = LayoutOptions.FillAndExpand,
                                                        VerticalOptions = LayoutOptions.Center,
                                                        Spacing = 0,
                                                        Children = {
                                                         new StackLayout { Padding = new Thickness(6, 1), Children = { imgCheck } },
                                                         new StackLayout { VerticalOptions = Xamarin.Forms.LayoutOptions.Center, Children = { _lblDescCategoria } }
                                                    }
                                                 }
                            }
                        }
                    };
                });
            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em [Formata_Lista_Complementos]", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Flips the Selecionado flag of the tapped complement; the flag is what
        /// Definir_Complementos_Observacoes later reads.
        /// </summary>
        private async void lstComplementos_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var _Complemento = new clsDB_Pedido_Itens_Complementos();

            try
            {
                // The row is taken from SelectedItem rather than the event args; a null selection
                // throws here and ends in the alert.
                _Complemento = (clsDB_Pedido_Itens_Complementos)lstComplementos.SelectedItem;
                if (_Complemento.Selecionado)
                {
                    _Complemento.Selecionado = false;
                }
                else
                {
                    _Complemento.Selecionado = true;
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro em [lstComplementos_ItemTapped]", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Saves the picks from both tabs, not only this one, then closes the page.
        /// </summary>
        async void cmdConfirmar_Complementos_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Errors inside the save are handled there, so the page still closes after its
                // alert.
                await Definir_Complementos_Observacoes();

                await Navigation.PopAsync(); //Volta para tela anterior
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro em [cmdConfirmar_Complementos_Clicked]", ex.Message, "OK");
            }
        }




        /// <summary>
        /// Same layout as the complement template, but the label shows the observation text.
        /// </summary>
        void Formata_Lista_Observacoes()
        {
            try
            {
                lstObservacoes.ItemTemplate = new DataTemplate(() => {

                    var _lblDescCategoria = new Label();
                    _lblDescCategoria.SetBinding(Label.TextProperty, "Descricao_Observacao_Complemento");
                    _lblDescCategoria.FontAttributes = Xamarin.Forms.FontAttributes.Bold;
                    _lblDescCategoria.FontSize = 16;
                    _lblDescCategoria.VerticalTextAlignment = Xamarin.Forms.TextAlignment.Center;


                    var imgCheck = new Image();
                    imgCheck.SetBinding(Image.SourceProperty, new Binding("imgCheck", BindingMode.TwoWay));

                    return new ViewCell
                    {
                        View = new StackLayout
                        {
                            Padding = new Thickness(0, 5),
                            Orientation = StackOrientation.Horizontal,
                            Children = {
                                                new StackLayout {
                                                        Orientation = StackOrientation.Horizontal,
                                                        HorizontalOptions = LayoutOptions.FillAndExpand,
                                                        VerticalOptions = Xamarin.Forms.LayoutOptions.Center,
                                                        Spacing = 0,
                                                        Children = {
                                                         new StackLayout { Padding = new Thickness(6, 1), Children = { imgCheck } },
                                                         new StackLayout { VerticalOptions = Xamarin.Forms.LayoutOptions.Center, Children = { _lblDescCategoria } }
                                                    }
                                                 }
                            }
                        }
                    };
                });
            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em [Formata_Lista_Observacoes]", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Flips the Selecionado flag of the tapped observation; the row object stays in
        /// oLista_Observacoes, so only the local variable is cleared afterwards.
        /// </summary>
        private async void lstObservacoes_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var _Observacao = new clsDB_Pedido_Itens_Complementos();

            try
            {
                _Observacao = (clsDB_Pedido_Itens_Complementos)lstObservacoes.SelectedItem;
                if (_Observacao.Selecionado)
                {
                    _Observacao.Selecionado = false;
                }
                else
                {
                    _Observacao.Selecionado = true;
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro em [lstObservacoes_ItemTapped]", ex.Message, "OK");
            }
            finally
            {
                _Observacao = null;
            }
        }

        /// <summary>
        /// Does the same as the complement confirm button, so confirming from either tab stores
        /// both tabs' picks.
        /// </summary>
        async void cmdConfirmar_Observacoes_Clicked(object sender, EventArgs e)
        {
            try
            {
                await Definir_Complementos_Observacoes();

                await Navigation.PopAsync(); //Volta para tela anterior
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro em [cmdConfirmar_Observacoes_Clicked]", ex.Message, "OK");
            }
        }
    }
}
