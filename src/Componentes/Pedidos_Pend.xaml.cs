/*
 * Shows the items of orders not yet synchronized, taken from the shared Globais.Listagem_Pedidos
 * list, in a searchable list, and lets the user delete an item or start a synchronization. The
 * constructor adds the sync toolbar button, loads the XAML controls and fills the list. A change
 * of search text, a deletion and a finished sync each call Carregar_Pedidos_Pendentes again to
 * rebuild the rows. Deletion writes through clsDB_Pedido or clsDB_Pedido_Itens and reloads the
 * shared list before redrawing. Each method catches its own exceptions and shows them in an alert
 * titled with the method name.
 */
namespace AppRest.Componentes
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using AppRest.Componentes;
    using AppRest.Regras;
    
    
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("C:\\Colaboradores\\Joana\\APP\\AppRest\\AppRest\\AppRest\\Componentes\\Pedidos_Pend.x" +
        "aml")]
    public class Pedidos_Pend : global::Xamarin.Forms.ContentPage
    {
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private global::Xamarin.Forms.SearchBar txtPesquisa;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private global::Xamarin.Forms.ListView lstPedidos_Pendentes;

        /// <summary>
        /// One sync object per page instance, used by every step of Sincronizar.
        /// </summary>
        private clsSincronizacao oSincronizacao = new clsSincronizacao();

        public Pedidos_Pend()
        {
            // The button is added before the first load, so the toolbar already holds an item at
            // index 0 when Carregar_Pedidos_Pendentes removes index 0 and adds a new button.
            this.ToolbarItems.Add(new ToolbarItem
            {
                Icon = (FileImageSource)Globais.imgSincronizar,
                Command = new Command(Sincronizar),
            });

            // Must run before SetarDados, because loading writes to lstPedidos_Pendentes, which
            // stays null until InitializeComponent assigns it.
            InitializeComponent();
            SetarDados();
        }

        /// <summary>
        /// Lets the constructor start the first load without awaiting it. The empty search text
        /// shows the items of every unsynchronized order.
        /// </summary>
        private async void SetarDados()
        {
            try
            {
                await Carregar_Pedidos_Pendentes("");
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro em [SetarDados]", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Reloads on every change, passing the whole current text of the search bar.
        /// </summary>
        private async void txtPesquisa_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                await Carregar_Pedidos_Pendentes(txtPesquisa.Text);
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro em [txtPesquisa_TextChanged]", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Numeric text filters orders by their table or tab identifier, non-numeric text filters
        /// items by product description ignoring case, and empty text keeps everything. For
        /// example, "12" keeps orders whose identifier contains "12", or falls back to all pending
        /// orders if none match. "suco" keeps every pending order but only items whose upper-cased
        /// description contains "SUCO".
        /// </summary>
        private async Task Carregar_Pedidos_Pendentes(string sTexto_Busca)
        {
            List<clsDB_Pedido_Itens> lstItens = new List<clsDB_Pedido_Itens>();
            List<clsDB_Pedido> lstPedidos = new List<clsDB_Pedido>();

            try
            {
                if (Util.IsNumeric(sTexto_Busca))
                {
                    lstPedidos = Globais.Listagem_Pedidos.FindAll(p => p.Sincronizado == false && p.Identificacao_Mesa_Comanda.Contains(sTexto_Busca));
                }

                // Fallback used when the text is not numeric or when no identifier matched.
                if (lstPedidos == null || lstPedidos.Count == 0)
                {
                    lstPedidos = Globais.Listagem_Pedidos.FindAll(p => p.Sincronizado == false);
                }

                if (lstPedidos != null && lstPedidos.Count > 0)
                {
                    foreach (clsDB_Pedido pedido in lstPedidos)
                    {
                        if (pedido.Itens != null && pedido.Itens.Count > 0)
                        {
                            foreach (clsDB_Pedido_Itens item in pedido.Itens)
                            {
                                // The description filter is checked per item, so numeric or empty
                                // text adds every item of the selected orders.
                                if (sTexto_Busca != "" && !Util.IsNumeric(sTexto_Busca))
                                {
                                    if (item.Descricao_Produto.ToUpper().Contains(sTexto_Busca.ToUpper()))
                                    {
                                        // Copies the order's identifier onto the item so the row
                                        // label and the sort can use it. This changes the item
                                        // objects held in the shared list.
                                        item.Identificacao = pedido.Identificacao_Mesa_Comanda;
                                        lstItens.Add(item);
                                    }
                                }
                                else
                                {
                                    item.Identificacao = pedido.Identificacao_Mesa_Comanda;
                                    lstItens.Add(item);
                                }
                            }
                        }
                    }
                }

                if (lstItens == null || lstItens.Count == 0)
                {
                    lstItens = new List<clsDB_Pedido_Itens>();
                }

                // Groups rows by order identifier in descending order, and within an order shows
                // the highest Sequencia_Item first.
                lstPedidos_Pendentes.ItemsSource = lstItens.OrderByDescending(i => i.Identificacao).ThenByDescending(f => f.Sequencia_Item);

                // The row template is rebuilt on every load, after ItemsSource is set.
                FormataListview_Pedidos_Pendentes();

                // Replaces the sync button with a new one that reads Globais.imgSincronizar again,
                // so the icon follows any change made to it since the old button was created, for
                // example by Atualizar_Imagem_Sincronizacao after a deletion.
                this.ToolbarItems.RemoveAt(0);
                this.ToolbarItems.Add(new ToolbarItem
                {
                    Icon = (FileImageSource)Globais.imgSincronizar,
                    Command = new Command(Sincronizar),
                });
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro em [Carregar_Pedidos_Pendentes]", ex.Message, "OK");
            }
        }

        private void FormataListview_Pedidos_Pendentes()
        {
            try
            {
                // Each row is one horizontal line: "(identifier) - ", then "quantity x ", then the
                // description, all bold at size 20.
                lstPedidos_Pendentes.ItemTemplate = new DataTemplate(() =>
                {
                    Label lblPlaca = new Label();
                    lblPlaca.SetBinding(Label.TextProperty, new Binding("Identificacao", BindingMode.OneWay, stringFormat: "({0:d}) - "));
                    lblPlaca.FontAttributes = FontAttributes.Bold;
                    lblPlaca.FontSize = 20;

                    Label lblDescricao = new Label();
                    lblDescricao.SetBinding(Label.TextProperty, "Descricao_Produto");
                    lblDescricao.FontAttributes = FontAttributes.Bold;
                    lblDescricao.FontSize = 20;

                    Label lblQuantidade = new Label();
                    // f0 shows the quantity with no decimals, so 2.0 appears as "2 x ".
                    lblQuantidade.SetBinding(Label.TextProperty, new Binding("Quantidade", BindingMode.TwoWay, stringFormat: "{0:f0} x "));
                    lblQuantidade.FontAttributes = FontAttributes.Bold;
                    lblQuantidade.FontSize = 20;
                    lblQuantidade.HorizontalOptions = LayoutOptions.Start;
                    lblQuantidade.VerticalOptions = LayoutOptions.Center;

                    return new ViewCell
                    {
                        View = new StackLayout
                        {
                            Padding = new Thickness(0, 15, 0, 0),
                            Orientation = StackOrientation.Horizontal,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.Center,
                            Children =
                            {
                                new StackLayout
                                {
                                    Orientation=StackOrientation.Vertical,
                                    HorizontalOptions=LayoutOptions.FillAndExpand,
                                    VerticalOptions= LayoutOptions.Center,
                                    Spacing=0,
                                    Children=
                                    {
                                        new StackLayout
                                        {
                                            Orientation=StackOrientation.Horizontal,
                                            HorizontalOptions=LayoutOptions.Start,
                                            VerticalOptions= LayoutOptions.Center,
                                            Children=
                                            {
                                                lblPlaca,
                                                lblQuantidade,
                                                lblDescricao
                                            },
                                        },
                                    },
                                },
                            },
                        },
                    };
                });
            }
            catch (Exception ex)
            {
                // The alert is not awaited because this method is synchronous.
                DisplayAlert("Erro em [FormataListview_Pedidos_Pendentes]", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Takes the list's selected item rather than the tapped item from the event arguments,
        /// then asks for confirmation and removes the item only on "Sim".
        /// </summary>
        private async void lstPedidos_Pendentes_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                var oItem = (clsDB_Pedido_Itens)lstPedidos_Pendentes.SelectedItem;
                var result = await DisplayAlert("RealizaRestaurante", "Deseja realmente excluir o item selecionado?", "Sim", "Não");

                if (result)
                {
                    Remover_Item(oItem);
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro em [lstPedidos_Pendentes_ItemTapped]", ex.Message, "OK");
            }
        }

        /// <summary>
        /// If the item is the last one in its order, for example when Itens.Count is 1 so that 1 -
        /// 1 == 0, the whole order is deleted instead of only the item. The shared list is then
        /// reloaded from storage, the sync icon is refreshed, and the page is redrawn with an empty
        /// search.
        /// </summary>
        private async void Remover_Item(clsDB_Pedido_Itens oItem)
        {
            clsDB_Pedido Pedido = new clsDB_Pedido();
            try
            {
                Pedido = Globais.Listagem_Pedidos.Find(p => p.ID == oItem.ID_Pedido);
                if (Pedido != null)
                {
                    if (Pedido.Itens.Count - 1 == 0)
                    {
                        clsDB_Pedido.Deletar(Pedido);
                    }
                    else
                    {
                        clsDB_Pedido_Itens.Deletar(oItem);
                    }
                }
                // Reloads even when no order matched ID_Pedido, so the page always reflects what
                // is stored.
                Globais.Listagem_Pedidos = clsDB_Pedido.CarregarDados(false);
                // Replaces a null result with an empty list so that later FindAll calls have a
                // list to work on.
                if (Globais.Listagem_Pedidos == null)
                {
                    Globais.Listagem_Pedidos = new List<clsDB_Pedido>();
                }

                Globais.Atualizar_Imagem_Sincronizacao();

                await Carregar_Pedidos_Pendentes("");
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro em [Remover_Item]", ex.Message, "OK");
            }
        }

        /// <summary>
        /// After confirmation the steps run in this order: open Web API access, run SAT validation
        /// only when Modalidade_Atual is 1, send the pending orders, open Web API access again, and
        /// sync products. The page then resets the toolbar and the search text and reloads the
        /// list.
        /// </summary>
        private async void Sincronizar()
        {
            try
            {
                var result = await DisplayAlert("RealizaRestaurante", "Deseja realmente sincronizar os pedidos pendentes?\r\nO procedimento pode demorar alguns segundos.", "Sim", "Não");

                if (result)
                {
                    await oSincronizacao.AcessoWebAPI(true, "");

                    if (Globais.Modalidade_Atual == 1)
                    {
                        await oSincronizacao.SincronizaValidacao_SAT(true);
                    }

                    await oSincronizacao.SincronizaPedidos_Pendentes();

                    await oSincronizacao.AcessoWebAPI(true, "");

                    await oSincronizacao.SincronizaProdutos(null);

                    // Changes to the toolbar and the search bar are queued on the main thread
                    // through Device.BeginInvokeOnMainThread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.ToolbarItems.RemoveAt(0);
                        this.ToolbarItems.Add(new ToolbarItem
                        {
                            Icon = (FileImageSource)Globais.imgSincronizar,
                            Command = new Command(Sincronizar),
                        });

                        txtPesquisa.Text = "";
                    });

                    await Carregar_Pedidos_Pendentes("");
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro em [Sincronizar]", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Loads the page's XAML and assigns the two named controls to their fields. The rest of
        /// the page relies on these fields being set.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private void InitializeComponent()
        {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(Pedidos_Pend));
            txtPesquisa = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.SearchBar>(this, "txtPesquisa");
            lstPedidos_Pendentes = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ListView>(this, "lstPedidos_Pendentes");
        }
    }
}
