/*
 * Shows one order item in a single-row list where its quantity can be changed with a stepper, and
 * writes the result back into the item when the user confirms. The constructor keeps the item and
 * a mode flag; each time the page appears, the list is bound and its row template rebuilt. Tapping
 * the row opens the complements page for the same item. Confirming recalculates complement and
 * item totals. In the mode where the flag is true, it also swaps the item into its order in the
 * global order list and saves that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppRest.Regras;
using Xamarin.Forms;

namespace AppRest.Componentes
{
	public partial class Pedido_Alt_Qtde : ContentPage
	{
		/// <summary>
		/// Mode flag that picks how the item total is computed on confirm and whether the global
		/// order list is updated. It is also passed on to the complements page.
		/// </summary>
		bool bPedido_Total;


		/// <summary>
		/// The field initializers run before this body, so the item passed in replaces the empty
		/// default item before the page is built.
		/// </summary>
		public Pedido_Alt_Qtde(ref clsDB_Pedido_Itens oItem_Pedido, bool _Pedido_Total)
		{
            this.oItem_Atual = oItem_Pedido;
            this.bPedido_Total = _Pedido_Total;
            InitializeComponent();

        }



        #region Variaveis

        private clsDB_Pedido_Itens oItem_Atual = new clsDB_Pedido_Itens();
        /// <summary>
        /// Backing list for the ListView. It holds only the current item and is created on the
        /// first appearance, then reused on later ones.
        /// </summary>
        private List<clsDB_Pedido_Itens> oLista_Itens_Aux     = new List<clsDB_Pedido_Itens>();

        #endregion

        #region Eventos

        /// <summary>
        /// This also runs when the user comes back from the complements page, so the list is
        /// rebound and the template rebuilt on every return.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            this.Carregar_Lista_Itens();
        }

        #endregion

        #region Metodos
        private async void Carregar_Lista_Itens()
        {
            try
            {
                // The list is filled only once, so repeated appearances never add the same item
                // twice.
                if (oLista_Itens_Aux == null || oLista_Itens_Aux.Count == 0)
                {
                    oLista_Itens_Aux = new List<clsDB_Pedido_Itens>();
                    oLista_Itens_Aux.Add(oItem_Atual);
                }

                // Reassigning ItemsSource, even to the same list, makes the ListView lay out its
                // row again, so changes made on the complements page show up.
                this.lstItem_Alterar_Quantidade.ItemsSource = oLista_Itens_Aux;
                this.FormataListview_Adicionar_Produtos();

            }
            catch (Exception erro)
            {
                await DisplayAlert("Erro em [Carregar_Lista_Itens]", erro.Message, "OK");
            }

        }

        /// <summary>
        /// Builds the row template in code. Each row has quantity, code and description on the
        /// left, complement and note texts beside them, and a quantity stepper on the right.
        /// </summary>
        private void FormataListview_Adicionar_Produtos()
        {
            try
            {
                this.lstItem_Alterar_Quantidade.ItemTemplate = new DataTemplate(() =>
                {
                    // Create views with bindings for displaying each property.
                    Label CodigoLabel = new Label();
                    // The "d" format wraps the code in parentheses with a trailing space. For
                    // example, 42 is shown as "(42) ".
                    CodigoLabel.SetBinding(Label.TextProperty, new Binding("Codigo_Produto", BindingMode.OneWay, null, null, "({0:d}) "));
                    CodigoLabel.FontAttributes = FontAttributes.Bold;
                    CodigoLabel.FontSize = 20;

                    // Create views with bindings for displaying each property.
                    Label DescricaoProdutoLabel = new Label();
                    DescricaoProdutoLabel.SetBinding(Label.TextProperty, new Binding("Descricao_Produto", BindingMode.Default));
                    DescricaoProdutoLabel.FontAttributes = FontAttributes.Bold;
                    DescricaoProdutoLabel.FontSize = 20;


                    // Create views with bindings for displaying each property.
                    Label QtdeLabel = new Label();
                    // The label shows Quantidade with no decimals followed by " x ", so 3.0 reads
                    // "3 x ". The stepper below is bound to Quantidade_Alteravel, a different
                    // property.
                    QtdeLabel.SetBinding(Label.TextProperty, new Binding("Quantidade", BindingMode.TwoWay, null, null, "{0:f0} x "));
                    QtdeLabel.FontAttributes = FontAttributes.Bold;
                    QtdeLabel.FontSize = 20;
                    QtdeLabel.HorizontalOptions = LayoutOptions.Start;
                    QtdeLabel.VerticalOptions = LayoutOptions.Center;

                    // Create views with bindings for displaying each property.
                    Label ObservacaoLabel = new Label();
                    ObservacaoLabel.SetBinding(Label.TextProperty, new Binding("Descricao_Observacoes", BindingMode.TwoWay));
                    // Each optional block hides itself through its Mostrar_ flag. The caption
                    // labels share that flag with their text label, so caption and text appear and
                    // disappear together.
                    ObservacaoLabel.SetBinding(Label.IsVisibleProperty, new Binding("Mostrar_Observacoes", BindingMode.TwoWay));
                    ObservacaoLabel.FontSize = 16;
                    ObservacaoLabel.HorizontalOptions = LayoutOptions.Start;
                    ObservacaoLabel.VerticalOptions = LayoutOptions.Center;

                    Label lblComplementos = new Label();
                    lblComplementos.Text = "Adicionais:";
                    lblComplementos.SetBinding(Label.IsVisibleProperty, new Binding("Mostrar_Complementos", BindingMode.TwoWay));
                    lblComplementos.FontSize = 16;
                    lblComplementos.HorizontalOptions = LayoutOptions.Start;
                    lblComplementos.VerticalOptions = LayoutOptions.Center;

                    // Create views with bindings for displaying each property.
                    Label Descricao_ComplementosLabel = new Label();
                    Descricao_ComplementosLabel.SetBinding(Label.TextProperty, new Binding("Descricao_Complementos", BindingMode.TwoWay));
                    Descricao_ComplementosLabel.SetBinding(Label.IsVisibleProperty, new Binding("Mostrar_Complementos", BindingMode.TwoWay));
                    Descricao_ComplementosLabel.FontSize = 16;
                    Descricao_ComplementosLabel.HorizontalOptions = LayoutOptions.Start;
                    Descricao_ComplementosLabel.VerticalOptions = LayoutOptions.Center;

                    // Create views with bindings for displaying each property.
                    Label lblTexto_Complementar = new Label();
                    lblTexto_Complementar.Text = "Observações:";
                    lblTexto_Complementar.SetBinding(Label.IsVisibleProperty, new Binding("Mostrar_Texto_Complementar", BindingMode.TwoWay));
                    lblTexto_Complementar.FontSize = 16;
                    lblTexto_Complementar.HorizontalOptions = LayoutOptions.Start;
                    lblTexto_Complementar.VerticalOptions = LayoutOptions.Center;

                    // Create views with bindings for displaying each property.
                    Label Texto_ComplementarLabel = new Label();
                    Texto_ComplementarLabel.SetBinding(Label.TextProperty, new Binding("Texto_Complementar", BindingMode.TwoWay));
                    Texto_ComplementarLabel.SetBinding(Label.IsVisibleProperty, new Binding("Mostrar_Texto_Complementar", BindingMode.TwoWay));
                    Texto_ComplementarLabel.FontSize = 16;
                    Texto_ComplementarLabel.HorizontalOptions = LayoutOptions.Start;
                    Texto_ComplementarLabel.VerticalOptions = LayoutOptions.Center;

                    Stepper stpQuantidade = new Stepper();
                    stpQuantidade.SetBinding(Stepper.ValueProperty, new Binding("Quantidade_Alteravel", BindingMode.TwoWay));
                    // The stepper stays between 0 and 1,000,000,000 in steps of 1, so it can reach
                    // zero. The confirm button rejects a quantity of zero.
                    stpQuantidade.Minimum = 0;
                    stpQuantidade.Maximum = 1000000000;
                    stpQuantidade.Increment = 1;
                    stpQuantidade.HorizontalOptions = LayoutOptions.End;

                    // Return an assembled ViewCell.
                    return new ViewCell
                    {
                        View = new StackLayout
                        {
                            Padding = new Thickness(0, 15, 0, 0),
                            Orientation = StackOrientation.Vertical,
                            HorizontalOptions = LayoutOptions.FillAndExpand,

                            Children = {
                                new StackLayout
                                {
                                    VerticalOptions = LayoutOptions.Center,
                                    Orientation = StackOrientation.Horizontal,
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    Spacing = 0,
                                    Children =  {
                                        new StackLayout
                                        {
                                            Orientation = StackOrientation.Horizontal,
                                            HorizontalOptions = LayoutOptions.StartAndExpand,
                                            Children = {
                                                new StackLayout
                                                {
                                                    Orientation = StackOrientation.Vertical,
                                                    HorizontalOptions = LayoutOptions.Start,
                                                    Children = {
                                                        QtdeLabel,
                                                        CodigoLabel,
                                                        DescricaoProdutoLabel,
                                                    },
                                                },
                                                new StackLayout
                                                {
                                                    HorizontalOptions = LayoutOptions.Start,
                                                    Children = {
                                                        ObservacaoLabel,
                                                        lblComplementos,
                                                        Descricao_ComplementosLabel,
                                                        lblTexto_Complementar,
                                                        Texto_ComplementarLabel,
                                                    },
                                                },
                                            },
                                        },
                                        new StackLayout
                                        {
                                            Orientation = StackOrientation.Vertical,
                                            HorizontalOptions = LayoutOptions.End,
                                            Children = {
                                                stpQuantidade
                                            },
                                        },
                                    },
                                },
                            },
                        },
                    };

                });


            }
            catch (Exception erro)
            {
                DisplayAlert("Erro em [FormataListview]", erro.Message, "OK");
            }

        }
        private void lstItem_Alterar_Quantidade_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                // The tapped row is read from SelectedItem rather than from the event args. If
                // nothing is selected, the null item fails inside the next method and its error
                // alert is shown.
                clsDB_Pedido_Itens oItem = (clsDB_Pedido_Itens)lstItem_Alterar_Quantidade.SelectedItem;

                this.Definir_Complementos_Item_Conferencia(oItem);
            }
            catch (Exception erro)
            {
                DisplayAlert("Erro em [lstItem_Alterar_Quantidade_ItemTapped]", erro.Message, "OK");
            }
        }
        /// <summary>
        /// Opens the complements page only for items with a positive Quantidade. A zero or negative
        /// quantity returns without any message.
        /// </summary>
        private async void Definir_Complementos_Item_Conferencia(clsDB_Pedido_Itens oItem)
        {
            try
            {
                //Testa se a quantidade informada por digitação e clique na lista é maior que 0.
                if (oItem.Quantidade <= 0)
                {
                    return;
                }

                // The same item and mode flag are handed on, so complements chosen there belong to
                // the item this page later totals.
                await Navigation.PushAsync(new Pedido_Comp_Novo(ref oItem, this.bPedido_Total));

            }
            catch (Exception erro)
            {
                await DisplayAlert("Erro em [Definir_Complementos]", erro.Message, "OK");
            }
        }


        /// <summary>
        /// Checks the quantity, recomputes totals, then closes the page and returns to the previous
        /// one.
        /// </summary>
        private async void cmdConfirmar_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Only exactly zero is rejected here. The stepper minimum of 0 keeps the value
                // from going negative through the row's control.
                if (this.oItem_Atual.Quantidade == 0)
                {
                    await DisplayAlert("ValbeDor", "A quantidade do item deve ser maior que 0.", "OK");
                    return;
                }

                // Errors inside the recalculation are caught and shown there, so the page still
                // closes after such an alert.
                await this.Atualiza_Quantidade_Complementos();

                await Navigation.PopAsync();
            }
            catch (Exception erro)
            {
                await DisplayAlert("Erro em [cmdConfirmar_Clicked]", erro.Message, "OK");
            }
        }

        /// <summary>
        /// Copies the item quantity onto each complement and recomputes totals. Example: quantity
        /// 3, unit 10, and one complement with unit 2 gives a complement total of 6. The item total
        /// is 30 when the flag is true and 36 when it is false.
        /// </summary>
        private async System.Threading.Tasks.Task Atualiza_Quantidade_Complementos()
        {
            double dValorTotal_Item_Complemento = 0;

            try
            {
                // Complement quantities always follow the item quantity, so each complement total
                // scales with it.
                foreach (clsDB_Pedido_Itens_Complementos oItem_Complementos in oItem_Atual.Complementos)
                {
                    oItem_Complementos.Quantidade = oItem_Atual.Quantidade;
                    oItem_Complementos.Total = oItem_Complementos.Quantidade * oItem_Complementos.Unitario;
                }

                // With the flag true, the item total excludes the complements and the change is
                // pushed to the global order list. With it false, only the item itself is updated.
                if (bPedido_Total == true)
                {
                    dValorTotal_Item_Complemento = (oItem_Atual.Quantidade * oItem_Atual.Unitario);

                    oItem_Atual.Total = dValorTotal_Item_Complemento;
                    this.Atualiza_Item_Lista_Global();

                }
                else
                {
                    // The complement totals summed here are the ones just recalculated in the loop
                    // above, so they already use the new quantity.
                    dValorTotal_Item_Complemento = (oItem_Atual.Quantidade * oItem_Atual.Unitario) + oItem_Atual.Complementos.Sum(f => f.Total);

                    oItem_Atual.Total = dValorTotal_Item_Complemento;
                }

            }
            catch (Exception erro)
            {
                await DisplayAlert("Erro em [Atualiza_Quantidade_Complementos]", erro.Message, "OK");
            }

        }

        /// <summary>
        /// Declared async void but nothing is awaited outside the catch. The lookup, swap and save
        /// therefore finish before the call at the confirm step returns. Its own errors are shown
        /// as alerts and not passed back.
        /// </summary>
        private async void Atualiza_Item_Lista_Global()
        {

            try
            {

                // The order is matched by ID_Pedido. If no order in memory matches, nothing is
                // changed or saved.
                clsDB_Pedido oPedido = Globais.Listagem_Pedidos.Find(f => f.ID == oItem_Atual.ID_Pedido);

                if (oPedido != null)
                {
                    // Items within the order are matched by Sequencia_Item. Find returns the first
                    // match or null.
                    clsDB_Pedido_Itens oItem = oPedido.Itens.Find(f => f.Sequencia_Item == oItem_Atual.Sequencia_Item);
                    if (oItem != null)
                    {
                        // Removing and then adding puts the updated item at the end of the order's
                        // item list, not back in its old position.
                        oPedido.Itens.Remove(oItem);
                        oPedido.Itens.Add(oItem_Atual);
                    }

                    // The order is saved even when no matching item was found, in which case it is
                    // saved unchanged.
                    clsDB_Pedido.Alterar(oPedido);

                }
            }
            catch (Exception erro)
            {
                await DisplayAlert("Erro em [Atualiza_Item_Lista_Global]", erro.Message, "OK");
            }
        }
      #endregion

    
    }
}
