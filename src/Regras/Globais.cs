/*
 * Holds the app-wide state as static members that every screen reads and writes: the SQLite
 * connection opened by Conectar, the Web API address and online flag, the logged user, seller and
 * company, and in-memory lists of stored records. Conectar must run before any of the clsDB_
 * methods shown touches conexaoSQLite, and the lists start empty until other code fills them. The
 * two day lists are filtered copies of the full lists. Carrega_Lista_Produtos_Dia and
 * Carrega_Lista_Grupos_Subgrupos_Dia need the full lists, the holidays and the company's UF and
 * city already loaded. They ask E_Feriado and Marcado_Hoje whether each record shows today.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SQLite.Net;
using Xamarin.Forms;

namespace AppRest.Regras
{
    /// <summary>
    /// State shared by every screen: the local database, the Web API address, the logged user and
    /// company, and the lists loaded from the store.
    /// </summary>
    public static class Globais
    {
        public enum optTipo_Operacao { optTP_Mesa, optTP_Comanda, optTP_Mesa_Comanda }

        /// <summary>
        /// Null until Conectar runs; every Inserir, Alterar, Deletar, Limpar_Tabela and
        /// CarregarDados shown goes through this one connection, so calling them earlier throws.
        /// </summary>
        public static SQLiteConnection conexaoSQLite;

        public static string URLBase_API = "";
        public const string Token_API = "APPREST-3F9A2C71";
        public static bool bOnline;

        public static string Loja = "";
        public static long ID_Empresa_Atual;
        public static string Nome_Empresa_Atual = "";
        /// <summary>
        /// UF_Empresa_Atual and Cidade_Empresa_Atual are compared as exact strings by E_Feriado, so
        /// they must be set before the day lists are built or state and city holidays won't match.
        /// </summary>
        public static string UF_Empresa_Atual = "";
        public static string Cidade_Empresa_Atual = "";
        public static long Modalidade_Atual;

        public static long ID_Usuario_Logado;
        public static string Nome_Usuario_Logado = "";
        /// <summary>
        /// Starts every key made by Gera_Chave_APP; while it is still zero, keys begin with "0-".
        /// </summary>
        public static long ID_Vendedor_Logado;

        public static string CPF_CNPJ_Atual = "";
        public static bool Ind_Permitir_Letras_Identificacao;
        public static bool Ind_Obrigar_Vendas_Somente_Comanda_Em_Aberto;
        public static optTipo_Operacao optTP_Operacao;

        /// <summary>
        /// The default means nothing is pending; Atualizar_Imagem_Sincronizacao switches it between
        /// this name and Sincronizar_Pendente.png.
        /// </summary>
        public static string imgSincronizar = "Sincronizado.png";

        /// <summary>
        /// Every list starts empty rather than null, so a lookup before loading finds nothing
        /// instead of throwing.
        /// </summary>
        public static List<clsDB_Configuracao> Listagem_Configuracoes = new List<clsDB_Configuracao>();
        public static List<clsDB_Usuario> Listagem_Usuarios = new List<clsDB_Usuario>();
        public static List<clsDB_Empresa> Listagem_Empresas = new List<clsDB_Empresa>();
        public static List<clsDB_Grupos_Subgrupos> Listagem_Grupos_Subgrupos = new List<clsDB_Grupos_Subgrupos>();
        /// <summary>
        /// Each call to Carrega_Lista_Grupos_Subgrupos_Dia replaces this with a new list, so a
        /// reference kept to the old list doesn't see the new filter; the same holds for
        /// Listagem_Produtos_Dia.
        /// </summary>
        public static List<clsDB_Grupos_Subgrupos> Listagem_Grupos_Subgrupos_Dia = new List<clsDB_Grupos_Subgrupos>();
        public static List<clsDB_Produto> Listagem_Produtos = new List<clsDB_Produto>();
        public static List<clsDB_Produto> Listagem_Produtos_Dia = new List<clsDB_Produto>();
        public static List<clsDB_Mesa_Comanda> Listagem_Mesa_Comanda = new List<clsDB_Mesa_Comanda>();
        public static List<clsDB_Mesa_Comanda> Listagem_Pesquisa_Mesas_Comandas = new List<clsDB_Mesa_Comanda>();
        public static List<clsDB_Produto_Vendido> Listagem_Produtos_Vendidos = new List<clsDB_Produto_Vendido>();
        public static List<clsDB_Observacao_Mesa_Comanda> Listagem_Observacoes = new List<clsDB_Observacao_Mesa_Comanda>();
        public static List<clsDB_Grupos_SubGrupos_Complemento> Listagem_Complemento_Grupo_SubGrupo = new List<clsDB_Grupos_SubGrupos_Complemento>();
        public static List<clsDB_Grupos_SubGrupos_Observacao> Listagem_Observacao_Grupo_SubGrupo = new List<clsDB_Grupos_SubGrupos_Observacao>();
        public static List<clsDB_Pedido> Listagem_Pedidos = new List<clsDB_Pedido>();
        public static List<clsDB_Tabela_Preco> Listagem_Tabelas_Preco = new List<clsDB_Tabela_Preco>();
        public static List<clsDB_Lembretes> Listagem_Lembretes = new List<clsDB_Lembretes>();
        public static List<clsDB_Parametros_Loja> Listagem_Parametros_Loja = new List<clsDB_Parametros_Loja>();
        public static List<clsDB_Tipo_Observacao> Listagem_Tipos_Observacoes = new List<clsDB_Tipo_Observacao>();
        public static List<clsDB_Produto_Complemento> Listagem_Produtos_Complementos = new List<clsDB_Produto_Complemento>();
        public static List<clsDB_Produto_Observacao_Mesa> Listagem_Produtos_Observacoes = new List<clsDB_Produto_Observacao_Mesa>();
        public static List<clsDB_Feriado> Listagem_Feriados = new List<clsDB_Feriado>();
        public static List<clsDB_Localizacoes> Listagem_Localizacoes = new List<clsDB_Localizacoes>();

        /// <summary>
        /// Items confirmed but not yet sent, one order per table or tab; null until the first
        /// confirm.
        /// </summary>
        public static List<clsDB_Pedido> oLista_Historico_Pedidos = null;

        /// <summary>
        /// optTP_Mesa_Comanda and any other value fall to the default; optTP_Operacao starts as
        /// optTP_Mesa, the enum's zero value, so the label is "Mesa" until it is set.
        /// </summary>
        public static string Descricao_Tipo_Operacao
        {
            get
            {
                switch (optTP_Operacao)
                {
                    case optTipo_Operacao.optTP_Mesa: return "Mesa";
                    case optTipo_Operacao.optTP_Comanda: return "Comanda";
                    default: return "Mesa ou Comanda";
                }
            }
        }

        /// <summary>
        /// Opens AppRest.db3 in the platform's folder and creates every table that is missing.
        /// </summary>
        public static void Conectar()
        {
            // DependencyService.Get gives null when no platform registered an IConfig, and the
            // next line would then throw a NullReferenceException.
            IConfig oConfig = DependencyService.Get<IConfig>();

            // SQLiteConnection creates the file in that folder when it doesn't exist yet.
            conexaoSQLite = new SQLiteConnection(oConfig.Plataforma, Path.Combine(oConfig.DiretorioSQLite, "AppRest.db3"));

            // CreateTable leaves an existing table and its rows in place, so running Conectar
            // again on the same file keeps the stored data.
            conexaoSQLite.CreateTable<clsDB_Configuracao>();
            conexaoSQLite.CreateTable<clsDB_Usuario>();
            conexaoSQLite.CreateTable<clsDB_Empresa>();
            conexaoSQLite.CreateTable<clsDB_Feriado>();
            conexaoSQLite.CreateTable<clsDB_Grupos_Subgrupos>();
            conexaoSQLite.CreateTable<clsDB_Grupos_SubGrupos_Complemento>();
            conexaoSQLite.CreateTable<clsDB_Grupos_SubGrupos_Observacao>();
            conexaoSQLite.CreateTable<clsDB_Lembretes>();
            conexaoSQLite.CreateTable<clsDB_Localizacoes>();
            conexaoSQLite.CreateTable<clsDB_Mesa_Comanda>();
            conexaoSQLite.CreateTable<clsDB_Observacao_Mesa_Comanda>();
            conexaoSQLite.CreateTable<clsDB_Parametros_Loja>();
            conexaoSQLite.CreateTable<clsDB_Pedido>();
            conexaoSQLite.CreateTable<clsDB_Pedido_Itens>();
            conexaoSQLite.CreateTable<clsDB_Pedido_Itens_Complementos>();
            conexaoSQLite.CreateTable<clsDB_Produto>();
            conexaoSQLite.CreateTable<clsDB_Produto_Complemento>();
            conexaoSQLite.CreateTable<clsDB_Produto_Observacao_Mesa>();
            conexaoSQLite.CreateTable<clsDB_Produto_Vendido>();
            conexaoSQLite.CreateTable<clsDB_Tabela_Preco>();
            conexaoSQLite.CreateTable<clsDB_Tipo_Observacao>();
        }

        /// <summary>
        /// The sync icon tells whether some order is still waiting to be sent.
        /// </summary>
        public static void Atualizar_Imagem_Sincronizacao()
        {
            // Exists on an empty list is false, so with no orders loaded the icon is
            // Sincronizado.png; only the in-memory list is read, so call this after
            // Listagem_Pedidos changes.
            imgSincronizar = Listagem_Pedidos.Exists(p => p.Sincronizado == false) ? "Sincronizar_Pendente.png" : "Sincronizado.png";
        }

        /// <summary>
        /// Key the Web API uses to record each order only once.
        /// </summary>
        public static string Gera_Chave_APP()
        {
            // Format "N" gives 32 hex digits with no hyphens: seller 15 yields "15-" followed by
            // 32 hex characters, 35 in all. Each call makes a new key, so repeated calls for one
            // order give different keys.
            return ID_Vendedor_Logado.ToString() + "-" + Guid.NewGuid().ToString("N");
        }

        public static void Carrega_Lista_Produtos_Dia()
        {
            // Worked out once before FindAll, so the holiday list is scanned once rather than once
            // per product.
            bool bFeriado = E_Feriado();

            // The two tests are ORed: on a holiday falling on a Monday, a product flagged only for
            // Monday still shows, and one flagged only for holidays shows too.
            Listagem_Produtos_Dia = Listagem_Produtos.FindAll(p => (bFeriado && p.Ind_Exibir_Feriado) ||
                Marcado_Hoje(p.Ind_Exibir_Domingo, p.Ind_Exibir_Segunda, p.Ind_Exibir_Terca, p.Ind_Exibir_Quarta, p.Ind_Exibir_Quinta, p.Ind_Exibir_Sexta, p.Ind_Exibir_Sabado));
        }

        public static void Carrega_Lista_Grupos_Subgrupos_Dia()
        {
            bool bFeriado = E_Feriado();

            // The same rule as for products, using the groups' Ind_Aparece_ flags.
            Listagem_Grupos_Subgrupos_Dia = Listagem_Grupos_Subgrupos.FindAll(g => (bFeriado && g.Ind_Aparece_Feriado) ||
                Marcado_Hoje(g.Ind_Aparece_Domingo, g.Ind_Aparece_Segunda, g.Ind_Aparece_Terca, g.Ind_Aparece_Quarta, g.Ind_Aparece_Quinta, g.Ind_Aparece_Sexta, g.Ind_Aparece_Sabado));
        }

        /// <summary>
        /// Today is a holiday of the current company's state and city, or a national one (UF and
        /// Cidade empty).
        /// </summary>
        static bool E_Feriado()
        {
            // Local date with no time, so the holiday match turns at local midnight.
            DateTime dHoje = DateTime.Today;

            // Only day and month are compared, so each holiday recurs every year. An empty UF or
            // Cidade acts as a wildcard on its own: a holiday with UF "SP" and empty Cidade
            // matches every city of a company whose UF is "SP".
            return Listagem_Feriados.Exists(f => f.Dia == dHoje.Day && f.Mes == dHoje.Month &&
                                                 (string.IsNullOrEmpty(f.UF) || f.UF == UF_Empresa_Atual) &&
                                                 (string.IsNullOrEmpty(f.Cidade) || f.Cidade == Cidade_Empresa_Atual));
        }

        /// <summary>
        /// The flags in DayOfWeek order, Sunday first.
        /// </summary>
        static bool Marcado_Hoje(params bool[] bDias)
        {
            // DayOfWeek runs from Sunday 0 to Saturday 6; on a Wednesday the index is 3 and picks
            // the fourth flag, the Quarta one. Both callers pass seven flags in that order.
            return bDias[(int)DateTime.Today.DayOfWeek];
        }
    }
}
