/*
 * Runs the app end to end under xUnit, one fact per job a user does on its screens. Each fact
 * starts a Servidor that answers as the WebAPI and one or more Aparelho instances that run the
 * app. It drives the screens with command strings passed to Fazer and checks the screen text that
 * comes back. Some facts also check the device's SQLite file at Banco or what the Servidor returns
 * from Obter. An Aparelho built from another's Home starts on the same stored data, which is how
 * facts check what lasts between starts. Most facts first reach a company through Entrar.
 */
using Xunit;

namespace AppRest.Tests
{
    /// <summary>Each job the app's screens offer, run through the app as it starts on the device.</summary>
    public class Trabalhos
    {
        [Fact]
        public void Primeira_Abertura_Pede_A_WebAPI_E_Depois_Abre_O_Login()
        {
            // A using declaration keeps this server alive until the method ends, so it serves all
            // three starts below.
            using var oServidor = new Servidor();
            string sHome;
            using (var oAparelho = new Aparelho())
            {
                // Home is kept so the later starts reuse this device's stored data; with no URL
                // stored yet, the app opens on configuration.
                sHome = oAparelho.Home;
                Assert.StartsWith("# Configuração", oAparelho.Tela);
                // Confirming while the URL field is still empty is refused with a prompt.
                Assert.Contains("Informe a URL Base da WebAPI", oAparelho.Fazer("tap cmdConfirmar"));
                // The dialog is dismissed first; the address typed next is one where connecting
                // fails, as the following assertion expects.
                oAparelho.Fazer("answer OK", "type txtURL_WebAPI 127.0.0.1:9/");
                Assert.Contains("Não foi possível conectar a Internet.", oAparelho.Fazer("enter txtURL_WebAPI"));
            }
            // A new start on the same Home still lands on configuration, so the URL that failed to
            // connect was not kept.
            using (var oAparelho = new Aparelho(sHome))
            {
                Assert.StartsWith("# Configuração", oAparelho.Tela);
                // A reachable address, with a trailing slash, leads on to the login fields.
                Assert.Contains("txtNome:", oAparelho.Fazer("type txtURL_WebAPI " + oServidor.Endereco + "/", "tap cmdConfirmar"));
            }
            using (var oAparelho = new Aparelho(sHome))
            {
                // The third start goes straight to login, so the working URL was stored.
                Assert.Contains("cmdLogar: button: Entrar", oAparelho.Tela);
            }
        }

        [Fact]
        public void Configuracao_Aberta_Pelo_Login_Troca_A_WebAPI()
        {
            using var oServidor = new Servidor();
            using var oOutro = new Servidor();
            using var oAparelho = new Aparelho();
            // The address is typed without a trailing slash this time, and it is still accepted.
            oAparelho.Fazer("type txtURL_WebAPI " + oServidor.Endereco, "tap cmdConfirmar");

            // The configuration image on the login screen reopens configuration with the stored
            // address already filled in.
            Assert.Contains("txtURL_WebAPI: entry: \"" + oServidor.Endereco + "\"", oAparelho.Fazer("tap imgConfiguracao"));
            // Confirming the second server's address returns straight to login.
            Assert.Contains("cmdLogar", oAparelho.Fazer("type txtURL_WebAPI " + oOutro.Endereco, "tap cmdConfirmar"));

            // A fresh start on the same Home shows the second address, so the change was saved and
            // not only shown.
            using var oNovo = new Aparelho(oAparelho.Home);
            Assert.Contains("txtURL_WebAPI: entry: \"" + oOutro.Endereco + "\"", oNovo.Fazer("tap imgConfiguracao"));
        }

