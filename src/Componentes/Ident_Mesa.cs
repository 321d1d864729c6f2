/*
 * Runs a Xamarin.Forms page where the user types a table or comanda identification and is taken to
 * the Pedido page for the matching AppRest.Regras.clsDB_Mesa_Comanda record. The operation type
 * passed to the constructor decides whether records with ID_Tipo 0 or ID_Tipo 2 are searched.
 * Records come from the global lists in AppRest.Regras.Globais. Pressing Enter in the entry runs
 * Buscar, which validates the text, resolves or creates the record, and then navigates. The search
 * button does a partial match and opens either Pedido or the Pesq_Ident_Mesa list page. The sync
 * toolbar item runs a fixed chain of calls on the shared clsSincronizacao instance.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace AppRest.Componentes {
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class Ident_Mesa : global::Xamarin.Forms.ContentPage {
        
        /// <summary>
        /// Set once in the constructor. Mesa selects ID_Tipo 0 records and the "Mesa" placeholder;
        /// any other value is handled as a comanda (ID_Tipo 2).
        /// </summary>
        private global::AppRest.Regras.Globais.optTipo_Operacao optTP_Operacao_Atual;
        
        /// <summary>
        /// Read only by OnBackButtonPressed to decide whether the hardware back button may leave
        /// this page.
        /// </summary>
        private bool bPode_Voltar;
        
        /// <summary>
        /// One instance is shared by Buscar and Sincronizar; its calls fill the global lists that
        /// those methods then search.
        /// </summary>
        private AppRest.Regras.clsSincronizacao oSincronizacao = new AppRest.Regras.clsSincronizacao();
        
        /// <summary>
        /// Adds the sync toolbar item before InitializeComponent, so there is always an item at
        /// index 0 for later RemoveAt(0) calls.
        /// </summary>
        public Ident_Mesa(AppRest.Regras.Globais.optTipo_Operacao _optTP_Operacao_Atual, bool _bPode_Voltar) {
            this.BackgroundColor = Xamarin.Forms.Color.FromRgb(179, 229, 252);
            this.ToolbarItems.Add(new Xamarin.Forms.ToolbarItem {
                Icon = ((Xamarin.Forms.FileImageSource)(AppRest.Regras.Globais.imgSincronizar)),
                Command = new Xamarin.Forms.Command(Sincronizar),
            });
            this.InitializeComponent();
            this.optTP_Operacao_Atual = _optTP_Operacao_Atual;
            this.bPode_Voltar = _bPode_Voltar;
            // Must run after the fields are assigned, because SetarDados reads
            // optTP_Operacao_Atual to choose the placeholder.
            this.SetarDados();
        }
        
        /// <summary>
        /// Rebuilds the sync toolbar item and clears the entry each time the page is shown,
        /// including on return from Pedido. The user can then type the next identification at once.
        /// </summary>
        protected override void OnAppearing() {
            base.OnAppearing();
            // Atribuição do Toolbar Item de Sincronizacao.
            this.ToolbarItems.RemoveAt(0);
            this.ToolbarItems.Add(new Xamarin.Forms.ToolbarItem { 
                                        Icon = (Xamarin.Forms.FileImageSource)AppRest.Regras.Globais.imgSincronizar, 
                                        Command = new Xamarin.Forms.Command(Sincronizar),
                                  });
            this.txtCodigo_Mesa_Comanda.Text = "";
            this.txtCodigo_Mesa_Comanda.Focus();
        }
        
        /// <summary>
        /// Returning true marks the back press as handled, so the page stays on the navigation
        /// stack.
        /// </summary>
        protected override bool OnBackButtonPressed() {
            if (bPode_Voltar) {
                return base.OnBackButtonPressed();
            }
            else {
                return true;
            }
        }
        
        private void SetarDados() {
            try {
                // The title comes from the global operation description, not from
                // optTP_Operacao_Atual.
                this.Title = "Selecione a " + (AppRest.Regras.Globais.Descricao_Tipo_Operacao).ToString();
                this.txtCodigo_Mesa_Comanda.BackgroundColor = Color.White;
                this.txtCodigo_Mesa_Comanda.Placeholder = (optTP_Operacao_Atual == AppRest.Regras.Globais.optTipo_Operacao.optTP_Mesa ? "Mesa" : "Comanda");
                // The pending-orders button is shown only when Modalidade_Atual is 1.
                this.cmdPedidos_Pendentes.IsVisible = (AppRest.Regras.Globais.Modalidade_Atual == 1);
                // This only changes the keyboard; typed letters are not rejected here.
                if (!AppRest.Regras.Globais.Ind_Permitir_Letras_Identificacao) {
                    this.txtCodigo_Mesa_Comanda.Keyboard = Keyboard.Numeric;
                }
            }
            catch (Exception ex) {
                this.DisplayAlert("Erro em [SetarDados]", ex.Message, "OK");
            }
        }
        
        /// <summary>
        /// Async void, so it catches its own exceptions. Every branch that does not return ends at
        /// the PushAsync to Pedido with the resolved record.
        /// </summary>
        private async void Buscar() {
            // Declaração de váriáveis.
            AppRest.Regras.clsDB_Mesa_Comanda oMesa_Comanda = new AppRest.Regras.clsDB_Mesa_Comanda();
            try {
                if (ValidaDados()) {
                    if (optTP_Operacao_Atual == AppRest.Regras.Globais.optTipo_Operacao.optTP_Mesa) {
                        // A mesa must already exist in the local list: the match is
                        // case-insensitive on the untrimmed text, the current store (Loja) and
                        // ID_Tipo 0.
                        oMesa_Comanda = AppRest.Regras.Globais.Listagem_Mesa_Comanda.Find(delegate(AppRest.Regras.clsDB_Mesa_Comanda f)
                        { return (f.Identificacao.ToUpper() == this.txtCodigo_Mesa_Comanda.Text.ToUpper())
                                    && (f.Loja == AppRest.Regras.Globais.Loja)
                                    && (f.ID_Tipo == 0); });
                        // Validação se mesa existe.
                        if (oMesa_Comanda == null) {
                            // A missing mesa stops here without navigating and puts focus back on
                            // the entry.
                            await this.DisplayAlert("ValbeDor", "Não foi encontrada nenhuma Mesa com essa identificação. Verifique.", "OK");
                            this.txtCodigo_Mesa_Comanda.Focus();
                            return;
                        }
                    }
                    else {
                        // Validação se so pode vender comanda em aberto.
                        if (AppRest.Regras.Globais.Ind_Obrigar_Vendas_Somente_Comanda_Em_Aberto) {
                            // Sincroniza as comandas em aberto.
                            await oSincronizacao.SincronizaPesquisar_Mesas_Comandas(this.txtCodigo_Mesa_Comanda.Text, 
                                                                                    2);
                            // Pesquisa a comanda em aberto.
                            oMesa_Comanda = AppRest.Regras.Globais.Listagem_Pesquisa_Mesas_Comandas.Find(delegate(AppRest.Regras.clsDB_Mesa_Comanda f)
                            {
                                // Searches Listagem_Pesquisa_Mesas_Comandas, which the preceding
                                // sync call fills with type 2, not the main Listagem_Mesa_Comanda.
                                return (f.Loja == AppRest.Regras.Globais.Loja)
                                        && (f.ID_Tipo == 2)
                                        && (f.Identificacao.ToUpper() == this.txtCodigo_Mesa_Comanda.Text.ToUpper());
                            });
                            // Validando se comanda foi encontrada.
                            if (oMesa_Comanda == null) {
                                // Validando se deseja criar.
                                if (await this.DisplayAlert("ValbeDor", "Comanda não encontrada.\r\nDeseja criar?", "Sim", "Não")) {
                                    // Creates the comanda through the sync service and then looks
                                    // it up in Listagem_Mesa_Comanda. Whatever that lookup returns
                                    // is passed on to Pedido.
                                    await oSincronizacao.SincronizaNova_Comanda_Pos_Definida(this.txtCodigo_Mesa_Comanda.Text);
                                    // Busca o objeto na lsita.
                                    oMesa_Comanda = AppRest.Regras.Globais.Listagem_Mesa_Comanda.Find(delegate(AppRest.Regras.clsDB_Mesa_Comanda f)
                                                    { return (f.Identificacao.ToUpper() == this.txtCodigo_Mesa_Comanda.Text.ToUpper())
                                                                && (f.Loja == AppRest.Regras.Globais.Loja)
                                                                && (f.ID_Tipo == 2); });
                                }
                                else {
                                    // Declining creation leaves the page as it is.
                                    return;
                                }
                            }
                        }
                        else {
                            // Pesquisa a comanda.
                            oMesa_Comanda = AppRest.Regras.Globais.Listagem_Mesa_Comanda.Find(delegate(AppRest.Regras.clsDB_Mesa_Comanda f)
                                            { return (f.Identificacao.ToUpper() == this.txtCodigo_Mesa_Comanda.Text.Trim().ToUpper())
                                                        && (f.Loja == AppRest.Regras.Globais.Loja)
                                                        && (f.ID_Tipo == 2); });
                            // Validação se não encontrou.
                            if (oMesa_Comanda == null) {
                                // Cria um objeto para comanda.
                                oMesa_Comanda = new AppRest.Regras.clsDB_Mesa_Comanda {
                                                        Loja = AppRest.Regras.Globais.Loja,
                                                        Identificacao = this.txtCodigo_Mesa_Comanda.Text.Trim(),
                                                        Quantidade_Limite_Pessoas = 1,
                                                        ID_Tipo = 2
                                                };
                                // grava o objeto.
                                AppRest.Regras.clsDB_Mesa_Comanda.Inserir(oMesa_Comanda);
                                // Adiciona a lista.
                                AppRest.Regras.Globais.Listagem_Mesa_Comanda.Add(oMesa_Comanda);
                            }
                        }
                    }
                    // If the comanda was not found in the main list, it has already been built
                    // locally, inserted with Inserir and added to that list. Later searches in
                    // this session will then find it.
                    await this.Navigation.PushAsync(new AppRest.Componentes.Pedido(oMesa_Comanda));
                }
            }
            catch (Exception ex) {
                // Shows the message and refocuses the entry so the user can retry without tapping.
                await this.DisplayAlert("Erro em [Buscar]", ex.Message, "OK");
                this.txtCodigo_Mesa_Comanda.Focus();
            }
            finally {
                // Only clears the local reference; the record stays in the global list.
                oMesa_Comanda = null;
            }
        }
        
        /// <summary>
        /// Shows an alert and returns false on failure; the alerts are not awaited, so the method
        /// returns at once. A numeric comanda such as "1000000" fails the limit, while "999999"
        /// passes. Mesa identifications and non-numeric text skip the limit.
        /// </summary>
        private bool ValidaDados() {
            bool retorno = false;
            try {
                // Validando se o campo de identificação foi preenchido.
                if (string.IsNullOrEmpty(this.txtCodigo_Mesa_Comanda.Text)) {
                    // Null and "" both fail; whitespace-only text passes this check.
                    this.DisplayAlert("ValbeDor", "Preencha a Identificação.", "OK");
                    return retorno;
                }
                // Validação se comanada maior que 5 caracteres.
                if ((optTP_Operacao_Atual == AppRest.Regras.Globais.optTipo_Operacao.optTP_Comanda)
                    && (AppRest.Regras.Util.IsNumeric(this.txtCodigo_Mesa_Comanda.Text))
                    && Convert.ToInt32(this.txtCodigo_Mesa_Comanda.Text) > 999999) {
                    // If Convert.ToInt32 throws, for example on a value beyond int range, the
                    // catch below shows the message and returns false instead.
                    this.DisplayAlert("ValbeDor", "O número da comanda deve ser menor que 999999.", "OK");
                    return retorno;
                }
                retorno = true;
                return retorno;
            }
            catch (Exception ex) {
                this.DisplayAlert("Erro em [ValidaDados]", ex.Message, "OK");
                return retorno;
            }
        }
        
        /// <summary>
        /// Buscar is async void and handles its own errors, so this handler does not wait for it to
        /// finish.
        /// </summary>
        private void txtCodigo_Mesa_Comanda_Completed(object sender, EventArgs e) {
            try {
                Buscar();
            }
            catch (Exception ex) {
                this.DisplayAlert("Erro em [txtCodigo_Mesa_Comanda_Completed]", ex.Message, "OK");
            }
        }
        
        /// <summary>
        /// After the user confirms, the steps run in order. The access check runs first. SAT
        /// validation runs only when Modalidade_Atual is 1. Pending orders are synced next.
        /// Products are synced after a second access check, and mesa/comanda locations after a
        /// third.
        /// </summary>
        private async void Sincronizar() {
            try {
                // Declining skips every step and leaves the page unchanged.
                if (await this.DisplayAlert("ValbeDor", "Deseja realmente sincronizar os pedidos pendentes?\r\nO procedimento pode demorar alguns segundos.", "Sim", "Não")) {
                    // Valida a conexão e o email.
                    await oSincronizacao.AcessoWebAPI(true, "");
                    // Validar se modalidade de cupom eletronico.
                    if (AppRest.Regras.Globais.Modalidade_Atual == 1)
                    {
                        // Sincroniza a validação do SAT.
                        await oSincronizacao.SincronizaValidacao_SAT(true);
                    }
                    // Metodo que sincroniza os pedidos pendetes.   
                    await oSincronizacao.SincronizaPedidos_Pendentes();
                    // Valida a conexão e o email.
                    await oSincronizacao.AcessoWebAPI(true, "");
                    // Metodo que sincroniza os produtos.
                    await oSincronizacao.SincronizaProdutos(null);
                    // Valida a conexão e o email.
                    await oSincronizacao.AcessoWebAPI(true, "");
                    // Metodo que sincroniza as localizações de mesas e comandas.
                    await oSincronizacao.SincronizaLocalizacoes_Mesas_Comandas(null);
                    // Rebuilds the toolbar item and clears the entry on the main thread, as
                    // OnAppearing does, because the awaited calls may have resumed elsewhere.
                    Device.BeginInvokeOnMainThread(() => {
                        // Atribuição do Toolbar Item de Sincronizacao.
                        this.ToolbarItems.RemoveAt(0);
                        this.ToolbarItems.Add(new Xamarin.Forms.ToolbarItem {
                            Icon = ((Xamarin.Forms.FileImageSource)(AppRest.Regras.Globais.imgSincronizar)),
                            Command = new Xamarin.Forms.Command(Sincronizar),
                        });
                        this.txtCodigo_Mesa_Comanda.Text = "";
                        this.txtCodigo_Mesa_Comanda.Focus();
                    });
                }
            }
            catch (Exception ex) {
                // Any failing step stops the chain, and the later syncs are not run.
                await this.DisplayAlert("Erro em [Sincronizar]", ex.Message, "OK");
            }
        }
        
        /// <summary>
        /// Opens the pending-orders page; its button is visible only when Modalidade_Atual is 1.
        /// </summary>
        private async void cmdPedidos_Pendentes_Clicked(object sender, EventArgs e) {
            try {
                // Pushes onto the same navigation stack, so returning runs OnAppearing and clears
                // the entry.
                await this.Navigation.PushAsync(new Pedidos_Pend());
            }
            catch (Exception ex) {
                await this.DisplayAlert("Erro em [cmdPedidos_Pendentes_Clicked]", ex.Message, "OK");
            }
        }
        
        /// <summary>
        /// Finds records of the current store and type whose identification contains the typed
        /// text. Contains is ordinal and case-sensitive. It goes straight to Pedido only for a
        /// single match that equals the text case-insensitively. Example: typing "1" with mesas "1"
        /// and "20" gives one exact match and opens Pedido. With "1", "10" and "11" it opens
        /// Pesq_Ident_Mesa.
        /// </summary>
        private async void cmdPesquisar_Clicked(object sender, EventArgs e) {
            // Declaração de Variáveis
            List<AppRest.Regras.clsDB_Mesa_Comanda> oListaMesaComanda = new List<AppRest.Regras.clsDB_Mesa_Comanda>();
            // -1 only marks "not set"; it is replaced before the search runs.
            long iID_Tipo = -1;
            try {
                // Validação se o texto não está vazio.
                if (!string.IsNullOrEmpty(this.txtCodigo_Mesa_Comanda.Text)) {
                    // Atribuindo o tipo.
                    iID_Tipo = (optTP_Operacao_Atual == AppRest.Regras.Globais.optTipo_Operacao.optTP_Mesa ? 0 : 2);
                    // Buscando as mesa ou comanda pelo texto digitado.
                    oListaMesaComanda = AppRest.Regras.Globais.Listagem_Mesa_Comanda.FindAll(delegate(AppRest.Regras.clsDB_Mesa_Comanda f) {
                        // The lambda captures iID_Tipo, which has already been set to 0 or 2.
                        return f.Loja == AppRest.Regras.Globais.Loja && f.ID_Tipo == iID_Tipo && f.Identificacao.Contains(this.txtCodigo_Mesa_Comanda.Text);
                    });
                    // Validação se encontrou algum e se o Texto é igual ao encontrado.
                    if ((oListaMesaComanda != null) && (oListaMesaComanda.Count == 1) && (this.txtCodigo_Mesa_Comanda.Text.ToUpper() == oListaMesaComanda[0].Identificacao.ToUpper())) {
                        await this.Navigation.PushAsync(new AppRest.Componentes.Pedido(oListaMesaComanda[0]));
                    }
                    else {
                        // Indo para tela de fich no caso so mais que um.
                        await this.Navigation.PushAsync(new Pesq_Ident_Mesa(this.txtCodigo_Mesa_Comanda.Text, optTP_Operacao_Atual));
                    }
                }
                else {
                    // Empty text shows an alert and navigates nowhere.
                    await this.DisplayAlert("TelvaRel", "Informe o texto que deseja pesquisar.", "OK");
                }
            }
            catch (Exception ex) {
                // Navigation errors are shown in an alert rather than escaping the async void
                // handler.
                await this.DisplayAlert("Erro em [cmdPesquisar_Clicked]", ex.Message, "OK");
            }
        }
    }
}
