/*
 * Lets the user pick paid add-ons and notes for one order item across the tabs of a TabbedPage,
 * then writes the choices back onto that item. On construction the page builds two working lists
 * from the global product catalogs, marks the entries the item already holds in Complementos, and
 * enables up to four type buttons that filter the notes list. Taps flip Selecionado on list
 * entries. Notes are capped per type, and a type button changes color when its cap is reached.
 * Each of the three confirm buttons runs Definir_Complementos_Observacoes, which rebuilds
 * Complementos, both description strings, the total and the free text, and then pops the page.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Xamarin.Forms;
using AppRest.Componentes;
using AppRest.Regras;

namespace AppRest.Componentes
{
    public partial class Pedido_Comp_Novo : TabbedPage
    {
        /// <summary>
        /// Holds every add-on offered for the item's product, one entry per catalog row. These
        /// entries have a positive ID_Produto and an ID_Observacao_Complemento of -1, which is how
        /// the description routines tell them apart from notes.
        /// </summary>
        List<clsDB_Pedido_Itens_Complementos> oLista_Complementos = new List<clsDB_Pedido_Itens_Complementos>();
        /// <summary>
        /// Holds every note offered for the product, across all types, each with an ID_Produto of
        /// -1. Its Selecionado flags are what the per-type limit counts and what the final rebuild
        /// reads.
        /// </summary>
        List<clsDB_Pedido_Itens_Complementos> oLista_Observacoes = new List<clsDB_Pedido_Itens_Complementos>();
        /// <summary>
        /// The item being edited. The loaders read its existing Complementos to mark entries, and
        /// confirming overwrites its Complementos, both descriptions, Total and Texto_Complementar.
        /// </summary>
        clsDB_Pedido_Itens oItem_Atual = new clsDB_Pedido_Itens();
        /// <summary>
        /// When true, the item total is quantity times unit price only, and confirming also writes
        /// the item into the global order list.
        /// </summary>
        bool bPedido_Total;

        /// <summary>
        /// The item and flag must be stored before SetarDados runs, because every loader reads
        /// oItem_Atual. The navigation bar is hidden, and the confirm buttons leave the page by
        /// popping it.
        /// </summary>
        public Pedido_Comp_Novo(ref clsDB_Pedido_Itens oItem_Pedido, bool _Pedido_Total)
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            oItem_Atual = oItem_Pedido;
            bPedido_Total = _Pedido_Total;

            SetarDados();
        }

        /// <summary>
        /// Loads in a fixed order. Both working lists come first, since they read
        /// oItem_Atual.Complementos before any confirm clears it. The type buttons come next,
        /// because the first button's text is the key for the first notes filter. An exception at
        /// any step skips the steps after it and shows an alert.
        /// </summary>
        void SetarDados()
        {
            try
            {
                Carregar_Complementos();
                Carregar_Observacoes();

                Carregar_Tipos_Observacoes();

                // Chama a função para carregar as Observações apenas se o primeiro tipo estiver habilitado
                if (cmdTipo_Observacao1.IsEnabled)
                {
                    // The first button's type picks the notes shown at start. Colors are refreshed
                    // afterwards, so a type that already reached its limit through marked notes is
                    // highlighted at once.
                    Carregar_Observacoes_Tipo(cmdTipo_Observacao1.Text);
                    Atualiza_Cor_Botoes_Tipo();
                }

                // Verifica se existe algum texto complementar informado e coloca no campo
                txtTexto_Complementar.Text = oItem_Atual.Texto_Complementar;
            }
            catch (Exception ex)
            {
                // This alert is not awaited, so the constructor returns while it is still on
                // screen.
                DisplayAlert("Erro em [SetarDados]", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Rebuilds the item's Complementos from the marked entries of both lists, then derives the
        /// two description strings, recomputes Total and copies the free text. The confirm button
        /// turns green while this runs, and the finally block sets it back to the orange hex color
        /// whether or not an error occurred.
        /// </summary>
        async System.Threading.Tasks.Task Definir_Complementos_Observacoes()
        {
            Double dTotal_Complementos = 0;

            try
            {
                // Both color changes are posted to the UI thread. If an error occurs, the alert in
                // the catch is awaited before the finally block restores the color.
                Device.BeginInvokeOnMainThread(() =>
                {
                    cmdConfirmar_Complementos.BackgroundColor = Color.Green;
                });
                // Clearing first drops unmarked entries and keeps a second confirm from adding
                // duplicates. Add-ons go in first, in load order, and notes follow in display
                // order.
                oItem_Atual.Complementos.Clear();
                foreach (clsDB_Pedido_Itens_Complementos oRegistro in oLista_Complementos)
                {
                    // Só entra na coleção de Complementos os marcados para que seja possível o valor entrar no total do item 
                    if (oRegistro.Selecionado)
                        oItem_Atual.Complementos.Add(oRegistro);
                }
                // Adiciona as informações dos Complementos no campo de Descrição
                Define_Descricao_Complementos();

                // Adiciona os itens selecionados na classe 
                foreach (clsDB_Pedido_Itens_Complementos oRegistro in oLista_Observacoes.OrderBy(f => f.Ordem_Apresentacao_Observacao_Complemento))
                    // Só entra os que estiverem marcados para que seja possível apresentar a listagem de Complementos no Total do item do Pedido e na listagem
                    if (oRegistro.Selecionado)
                        oItem_Atual.Complementos.Add(oRegistro);

                // Adiciona as informações das Observações no campo de Descrição
                Define_Descricao_Observacoes();

                // Define o total do item do Pedido
                // Caso pedido a total, então os complementos não aumentam total
                if (!bPedido_Total)
                {
                    // Example: Quantidade 2, Unitario 10.0 and two marked add-ons at 1.5 each
                    // (Total 2 × 1.5 = 3.0 apiece) give 20.0 + 6.0 = 26.0. Notes are built with
                    // Total 0, so they never change the sum.
                    dTotal_Complementos = oItem_Atual.Quantidade * oItem_Atual.Unitario + oItem_Atual.Complementos.Sum(f => f.Total);
                    oItem_Atual.Total = dTotal_Complementos;
                }
                else
                {
                    // With the whole-order flag the add-on prices are left out, so the same
                    // example gives 20.0.
                    dTotal_Complementos = oItem_Atual.Quantidade * oItem_Atual.Unitario;
                    oItem_Atual.Total = dTotal_Complementos;
                    // Only this branch writes the item into the global order list. The called
                    // method has no await outside its catch, so the replacement and the Alterar
                    // call finish before the next line runs.
                    Atualiza_Item_Lista_Global();
                }

                // Runs last and reads the text box at confirm time, so text typed on the free-text
                // tab is saved whichever confirm button was pressed.
                Define_Texto_Complementar();
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro em [Definir_Complementos_Observacoes]", ex.Message, "OK");
            }
            finally
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    cmdConfirmar_Complementos.BackgroundColor = Color.FromHex("#f58220");
                });
            }
        }

        /// <summary>
        /// Finds the order by ID_Pedido in Globais.Listagem_Pedidos and replaces its stored item
        /// that has the same Sequencia_Item with oItem_Atual, then calls clsDB_Pedido.Alterar with
        /// the order. Because the old item is removed and the new one added, the edited item ends
        /// up at the end of Itens. Alterar is still called when no item matched. Nothing happens
        /// when no order matched.
        /// </summary>
        async void Atualiza_Item_Lista_Global()
        {
            try
            {
                clsDB_Pedido oRegistro_Pedido = Globais.Listagem_Pedidos.Find(f => f.ID == oItem_Atual.ID_Pedido);
                if (oRegistro_Pedido != null)
                {
                    clsDB_Pedido_Itens oRegistro_Item = oRegistro_Pedido.Itens.Find(f => f.Sequencia_Item == oItem_Atual.Sequencia_Item);
                    if (oRegistro_Item != null)
                    {
                        oRegistro_Pedido.Itens.Remove(oRegistro_Item);
                        oRegistro_Pedido.Itens.Add(oItem_Atual);
                    }

                    clsDB_Pedido.Alterar(oRegistro_Pedido);
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro em [Atualiza_Item_Lista_Global]", ex.Message, "OK");
            }
        }


        /// <summary>
        /// Builds one note entry per catalog row for the item's product, copying the type id, type
        /// name, per-type limit and display order. An entry is marked when the item already holds a
        /// complement with the same ID_Observacao_Complemento. The list control is not bound here;
        /// Carregar_Observacoes_Tipo later shows one type's slice of these entries.
        /// </summary>
        void Carregar_Observacoes()
        {
            clsDB_Pedido_Itens_Complementos oItem_Observacao = new clsDB_Pedido_Itens_Complementos();
            clsDB_Pedido_Itens_Complementos oItem_Observacao_Encontrado = new clsDB_Pedido_Itens_Complementos();
            List<clsDB_Produto_Observacao_Mesa> lstListagem_Observacoes = new List<clsDB_Produto_Observacao_Mesa>();

            try
            {
                // A product with no notes gives an empty list, so the loop is skipped and
                // oLista_Observacoes stays empty.
                lstListagem_Observacoes = Globais.Listagem_Produtos_Observacoes.FindAll(f => f.ID_Produto == oItem_Atual.ID_Produto);
                foreach (clsDB_Produto_Observacao_Mesa oProduto_Observacao in lstListagem_Observacoes)
                {

                    // Já encontra e passa para o fonte uma outra classe (da tabela de complementos no item do pedido) para verificar se a mesma já está selecionada
                    oItem_Observacao_Encontrado = oItem_Atual.Complementos.Find(f => f.ID_Observacao_Complemento == oProduto_Observacao.ID_Observacao_Mesa);

                    // An ID_Produto of -1 and zero prices mark this entry as a note. It therefore
                    // adds nothing to the total and is skipped by the add-on description.
                    oItem_Observacao = new clsDB_Pedido_Itens_Complementos
                    {
                        ID_Pedido_Item = oItem_Atual.ID,

                        ID_Produto = -1,
                        Descricao_Produto = "",
                        Quantidade = oItem_Atual.Quantidade,
                        Unitario = 0,
                        Total = 0,

                        ID_Observacao_Complemento = oProduto_Observacao.ID_Observacao_Mesa,
                        Descricao_Observacao_Complemento = oProduto_Observacao.Descricao_Observacao_Mesa,
                        Ordem_Apresentacao_Observacao_Complemento = oProduto_Observacao.Ordem_Apresentacao,

                        ID_Tipo_Observacao_Complemento = oProduto_Observacao.ID_Tipo_Observacao_Mesa,
                        Descricao_Tipo_Observacao_Complemento = oProduto_Observacao.Descricao_Tipo_Observacao_Mesa,
                        Limite_Itens_Tipo_Observacao_Complemento = oProduto_Observacao.Limite_Itens_Tipo_Observacao_Mesa,

                        // Passa o valor para poder verificar qual está selecionado e exibir corretamente na lista da aba
                        Selecionado = (oItem_Observacao_Encontrado != null ? true : false),
                        imgCheck = (oItem_Observacao_Encontrado != null ? "Marcado.png" : "Desmarcado.png"),
                    };

                    oLista_Observacoes.Add(oItem_Observacao);
                }
            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em [Carregar_Observacoes]", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Installs a row template with a check image bound to imgCheck beside a bold label bound
        /// to Descricao_Observacao_Complemento. It runs each time a type is loaded and replaces the
        /// template with an identical one.
        /// </summary>
        void Formata_Lista_Observacoes()
        {

            try
            {
                lstObservacoes.ItemTemplate = new DataTemplate(() =>
                {
                    Label oLabel = new Label();
                    oLabel.SetBinding(Label.TextProperty, "Descricao_Observacao_Complemento");
                    oLabel.FontAttributes = FontAttributes.Bold;
                    oLabel.FontSize = 16;
                    oLabel.VerticalTextAlignment = TextAlignment.Center;

                    Image oImagem = new Image();
                    oImagem.SetBinding(Image.SourceProperty, new Binding("imgCheck", BindingMode.TwoWay));

                    var cell = new ViewCell
                    {
                        View = new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            Padding = new Thickness(0, 5),
                            Children =
                            {
                                new StackLayout
                                {
                                    Orientation = StackOrientation.Horizontal,
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    VerticalOptions = LayoutOptions.Center,
                                    Spacing = 0,
                                    Children =
                                    {
                                        new StackLayout
                                        {
                                            Padding = new Thickness(6, 1),
                                            Children =
                                            {
                                                oImagem
                                            }

                                        },
                                        new StackLayout
                                        {
                                            VerticalOptions = LayoutOptions.Center,
                                            Children =
                                            {
                                                oLabel
                                            }
                                        }
                                    }
                                },
                            }

                        }

                    };
                    return cell;
                });

            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em [Formata_Lista_Observacoes]", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Asks clsDB_Produto_Observacao_Mesa for the product's note types and maps them, in order,
        /// onto the four type buttons, enabling each one and setting its text to the type name.
        /// With two types, buttons 1 and 2 are enabled and buttons 3 and 4 keep their markup state.
        /// Types past the fourth get no button.
        /// </summary>
        void Carregar_Tipos_Observacoes()
        {
            List<clsDB_Tipo_Observacao> lstListagem_Tipos_Observacoes = new List<clsDB_Tipo_Observacao>();
            int iTipo = 0;

            try
            {
                lstListagem_Tipos_Observacoes = clsDB_Produto_Observacao_Mesa.Retorna_Tipos_Observacao_Produto(oItem_Atual.ID_Produto);

                // x counts from 1 so it matches the button number, and iTipo = x - 1 is the
                // zero-based index into the list.
                for (int x = 1; x <= lstListagem_Tipos_Observacoes.Count; x++)
                {
                    if (x == 1)
                    {
                        iTipo = x - 1;
                        cmdTipo_Observacao1.IsEnabled = true;
                        cmdTipo_Observacao1.Text = lstListagem_Tipos_Observacoes.ElementAt(iTipo).Descricao;
                    }
                    else if (x == 2)
                    {
                        iTipo = x - 1;
                        cmdTipo_Observacao2.IsEnabled = true;
                        cmdTipo_Observacao2.Text = lstListagem_Tipos_Observacoes.ElementAt(iTipo).Descricao;
                    }
                    else if (x == 3)
                    {
                        iTipo = x - 1;
                        cmdTipo_Observacao3.IsEnabled = true;
                        cmdTipo_Observacao3.Text = lstListagem_Tipos_Observacoes.ElementAt(iTipo).Descricao;
                    }
                    else if (x == 4)
                    {
                        iTipo = x - 1;
                        cmdTipo_Observacao4.IsEnabled = true;
                        cmdTipo_Observacao4.Text = lstListagem_Tipos_Observacoes.ElementAt(iTipo).Descricao;
                    }
                }
            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em [Carregar_Tipos_Observacoes]", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Confirm handler for the notes tab. It awaits the rebuild before popping, so the item is
        /// fully updated when the previous page resumes.
        /// </summary>
        async void cmdConfirmar_Observacoes_Clicked(object sender, EventArgs e)
        {
            try
            {
                await Definir_Complementos_Observacoes();

                await Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro em [cmdConfirmar_Observacoes_Clicked]", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Reads the list's SelectedItem and passes it to Marca_Desmarca_Observacao, which applies
        /// the per-type limit.
        /// </summary>
        async void lstObservacoes_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            clsDB_Pedido_Itens_Complementos oRegistro_Aux = new clsDB_Pedido_Itens_Complementos();
            try
            {
                oRegistro_Aux = (clsDB_Pedido_Itens_Complementos)lstObservacoes.SelectedItem;

                // Verifica se a observação está ou não marcada
                Marca_Desmarca_Observacao(oRegistro_Aux);
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro em [lstObservacoes_ItemTapped]", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Unmarking is always allowed, while marking must first pass ValidaDados_Observacao. The
        /// type buttons are recolored after either change, so a type whose count now equals its
        /// limit is highlighted.
        /// </summary>
        async void Marca_Desmarca_Observacao(clsDB_Pedido_Itens_Complementos oRegistro_Aux)
        {
            try
            {
                // Verifica se está marcado e desmarca
                if (oRegistro_Aux.Selecionado)
                {
                    oRegistro_Aux.Selecionado = false;
                    // Chama sempre que tiver alguma alteração na observação para verificar se o tipo atingiu o limite para sinalizar na tela qual já tem tudo que pode
                    Atualiza_Cor_Botoes_Tipo();
                }
                // Se ainda não estiver marcado verifica os dados e marca
                else
                {
                    if (ValidaDados_Observacao(oRegistro_Aux))
                    {
                        oRegistro_Aux.Selecionado = true;
                        // Chama sempre que tiver alguma alteração na observação para verificar se o tipo atingiu o limite para sinalizar na tela qual já tem tudo que pode
                        Atualiza_Cor_Botoes_Tipo();
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro em [Marca_Desmarca_Observacao]", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Returns false after showing an alert when the number of marked notes of the entry's type
        /// already equals the limit copied into the entry at load; otherwise it returns true.
        /// Example: with a limit of 2, two marked notes of that type block a third, while one
        /// marked note allows it. A limit of 0 blocks the first note, because a count of 0 already
        /// equals it.
        /// </summary>
        bool ValidaDados_Observacao(clsDB_Pedido_Itens_Complementos oRegistro_Aux)
        {
            bool bRetorno = false;
            List<clsDB_Pedido_Itens_Complementos> lstListagem_Observacoes_Selecionadas = new List<clsDB_Pedido_Itens_Complementos>();
            long iLimite_Itens_Tipo = 0;

            try
            {
                iLimite_Itens_Tipo = oRegistro_Aux.Limite_Itens_Tipo_Observacao_Complemento;

                // Verifica se o limite de itens do tipo foi atingido
                if (Retorna_Quantidade_Observacoes_Selecionadas_Tipo(oRegistro_Aux.ID_Tipo_Observacao_Complemento) == iLimite_Itens_Tipo)
                {
                    DisplayAlert("ElraZo", "Você atingiu o limite de itens adicionados para esse tipo de Observação.", "OK");
                    return bRetorno;
                }
                else
                    bRetorno = true;

                return bRetorno;
            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em [ValidaDados_Observacao]", ex.Message, "OK");
                return bRetorno;
            }
        }

        /// <summary>
        /// Walks the four type buttons in order. Each enabled button is reset to the default color
        /// and then set to DarkSeaGreen when the marked count for its type equals that type's
        /// Limite_Itens. The type is found by matching the button text against Descricao in
        /// Globais.Listagem_Tipos_Observacoes, so a button whose text matches no type keeps the
        /// default color. The walk stops at the first disabled button, because
        /// Carregar_Tipos_Observacoes enables buttons from the first onward.
        /// </summary>
        async void Atualiza_Cor_Botoes_Tipo()
        {
            clsDB_Tipo_Observacao oRegistro_Tipo_Observacao = new clsDB_Tipo_Observacao();
            long iLimite_Itens_Tipo = 0;

            try
            {
                if (cmdTipo_Observacao1.IsEnabled)
                {
                    cmdTipo_Observacao1.BackgroundColor = Color.Default;
                    oRegistro_Tipo_Observacao = Globais.Listagem_Tipos_Observacoes.Find(f => f.Descricao == cmdTipo_Observacao1.Text);
                    if (oRegistro_Tipo_Observacao != null)
                    {
                        // This limit comes from the global type list, while ValidaDados_Observacao
                        // uses the copy stored in each note entry.
                        iLimite_Itens_Tipo = oRegistro_Tipo_Observacao.Limite_Itens;
                        if (Retorna_Quantidade_Observacoes_Selecionadas_Tipo(oRegistro_Tipo_Observacao.ID) == iLimite_Itens_Tipo)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                cmdTipo_Observacao1.BackgroundColor = Color.DarkSeaGreen;
                            });
                        }
                    }
                }
                else
                    return;

                if (cmdTipo_Observacao2.IsEnabled)
                {
                    cmdTipo_Observacao2.BackgroundColor = Color.Default;
                    oRegistro_Tipo_Observacao = Globais.Listagem_Tipos_Observacoes.Find(f => f.Descricao == cmdTipo_Observacao2.Text);
                    if (oRegistro_Tipo_Observacao != null)
                    {
                        iLimite_Itens_Tipo = oRegistro_Tipo_Observacao.Limite_Itens;
                        if (Retorna_Quantidade_Observacoes_Selecionadas_Tipo(oRegistro_Tipo_Observacao.ID) == iLimite_Itens_Tipo)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                cmdTipo_Observacao2.BackgroundColor = Color.DarkSeaGreen;
                            });
                        }
                    }
                }
                else
                    return;

                if (cmdTipo_Observacao3.IsEnabled)
                {
                    cmdTipo_Observacao3.BackgroundColor = Color.Default;
                    oRegistro_Tipo_Observacao = Globais.Listagem_Tipos_Observacoes.Find(f => f.Descricao == cmdTipo_Observacao3.Text);
                    if (oRegistro_Tipo_Observacao != null)
                    {
                        iLimite_Itens_Tipo = oRegistro_Tipo_Observacao.Limite_Itens;
                        if (Retorna_Quantidade_Observacoes_Selecionadas_Tipo(oRegistro_Tipo_Observacao.ID) == iLimite_Itens_Tipo)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                cmdTipo_Observacao3.BackgroundColor = Color.DarkSeaGreen;
                            });
                        }
                    }
                }
                else
                    return;

                if (cmdTipo_Observacao4.IsEnabled)
                {
                    cmdTipo_Observacao4.BackgroundColor = Color.Default;
                    oRegistro_Tipo_Observacao = Globais.Listagem_Tipos_Observacoes.Find(f => f.Descricao == cmdTipo_Observacao4.Text);
                    if (oRegistro_Tipo_Observacao != null)
                    {
                        iLimite_Itens_Tipo = oRegistro_Tipo_Observacao.Limite_Itens;
                        if (Retorna_Quantidade_Observacoes_Selecionadas_Tipo(oRegistro_Tipo_Observacao.ID) == iLimite_Itens_Tipo)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                cmdTipo_Observacao4.BackgroundColor = Color.DarkSeaGreen;
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro em [Atualiza_Cor_Botoes_Tipo]", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Shared by all four type buttons. The sender's text is the type name used as the lookup
        /// key.
        /// </summary>
        void cmdTipo_Observacao_Clicked(object sender, EventArgs e)
        {
            try
            {
                Button botao = (Button)sender;
                Carregar_Observacoes_Tipo(botao.Text);
            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em [cmdTipo_Observacao_Clicked]", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Finds the type by name and binds the notes list to the entries of that type, sorted by
        /// Ordem_Apresentacao_Observacao_Complemento. The rows shown are entries taken from
        /// oLista_Observacoes, so marking one is reflected in the per-type counts. A name that
        /// matches no type leaves the current list as it was.
        /// </summary>
        void Carregar_Observacoes_Tipo(string sDescricao_Tipo)
        {
            clsDB_Tipo_Observacao oRegistro_Tipo_Observacao = new clsDB_Tipo_Observacao();

            try
            {
                oRegistro_Tipo_Observacao = Globais.Listagem_Tipos_Observacoes.Find(f => f.Descricao == sDescricao_Tipo);
                if (oRegistro_Tipo_Observacao != null)
                {
                    lstObservacoes.ItemsSource = oLista_Observacoes.FindAll(f => f.ID_Tipo_Observacao_Complemento == oRegistro_Tipo_Observacao.ID)
                        .OrderBy(f => f.Ordem_Apresentacao_Observacao_Complemento);
                    Formata_Lista_Observacoes();
                }
            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em [Carregar_Observacoes_Tipo]", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Counts the marked entries in oLista_Observacoes that have the given type id. When
        /// nothing is marked at all, it returns 0 at once.
        /// </summary>
        long Retorna_Quantidade_Observacoes_Selecionadas_Tipo(long iID_Tipo_Observacao)
        {
            List<clsDB_Pedido_Itens_Complementos> lstListagem_Observacoes = new List<clsDB_Pedido_Itens_Complementos>();
            try
            {
                lstListagem_Observacoes = oLista_Observacoes.FindAll(f => f.Selecionado);
                if (lstListagem_Observacoes == null || lstListagem_Observacoes.Count <= 0)
                    return 0;

                return lstListagem_Observacoes.FindAll(f => f.ID_Tipo_Observacao_Complemento == iID_Tipo_Observacao).Count;
            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em [Retorna_Quantidade_Observacoes_Selecionadas_Tipo]", ex.Message, "OK");
                return 0;
            }
        }

        /// <summary>
        /// Builds a multi-line text for the notes in Complementos. The first note of each type is
        /// written as type, colon, note, and later notes of the same type go on bare lines below
        /// it. Example: notes x and y of type A and note z of type B give "A: x\ny\nB: z".
        /// </summary>
        async void Define_Descricao_Observacoes()
        {
            string sDescricao_Observacoes = "";

            try
            {
                // Notes of one type are taken together, types in the order they first appear, so a
                // note never follows another type's line without its own label.
                foreach(clsDB_Pedido_Itens_Complementos oRegistro in oItem_Atual.Complementos.GroupBy(f => f.Descricao_Tipo_Observacao_Complemento).SelectMany(g => g))
                {
                    // Only notes have a positive ID_Observacao_Complemento; add-ons carry -1 and
                    // are skipped.
                    if(oRegistro.ID_Observacao_Complemento > 0)
                    {
                        // Whether a type's label is already written is decided by searching the
                        // text built so far for the type name followed by a colon.
                        if (sDescricao_Observacoes == null || sDescricao_Observacoes == "")
                            sDescricao_Observacoes = oRegistro.Descricao_Tipo_Observacao_Complemento + ": " + oRegistro.Descricao_Observacao_Complemento;
                        else if (sDescricao_Observacoes.Contains(oRegistro.Descricao_Tipo_Observacao_Complemento + ":"))
                            sDescricao_Observacoes = sDescricao_Observacoes + "\n" + oRegistro.Descricao_Observacao_Complemento;
                        else
                            sDescricao_Observacoes = sDescricao_Observacoes + "\n" + oRegistro.Descricao_Tipo_Observacao_Complemento + ": " + oRegistro.Descricao_Observacao_Complemento;
                    }
                }

                // Define as informações apenas das Observações no campo de Descrição Observações
                oItem_Atual.Descricao_Observacoes = sDescricao_Observacoes;
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro em [Define_Descricao_Observacoes]", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Builds one add-on entry per catalog row for the product, priced at
        /// Preco_Produto_Complemento and totalled for the item's quantity. An entry is marked when
        /// the item already holds a complement with that ID_Produto. The method then binds the
        /// add-on list sorted by display order and installs its row template.
        /// </summary>
        void Carregar_Complementos()
        {
            clsDB_Pedido_Itens_Complementos oItem_Complemento = new clsDB_Pedido_Itens_Complementos();
            clsDB_Pedido_Itens_Complementos oItem_Complemento_Encontrado = new clsDB_Pedido_Itens_Complementos();
            List<clsDB_Produto_Complemento> lstListagem_Complementos = new List<clsDB_Produto_Complemento>();

            try
            {
                lstListagem_Complementos = Globais.Listagem_Produtos_Complementos.FindAll(f => f.ID_Produto == oItem_Atual.ID_Produto);

                foreach (clsDB_Produto_Complemento oProduto_Complemento in lstListagem_Complementos)
                {
                    // Já encontra e passa para o fonte uma outra classe (da tabela de complementos no item do pedido) para verificar se a mesma já está selecionada
                    oItem_Complemento_Encontrado = oItem_Atual.Complementos.Find(f => f.ID_Produto == oProduto_Complemento.ID_Produto_Complemento);

                    // An ID_Observacao_Complemento of -1 keeps this entry out of the notes
                    // description. Total is fixed here from the item's quantity, for example 3 ×
                    // 2.0 = 6.0, and this stored value is what the item total later sums.
                    oItem_Complemento = new clsDB_Pedido_Itens_Complementos
                    {
                        ID_Pedido_Item = oItem_Atual.ID,

                        ID_Produto = oProduto_Complemento.ID_Produto_Complemento,
                        Descricao_Produto = oProduto_Complemento.Descricao_Produto_Complemento,
                        Quantidade = oItem_Atual.Quantidade,
                        Unitario = oProduto_Complemento.Preco_Produto_Complemento,
                        Total = oItem_Atual.Quantidade * oProduto_Complemento.Preco_Produto_Complemento,

                        ID_Observacao_Complemento = -1,
                        Descricao_Observacao_Complemento = "",

                        // Passa o valor para poder verificar qual está selecionado e exibir corretamente na lista da aba
                        Selecionado = (oItem_Complemento_Encontrado != null ? true : false),
                        imgCheck = (oItem_Complemento_Encontrado != null ? "Marcado.png" : "Desmarcado.png"),
                        Ordem_Apresentacao_Observacao_Complemento = oProduto_Complemento.Ordem_Apresentacao,
                    };
                    oLista_Complementos.Add(oItem_Complemento);
                }

                // ItemsSource gets a sorted view over oLista_Complementos, so taps change the same
                // entries the rebuild reads.
                lstComplementos.ItemsSource = oLista_Complementos
                    .OrderBy(f => f.Ordem_Apresentacao_Observacao_Complemento);
                Formata_Lista_Complementos();
            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em [Carregar_Complementos]", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Uses the same row layout as the notes list, with the label bound to Descricao_Produto.
        /// </summary>
        void Formata_Lista_Complementos()
        {

            try
            {
                lstComplementos.ItemTemplate = new DataTemplate(() =>
                {
                    Label oLabel = new Label();
                    oLabel.SetBinding(Label.TextProperty, "Descricao_Produto");
                    oLabel.FontAttributes = FontAttributes.Bold;
                    oLabel.FontSize = 16;
                    oLabel.VerticalTextAlignment = TextAlignment.Center;

                    Image oImagem = new Image();
                    oImagem.SetBinding(Image.SourceProperty, new Binding("imgCheck", BindingMode.TwoWay));

                    var cell = new ViewCell
                    {
                        View = new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            Padding = new Thickness(0, 5),
                            Children =
                            {
                                new StackLayout
                                {
                                    Orientation = StackOrientation.Horizontal,
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    VerticalOptions = LayoutOptions.Center,
                                    Spacing = 0,
                                    Children =
                                    {
                                        new StackLayout
                                        {
                                            Padding = new Thickness(6, 1),
                                            Children =
                                            {
                                                oImagem
                                            }

                                        },
                                        new StackLayout
                                        {
                                            VerticalOptions = LayoutOptions.Center,
                                            Children =
                                            {
                                                oLabel
                                            }
                                        }
                                    }
                                },
                            }

                        }

                    };
                    return cell;
                });
            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em [Formata_Lista_Complementos]", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Add-ons have no limit, so a tap flips Selecionado on the list's SelectedItem without any
        /// check.
        /// </summary>
        async void lstComplementos_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            clsDB_Pedido_Itens_Complementos oRegistro_Aux = new clsDB_Pedido_Itens_Complementos();
            try
            {
                oRegistro_Aux = (clsDB_Pedido_Itens_Complementos)lstComplementos.SelectedItem;
                if (oRegistro_Aux.Selecionado)
                    oRegistro_Aux.Selecionado = false;
                else
                    oRegistro_Aux.Selecionado = true;
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro em [lstComplementos_ItemTapped]", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Confirm handler for the add-ons tab. Like the other two confirm buttons, it saves the
        /// state of every tab, not just this one.
        /// </summary>
        async void cmdConfirmar_Complementos_Clicked(object sender, EventArgs e)
        {
            try
            {
                await Definir_Complementos_Observacoes();

                await Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro em [cmdConfirmar_Complementos_Clicked]", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Joins the Descricao_Produto of each add-on in Complementos, one per line, and skips
        /// notes by their ID_Produto of -1. If no add-on is marked, the result is an empty string.
        /// </summary>
        async void Define_Descricao_Complementos()
        {
            string sDescricao_Complementos = "";

            try
            {
                foreach (clsDB_Pedido_Itens_Complementos oRegistro in oItem_Atual.Complementos)
                {
                    if (oRegistro.ID_Produto > 0)
                    {
                        if (sDescricao_Complementos == null || sDescricao_Complementos == "")
                            sDescricao_Complementos = oRegistro.Descricao_Produto;
                        else
                            sDescricao_Complementos = sDescricao_Complementos + "\n" + oRegistro.Descricao_Produto;
                    }
                }

                // Define as informações apenas das Complementos no campo de Descrição Complementos
                oItem_Atual.Descricao_Complementos = sDescricao_Complementos;
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro em [Define_Descricao_Complementos]", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Confirm handler for the free-text tab, with the same save-then-pop sequence as the other
        /// confirm handlers.
        /// </summary>
        async void cmdConfirmar_Texto_Complementar_Clicked(object sender, EventArgs e)
        {
            try
            {
                await Definir_Complementos_Observacoes();

                await Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro em [cmdConfirmar_Texto_Complementar_Clicked]", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Copies the text box into Texto_Complementar with surrounding spaces removed; a null or
        /// empty box stores an empty string. SetarDados filled the box from the stored text, so an
        /// untouched box keeps the previous value.
        /// </summary>
        async void Define_Texto_Complementar()
        {
            string sTexto_Aux = "";

            try
            {
                sTexto_Aux = (txtTexto_Complementar.Text ?? "").Trim();
                oItem_Atual.Texto_Complementar = sTexto_Aux.Trim();
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro em [Define_Texto_Complementar]", ex.Message, "OK");
            }
        }
    }
}