        [Fact]
        public void Login_Confere_O_Usuario_E_Sincroniza_Tudo()
        {
            using var oServidor = new Servidor();
            using var oAparelho = new Aparelho();
            oAparelho.Fazer("type txtURL_WebAPI " + oServidor.Endereco, "tap cmdConfirmar", "type txtNome joao", "type txtSenha errada");
            // A known name with the wrong password gets the same not-found message as an unknown
            // user.
            Assert.Contains("Não foi encontrado nenhum usuário com o Nome e Senha informados", oAparelho.Fazer("tap cmdLogar"));

            oAparelho.Fazer("answer OK", "type txtNome CAIXA", "type txtSenha 789");
            // These credentials match, but the user has no waiter linked, so login stops with a
            // message.
            Assert.Contains("não possui garçom vinculado", oAparelho.Fazer("tap cmdLogar"));
            oAparelho.Fazer("answer OK");
            using (var oBanco = new SQLite.SQLiteConnection(oAparelho.Banco))
            {
                // The refused login must leave no row for ID 3 in the local user table.
                Assert.Equal(0, oBanco.ExecuteScalar<int>("select count(*) from clsDB_Usuario where ID = ?", 3));
            }

            // The wait step holds until company selection appears, so the list is read only after
            // login has finished.
            oAparelho.Fazer("type txtNome maria", "type txtSenha m456", "tap cmdLogar", "wait Selecione a Empresa");
            // Linhas gives each list row as one string of its views joined by " | "; both
            // companies show the same image.
            Assert.Equal(new[] { "image: Restaurante.png | label: Restaurante Centro", "image: Restaurante.png | label: Restaurante Praia" }, oAparelho.Linhas("lstEmpresas"));
            using (var oBanco = new SQLite.SQLiteConnection(oAparelho.Banco))
            {
                // After login the local database already holds 12 products and 6 observation rows
                // for tables.
                Assert.Equal(12, oBanco.ExecuteScalar<int>("select count(*) from clsDB_Produto"));
                Assert.Equal(6, oBanco.ExecuteScalar<int>("select count(*) from clsDB_Produto_Observacao_Mesa"));
            }

            using var oOutro = new Aparelho(oAparelho.Home);
            // M456 is refused although m456 worked above, so the password check tells upper and
            // lower case apart.
            Assert.Contains("Não foi encontrado nenhum usuário", oOutro.Fazer("type txtNome maria", "type txtSenha M456", "tap cmdLogar"));
        }

        [Fact]
        public void Empresa_Sem_Tipo_De_Operacao_Fica_E_A_Outra_Segue()
        {
            using var oServidor = new Servidor();
            using var oAparelho = new Aparelho();
            // Entrar logs in and picks the named company, then returns the screen text that
            // follows.
            Assert.Contains("não possuí um Tipo de Operação", oAparelho.Entrar(oServidor, "Restaurante Sem Operação"));
            // Dismissing the message leaves the user on company selection, so another company can
            // be tried.
            Assert.StartsWith("# Selecione a Empresa", oAparelho.Fazer("answer OK"));
            // Linha finds the row number of the entry holding the text, so the right company is
            // picked wherever it sits in the list.
            Assert.StartsWith("# Tipo de Operação", oAparelho.Fazer("row lstEmpresas " + oAparelho.Linha("lstEmpresas", "Restaurante Centro")));
        }

        [Fact]
        public void Operacao_Leva_A_Mesa_A_Comanda_Ou_A_Escolha()
        {
            using var oServidor = new Servidor();
            using var oAparelho = new Aparelho();
            oAparelho.Entrar(oServidor, "Restaurante Centro");
            // Mesas opens an empty identification field marked (Mesa).
            Assert.Contains("txtCodigo_Mesa_Comanda: entry: \"\" (Mesa)", oAparelho.Fazer("tap Mesas"));
            Assert.StartsWith("# Selecione a Mesa", oAparelho.Fazer("back"));

            // Each operation type is tried from a new start on the same Home, with a fresh login
            // each time.
            using var oComandas = new Aparelho(oAparelho.Home);
            oComandas.Entrar(oServidor, "Restaurante Centro");
            Assert.Contains("txtCodigo_Mesa_Comanda: entry: \"\" (Comanda)", oComandas.Fazer("tap Comandas"));

            using var oAmbas = new Aparelho(oAparelho.Home);
            oAmbas.Entrar(oServidor, "Restaurante Centro");
            // Mesas e Comandas puts a choice screen first, and back from either kind returns to
            // that choice.
            Assert.StartsWith("# Mesa ou Comanda", oAmbas.Fazer("tap Mesas e Comandas"));
            Assert.StartsWith("# Mesa ou Comanda", oAmbas.Fazer("back"));
            Assert.Contains("(Comanda)", oAmbas.Fazer("tap Comanda"));
            Assert.StartsWith("# Mesa ou Comanda", oAmbas.Fazer("back"));
        }

