using AppRest.Regras;
using Xunit;

namespace AppRest.Tests
{
    /// <summary>The rules the jobs rest on, through the app's own classes.</summary>
    public class Regras
    {
        [Fact]
        public void CPF_E_CNPJ_Conferem_Os_Digitos()
        {
            // 52998224725 passes both CPF check digits (295 × 10 mod 11 = 2, then 347 × 10 mod 11
            // = 5), so changing the last digit to 4 must fail.
            Assert.True(Util.ValidaCPF("52998224725"));
            Assert.False(Util.ValidaCPF("52998224724"));
            // By the standard CPF arithmetic, 11111111111 has correct check digits (540 mod 11 = 1
            // and 650 mod 11 = 1), so refusing it needs a test beyond the digits.
            Assert.False(Util.ValidaCPF("11111111111"));
            Assert.False(Util.ValidaCPF("5299822472"));
            Assert.True(Util.ValidaCNPJ("11222333000181"));
            Assert.False(Util.ValidaCNPJ("11222333000180"));
            // A letter in place of the last check digit must be refused, not just miscounted.
            Assert.False(Util.ValidaCNPJ("1122233300018A"));
        }

        [Fact]
        public void IsNumeric_Aceita_So_Um_Inteiro_Inteiro()
        {
            Assert.True(Util.IsNumeric("120"));
            Assert.True(Util.IsNumeric("-3"));
            Assert.False(Util.IsNumeric("12a"));
            // A leading space is refused, so the input is not trimmed before checking.
            Assert.False(Util.IsNumeric(" 12"));
            Assert.False(Util.IsNumeric(""));
            Assert.False(Util.IsNumeric(null));
            // Eleven nines are all digits but exceed the 32-bit int maximum of 2147483647, so the
            // value itself is bounded, not only its characters.
            Assert.False(Util.IsNumeric("99999999999"));
        }

        /// <summary>
        /// Indexed by (int)DayOfWeek, which runs from Sunday = 0 to Saturday = 6, so the order must
        /// stay as it is; each name completes a property name such as Ind_Exibir_Terca.
        /// </summary>
        static readonly string[] Dias = { "Domingo", "Segunda", "Terca", "Quarta", "Quinta", "Sexta", "Sabado" };

        /// <summary>
        /// Builds a record through reflection, so T must have a long property ID and bool
        /// properties named by the prefix plus a day and plus Feriado. A missing name makes
        /// GetProperty return null and SetValue throw. Example: ("Ind_Exibir_", 2, Tuesday, true)
        /// sets ID 2, Ind_Exibir_Terca and Ind_Exibir_Feriado.
        /// </summary>
        static T Marcado<T>(string sPrefixo, long iID, DayOfWeek oDia, bool bFeriado) where T : new()
        {
            var oRegistro = new T();
            typeof(T).GetProperty("ID").SetValue(oRegistro, iID);
            typeof(T).GetProperty(sPrefixo + Dias[(int)oDia]).SetValue(oRegistro, true);
            typeof(T).GetProperty(sPrefixo + "Feriado").SetValue(oRegistro, bFeriado);
            return oRegistro;
        }

