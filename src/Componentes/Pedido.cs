/*
 * Runs a tabbed order screen for one mesa or comanda. Products are picked from a catalogue,
 * gathered into a current order, then saved locally and synchronised, and a further tab shows
 * everything already ordered for that mesa or comanda. The constructor fills oPedido with one
 * zero-quantity line per active product of the current company, and the group buttons, sub-group
 * labels and search box change which of those lines lstProdutos shows. Confirming copies lines
 * with a quantity into oPedido_Atual and into a shared entry of Globais.oLista_Historico_Pedidos,
 * so a reopened screen recovers unsent lines. Sending stores oPedido_Atual and drops that entry,
 * while oPedido_Total is rebuilt on each load from server-sold products and unsynchronised local
 * orders. Most handlers catch every exception and show its message in an alert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using AppRest.Regras;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;


namespace AppRest.Componentes
{    
    public partial class Pedido : TabbedPage
    {
        public Boolean Confirmou;

        /// <summary>
        /// Working catalogue: one line per selectable product, holding the quantities typed in
        /// lstProdutos. It is replaced by a fresh object after each confirmation and refilled with
        /// zero-quantity lines.
        /// </summary>
        clsDB_Pedido oPedido;

        /// <summary>
        /// Lines confirmed but not yet sent, plus any recovered from the history list. It is shown
        /// on the conferir tab and saved by Enviar_Pedido, and its mesa/comanda fields are the keys
        /// every later lookup on this page uses.
        /// </summary>
        clsDB_Pedido oPedido_Atual;
        /// <summary>
        /// Display-only list for the total tab. Carregar_Itens_Pedido_Total clears it and fills it
        /// on every load with new line objects built from server and local data.
        /// </summary>
        clsDB_Pedido oPedido_Total;

        /// <summary>
        /// One instance serves every web API check and synchronisation started from this page.
        /// </summary>
        clsSincronizacao oSincronizacao;
                     
        /// <summary>
        /// Guards Carregar_Itens_Historico so that history lines are appended to oPedido_Atual just
        /// once. Without it, each OnAppearing, such as returning from a pushed page, would add the
        /// same lines again.
        /// </summary>
        Boolean _CARREGOU_HISTORICO = false;

        /// <summary>
        /// Group and sub-group filter currently picked, with empty meaning none. It is remembered
        /// so that the product list can be reloaded with the same filter after a confirmation.
        /// </summary>
        String Codigo_Grupo_Atual = "";
        String Codigo_Subgrupo_Atual = "";

        /// <summary>
        /// InitializeComponent has to run before the named controls, such as
        /// cmdFechar_Mesa_Comanda, are touched. SetarDados and Carrega_Localizacao_Mesa_Comanda are
        /// async void, so the constructor returns before they finish and the page can appear while
        /// products and location are still loading.
        /// </summary>
        public Pedido(clsDB_Mesa_Comanda oMesa_Comanda)
        {
            oPedido = new clsDB_Pedido();

            oPedido_Atual = new clsDB_Pedido();
            oPedido_Total = new clsDB_Pedido();

            oSincronizacao = new clsSincronizacao();

            // ID_Tipo 0 gives a "Mesa " title and any other value gives "Comanda "; for example
            // ID_Tipo 1 with Identificacao "12" shows "Comanda 12".
            Title = (oMesa_Comanda.ID_Tipo == 0 ? "Mesa " : "Comanda ") + oMesa_Comanda.Identificacao ;
                        
            InitializeComponent();
                        
            // Both orders carry the same mesa/comanda identity. The history lookup, the location
            // search and the saved order all read it from oPedido_Atual.
            oPedido_Atual.ID_Mesa_Comanda = oMesa_Comanda.ID;
            oPedido_Atual.Identificacao_Mesa_Comanda = oMesa_Comanda.Identificacao;
            oPedido_Atual.ID_Tipo_Mesa_Comanda = oMesa_Comanda.ID_Tipo;

            oPedido_Total.ID_Mesa_Comanda = oMesa_Comanda.ID;
            oPedido_Total.Identificacao_Mesa_Comanda = oMesa_Comanda.Identificacao;
            oPedido_Total.ID_Tipo_Mesa_Comanda = oMesa_Comanda.ID_Tipo;

            // The close button wording follows the same ID_Tipo rule as the title.
            cmdFechar_Mesa_Comanda.Text = oMesa_Comanda.ID_Tipo == 0 ? "Fechar Mesa" : "Fechar Comanda";
                      
            // SetarDados builds the catalogue and group buttons. Carrega_Localizacao_Mesa_Comanda
            // fills txtLocalizacao, whose text is later stored on the sent order.
            SetarDados();

            Carrega_Localizacao_Mesa_Comanda();
        }

        /// <summary>
        /// Runs on first display and again whenever a pushed page (complements, quantity, CPF/CNPJ)
        /// is popped, so the total tab reflects edits made there.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (!_CARREGOU_HISTORICO)
            {
                // Merges any unsent lines left in the history list for this mesa/comanda; the flag
                // keeps this to one merge per page instance.
                Carregar_Itens_Historico();
            }

            // This call is not awaited, since OnAppearing cannot await; failures inside it are
            // reported by its own catch.
            Carregar_Itens_Pedido_Total();
        }
        
        /// <summary>
        /// The toolbar sync button is added when the total tab becomes current and removed from
        /// index 0 when any other tab does. RemoveAt(0) relies on that button being the first
        /// toolbar item.
        /// </summary>
        private async void TabbedPage_CurrentPageChanged(object sender, EventArgs e)
        {
            try
            {
                if (this.CurrentPage == pgPedido_Total)
                {
                    // Refreshes oPedido_Atual as well, which also merges history lines if that has
                    // not happened yet.
                    Carregar_Itens_Pedido_Atual();

                    // Calls the pull-to-refresh handler directly; it ignores both arguments and
                    // clears IsRefreshing when done.
                    lstItens_Pedido_Total_Refreshing(null, null);

                    // The button's command runs Sincronizar, which asks for confirmation before
                    // doing anything.
                    ToolbarItems.Add(new ToolbarItem() { Icon = Globais.imgSincronizar, Command = new Command(Sincronizar) });
                }
                else if (this.CurrentPage == pgConferir)
                {
                    // The conferir tab lists oPedido_Atual, highest Sequencia_Item first.
                    Carregar_Itens_Pedido_Atual();

                    // The count check keeps RemoveAt(0) from throwing when the toolbar is already
                    // empty, for example when the first tab change is not from the total tab.
                    if (ToolbarItems.Count > 0)
                    {
                        ToolbarItems.RemoveAt(0);
                    }
                }
                else
                {
                    if (ToolbarItems.Count > 0)
                    {
                        ToolbarItems.RemoveAt(0);
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro em [TabbedPage_CurrentPageChanged]", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Asks for confirmation, then runs the sync steps in this order: check web API access, run
        /// SAT validation when Globais.Modalidade_Atual is 1, push pending orders, check access
        /// again, then pull products. Each await must finish before the next starts, and any
        /// exception from a step ends the sequence in the catch alert.
        /// </summary>
        private async void Sincronizar()
        {
            try
            {
                if (await DisplayAlert("RealizaRestaurante", "Deseja realmente sincronizar os pedidos pendentes?\r\nO procedimento pode demorar alguns segundos.", "Sim", "Não"))
                {
                    // The second call before SincronizaProdutos repeats the access check once the
                    // pending orders have been pushed.
                    await oSincronizacao.AcessoWebAPI(true, "");

                    //Validacao do SAT Somente na Modalidade BalcãoRest SAT Para não interferir nas demais.
                    if (Globais.Modalidade_Atual == 1) await oSincronizacao.SincronizaValidacao_SAT(true);

                    await oSincronizacao.SincronizaPedidos_Pendentes();

                    await oSincronizacao.AcessoWebAPI(true, "");

                    await oSincronizacao.SincronizaProdutos(null);

                    Device.BeginInvokeOnMainThread(() => {                        
                        // Another tab shown meanwhile has already removed the sync button, and the
                        // total tab reloads when it is shown again.
                        if (this.CurrentPage != pgPedido_Total) return;

                        // The button is rebuilt so that it takes the current value of
                        // Globais.imgSincronizar, which is read only when a ToolbarItem is
                        // created.
                        ToolbarItems.RemoveAt(0);

                        ToolbarItems.Add(new ToolbarItem() { Icon = Globais.imgSincronizar, Command = new Command(this.Sincronizar) });

                        // Reloads the total tab so that lines pushed by the sync move from pending
                        // to server-sold.
                        lstItens_Pedido_Total_Refreshing(null, null);                        
                    });
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro em [Sincronizar]", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Returns the unit price for a product. If the current company has a default price table
        /// (ID above 0) and that table has an entry for the product, the table price is used;
        /// otherwise vUnitario is used. For example, a table price of 12.5 returns 12.5, and no
        /// entry with vUnitario 10 returns 10. On any exception the alert is shown and whatever
        /// dValor_Aux held is returned, 0 if no price had been set.
        /// </summary>
        private double Consulta_Preco_Produto(long idProduto, double vUnitario)
        {
            clsDB_Empresa oEmpresa = new clsDB_Empresa();

            clsDB_Tabela_Preco oTabela_Preco = new clsDB_Tabela_Preco();

            double dValor_Aux = 0;

            try
            {                                
                // Looks up the company whose ID equals Globais.ID_Empresa_Atual in the global
                // company list.
                oEmpresa = Globais.Listagem_Empresas.Find(e => e.ID == Globais.ID_Empresa_Atual);

                if (oEmpresa.ID_Tabela_Precos_Padrao > 0)
                {
                    oTabela_Preco = Globais.Listagem_Tabelas_Preco.Find(t => t.ID_Tabela_Precos == oEmpresa.ID_Tabela_Precos_Padrao && t.IDProduto == idProduto);

                    if (oTabela_Preco != null) dValor_Aux = oTabela_Preco.Preco;                    
                }

                // Zero stands for "no table price", so a table entry priced at exactly 0 also
                // falls back to the product's own price.
                if (dValor_Aux == 0) dValor_Aux = vUnitario;
            }
            catch (Exception ex)
            {
              DisplayAlert("Erro em Consulta_Preco_Produto", ex.Message, "OK");
            }

            return dValor_Aux;
        }

        /// <summary>
        /// Clears Globais.CPF_CNPJ_Atual so a document entered for an earlier mesa is not sent with
        /// this one. Then it builds the catalogue, the group buttons and the unfiltered product
        /// list, in that order, because Carregar_Produtos filters the lines that
        /// Carregar_Lista_Produtos creates.
        /// </summary>
        private async void SetarDados()
        {
            try
            {
                Globais.CPF_CNPJ_Atual = "";

                //Se estiver na Modalidade BalcaoRest Reserva, não mostrar as informações do Pedido Total.
                if (Globais.Modalidade_Atual == 1)
                {
                    // When Globais.Modalidade_Atual is 1 the total tab is taken out of Children,
                    // so it can never become current and its sync button is never added.
                    Children.Remove(pgPedido_Total);                    
                }

                await Carregar_Lista_Produtos();

                await Carregar_Grupos();

                // Empty group, sub-group and filter show every catalogue line.
                await Carregar_Produtos("", "", "");
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro em [SetarDados]", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Checks web API access and, if Globais.bOnline is then true, refreshes the location list
        /// from the server. When offline it searches whatever list is already held. The matching
        /// entry's location, trimmed, goes into txtLocalizacao; with no match the field is emptied.
        /// </summary>
        private async void Carrega_Localizacao_Mesa_Comanda()
        {
            clsDB_Localizacoes oLocalizacao = new clsDB_Localizacoes();

            try
            {
                await oSincronizacao.AcessoWebAPI(false, "");

                if (Globais.bOnline)
                {
                    await oSincronizacao.SincronizaLocalizacoes_Mesas_Comandas(null);
                }

                // Matches on store, mesa/comanda type and Identificacao rather than on the ID. The
                // non-short-circuit & evaluates all three conditions but gives the same result as
                // &&.
                oLocalizacao = Globais.Listagem_Localizacoes.Find(f => f.Loja == Globais.Loja & f.Tipo == oPedido_Atual.ID_Tipo_Mesa_Comanda & f.Identificacao == oPedido_Atual.Identificacao_Mesa_Comanda);

                if (oLocalizacao != null)
                {
                    txtLocalizacao.Text = oLocalizacao.Localizacao.Trim();
                }
                else
                {
                    txtLocalizacao.Text = "";
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro em [Carrega_Localizacao_Mesa_Comanda]", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Appends one zero-quantity line to oPedido.Itens for each active product whose
        /// IDGrupoSubgrupo is a group of the current company. It never clears the list, so callers
        /// pass it a fresh oPedido. Sequence numbers start at 1 and grow only for included
        /// products: with products A (included), B (other company) and C (included), A gets 1 and C
        /// gets 2.
        /// </summary>
        private async Task Carregar_Lista_Produtos()
        {
            Int64 iSequencia = 1;

            List<clsDB_Produto> oLImpressoras = new List<clsDB_Produto>();

            try
            {
                foreach (clsDB_Produto oProduto in Globais.Listagem_Produtos_Dia.FindAll(p => p.Inativo == false))
                {
                    // Drops products whose group belongs to another company or is not in the day's
                    // group list.
                    if (Globais.Listagem_Grupos_Subgrupos_Dia.Find(g => g.ID_Empresa == Globais.ID_Empresa_Atual && g.ID == oProduto.IDGrupoSubgrupo) != null)
                    {
                        // Each line starts with quantity and total 0 and ID_Pedido -1; its price
                        // comes from Consulta_Preco_Produto.
                        oPedido.Itens.Add(new clsDB_Pedido_Itens()
                        {
                            ID_Pedido = -1,
                            Sequencia_Item = iSequencia,
                            ID_Produto = oProduto.ID,
                            Codigo_Produto = oProduto.CodigoInterno,
                            Descricao_Produto = oProduto.Descricao,
                            IDGrupo = oProduto.IDGrupoSubgrupo,
                            Quantidade = 0,
                            Quantidade_Alteravel = 0,
                            Unitario = Consulta_Preco_Produto(oProduto.ID, oProduto.Preco),
                            Total = 0,
                            Texto_Complementar = ""
                        });

                        // Counted only for lines added, so sequences stay contiguous within the
                        // catalogue.
                        iSequencia++;
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro em [Carregar_Lista_Produtos]", ex.Message, "OK");
            }
        }

        private async void txtPesquisa_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                await Carregar_Produtos("", "", txtPesquisa.Text.Trim());
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro em [txtPesquisa_TextChanged]", ex.Message, "OK");
            }
        }
     
        private async Task Carregar_Grupos()
        {
            List<clsDB_Grupos_Subgrupos> oLista_Grupos_Subgrupos = new List<clsDB_Grupos_Subgrupos>();

            try
            {
                GC.Collect();                

                stackGrupos.Children.Clear();

                Button oCAux_Botao = new Button() { Text = "Todos", BackgroundColor = Color.White, BorderWidth = 3, BorderColor = Color.FromHex("#f58220"), TextColor = Color.FromHex("#f58220") };
                oCAux_Botao.Clicked += new EventHandler(Botao_Grupo_Clicked);
                stackGrupos.Children.Add(oCAux_Botao);

                // ThenBy orders groups that share an Ordem_Apresentacao_App value alphabetically
                // by Descricao.
                oLista_Grupos_Subgrupos = Globais.Listagem_Grupos_Subgrupos_Dia.FindAll(f => f.ID_Empresa == Globais.ID_Empresa_Atual && f.CodigoSubGrupo == "000").OrderBy(f => f.Ordem_Apresentacao_App).ThenBy(f => f.Descricao).ToList();

                foreach (clsDB_Grupos_Subgrupos oGrupo_Subgrupo in oLista_Grupos_Subgrupos)
                {
                    // A group gets a button only when at least one product in
                    // Globais.Listagem_Produtos_Dia carries its CodigoGrupo in Grupo.
                    List<clsDB_Produto> lProdutos_Aux = Globais.Listagem_Produtos_Dia.FindAll(f => f.Grupo == oGrupo_Subgrupo.CodigoGrupo);

                    if (lProdutos_Aux != null && lProdutos_Aux.Count > 0)
                    {
                        oCAux_Botao = new Button() { Text = oGrupo_Subgrupo.Descricao, BackgroundColor = Color.White, BorderWidth = 3, BorderColor = Color.FromHex("#f58220"), TextColor = Color.FromHex("#f58220") };
                        oCAux_Botao.Clicked += new EventHandler(Botao_Grupo_Clicked);
                        stackGrupos.Children.Add(oCAux_Botao);
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro em [Carregar_Grupos]", ex.Message, "OK");
            }
        }

        private async void Botao_Grupo_Clicked(object sender, EventArgs e)
        {
            Button oAux_Botao;

            String sCodigo_Grupo = "";

            try
            {
                oAux_Botao = (Button)sender;
                Device.BeginInvokeOnMainThread(() => {                    
                    foreach (Button oBotao in stackGrupos.Children)
                    {
                        oBotao.BackgroundColor = Color.White;
                        oBotao.TextColor = Color.FromHex("#f58220");
                    }

                    oAux_Botao.BackgroundColor = Color.FromHex("#f58220");
                    oAux_Botao.TextColor = Color.White;                    
                });

                // Setting the text to empty raises txtPesquisa_TextChanged if it had text, which
                // loads the full list first. The load that follows then replaces it with the
                // group's lines.
                txtPesquisa.Text = "";                

                if (oAux_Botao.Text == "Todos")
                {
                    Codigo_Grupo_Atual = "";
                    Codigo_Subgrupo_Atual = "";

                    stackSub_Grupos.Children.Clear();

                    await Carregar_Produtos("", "", "");
                }
                else
                {
                    // The group is found by description: the first entry in
                    // Globais.Listagem_Grupos_Subgrupos_Dia whose Descricao equals the button
                    // text, and only its CodigoGrupo is used.
                    sCodigo_Grupo = Globais.Listagem_Grupos_Subgrupos_Dia.Find(f => f.Descricao == oAux_Botao.Text).CodigoGrupo;

                    Codigo_Grupo_Atual = sCodigo_Grupo;
                    // Picking a group resets any previously chosen sub-group.
                    Codigo_Subgrupo_Atual = "";

                    await Carregar_Sub_Grupos(sCodigo_Grupo);

                    await Carregar_Produtos(sCodigo_Grupo, "", "");
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro em [Botao_Grupo_Clicked]", ex.Message, "OK");
            }
        }
        
        private async Task Carregar_Sub_Grupos(String _sCodigo_Grupo)
        {
            Int32 iNcont = 0;

            List<clsDB_Grupos_Subgrupos> oLista_Grupos_Subgrupos = new List<clsDB_Grupos_Subgrupos>();
            List<clsDB_Produto> oLista_Produtos = new List<clsDB_Produto>();

            Label oLabel;

            TapGestureRecognizer tgrClick;

            try
            {
                GC.Collect();                

                stackSub_Grupos.Children.Clear();

                oLista_Grupos_Subgrupos = Globais.Listagem_Grupos_Subgrupos_Dia.FindAll(f => f.ID_Empresa == Globais.ID_Empresa_Atual && f.CodigoGrupo == _sCodigo_Grupo && f.CodigoSubGrupo != "000").OrderBy(f => f.Ordem_Apresentacao_App).ThenBy(f => f.Descricao).ToList();
                
                if (oLista_Grupos_Subgrupos != null && oLista_Grupos_Subgrupos.Count > 0)
                {
                    oLabel = new Label() { Text = "Todos", FontSize = 20, FontAttributes = FontAttributes.Bold };
                    oLabel.Margin = new Thickness(16, 0, 8, 0);
                    
                    tgrClick = new TapGestureRecognizer();
                    tgrClick.Tapped += new EventHandler(Botao_Sub_Grupo_Clicked);
                    oLabel.GestureRecognizers.Add(tgrClick);
                    
                    stackSub_Grupos.Children.Add(oLabel);

                    // iNcont counts down as the loop runs, so it reaches 0 on the last sub-group
                    // of the list.
                    iNcont = oLista_Grupos_Subgrupos.Count;

                    foreach (clsDB_Grupos_Subgrupos oSubgrupo in oLista_Grupos_Subgrupos)
                    {
                        iNcont--;

                        oLista_Produtos = Globais.Listagem_Produtos_Dia.FindAll(f => f.Grupo == oSubgrupo.CodigoGrupo && f.SubGrupo == oSubgrupo.CodigoSubGrupo);

                        if (oLista_Produtos != null && oLista_Produtos.Count > 0)
                        {
                            oLabel = new Label() { Text = oSubgrupo.Descricao, FontSize = 20, FontAttributes = FontAttributes.Bold };
                            // Only the last sub-group gets right margin 16. With three sub-groups
                            // iNcont is 2, 1, 0 and the third label gets 16, but if that last one
                            // has no products and is skipped, no label gets the wider margin.
                            oLabel.Margin = new Thickness(8, 0, iNcont == 0 ? 16 : 8, 0);

                            tgrClick = new TapGestureRecognizer();
                            tgrClick.Tapped += new EventHandler(Botao_Sub_Grupo_Clicked);
                            oLabel.GestureRecognizers.Add(tgrClick);

                            stackSub_Grupos.Children.Add(oLabel);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro em [Carregar_Sub_Grupos]", ex.Message, "OK");
            }
        }

        private async void Botao_Sub_Grupo_Clicked(object sender, EventArgs e)
        {
            Label oLabel;

            String sCodigo_Grupo = "";
            String sCodigo_Subgrupo = "";

            try
            {
                oLabel = (Label)sender;
                Device.BeginInvokeOnMainThread(() => {
                    // Every child is cast to Label, which holds because Carregar_Sub_Grupos adds
                    // only Labels.
                    foreach (Label oBotao in stackSub_Grupos.Children)
                    {
                        oBotao.TextColor = Color.Gray;
                    }

                    oLabel.TextColor = Color.FromHex("#f58220");
                });

                // Clears the search so it cannot override the sub-group filter; this also fires
                // txtPesquisa_TextChanged, as in the group handler.
                txtPesquisa.Text = "";

                if (oLabel.Text == "Todos")
                {
                    Codigo_Subgrupo_Atual = "";

                    await Carregar_Produtos(Codigo_Grupo_Atual, "", "");
                }
                else
                {
                    sCodigo_Grupo = Globais.Listagem_Grupos_Subgrupos_Dia.Find(f => f.Descricao == oLabel.Text).CodigoGrupo;
                    sCodigo_Subgrupo = Globais.Listagem_Grupos_Subgrupos_Dia.Find(f => f.Descricao == oLabel.Text).CodigoSubGrupo;

                    Codigo_Subgrupo_Atual = sCodigo_Subgrupo;

                    await Carregar_Produtos(sCodigo_Grupo, sCodigo_Subgrupo, "");
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro em [Botao_Sub_Grupo_Clicked]", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Chooses what lstProdutos shows from oPedido.Itens. Group plus sub-group matches entries
        /// with both codes, and a group alone matches every entry of that group. Any matching
        /// entries filter lines by IDGrupo; otherwise the text filter applies. A numeric filter
        /// above 0 matches Codigo_Produto by substring ("12" finds "112" and "1203"), a numeric 0
        /// or an empty filter shows all, and other text matches Descricao_Produto
        /// case-insensitively ("frango" finds "FRANGO GRELHADO").
        /// </summary>
        private async Task Carregar_Produtos(String _sCodigo_Grupo, String _sCodigo_Subgrupo, String _sFiltro)
        {
            List<clsDB_Grupos_Subgrupos> oLista_Grupos_Subgrupos = null;
                                 
            try
            {
                GC.Collect();

                if (!String.IsNullOrEmpty(_sFiltro))
                {
                    Device.BeginInvokeOnMainThread(() => {
                        foreach (Button oBotao in stackGrupos.Children)
                        {
                            if (oBotao.Text == "Todos")
                            {
                                oBotao.BackgroundColor = Color.FromHex("#f58220");
                                oBotao.TextColor = Color.White;
                            }
                            else
                            {
                                oBotao.BackgroundColor = Color.White;
                                oBotao.TextColor = Color.FromHex("#f58220");
                            }
                        }

                        stackSub_Grupos.Children.Clear();
                    });
                }
                else if (_sCodigo_Grupo != "" && _sCodigo_Subgrupo != "")
                {
                    oLista_Grupos_Subgrupos = Globais.Listagem_Grupos_Subgrupos_Dia.FindAll(f => f.CodigoGrupo == _sCodigo_Grupo && f.CodigoSubGrupo == _sCodigo_Subgrupo);
                }
                else if (_sCodigo_Grupo != "")
                {
                    // A group alone matches both its "000" entry and its sub-group entries, so
                    // products attached at either level are listed.
                    oLista_Grupos_Subgrupos = Globais.Listagem_Grupos_Subgrupos_Dia.FindAll(f => f.CodigoGrupo == _sCodigo_Grupo);
                }

                // If group codes were given but no entries match them, the code falls through to
                // the text filter, and an empty filter then shows every line.
                if (oLista_Grupos_Subgrupos != null && oLista_Grupos_Subgrupos.Count > 0)
                {
                    lstProdutos.ItemsSource = oPedido.Itens.FindAll(f => oLista_Grupos_Subgrupos.Exists(g => g.ID == f.IDGrupo));
                }
                else
                {
                    if (Util.IsNumeric(_sFiltro))
                    {
                        // Numeric input such as "0" or "000" converts to 0 and shows the whole
                        // catalogue instead of filtering.
                        if (Convert.ToInt32(_sFiltro) > 0)
                        {
                            lstProdutos.ItemsSource = oPedido.Itens.FindAll(f => f.Codigo_Produto.Contains(_sFiltro));
                        }
                        else
                        {
                            lstProdutos.ItemsSource = oPedido.Itens;
                        }
                    }
                    else
                    {
                        if (!String.IsNullOrEmpty(_sFiltro))
                        {
                            // Both sides are upper-cased so the match ignores case.
                            lstProdutos.ItemsSource = oPedido.Itens.FindAll(f => f.Descricao_Produto.ToUpper().Contains(_sFiltro.ToUpper()));
                        }
                        else
                        {
                            lstProdutos.ItemsSource = oPedido.Itens;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro em [Carregar_Produtos]", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Tapping a catalogue line opens its complements page for the currently selected line.
        /// </summary>
        private async void lstProdutos_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                Definir_Complementos_Item();                                                                
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro em [lstProdutos_ItemSelected]", ex.Message, "OK");
            }
        }
        
        /// <summary>
        /// Opens Pedido_Comp_Novo for the selected catalogue line, passed by ref with false. Lines
        /// with quantity 0 or less are ignored, so complements can only be chosen after a quantity
        /// has been entered.
        /// </summary>
        private async void Definir_Complementos_Item()
        {
            clsDB_Pedido_Itens oItem = new clsDB_Pedido_Itens();

            try
            {
                // If nothing is selected the cast yields null, reading Quantidade throws and the
                // catch shows the alert.
                oItem = (clsDB_Pedido_Itens)lstProdutos.SelectedItem;

                if (oItem.Quantidade <= 0) return;

                await Navigation.PushAsync(new Pedido_Comp_Novo(ref oItem, false));
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro em [Definir_Complementos]", ex.Message, "OK");
            }
            finally
            {
                // Only the local reference is cleared; the pushed page keeps working on the line.
                oItem = null;
            }
        }

        private async void cmdConfirmar_Adicionar_Produtos_Clicked(object sender, EventArgs e)
        {
            try
            {
                await Confirmar_Adicionar_Produtos();
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro em [cmdConfirmar_Adicionar_Produtos_Clicked]", ex.Message, "OK");
            }
        }
        
        /// <summary>
        /// Returns true only when the sum of Total over the catalogue lines is not 0. The alert is
        /// not awaited, so false is returned while it is still on screen.
        /// </summary>
        private Boolean Validar_Dados_Confirmar()
        {
            Boolean bOK = false;

            try
            {
                if (oPedido.Itens.Sum(i => i.Total) == 0)
                {
                    DisplayAlert("RealizaRestaurante", "Não há itens para serem adicionados ao Pedido.", "OK");

                    return bOK;
                }

                bOK = true;

                return bOK;
            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em [Validar_Dados_Confirmar]", ex.Message, "OK");

                return bOK;
            }
        }

        /// <summary>
        /// Moves every catalogue line with a quantity into oPedido_Atual and into this mesa's
        /// history entry, numbering the lines after the highest existing Sequencia_Item. It then
        /// replaces the catalogue and reloads it with the current filter. The button turns green
        /// while this runs and the finally block restores its colour even on an early return.
        /// </summary>
        private async Task Confirmar_Adicionar_Produtos()
        {
            clsDB_Pedido_Itens oPedido_Itens = new clsDB_Pedido_Itens();

            Int64 iSequencia = 0;

            Double dTotal_Item = 0;

            clsDB_Pedido oPedido_Historico = new clsDB_Pedido();

            Boolean bCriou_Novo = false;

            try
            {
                Device.BeginInvokeOnMainThread(() => {
                    cmdConfirmar_Adicionar_Produtos.BackgroundColor = Color.Green;                    
                });

                // The return still passes through finally, so the button colour is restored.
                if (!Validar_Dados_Confirmar()) return;

                //Carrega o Maior Item da Tabela
                if (oPedido_Atual.Itens.Count > 0) iSequencia = oPedido_Atual.Itens.OrderByDescending(f => f.Sequencia_Item).First().Sequencia_Item;

                //Localiza o Pedido na lista de Historico
                if (Globais.oLista_Historico_Pedidos == null)
                {
                    // The shared history list is created on first use. Its entry for this mesa is
                    // added further down, and only once a line is actually moved.
                    Globais.oLista_Historico_Pedidos = new List<clsDB_Pedido>();
                    oPedido_Historico = new clsDB_Pedido()
                    {
                        ID_Mesa_Comanda = oPedido_Atual.ID_Mesa_Comanda,
                        Identificacao_Mesa_Comanda = oPedido_Atual.Identificacao_Mesa_Comanda,
                        ID_Tipo_Mesa_Comanda = oPedido_Atual.ID_Tipo_Mesa_Comanda
                    };

                    bCriou_Novo = true;
                }
                else
                {
                    // History entries are matched by ID_Mesa_Comanda, the same key
                    // Carregar_Itens_Historico and Enviar_Pedido use.
                    oPedido_Historico = Globais.oLista_Historico_Pedidos.Find(f => f.ID_Mesa_Comanda == oPedido_Atual.ID_Mesa_Comanda);

                    if (oPedido_Historico == null)
                    {
                        oPedido_Historico = new clsDB_Pedido()
                        {
                            ID_Mesa_Comanda = oPedido_Atual.ID_Mesa_Comanda,
                            Identificacao_Mesa_Comanda = oPedido_Atual.Identificacao_Mesa_Comanda,
                            ID_Tipo_Mesa_Comanda = oPedido_Atual.ID_Tipo_Mesa_Comanda
                        };

                        bCriou_Novo = true;
                    }
                }

                // Only lines with a positive quantity are moved; zero lines stay behind and are
                // discarded with the old catalogue.
                foreach (clsDB_Pedido_Itens oItens in oPedido.Itens)
                {
                    if (oItens.Quantidade > 0)
                    {
                        foreach (clsDB_Pedido_Itens_Complementos oComplemento in oItens.Complementos)
                        {
                            // Each complement takes the item's quantity, so its total is quantity
                            // times its own unit price; for example quantity 2 and unit 1.5 gives
                            // 3.
                            oComplemento.Quantidade = oItens.Quantidade;
                            
                            oComplemento.Total = oItens.Quantidade * oComplemento.Unitario;
                        }

                        iSequencia++;

                        // Continues the numbering. If the highest existing sequence is 3, the
                        // first moved line becomes 4 and the next 5, replacing the catalogue
                        // numbers.
                        oItens.Sequencia_Item = iSequencia;

                        // Item total includes complements: quantity 2 at 10 with one complement
                        // totalling 3 gives 2 × 10 + 3 = 23.
                        dTotal_Item = (oItens.Quantidade * oItens.Unitario) + oItens.Complementos.Sum(f => f.Total);                        
                        oItens.Total = dTotal_Item;

                        // The same line object goes into oPedido_Atual and the history entry, so
                        // later quantity or complement edits made from the conferir tab are seen
                        // in both.
                        oPedido_Atual.Itens.Add(oItens);

                        oPedido_Historico.Itens.Add(oItens);

                        // The flag makes the new history entry join the global list once, on the
                        // first moved line.
                        if (bCriou_Novo)
                        {                            
                            Globais.oLista_Historico_Pedidos.Add(oPedido_Historico);
                            bCriou_Novo = false; //Para que só faça a inclusão uma vez.
                        }                                                                        
                    }
                }

                // A fresh catalogue keeps the confirmed line objects, now shared with
                // oPedido_Atual and history, from being edited again through lstProdutos.
                oPedido = new clsDB_Pedido();

                await Carregar_Lista_Produtos();

                // Reloads with the remembered group, sub-group and trimmed search text; a
                // non-empty search takes priority inside Carregar_Produtos.
                await Carregar_Produtos(Codigo_Grupo_Atual, Codigo_Subgrupo_Atual, (String.IsNullOrEmpty(txtPesquisa.Text) ? "" : txtPesquisa.Text.Trim()));                
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro em [Confirmar_Adicionar_Produtos]", ex.Message, "OK");
            }
            finally
            {
                Device.BeginInvokeOnMainThread(() => {
                    cmdConfirmar_Adicionar_Produtos.BackgroundColor = Color.FromHex("#f58220");                    
                });
            }
        }
    
        /// <summary>
        /// Merges history if that has not happened yet, then binds the conferir list to
        /// oPedido_Atual ordered by descending Sequencia_Item. The bound sequence is a deferred
        /// LINQ query over oPedido_Atual.Itens.
        /// </summary>
        private void Carregar_Itens_Pedido_Atual()
        {
            try
            {
                if (!_CARREGOU_HISTORICO)
                {
                    Carregar_Itens_Historico();
                }

                lstItens_Pedido_Atual.ItemsSource = oPedido_Atual.Itens.OrderByDescending(f => f.Sequencia_Item);
            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em [Carregar_Produtos_Pedido_Atual]", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Appends the history lines stored for this mesa/comanda to oPedido_Atual. The flag is set
        /// even when there is no history list or no entry, so the lookup is not repeated. If an
        /// exception is thrown the flag stays false and the next call tries again.
        /// </summary>
        private void Carregar_Itens_Historico()
        {
            clsDB_Pedido oPedido_Historico = new clsDB_Pedido();

            try
            {
                if (Globais.oLista_Historico_Pedidos != null)
                {
                    oPedido_Historico = Globais.oLista_Historico_Pedidos.Find(f => f.ID_Mesa_Comanda == oPedido_Atual.ID_Mesa_Comanda);

                    if (oPedido_Historico != null)
                    {
                        foreach (clsDB_Pedido_Itens oItem in oPedido_Historico.Itens)
                        {
                            oPedido_Atual.Itens.Add(oItem);
                        }
                    }
                }

                _CARREGOU_HISTORICO = true;
            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em [Carregar_Itens_Historico]", ex.Message, "OK");
            }

        }

        /// <summary>
        /// Offers three actions for a conferir line. "Cancelar" is the cancel button and the empty
        /// string is the destruction button, and any answer other than the three options, including
        /// dismissal, does nothing.
        /// </summary>
        private async void lstItens_Pedido_Atual_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                clsDB_Pedido_Itens oItem = (clsDB_Pedido_Itens)lstItens_Pedido_Atual.SelectedItem;

                String imgRetorno = await DisplayActionSheet("RealizaRestaurante", "Cancelar", "", "Alterar Quantidade", "Alterar Complementos", "Excluir");

                if (imgRetorno == "Alterar Quantidade")
                {
                    Alterar_Quantidade_Item_Pedido_Atual(oItem);
                }
                else if (imgRetorno == "Alterar Complementos")
                {
                    Definir_Complementos_Item_Conferencia(oItem);
                }
                else if (imgRetorno == "Excluir")
                {
                    Remover_Item_Pedido_Atual(oItem);
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro em [lstItens_Pedido_Atual_ItemTapped]", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Opens the quantity page for a conferir line, passed by ref with false; lines with
        /// quantity 0 or less are ignored.
        /// </summary>
        private async void Alterar_Quantidade_Item_Pedido_Atual(clsDB_Pedido_Itens oItem)
        {
            try
            {
                if (oItem.Quantidade <= 0) return;

                await Navigation.PushAsync(new Pedido_Alt_Qtde(ref oItem, false));
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro em [Alterar_Quantidade_Item_Pedido_Atual]", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Opens the complements page for a conferir line, passed by ref with false, the same way
        /// as from the catalogue; non-positive quantities are ignored.
        /// </summary>
        private async void Definir_Complementos_Item_Conferencia(clsDB_Pedido_Itens oItem)
        {
            try
            {
                if (oItem.Quantidade <= 0) return;

                await Navigation.PushAsync(new Pedido_Comp_Novo(ref oItem, false));
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro em [Definir_Complementos]", ex.Message, "OK");
            }            
        }

        /// <summary>
        /// Removes the line from oPedido_Atual and from this mesa's history entry so it does not
        /// come back when the screen is reopened, then rebinds the conferir list.
        /// </summary>
        private async void Remover_Item_Pedido_Atual(clsDB_Pedido_Itens oItem)
        {
            clsDB_Pedido oPedido_Historico = new clsDB_Pedido();

            try
            {
                oPedido_Atual.Itens.Remove(oItem);

                oPedido_Historico = Globais.oLista_Historico_Pedidos.Find(f => f.ID_Mesa_Comanda == oPedido_Atual.ID_Mesa_Comanda);

                if (oPedido_Historico != null)
                {
                    // Remove compares references, which works because the same object was placed
                    // in both lists by Confirmar_Adicionar_Produtos.
                    oPedido_Historico.Itens.Remove(oItem);
                }

                Carregar_Itens_Pedido_Atual();
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro em [Remover_Item]", ex.Message, "OK");
            }
        }
       
        private async void cmdEnviar_Pedido_Clicked(object sender, EventArgs e)
        {
            try
            {
                await Enviar_Pedido();
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro em [cmdEnviar_Pedido_Clicked]", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Returns true only when oPedido_Atual has at least one line; the alert is shown without
        /// awaiting it.
        /// </summary>
        private Boolean Validar_Dados_Pedido()
        {
            Boolean bOK = false;

            try
            {
                if (oPedido_Atual.Itens.Count <= 0)
                {
                    DisplayAlert("RealizaRestaurante", "O pedido atual não possuí itens.", "OK");

                    return bOK;
                }

                bOK = true;

                return bOK;
            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em [Validar_Dados_Pedido]", ex.Message, "OK");

                return bOK;
            }
        }

        /// <summary>
        /// Saves the current order: it stamps the waiter, pending state, app key and location, and
        /// stores the order locally and in Globais.Listagem_Pedidos. It then drops this mesa's
        /// history entry, synchronises when Globais.Modalidade_Atual is 0 and navigates back. The
        /// send button is disabled while this runs and re-enabled by finally on every path.
        /// </summary>
        private async Task Enviar_Pedido()
        {
            clsDB_Pedido oPedido_Historico = new clsDB_Pedido();

            try
            {
                Device.BeginInvokeOnMainThread(() => {
                    cmdEnviar_Pedido.IsEnabled = false;
                    cmdEnviar_Pedido.BackgroundColor = Color.Green;                    
                });

                if (!Validar_Dados_Pedido()) return;
                
                oPedido_Atual.ID_Garcom = Globais.ID_Vendedor_Logado; 
                oPedido_Atual.Sincronizado = false;
                // Globais.Gera_Chave_APP supplies the key stored with the order as Chave_App.
                oPedido_Atual.Chave_App = Globais.Gera_Chave_APP();
                oPedido_Atual.Localizacao = txtLocalizacao.Text.Trim();
                
                // Stored item totals exclude complements: quantity 2 at 10 is saved as 20 even if
                // the line showed 23. Carregar_Itens_Pedido_Total adds the complement totals back
                // when it displays pending orders.
                foreach (clsDB_Pedido_Itens oItem in oPedido_Atual.Itens)
                {
                    oItem.Total = oItem.Quantidade * oItem.Unitario;
                }

                clsDB_Pedido.Inserir(oPedido_Atual);

                // Once in Globais.Listagem_Pedidos with Sincronizado false, the order shows as
                // pending on the total tab until a sync pushes it.
                Globais.Listagem_Pedidos.Add(oPedido_Atual);

                Globais.Atualizar_Imagem_Sincronizacao();
                
                if (Globais.oLista_Historico_Pedidos != null)
                {
                    oPedido_Historico = Globais.oLista_Historico_Pedidos.Find(f => f.ID_Mesa_Comanda == oPedido_Atual.ID_Mesa_Comanda);

                    // With its history entry gone, a new screen for this mesa starts with an empty
                    // current order; the sent lines show on the total tab instead.
                    if (oPedido_Historico != null) Globais.oLista_Historico_Pedidos.Remove(oPedido_Historico);
                }

                // Only Modalidade_Atual 0 synchronises immediately; otherwise the order stays
                // pending until a later sync.
                if (Globais.Modalidade_Atual == 0)
                {
                    await Sincronizar_Pedidos();                    
                }

                if (Globais.optTP_Operacao == Globais.optTipo_Operacao.optTP_Mesa_Comanda) Navigation.RemovePage(Navigation.NavigationStack[2]); //Remove a mesa da Navigation

                await Navigation.PopAsync();                
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro em [cmdEnviar_Pedido_Clicked]", ex.Message, "OK");
            }
            finally
            {
                // Runs after an early validation return as well, so the button is never left
                // disabled.
                Device.BeginInvokeOnMainThread(() => {
                    cmdEnviar_Pedido.IsEnabled = true;
                    cmdEnviar_Pedido.BackgroundColor = Color.FromHex("#f58220");                    
                });
            }
        }

        /// <summary>
        /// Sequence run after a send: check access, run SAT validation when
        /// Globais.Modalidade_Atual is 1, push pending orders, then refresh products and locations,
        /// checking access before each. If any step throws, the user is told that the order was
        /// saved on the device and why it was not synchronised.
        /// </summary>
        private async Task Sincronizar_Pedidos()
        {
            try
            {
                await oSincronizacao.AcessoWebAPI(true, "");

                //Validacao do SAT Somente na Modalidade BalcãoRest SAT Para não interferir nas demais.
                if (Globais.Modalidade_Atual == 1) await oSincronizacao.SincronizaValidacao_SAT(true);

                await oSincronizacao.SincronizaPedidos_Pendentes();
                
                //Sincroniza os Produtos Vendidos - Parte Online da Tela de Pedido Total (Caso o pedido tenha sido gerado na Modalidade Reserva)
                await oSincronizacao.AcessoWebAPI(true, "");
                await oSincronizacao.SincronizaProdutos(null);

                //Atualizar as Localizações após gravar o pedido.
                await oSincronizacao.AcessoWebAPI(true, "");
                await oSincronizacao.SincronizaLocalizacoes_Mesas_Comandas(null);

                await DisplayAlert("RealizaRestaurante", "Pedido gravado e sincronizado com sucesso.", "OK");
            }
            catch (Exception e)
            {
                await DisplayAlert("RealizaRestaurante", "Pedido gravado no celular com sucesso.", "OK");
                await DisplayAlert("RealizaRestaurante", "Pedido não sincronizado: " + e.Message, "OK");
            }
        }

        /// <summary>
        /// Pull-to-refresh handler for the total list, also called directly with null arguments.
        /// Whatever happens, finally turns the refresh indicator off on the main thread.
        /// </summary>
        private async void lstItens_Pedido_Total_Refreshing(object sender, EventArgs e)
        {
            try
            {
                await Carregar_Itens_Pedido_Total();
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro em [lstItens_Pedido_Total_Refreshing]", ex.Message, "OK");
            }
            finally
            {
                Device.BeginInvokeOnMainThread(() => {
                    lstItens_Pedido_Total.IsRefreshing = false;
                });
            }
        }

        /// <summary>
        /// Rebuilds oPedido_Total. When online it first refreshes the situation label, enables or
        /// disables the close and CPF/CNPJ buttons, and pulls the products sold on the server; when
        /// offline it marks the label and disables both buttons. It then lists server lines
        /// followed by local pending lines and shows their combined quantity and value.
        /// </summary>
        private async Task Carregar_Itens_Pedido_Total()
        {
            List<clsDB_Produto_Vendido> oLista_Produtos_Vendidos = new List<clsDB_Produto_Vendido>();            
            List<clsDB_Pedido> oLista_Pedidos_Aux = new List<clsDB_Pedido>();

            clsDB_Pedido_Itens oItem;
            
            Int64 iQtde;
            Double dTotal;

            try
            {
                // Errors in the connection check are only shown; the method goes on to read
                // Globais.bOnline whatever happened.
                await Verifica_Conexao_Internet();
                
                if (Globais.bOnline)
                {
                    await oSincronizacao.SincronizaSituacao_Atual_Mesa_Comanda(lblSituacao_Mesa_Comanda, Globais.Loja, oPedido_Atual.Identificacao_Mesa_Comanda, oPedido_Atual.ID_Tipo_Mesa_Comanda);

                    Device.BeginInvokeOnMainThread(() => {
                        // While the situation text contains "Em Fechamento" the close and CPF/CNPJ
                        // buttons stay disabled.
                        if (lblSituacao_Mesa_Comanda.Text.Contains("Em Fechamento"))
                        {
                            cmdFechar_Mesa_Comanda.IsEnabled = false;
                            cmdInformar_CPF_CNPJ.IsEnabled = false;
                        }
                        else
                        {
                            cmdFechar_Mesa_Comanda.IsEnabled = true;
                            cmdInformar_CPF_CNPJ.IsEnabled = true;
                        }
                    });
                                                                            
                    // Refreshes Globais.Listagem_Produtos_Vendidos for this store, identification
                    // and type before it is read below.
                    await oSincronizacao.SincronizaProdutos_Vendidos(Globais.Loja, oPedido_Atual.Identificacao_Mesa_Comanda, oPedido_Atual.ID_Tipo_Mesa_Comanda);
                }
                else
                {
                    lblSituacao_Mesa_Comanda.Text = "Offline";
                    Device.BeginInvokeOnMainThread(() => {
                        cmdFechar_Mesa_Comanda.IsEnabled = false;
                        cmdInformar_CPF_CNPJ.IsEnabled = false;
                    });
                }

                // Sold products from the server come first, then local pending orders, newest
                // first. The list is cleared only now, after the awaits, so that two loads that
                // overlap do not both append to it.
                oPedido_Total.Itens.Clear();

                oLista_Produtos_Vendidos = new List<clsDB_Produto_Vendido>();
                // Sold products are matched on store, identification and type, not on the
                // mesa/comanda ID.
                oLista_Produtos_Vendidos = Globais.Listagem_Produtos_Vendidos.FindAll(p => p.Loja == Globais.Loja & p.Identificacao == oPedido_Atual.Identificacao_Mesa_Comanda & p.ID_Tipo == oPedido_Atual.ID_Tipo_Mesa_Comanda);

                //Produtos que estão no WebAPI
                if (oLista_Produtos_Vendidos != null && oLista_Produtos_Vendidos.Count > 0)
                {
                    // Server lines keep their server total and are marked Sincronizado true, which
                    // makes them read-only in lstItens_Pedido_Total_ItemTapped; their ID_Pedido is
                    // -1.
                    foreach (clsDB_Produto_Vendido oItem_Produto_Vendido in oLista_Produtos_Vendidos.OrderByDescending(p => p.Sequencia_Item).ToList())
                    {
                        oItem = new clsDB_Pedido_Itens()
                        {
                            ID_Pedido = -1,
                            Sequencia_Item = oItem_Produto_Vendido.Sequencia_Item,
                            ID_Produto = oItem_Produto_Vendido.ID_Produto,
                            IDGrupo = oItem_Produto_Vendido.IDGrupo,
                            Codigo_Produto = oItem_Produto_Vendido.Codigo_Produto,
                            Descricao_Produto = oItem_Produto_Vendido.Descricao_Produto,
                            Descricao_Complementos = oItem_Produto_Vendido.Descricao_Complementos,
                            Descricao_Observacoes = oItem_Produto_Vendido.Descricao_Observacoes,
                            Quantidade = oItem_Produto_Vendido.Quantidade,
                            Quantidade_Alteravel = oItem_Produto_Vendido.Quantidade,
                            Unitario = oItem_Produto_Vendido.Unitario,
                            Total = oItem_Produto_Vendido.Total,
                            Texto_Complementar = oItem_Produto_Vendido.Texto_Complementar,
                            Sincronizado = true
                        };
                        
                        oPedido_Total.Itens.Add(oItem);                       
                    }
                }
                
                //Pedidos que ainda não foram Sincronizados
                oLista_Pedidos_Aux = Globais.Listagem_Pedidos.FindAll(p => p.Sincronizado == false & p.Identificacao_Mesa_Comanda == oPedido_Atual.Identificacao_Mesa_Comanda & p.ID_Tipo_Mesa_Comanda == oPedido_Atual.ID_Tipo_Mesa_Comanda);

                // Local orders still pending for the same identification and type are listed
                // newest ID first, and their lines by descending sequence.
                if (oLista_Pedidos_Aux != null && oLista_Pedidos_Aux.Count > 0)
                {
                    foreach (clsDB_Pedido oPedido_Aux in oLista_Pedidos_Aux.OrderByDescending(p => p.ID).ToList())
                    {
                        foreach (clsDB_Pedido_Itens oItem_Aux in oPedido_Aux.Itens.OrderByDescending(i => i.Sequencia_Item).ToList())
                        {
                            //Adiciona apenas dados gerais do pedido para não poluir o objeto.
                            oItem = new clsDB_Pedido_Itens()
                            {
                                ID_Pedido = oPedido_Aux.ID,
                                Sequencia_Item = oItem_Aux.Sequencia_Item,
                                ID_Produto = oItem_Aux.ID_Produto,
                                IDGrupo = oItem_Aux.IDGrupo,
                                Codigo_Produto = oItem_Aux.Codigo_Produto,
                                Descricao_Produto = oItem_Aux.Descricao_Produto,
                                Descricao_Complementos = oItem_Aux.Descricao_Complementos,
                                Descricao_Observacoes = oItem_Aux.Descricao_Observacoes,
                                Quantidade = oItem_Aux.Quantidade,
                                Quantidade_Alteravel = oItem_Aux.Quantidade_Alteravel,
                                Unitario = oItem_Aux.Unitario,
                                Total = oItem_Aux.Total + oItem_Aux.Complementos.Sum(c => c.Total),
                                Texto_Complementar = oItem_Aux.Texto_Complementar,
                                Sincronizado = false
                            };

                            // Complement objects are shared with the stored line rather than
                            // copied.
                            foreach (clsDB_Pedido_Itens_Complementos oComplemento in oItem_Aux.Complementos)
                            {
                                oItem.Complementos.Add(oComplemento);
                            }

                            oPedido_Total.Itens.Add(oItem);
                        }
                    }
                }

                // Sums over both kinds of line: lines with quantities 2 and 3 and totals 23 and 15
                // show "Quantidade: 5   Total: " followed by 38 formatted as currency with two
                // decimals in the current culture.
                iQtde = Convert.ToInt32(oPedido_Total.Itens.Sum(i => i.Quantidade));
                dTotal = Convert.ToDouble(oPedido_Total.Itens.Sum(i => i.Total));

                lblTotal.Text = "Quantidade: " + iQtde.ToString() + "   Total: " + dTotal.ToString("C2");
                
                //Para trazer primeiro os itens não sincronizados (pendentes)                                
                lstItens_Pedido_Total.ItemsSource = oPedido_Total.Itens.OrderBy(p => p.Sincronizado);                                
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro em [Carregar_Itens_Pedido_Total]", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Runs the web API access check with false as its first argument, the same call
        /// Carrega_Localizacao_Mesa_Comanda uses before reading Globais.bOnline.
        /// </summary>
        private async Task Verifica_Conexao_Internet()
        {
            try
            {
                await oSincronizacao.AcessoWebAPI(false, "");
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro em [Verifica_Conexao_Internet]", ex.Message, "OK");
            }
        }
                    
        /// <summary>
        /// Fechar_Mesa_Comanda is async void and is not awaited, so errors after its first await
        /// are caught by its own handler, not this one.
        /// </summary>
        private async void cmdFechar_Mesa_Comanda_Clicked(object sender, EventArgs e)
        {
            try
            {
                Fechar_Mesa_Comanda();
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro em [cmdFechar_Mesa_Comanda_Clicked]", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Closes the mesa/comanda. Any reminders are shown first and "Cancelar" stops the close.
        /// Pending orders are then pushed so the server has them before the close request, products
        /// are refreshed, and the close is sent with the current CPF/CNPJ. The situation is
        /// reloaded, and only if it now reads "Em Fechamento" does the screen leave; otherwise it
        /// stays open.
        /// </summary>
        private async void Fechar_Mesa_Comanda()
        {
            Boolean bFechou_Mesa = false;
            Boolean bContinua = true;
            String stLembretes = "";

            try
            {
                if (Globais.Listagem_Lembretes.Count > 0)
                {
                    foreach (clsDB_Lembretes oLembrete in Globais.Listagem_Lembretes)
                    {
                        // Reminders are joined with line breaks into one message; descriptions "A"
                        // and "B" become "A\r\nB".
                        if (stLembretes == "") stLembretes = oLembrete.Descricao_Lembrete; else stLembretes = stLembretes + "\r\n" + oLembrete.Descricao_Lembrete;
                    }

                    bContinua = await DisplayAlert("Lembretes", stLembretes, "OK", "Cancelar");
                }

                if (bContinua)
                {
                    //Sincronizar os pedidos gerados, para depois enviar o Fechamento da Mesa.
                    await oSincronizacao.AcessoWebAPI(true, "");

                    //Validacao do SAT Somente na Modalidade BalcãoRest SAT Para não interferir nas demais.
                    if (Globais.Modalidade_Atual == 1)
                    {
                        await oSincronizacao.SincronizaValidacao_SAT(true);
                    }

                    await oSincronizacao.SincronizaPedidos_Pendentes();

                    //Sincronizar os Produtos para remover possíveis marcações de um produto que tenha sido adicionado em um acesso simultâneo com outro tablet, embora nesta versão não exista mais a possibilidade de pedidos simultâneos.
                    await oSincronizacao.AcessoWebAPI(true, "");

                    await oSincronizacao.SincronizaProdutos(null);

                    await oSincronizacao.AcessoWebAPI(true, "");
                    // bFechou_Mesa is passed by value, so this method's copy stays false.
                    await oSincronizacao.SincronizaFechar_Mesa_Comanda(bFechou_Mesa, Globais.Loja, oPedido_Atual.Identificacao_Mesa_Comanda, oPedido_Atual.ID_Tipo_Mesa_Comanda, Globais.CPF_CNPJ_Atual);

                    //Atualizar a imagenzinha verde ou vermelha na tela de mesa para informar que ela está Livre ou Em Fechamento                
                    await oSincronizacao.SincronizaSituacao_Atual_Mesa_Comanda(lblSituacao_Mesa_Comanda, Globais.Loja, oPedido_Atual.Identificacao_Mesa_Comanda, oPedido_Atual.ID_Tipo_Mesa_Comanda);

                    Device.BeginInvokeOnMainThread(() => {
                        if (lblSituacao_Mesa_Comanda.Text.Contains("Em Fechamento"))
                        {
                            if (Globais.optTP_Operacao == Globais.optTipo_Operacao.optTP_Mesa_Comanda) Navigation.RemovePage(Navigation.NavigationStack[2]); //Remove a mesa da Navigation
                            // Cleared so the next mesa/comanda does not reuse the document entered
                            // for this one.
                            Globais.CPF_CNPJ_Atual = "";
                            Navigation.PopAsync();
                        }
                    });


                }


            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro em [Fechar_Mesa_Comanda]", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Actions are offered only for pending local lines; taps on server lines (Sincronizado
        /// true) do nothing.
        /// </summary>
        private async void lstItens_Pedido_Total_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                clsDB_Pedido_Itens oItem = (clsDB_Pedido_Itens)lstItens_Pedido_Total.SelectedItem;

                if (!oItem.Sincronizado)
                {
                    String imgRetorno = await DisplayActionSheet("RealizaRestaurante", "Cancelar", "", "Alterar Quantidade", "Alterar Complementos", "Excluir");

                    if (imgRetorno == "Alterar Quantidade")
                    {
                        Alterar_Quantidade_Item_Pedido_Total(oItem);
                    }
                    else if (imgRetorno == "Alterar Complementos")
                    {
                        Definir_Complementos_Item_Pedido_Total(oItem);
                    }
                    else if (imgRetorno == "Excluir")
                    {
                        Remove_Item_Pedido_Total(oItem);
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro em [lstItens_Pedido_Total_ItemTapped]", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Opens the complements page for a pending total-tab line, passed by ref with true; lines
        /// with quantity 0 or less are ignored.
        /// </summary>
        private async void Definir_Complementos_Item_Pedido_Total(clsDB_Pedido_Itens oItem)
        {
            try
            {
                if (oItem.Quantidade <= 0) return;

                await Navigation.PushAsync(new Pedido_Comp_Novo(ref oItem, true));
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro em [Definir_Complementos_Item_Pedido_Total]", ex.Message, "OK");
            }

        }

        /// <summary>
        /// Deletes a pending line. The owning local order is found by ID_Pedido and taken out of
        /// Globais.Listagem_Pedidos, and its line with the same Sequencia_Item is deleted through
        /// clsDB_Pedido_Itens.Deletar and removed from its list. The order is then added back at
        /// the end of the global list. An order left with no lines stays in the list, and the
        /// display copy is removed before the tab is reloaded.
        /// </summary>
        private async void Remove_Item_Pedido_Total(clsDB_Pedido_Itens oItem)
        {
            try
            {                
                clsDB_Pedido oAux_Pedido = Globais.Listagem_Pedidos.Find(f => f.ID == oItem.ID_Pedido);

                if (oAux_Pedido != null)
                {
                    Globais.Listagem_Pedidos.Remove(oAux_Pedido);

                    clsDB_Pedido_Itens oAux_Item = oAux_Pedido.Itens.Find(f => f.Sequencia_Item == oItem.Sequencia_Item);

                    if (oAux_Item != null)
                    {
                        clsDB_Pedido_Itens.Deletar(oAux_Item);

                        oAux_Pedido.Itens.Remove(oAux_Item);
                    }

                    Globais.Listagem_Pedidos.Add(oAux_Pedido);
                }

                oPedido_Total.Itens.Remove(oItem);

                // The reload rebuilds oPedido_Total from the stored data, so the Remove just above
                // matters only until it finishes.
                lstItens_Pedido_Total_Refreshing(null, null);                
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro em [Remove_Item_Pedido_Total]", ex.Message, "OK");
            }
        }

        private async void cmdInformar_CPF_CNPJ_Clicked(object sender, EventArgs e)
        {
            try
            {
                Informar_CPF_CNPJ();
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro em [cmdInformar_CPF_CNPJ_Clicked]", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Pushes the CPF/CNPJ page; when it is popped, OnAppearing reloads the total tab.
        /// </summary>
        private async void Informar_CPF_CNPJ()
        {
            try
            {
                await Navigation.PushAsync(new Ident_CPF_CNPJ());

                return;
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro em [Informar_CPF_CNPJ]", ex.Message.ToString(), "OK");
            }
        }

        /// <summary>
        /// Opens the quantity page for a pending total-tab line, passed by ref with true; lines
        /// with quantity 0 or less are ignored.
        /// </summary>
        private async void Alterar_Quantidade_Item_Pedido_Total(clsDB_Pedido_Itens oItem)
        {
            try
            {
                if (oItem.Quantidade <= 0) return;

                await Navigation.PushAsync(new Pedido_Alt_Qtde(ref oItem, true));
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro em [Alterar_Quantidade_Item_Pedido_Total]", ex.Message, "OK");
            }
        }
    }
}