        [Fact]
        public void Identificacao_Da_Mesa()
        {
            using var oServidor = new Servidor();
            using var oAparelho = new Aparelho();
            oAparelho.Entrar(oServidor, "Restaurante Centro");
            // No pending-orders button appears for tables in this company.
            Assert.DoesNotContain("Pedidos Pendentes", oAparelho.Fazer("tap Mesas"));
            // An empty identification is refused before any lookup message.
            Assert.Contains("Preencha a Identificação.", oAparelho.Fazer("enter txtCodigo_Mesa_Comanda"));
            oAparelho.Fazer("answer OK", "type txtCodigo_Mesa_Comanda 99");
            // Table 99 does not exist, so it is reported as not found.
            Assert.Contains("Não foi encontrada nenhuma Mesa", oAparelho.Fazer("enter txtCodigo_Mesa_Comanda"));
            oAparelho.Fazer("answer OK", "type txtCodigo_Mesa_Comanda 1", "enter txtCodigo_Mesa_Comanda");
            // Table 1 exists, so its order screen opens; the wait lets it finish loading.
            Assert.StartsWith("# Mesa 1", oAparelho.Fazer("wait cmdConfirmar_Adicionar_Produtos"));
        }

        [Fact]
        public void Identificacao_Da_Comanda_Local_Ou_Aberta_No_Servidor()
        {
            using var oServidor = new Servidor();
            using var oAparelho = new Aparelho();
            oAparelho.Entrar(oServidor, "Restaurante Centro");
            oAparelho.Fazer("tap Comandas", "type txtCodigo_Mesa_Comanda 1000000");
            // 1000000 is one over the limit named in the message, so it is refused.
            Assert.Contains("O número da comanda deve ser menor que 999999.", oAparelho.Fazer("enter txtCodigo_Mesa_Comanda"));
            // In this company an unknown comanda, 777, opens at once with no prompt.
            oAparelho.Fazer("answer OK", "type txtCodigo_Mesa_Comanda 777", "enter txtCodigo_Mesa_Comanda");
            Assert.StartsWith("# Comanda 777", oAparelho.Fazer("wait cmdConfirmar_Adicionar_Produtos"));
            // The server's list for company 001 still lacks 777, so the comanda exists only on the
            // device.
            Assert.DoesNotContain("\"777\"", oServidor.Obter("mesas_comandas/{token}/001"));
            // The number is typed again with a leading space; opening it again must not add a
            // second local row.
            oAparelho.Fazer("back", "type txtCodigo_Mesa_Comanda  777", "enter txtCodigo_Mesa_Comanda", "wait cmdConfirmar_Adicionar_Produtos");
            using (var oBanco = new SQLite.SQLiteConnection(oAparelho.Banco))
            {
                // After two openings and the padded retype there is exactly one local row for 777.
                Assert.Equal(1, oBanco.ExecuteScalar<int>("select count(*) from clsDB_Mesa_Comanda where Identificacao = ?", "777"));
            }

            using var oPraia = new Aparelho(oAparelho.Home);
            oPraia.Entrar(oServidor, "Restaurante Praia");
            // Abrir returns the order screen, and Replace swaps its header for the screen shown
            // after back, so one Contains sees text from both screens; comandas here offer Pedidos
            // Pendentes.
            Assert.Contains("cmdPedidos_Pendentes: button: Pedidos Pendentes", oPraia.Abrir("Comandas", "200").Replace("# Comanda 200", oPraia.Fazer("back")));
            oPraia.Fazer("type txtCodigo_Mesa_Comanda 888");
            // For this company an unknown comanda brings a question instead of opening at once.
            Assert.Contains("Comanda não encontrada.", oPraia.Fazer("enter txtCodigo_Mesa_Comanda"));
            oPraia.Fazer("answer Sim");
            // Answering Sim creates comanda 888 and opens its order screen.
            Assert.StartsWith("# Comanda 888", oPraia.Fazer("wait cmdConfirmar_Adicionar_Produtos"));
            // Answering Sim also created 888 on the server for company 002.
            Assert.Contains("\"888\"", oServidor.Obter("mesas_comandas/{token}/002"));
        }