        [Fact]
        public void Produtos_E_Grupos_Do_Dia_Seguem_O_Dia_Da_Semana_E_Os_Feriados()
        {
            DateTime dHoje = DateTime.Today;
            // The weekday after today, wrapping Saturday (6) to Sunday (0), so record 2 can be
            // offered today only through its holiday flag.
            DayOfWeek oOutro_Dia = (DayOfWeek)(((int)dHoje.DayOfWeek + 1) % 7);
            Globais.UF_Empresa_Atual = "SP";
            Globais.Cidade_Empresa_Atual = "Santos";
            Globais.Listagem_Produtos = new List<clsDB_Produto> { Marcado<clsDB_Produto>("Ind_Exibir_", 1, dHoje.DayOfWeek, false), Marcado<clsDB_Produto>("Ind_Exibir_", 2, oOutro_Dia, true) };
            Globais.Listagem_Grupos_Subgrupos = new List<clsDB_Grupos_Subgrupos> { Marcado<clsDB_Grupos_Subgrupos>("Ind_Aparece_", 1, dHoje.DayOfWeek, false), Marcado<clsDB_Grupos_Subgrupos>("Ind_Aparece_", 2, oOutro_Dia, true) };

            // Both holidays fall on today but neither applies to SP/Santos: one is in another
            // state, the other in another city of SP. So only record 1, marked for today's
            // weekday, is offered.
            Globais.Listagem_Feriados = new List<clsDB_Feriado> { new clsDB_Feriado { Dia = dHoje.Day, Mes = dHoje.Month, UF = "RJ", Cidade = "" }, new clsDB_Feriado { Dia = dHoje.Day, Mes = dHoje.Month, UF = "SP", Cidade = "Campinas" } };
            Globais.Carrega_Lista_Produtos_Dia();
            Globais.Carrega_Lista_Grupos_Subgrupos_Dia();
            Assert.Equal(new long[] { 1 }, Globais.Listagem_Produtos_Dia.Select(p => p.ID));
            Assert.Equal(new long[] { 1 }, Globais.Listagem_Grupos_Subgrupos_Dia.Select(g => g.ID));

            // A holiday today in the company's own state and city adds record 2, which is marked
            // for holidays, and the list keeps the source order 1, 2. The two Carrega calls are
            // repeated because the _Dia lists are only rebuilt when they run.
            Globais.Listagem_Feriados.Add(new clsDB_Feriado { Dia = dHoje.Day, Mes = dHoje.Month, UF = "SP", Cidade = "Santos" });
            Globais.Carrega_Lista_Produtos_Dia();
            Globais.Carrega_Lista_Grupos_Subgrupos_Dia();
            Assert.Equal(new long[] { 1, 2 }, Globais.Listagem_Produtos_Dia.Select(p => p.ID));
            Assert.Equal(new long[] { 1, 2 }, Globais.Listagem_Grupos_Subgrupos_Dia.Select(g => g.ID));
        }

        static void Banco_Novo()
        {
            Globais.conexaoSQLite = new SQLite.Net.SQLiteConnection(new SQLite.Net.Platform.XamarinAndroid.SQLitePlatformAndroid(), Path.Combine(Directory.CreateTempSubdirectory("apprest-").FullName, "AppRest.db3"));
            Globais.conexaoSQLite.CreateTable<clsDB_Mesa_Comanda>();
            Globais.conexaoSQLite.CreateTable<clsDB_Pedido>();
            Globais.conexaoSQLite.CreateTable<clsDB_Pedido_Itens>();
            Globais.conexaoSQLite.CreateTable<clsDB_Pedido_Itens_Complementos>();
        }

        [Fact]
        public void Mesa_E_Comanda_De_Mesma_Identificacao_Se_Distinguem_No_Banco()
        {
            Banco_Novo();
            clsDB_Mesa_Comanda.Inserir(new clsDB_Mesa_Comanda { Loja = "001", ID_Tipo = 0, Identificacao = "7" });
            clsDB_Mesa_Comanda.Inserir(new clsDB_Mesa_Comanda { Loja = "001", ID_Tipo = 2, Identificacao = "7" });

            // The same number 7 is stored once as a table (ID_Tipo 0) and once as a tab (ID_Tipo
            // 2). Each operation type must find its own row, and another store finds nothing.
            Assert.Equal(0, clsDB_Mesa_Comanda.CarregarRegistro("7", "001", Globais.optTipo_Operacao.optTP_Mesa).ID_Tipo);
            Assert.Equal(2, clsDB_Mesa_Comanda.CarregarRegistro("7", "001", Globais.optTipo_Operacao.optTP_Comanda).ID_Tipo);
            Assert.Null(clsDB_Mesa_Comanda.CarregarRegistro("7", "002", Globais.optTipo_Operacao.optTP_Mesa));
        }