        [Fact]
        public void Pesquisa_De_Mesas_No_Servidor()
        {
            using var oServidor = new Servidor();
            using var oAparelho = new Aparelho();
            oAparelho.Entrar(oServidor, "Restaurante Centro");
            // Searching with the field empty is refused.
            Assert.Contains("Informe o texto que deseja pesquisar.", oAparelho.Fazer("tap Mesas", "tap cmdPesquisar"));
            oAparelho.Fazer("answer OK", "type txtCodigo_Mesa_Comanda 7", "tap cmdPesquisar");
            // A search with a single match, 7, opens that table directly.
            Assert.StartsWith("# Mesa 7", oAparelho.Fazer("wait cmdConfirmar_Adicionar_Produtos"));

            // The text 1 matches tables 10 and 1, so a list appears instead; the wait lets it
            // fill.
            oAparelho.Fazer("back", "type txtCodigo_Mesa_Comanda 1", "tap cmdPesquisar", "wait label: 10");
            Assert.Equal(new[] { "label: 10", "label: 1" }, oAparelho.Linhas("lstMesas_Comandas"));
            // Rows count from 1, so row 1 is the first entry, label 10, and table 10 opens.
            oAparelho.Fazer("row lstMesas_Comandas 1");
            Assert.StartsWith("# Mesa 10", oAparelho.Fazer("wait cmdConfirmar_Adicionar_Produtos"));
        }

        [Fact]
        public void Pedido_Escolhe_Produtos_Precos_E_Complementos()
        {
            using var oServidor = new Servidor();
            using var oAparelho = new Aparelho();
            oAparelho.Entrar(oServidor, "Restaurante Centro");
            oAparelho.Abrir("Mesas", "1");
            // The product list shows each unit price in reais with a comma for decimals.
            Assert.Contains("Coca-Cola Lata | label: Unitário: R$ 5,00", oAparelho.Tela);
            Assert.Contains("Guaraná Lata | label: Unitário: R$ 5,50", oAparelho.Tela);
            Assert.Contains("Picanha | label: Unitário: R$ 79,90", oAparelho.Tela);
            Assert.DoesNotContain("Suco de Uva", oAparelho.Tela);
            // Feijoada is listed only on Wednesdays and Saturdays; the expected value follows
            // today's date, so the fact passes on any day.
            Assert.Equal(DateTime.Today.DayOfWeek is DayOfWeek.Wednesday or DayOfWeek.Saturday, oAparelho.Tela.Contains("Feijoada"));
            // Confirming with every quantity still at zero is refused.
            Assert.Contains("Não há itens para serem adicionados ao Pedido.", oAparelho.Fazer("tap cmdConfirmar_Adicionar_Produtos"));

            oAparelho.Fazer("answer OK", "tap Bebidas");
            // Bebidas shows three products and Sucos only one.
            Assert.Equal(3, oAparelho.Linhas("lstProdutos").Count);
            oAparelho.Fazer("tap Sucos");
            Assert.Contains("Suco de Laranja", Assert.Single(oAparelho.Linhas("lstProdutos")));
            // Search matches the product code, 201, as well as names, and ESPAG finds Espaguete
            // whatever the case.
            oAparelho.Fazer("type txtPesquisa 201");
            Assert.Contains("Picanha", Assert.Single(oAparelho.Linhas("lstProdutos")));
            oAparelho.Fazer("type txtPesquisa ESPAG");
            Assert.Contains("Espaguete", Assert.Single(oAparelho.Linhas("lstProdutos")));
            oAparelho.Fazer("tap Todos");

            // Quantidade sets a product's count and returns the screen, so the line total reads 2
            // × 79,90 = 159,80.
            string sTela = oAparelho.Quantidade("Picanha", 2);
            Assert.True(sTela.Contains("Picanha | label: Unitário: R$ 79,90 | label: Total: R$ 159,80"), sTela);
            // The first observation group allows one pick, so a second pick is refused.
            oAparelho.Fazer("row lstProdutos " + oAparelho.Linha("lstProdutos", "Picanha"), "row lstObservacoes 1");
            Assert.Contains("Você atingiu o limite", oAparelho.Fazer("row lstObservacoes 2"));
            // The Acompanhamento group allows two picks and refuses a third.
            oAparelho.Fazer("answer OK", "tap Acompanhamento", "row lstObservacoes 1", "row lstObservacoes 2");
            Assert.Contains("Você atingiu o limite", oAparelho.Fazer("row lstObservacoes 3"));
            oAparelho.Fazer("answer OK", "tab Complementos", "row lstComplementos 1", "tab Texto", "type txtTexto_Complementar sem sal", "tap cmdConfirmar_Texto_Complementar");
            // Farofa Extra adds 4,00 per unit, so 2 × (79,90 + 4,00) = 167,80; the line also lists
            // both groups' picks and the free text.
            Assert.Contains("Picanha | label: Unitário: R$ 79,90 | label: Total: R$ 167,80 | label: Farofa Extra | label: Acompanhamento: Arroz / Fritas / Ponto: Mal Passada | label: sem sal", oAparelho.Tela);

            // Confirming moves the item into the order and sets the product line back to 0.
            Assert.Contains("Picanha | label: Unitário: R$ 79,90 | label: Total: R$ 0,00 | stepper: 0", oAparelho.Fazer("tap cmdConfirmar_Adicionar_Produtos"));
            oAparelho.Fazer("tab Conferir");
            // Conferir holds one line with quantity, code, price, total and everything chosen.
            Assert.Equal("label: 2 x | label: (201) | label: Picanha | label: Unitário: R$ 79,90 | label: Total: R$ 167,80 | label: Farofa Extra | label: Acompanhamento: Arroz / Fritas / Ponto: Mal Passada | label: sem sal",
                         Assert.Single(oAparelho.Linhas("lstItens_Pedido_Atual")));
        }

        [Fact]
        public void Conferir_Altera_Quantidade_Complementos_E_Exclui()
        {
            using var oServidor = new Servidor();
            using var oAparelho = new Aparelho();
            oAparelho.Entrar(oServidor, "Restaurante Centro");
            oAparelho.Abrir("Mesas", "2");
            oAparelho.Quantidade("Coca-Cola Lata", 1);
            oAparelho.Quantidade("Picanha", 2);
            oAparelho.Fazer("row lstProdutos " + oAparelho.Linha("lstProdutos", "Picanha"), "tab Complementos", "row lstComplementos 1", "tap cmdConfirmar_Complementos",
                            "tap cmdConfirmar_Adicionar_Produtos", "tab Conferir");

            // This row number is reused for every later action on Picanha.
            int iPicanha = oAparelho.Linha("lstItens_Pedido_Atual", "Picanha");
            // Tapping a line in Conferir opens an action sheet of choices.
            Assert.Contains("action sheet", oAparelho.Fazer("row lstItens_Pedido_Atual " + iPicanha));
            oAparelho.Fazer("answer Alterar Quantidade", "step lstItem_Alterar_Quantidade 1 3", "tap cmdConfirmar");
            // Setting 3 keeps the complement per unit, so 3 × (79,90 + 4,00) = 251,70.
            Assert.Contains("3 x | label: (201) | label: Picanha | label: Unitário: R$ 79,90 | label: Total: R$ 251,70", oAparelho.Tela);

            oAparelho.Fazer("row lstItens_Pedido_Atual " + iPicanha, "answer Alterar Quantidade", "step lstItem_Alterar_Quantidade 1 0");
            // A quantity of 0 is refused on confirm.
            Assert.Contains("A quantidade do item deve ser maior que 0.", oAparelho.Fazer("tap cmdConfirmar"));
            oAparelho.Fazer("answer OK", "step lstItem_Alterar_Quantidade 1 1", "tap cmdConfirmar");

            // Alterar Complementos reopens the tabbed editor on Observações.
            Assert.Contains("tabs: [Observações] | Complementos | Texto", oAparelho.Fazer("row lstItens_Pedido_Atual " + iPicanha, "answer Alterar Complementos"));
            oAparelho.Fazer("tab Complementos", "row lstComplementos 2", "tap cmdConfirmar_Complementos");
            // 83,40 − 79,90 = 3,50, the second complement's price, so Farofa Extra's 4,00 is no
            // longer in the total.
            Assert.Contains("1 x | label: (201) | label: Picanha | label: Unitário: R$ 79,90 | label: Total: R$ 83,40 | label: Queijo Ralado", oAparelho.Tela);

            oAparelho.Fazer("row lstItens_Pedido_Atual " + oAparelho.Linha("lstItens_Pedido_Atual", "Coca-Cola"), "answer Excluir");
            // Excluir removes Coca-Cola and leaves Picanha as the only line.
            Assert.Contains("Picanha", Assert.Single(oAparelho.Linhas("lstItens_Pedido_Atual")));
        }