        [Fact]
        public void Lembretes_E_Observacoes_E_Complementos_Do_Produto_Se_Alteram_E_Excluem_Pelo_ID()
        {
            Banco_Novo();
            // Banco_Novo creates only the order and table/tab tables, so these three tables are
            // created here.
            Globais.conexaoSQLite.CreateTable<clsDB_Lembretes>();
            Globais.conexaoSQLite.CreateTable<clsDB_Produto_Observacao_Mesa>();
            Globais.conexaoSQLite.CreateTable<clsDB_Produto_Complemento>();
            clsDB_Lembretes.Inserir(new clsDB_Lembretes { ID = 1, Descricao_Lembrete = "Oferecer sobremesa" });
            clsDB_Lembretes.Inserir(new clsDB_Lembretes { ID = 2, Descricao_Lembrete = "Oferecer café" });
            clsDB_Lembretes.Alterar(new clsDB_Lembretes { ID = 1, Descricao_Lembrete = "Oferecer vinho" });
            // The delete is given the record as loaded by its ID, so only ID 2 goes and the
            // changed ID 1 remains.
            clsDB_Lembretes.Deletar(clsDB_Lembretes.CarregarRegistro(2));
            Assert.Equal("Oferecer vinho", Assert.Single(clsDB_Lembretes.CarregarDados()).Descricao_Lembrete);

            clsDB_Produto_Observacao_Mesa.Inserir(new clsDB_Produto_Observacao_Mesa { ID = 1, Descricao_Observacao_Mesa = "Mal Passada" });
            clsDB_Produto_Observacao_Mesa.Alterar(new clsDB_Produto_Observacao_Mesa { ID = 1, Descricao_Observacao_Mesa = "Ao Ponto" });
            Assert.Equal("Ao Ponto", clsDB_Produto_Observacao_Mesa.CarregarRegistro(1).Descricao_Observacao_Mesa);

            clsDB_Produto_Complemento.Inserir(new clsDB_Produto_Complemento { ID = 1, Descricao_Produto_Complemento = "Farofa Extra" });
            clsDB_Produto_Complemento.Alterar(new clsDB_Produto_Complemento { ID = 1, Descricao_Produto_Complemento = "Queijo Ralado" });
            Assert.Equal("Queijo Ralado", clsDB_Produto_Complemento.CarregarRegistro(1).Descricao_Produto_Complemento);
        }

        [Fact]
        public async Task Sincronizacao_Marca_O_Pedido_Enviado_E_Guarda_O_Recusado()
        {
            Banco_Novo();
            using var oServidor = new Servidor();
            var oItem = new clsDB_Pedido_Itens { Sequencia_Item = 1, ID_Produto = 4, Codigo_Produto = "201", Descricao_Produto = "Picanha", Unitario = 79.9, Quantidade = 2, Texto_Complementar = "" };
            oItem.Complementos.Add(new clsDB_Pedido_Itens_Complementos { ID_Produto = 9, Descricao_Produto = "Farofa Extra", Quantidade = 2, Unitario = 4, Total = 8, ID_Observacao_Complemento = -1 });
            var oPedido = new clsDB_Pedido { Identificacao_Mesa_Comanda = "9", ID_Tipo_Mesa_Comanda = 0, Chave_App = Globais.Gera_Chave_APP(), Localizacao = "Varanda" };
            oPedido.Itens.Add(oItem);
            clsDB_Pedido.Inserir(oPedido);

            // The sale is looked up below under store 001, number 9, type 0.
            Globais.Loja = "001";
            Globais.Listagem_Pedidos = clsDB_Pedido.CarregarDados(true);
            Assert.Equal("Farofa Extra", Assert.Single(Assert.Single(Assert.Single(Globais.Listagem_Pedidos).Itens).Complementos).Descricao_Produto);

            Globais.URLBase_API = "http://" + oServidor.Endereco + "/outro";
            await Assert.ThrowsAsync<Exception>(() => new clsSincronizacao().SincronizaValidacao_SAT(true));
            await new clsSincronizacao().SincronizaPedidos_Pendentes();
            // A failed send leaves the order pending and shows the pending icon.
            Assert.Single(clsDB_Pedido.CarregarDados(true));
            Assert.Equal("Sincronizar_Pendente.png", Globais.imgSincronizar);

            Globais.URLBase_API = "http://" + oServidor.Endereco;
            await new clsSincronizacao().SincronizaPedidos_Pendentes();
            // Once the server accepts the order, it leaves the pending list.
            Assert.Empty(clsDB_Pedido.CarregarDados(true));
            Assert.Equal("Sincronizado.png", Globais.imgSincronizar);
            string sVendidos = oServidor.Obter("produtos_vendidos_v2/{token}/001/9/0");
            Assert.Contains("\"Descricao_Complementos\":\"Farofa Extra\"", sVendidos);
            Assert.Contains("\"Total\":167.8", sVendidos);
        }
    }
}