        [Fact]
        public void Enviar_Grava_E_Sincroniza_Ou_Deixa_Pendente()
        {
            // This is not a using declaration, because the server is disposed partway through to
            // cut the connection.
            var oServidor = new Servidor();
            using var oAparelho = new Aparelho();
            oAparelho.Entrar(oServidor, "Restaurante Centro");
            oAparelho.Abrir("Mesas", "3");
            // Sending an order with no items is refused.
            Assert.Contains("O pedido atual não possuí itens.", oAparelho.Fazer("tab Conferir", "tap cmdEnviar_Pedido"));
            oAparelho.Fazer("answer OK", "tab Produtos");
            oAparelho.Quantidade("Coca-Cola Lata", 2);
            Assert.Contains("Pedido gravado e sincronizado com sucesso.", oAparelho.Fazer("tap cmdConfirmar_Adicionar_Produtos", "tab Conferir", "tap cmdEnviar_Pedido"));
            // After a synced send the app returns to table selection.
            Assert.StartsWith("# Selecione a Mesa", oAparelho.Fazer("answer OK"));
            // The sale reached the server for table 3 of company 001.
            Assert.Contains("\"Descricao_Produto\":\"Coca-Cola Lata\"", oServidor.Obter("produtos_vendidos_v2/{token}/001/3/0"));

            oAparelho.Abrir("Mesas", "4");
            oAparelho.Quantidade("Guaraná Lata", 1);
            oAparelho.Fazer("tap cmdConfirmar_Adicionar_Produtos", "tab Conferir");
            oServidor.Dispose();
            // With the server gone, the order is saved on the device, the sync failure is shown
            // next, and then the toolbar shows the pending icon.
            Assert.Contains("Pedido gravado no celular com sucesso.", oAparelho.Fazer("tap cmdEnviar_Pedido"));
            Assert.Contains("Pedido não sincronizado: Não foi possível conectar a Internet.", oAparelho.Fazer("answer OK"));
            Assert.Contains("tool 1: Sincronizar_Pendente.png", oAparelho.Fazer("answer OK"));

            // A new server and a device with no earlier Home start from scratch.
            using var oPraia = new Servidor();
            using var oReserva = new Aparelho();
            oReserva.Entrar(oPraia, "Restaurante Praia");
            // Comanda 200 in Praia has only Produtos and Conferir tabs, with no Total.
            Assert.Contains("tabs: [Produtos] | Conferir\n", oReserva.Abrir("Comandas", "200"));
            oReserva.Quantidade("Picanha", 1);
            Assert.Contains("tool 1: Sincronizar_Pendente.png", oReserva.Fazer("tap cmdConfirmar_Adicionar_Produtos", "tab Conferir", "tap cmdEnviar_Pedido"));
            // Its order stays pending, and the server lists no sales for comanda 200.
            Assert.Equal("[]", oPraia.Obter("produtos_vendidos_v2/{token}/002/200/2"));

            using var oAmbas = new Aparelho();
            // The same server, but for Centro through Mesas e Comandas, syncs at once and returns
            // to the choice screen.
            oAmbas.Entrar(oPraia, "Restaurante Centro");
            oAmbas.Fazer("tap Mesas e Comandas");
            oAmbas.Abrir("Mesa", "6");
            oAmbas.Quantidade("Coca-Cola Lata", 1);
            Assert.Contains("Pedido gravado e sincronizado com sucesso.", oAmbas.Fazer("tap cmdConfirmar_Adicionar_Produtos", "tab Conferir", "tap cmdEnviar_Pedido"));
            Assert.StartsWith("# Mesa ou Comanda", oAmbas.Fazer("answer OK"));
        }

        [Fact]
        public void Total_Mostra_Vendidos_E_Pendentes_E_Fecha_A_Mesa()
        {
            var oServidor = new Servidor();
            // The port is kept so a new server can answer at the address the device has stored.
            int iPorta = oServidor.Porta;
            using var oAparelho = new Aparelho();
            oAparelho.Entrar(oServidor, "Restaurante Centro");
            oAparelho.Abrir("Mesas", "5");
            oAparelho.Quantidade("Coca-Cola Lata", 1);
            oAparelho.Fazer("tap cmdConfirmar_Adicionar_Produtos", "tab Conferir");
            oServidor.Dispose();
            // With the server stopped, the order stays pending; the two OKs dismiss the saved and
            // failure dialogs.
            oAparelho.Fazer("tap cmdEnviar_Pedido", "answer OK", "answer OK");
            oServidor = new Servidor(iPorta);

            oAparelho.Abrir("Mesas", "5");
            // Total shows server and pending items together: Guaraná 2 × 5,50 was not ordered in
            // this fact, and Coca-Cola 1 × 5,00 is the pending one.
            oAparelho.Fazer("tab Total", "wait Situação: Ocupada");
            Assert.Equal(new[] { "label: 1 x | label: (101) | label: Coca-Cola Lata | label: Unitário: R$ 5,00 | label: Total: R$ 5,00",
                                 "label: 2 x | label: (102) | label: Guaraná Lata | label: Unitário: R$ 5,50 | label: Total: R$ 11,00" },
                         oAparelho.Linhas("lstItens_Pedido_Total"));
            // After a pull, the summary is 1 + 2 = 3 items and 5,00 + 11,00 = 16,00.
            Assert.Contains("Quantidade: 3   Total: R$ 16,00", oAparelho.Fazer("pull lstItens_Pedido_Total"));
            // Row 2, already sold on the server, offers no action sheet.
            Assert.DoesNotContain("action sheet", oAparelho.Fazer("row lstItens_Pedido_Total 2"));
            oAparelho.Fazer("row lstItens_Pedido_Total 1", "answer Alterar Quantidade", "step lstItem_Alterar_Quantidade 1 2", "tap cmdConfirmar");
            // Row 1, the pending Coca-Cola, is changed to 2, giving 4 items and 10,00 + 11,00 =
            // 21,00.
            Assert.Contains("Quantidade: 4   Total: R$ 21,00", oAparelho.Fazer("wait Quantidade: 4"));

            oAparelho.Fazer("tap cmdInformar_CPF_CNPJ", "type txtCPF_CNPJ 11.222.333/0001-80");
            // The two numbers differ only in the last check digit; the first is refused.
            Assert.Contains("Informe um CPF ou CNPJ válido", oAparelho.Fazer("enter txtCPF_CNPJ"));
            // The second is accepted, and the Total tab stays open.
            Assert.Contains("tabs: Produtos | Conferir | [Total]", oAparelho.Fazer("answer OK", "type txtCPF_CNPJ 11.222.333/0001-81", "enter txtCPF_CNPJ"));

            // Closing asks first, and Cancelar leaves the table Ocupada.
            Assert.Contains("Oferecer sobremesa", oAparelho.Fazer("tap cmdFechar_Mesa_Comanda"));
            Assert.Contains("Situação: Ocupada", oAparelho.Fazer("answer Cancelar"));
            oAparelho.Fazer("tap cmdFechar_Mesa_Comanda");
            Assert.StartsWith("# Selecione a Mesa", oAparelho.Fazer("answer OK"));
            // Confirming marks the table Em Fechamento on the server and sends the pending
            // Coca-Cola with quantity 2 at 5.
            Assert.Equal("Em Fechamento", oServidor.Obter("situacao_mesa_comanda/{token}/001/5/0"));
            Assert.Contains("\"Quantidade\":2,\"Unitario\":5", oServidor.Obter("produtos_vendidos_v2/{token}/001/5/0"));
            // It is disposed by hand because the variable was reassigned above.
            oServidor.Dispose();
        }

        [Fact]
        public void Pedidos_Pendentes_Filtra_Exclui_E_Sincroniza()
        {
            using var oServidor = new Servidor();
            using var oAparelho = new Aparelho();
            oAparelho.Entrar(oServidor, "Restaurante Praia");
            oAparelho.Abrir("Comandas", "200");
            oAparelho.Quantidade("Coca-Cola Lata", 2);
            oAparelho.Quantidade("Picanha", 1);
            // In Praia this send stays pending, giving two lines for comanda 200.
            oAparelho.Fazer("tap cmdConfirmar_Adicionar_Produtos", "tab Conferir", "tap cmdEnviar_Pedido");
            oAparelho.Fazer("type txtCodigo_Mesa_Comanda 888", "enter txtCodigo_Mesa_Comanda", "answer Sim", "wait cmdConfirmar_Adicionar_Produtos");
            oAparelho.Quantidade("Picanha", 3);
            // Comanda 888 is created and its order is also left pending, so three lines wait in
            // total.
            oAparelho.Fazer("tap cmdConfirmar_Adicionar_Produtos", "tab Conferir", "tap cmdEnviar_Pedido");

            oAparelho.Fazer("tap Pedidos Pendentes");
            Assert.Equal(3, oAparelho.Linhas("lstPedidos_Pendentes").Count);
            // The first line is 888's order of 3 Picanha.
            Assert.All(oAparelho.Linhas("lstPedidos_Pendentes").Take(1), l => Assert.StartsWith("label: (888) -  | label: 3 x  | label: Picanha", l));
            oAparelho.Fazer("type txtPesquisa 200");
            // Filtering by 200 keeps that comanda's two lines.
            Assert.Equal(2, oAparelho.Linhas("lstPedidos_Pendentes").Count);
            oAparelho.Fazer("type txtPesquisa pica");
            // Filtering by "pica" keeps both Picanha lines.
            Assert.Equal(2, oAparelho.Linhas("lstPedidos_Pendentes").Count);
            // Typing with no text clears the filter.
            oAparelho.Fazer("type txtPesquisa");

            // Tapping a pending line asks before deleting it.
            Assert.Contains("Deseja realmente excluir o item selecionado?", oAparelho.Fazer("row lstPedidos_Pendentes 1"));
            oAparelho.Fazer("answer Sim");
            Assert.DoesNotContain("(888)", oAparelho.Tela);
            using (var oBanco = new SQLite.SQLiteConnection(oAparelho.Banco))
            {
                // One order is left locally, so 888's order is gone and comanda 200's two lines
                // are one order.
                Assert.Equal(1, oBanco.ExecuteScalar<int>("select count(*) from clsDB_Pedido"));
            }

            oServidor.Dados.Caixa_Aberto = false;
            // Dados holds the server's state; with the till closed the sync is refused.
            Assert.Contains("O caixa encontra-se fechado!", oAparelho.Fazer("tool 1", "answer Sim"));
            oAparelho.Fazer("answer OK");
            // Both lines stay after the refused sync.
            Assert.Equal(2, oAparelho.Linhas("lstPedidos_Pendentes").Count);

            oServidor.Dados.Caixa_Aberto = true;
            oAparelho.Fazer("tool 1", "answer Sim");
            // With the till open again, the sync empties the list and the toolbar icon turns to
            // synced.
            Assert.Empty(oAparelho.Linhas("lstPedidos_Pendentes"));
            Assert.Contains("tool 1: Sincronizado.png", oAparelho.Tela);
            // Comanda 200's Picanha is now on the server.
            Assert.Contains("\"Descricao_Produto\":\"Picanha\"", oServidor.Obter("produtos_vendidos_v2/{token}/002/200/2"));
        }

        [Fact]
        public void Sincronizar_Pela_Barra_Envia_Os_Pendentes()
        {
            using var oServidor = new Servidor();
            using var oAparelho = new Aparelho();
            oAparelho.Entrar(oServidor, "Restaurante Praia");
            oAparelho.Abrir("Comandas", "200");
            oAparelho.Quantidade("Coca-Cola Lata", 1);
            Assert.Contains("tool 1: Sincronizar_Pendente.png", oAparelho.Fazer("tap cmdConfirmar_Adicionar_Produtos", "tab Conferir", "tap cmdEnviar_Pedido"));
            // The toolbar button asks for confirmation before syncing.
            Assert.Contains("Deseja realmente sincronizar os pedidos pendentes?", oAparelho.Fazer("tool 1"));
            Assert.Contains("tool 1: Sincronizado.png", oAparelho.Fazer("answer Sim"));
            Assert.Contains("Coca-Cola Lata", oServidor.Obter("produtos_vendidos_v2/{token}/002/200/2"));

            using var oAmbas = new Aparelho(oAparelho.Home);
            oAmbas.Entrar(oServidor, "Restaurante Praia");
            oAmbas.Fazer("tap Mesas e Comandas");
            oAmbas.Abrir("Mesa", "2");
            oAmbas.Quantidade("Picanha", 1);
            oAmbas.Fazer("tap cmdConfirmar_Adicionar_Produtos", "tab Conferir", "tap cmdEnviar_Pedido");
            // A Praia table reached through Mesas e Comandas also stays pending, back on the
            // choice screen.
            Assert.Contains("# Mesa ou Comanda\ntool 1: Sincronizar_Pendente.png", oAmbas.Tela);
            Assert.Contains("tool 1: Sincronizado.png", oAmbas.Fazer("tool 1", "answer Sim"));
            // The toolbar sync sends it to the server under table 2.
            Assert.Contains("Picanha", oServidor.Obter("produtos_vendidos_v2/{token}/002/2/0"));
        }
    }
}
