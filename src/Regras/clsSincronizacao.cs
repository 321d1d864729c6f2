/*
 * Pulls catalog, table and configuration data from a web API into the local database and the
 * matching in-memory lists in Globais, and pushes pending orders and new tabs back to it. Most
 * download methods share one path: show a status text on a Label through the UI thread, GET a URL
 * built from Globais.URLBase_API, Globais.Token_API and escaped path segments, unescape the body,
 * deserialize it into a list, then write each item with the entity's Inserir or Alterar and mirror
 * it in a Globais list. Most full-table downloads first clear the table and replace the list, so
 * the server copy wins. Connectivity and register checks report through Globais.bOnline or an
 * exception, depending on bRetorna_Erro. Each failure is rethrown as a new Exception that keeps
 * only the message text.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms;
using AppRest;

namespace AppRest.Regras
{
    /// <summary>
    /// Holds no fields; every method builds its URL and HttpClient per call and reads or writes
    /// shared state only through Globais and the database entity classes.
    /// </summary>
    public class clsSincronizacao : IDisposable
    {
        /// <summary>
        /// Tests connectivity by requesting the API's internet endpoint, or sURL_Teste when it is
        /// not empty. The result depends on both the status code and a ReasonPhrase of exactly
        /// "OK". With bRetorna_Erro true a failure surfaces as an exception with a fixed message.
        /// With it false, the same failure only sets Globais.bOnline to false, and success sets it
        /// to true.
        /// </summary>
        public async Task AcessoWebAPI(bool bRetorna_Erro, string sURL_Teste)
        {       
            try
            {   
                var cliente = new HttpClient();
                HttpResponseMessage response;
                string sConteudo;

                // An empty test URL selects the default endpoint, the base address plus
                // "/api/Internet/" plus the token. Any other value is requested as given, so it
                // must be an absolute URL because this client has no BaseAddress.
                if (sURL_Teste == "")
                {
                    response = await cliente.GetAsync(Globais.URLBase_API + "/api/Internet/" + Globais.Token_API + "");
                }
                else
                {
                    response = await cliente.GetAsync(sURL_Teste);
                }

                // The phrase is compared rather than the body, so a 2xx answer whose reason text
                // is, for example, "Created" still counts as offline or as an error.
                sConteudo = response.ReasonPhrase;
                if (response.IsSuccessStatusCode)
                {
                    //Se a pergunta for respondida, deu OK na ida e na volta!
                    if (sConteudo != "OK")
                    {
                        // This exception is thrown inside the try, so the catch below catches it
                        // and throws again with the same message; the caller sees one exception
                        // either way.
                        if (bRetorna_Erro)
                        {
                            throw new Exception("Não foi possível conectar a Internet.");
                        }
                        else
                        {
                            Globais.bOnline = false;
                        }
                    }
                    else
                    {
                        Globais.bOnline = true;
                    }
                }
                else
                {
                    if (bRetorna_Erro)
                    {
                        throw new Exception("Não foi possível conectar a Internet.");
                    }
                    else
                    {
                        Globais.bOnline = false;
                    }
                }
            }
            catch (Exception)
            {
                // Network errors, DNS failures and the exceptions thrown above all end here, so
                // every failure path follows the same rule: throw when bRetorna_Erro is true,
                // otherwise mark the app offline.
                if (bRetorna_Erro)
                {
                    throw new Exception("Não foi possível conectar a Internet.");
                }
                else
                {
                    Globais.bOnline = false;
                }
            }
        }

        /// <summary>
        /// Downloads the user list for a name and password and merges it into the local user table
        /// and Globais.Listagem_Usuarios without clearing either first. Users that are already
        /// present are updated and new ones are inserted, so local users missing from the response
        /// stay in place.
        /// </summary>
        public async Task SincronizarUsuario(string sNome, string sSenha)
        {
            clsDB_Usuario objDados = new clsDB_Usuario();

            try
            {
                var cliente = new HttpClient();
                // Both credentials pass through Segmento, so spaces or slashes become
                // percent-escapes. A null or empty value yields an empty segment, and the path
                // then contains "//".
                var response = await cliente.GetAsync(Globais.URLBase_API + "/api/usuarios/" + Globais.Token_API + "/" + Segmento(sNome) + "/" + Segmento(sSenha) + "");
                var sConteudo = await response.Content.ReadAsStringAsync();

                if (response.IsSuccessStatusCode)
                {
                    // The body arrives as a JSON array wrapped in a JSON string. The replacements
                    // unescape the inner quotes and drop the wrapping quotes. Traced:
                    // "[{\"ID\":1}]" becomes "[{"ID":1}]" after the first Replace, then [{"ID":1}]
                    // after the "[ and ]" removals.
                    List<clsDB_Usuario> ListaRetorno = JsonConvert.DeserializeObject<List<clsDB_Usuario>>(sConteudo
                        .Replace("\\\"", "\"")
                        .Replace("\"{", "{")
                        .Replace("}\"", "}")
                        .Replace("\"[", "[")
                        .Replace("]\"", "]"));

                    // The list is created lazily here because this method merges into it rather
                    // than replacing it.
                    if (Globais.Listagem_Usuarios == null) Globais.Listagem_Usuarios = new List<clsDB_Usuario>();

                    foreach (var oUsuario in ListaRetorno)
                    {
                        // Entries with an ID of zero or less are ignored and never reach the
                        // database.
                        if (oUsuario.ID > 0)
                        {
                            // Matching is by ID against the in-memory list, which decides between
                            // Inserir and Alterar. An existing entry is removed and the new object
                            // is appended, so the updated user moves to the end of the list.
                            objDados = Globais.Listagem_Usuarios.Find(f => f.ID == oUsuario.ID);
                            if (objDados == null)
                            {
                                clsDB_Usuario.Inserir(oUsuario);
                                Globais.Listagem_Usuarios.Add(oUsuario);
                            }
                            else
                            {
                                clsDB_Usuario.Alterar(oUsuario);
                                Globais.Listagem_Usuarios.Remove(objDados);
                                Globais.Listagem_Usuarios.Add(oUsuario);
                            }
                        }
                    }
                }
                else
                {
                    //Não foi possível comunicar com o WEB SERVICE

                    throw new Exception("Erro em SincronizarUsuario: " + response);
                }
            }
            catch (Exception e)
            {
                //Não foi possível comunicar com o WEB SERVICE

                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Replaces the company table and Globais.Listagem_Empresas with the companies the API
        /// returns for iID_Usuario. The Label must be non-null, because its text is set through the
        /// main thread without a check.
        /// </summary>
        public async Task SincronizaEmpresas(long iID_Usuario, Label oLabel)
        {
            clsDB_Empresa objDados = new clsDB_Empresa();

            try
            {
                // BeginInvokeOnMainThread only queues the update, so the label may change after
                // the download has already started. The UI thread is needed because Xamarin.Forms
                // controls must be touched there.
                Device.BeginInvokeOnMainThread(() =>
                {
                    oLabel.Text = "Sincronizando Empresas";
                });

                var cliente = new HttpClient();
                var response = await cliente.GetAsync(Globais.URLBase_API + "/api/empresas_v2/" + Globais.Token_API + "/" + iID_Usuario.ToString() + "");
                var sConteudo = await response.Content.ReadAsStringAsync();
               
                if (response.IsSuccessStatusCode)
                {
                    // The table is cleared and the list replaced before the body is parsed. If
                    // deserialization throws, both stay empty until the next successful sync.
                    clsDB_Empresa.Limpar_Tabela();

                    Globais.Listagem_Empresas = new List<clsDB_Empresa>();

                    // The same string-unwrapping as in SincronizarUsuario. An empty JSON array
                    // gives an empty list, so the table simply stays empty.
                    List<clsDB_Empresa> ListaRetorno = JsonConvert.DeserializeObject<List<clsDB_Empresa>>(sConteudo
                        .Replace("\\\"", "\"")
                        .Replace("\"{", "{")
                        .Replace("}\"", "}")
                        .Replace("\"[", "[")
                        .Replace("]\"", "]"));
                    // Because the list was just reset, Find can only match an earlier item of this
                    // same response. A repeated ID is therefore written with Alterar and replaces
                    // the earlier copy, leaving one entry per ID.
                    foreach (var oEmpresa in ListaRetorno)
                    {
                        objDados = Globais.Listagem_Empresas.Find(f => f.ID == oEmpresa.ID);
                        if (objDados == null)
                        {
                            clsDB_Empresa.Inserir(oEmpresa);
                            Globais.Listagem_Empresas.Add(oEmpresa);
                        }
                        else
                        {
                            clsDB_Empresa.Alterar(oEmpresa);
                            Globais.Listagem_Empresas.Remove(objDados);
                            Globais.Listagem_Empresas.Add(oEmpresa);
                        }
                    }
                }
                else
                {
                    //Não foi possível comunicar com o WEB SERVICE

                    throw new Exception("Erro em SincronizaEmpresas: " + response);
                }
            }
            catch (Exception e)
            {
                //Não foi possível comunicar com o WEB SERVICE

                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Replaces groups and subgroups for the given seller. The server filters the data by the
        /// seller and by Globais.ID_Empresa_Atual, so the current company must be set before this
        /// is called.
        /// </summary>
        public async Task SincronizaGrupos_Subgrupos(long iIDVendedor, Label oLabel)
        {
            clsDB_Grupos_Subgrupos objDados = new clsDB_Grupos_Subgrupos();

            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    oLabel.Text = "Sincronizando Grupos e Subgrupos";
                });

                var cliente = new HttpClient();
                // The seller id and the company id are numeric, so they go into the path through
                // ToString without escaping.
                var response = await cliente.GetAsync(Globais.URLBase_API + "/api/grupos_subgrupos_v4/" + Globais.Token_API + "/" + iIDVendedor.ToString() + "/" + Globais.ID_Empresa_Atual.ToString() + "");
                var sConteudo = await response.Content.ReadAsStringAsync();
                if (response.IsSuccessStatusCode)
                {
                    clsDB_Grupos_Subgrupos.Limpar_Tabela();

                    Globais.Listagem_Grupos_Subgrupos = new List<clsDB_Grupos_Subgrupos>();

                    List<clsDB_Grupos_Subgrupos> ListaRetorno = JsonConvert.DeserializeObject<List<clsDB_Grupos_Subgrupos>>(sConteudo
                        .Replace("\\\"", "\"")
                        .Replace("\"{", "{")
                        .Replace("}\"", "}")
                        .Replace("\"[", "[")
                        .Replace("]\"", "]"));
                    foreach (var oGrupo_Subgrupo in ListaRetorno)
                    {
                        objDados = Globais.Listagem_Grupos_Subgrupos.Find(f => f.ID == oGrupo_Subgrupo.ID);
                        if (objDados == null)
                        {
                            clsDB_Grupos_Subgrupos.Inserir(oGrupo_Subgrupo);
                            Globais.Listagem_Grupos_Subgrupos.Add(oGrupo_Subgrupo);
                        }
                        else
                        {
                            clsDB_Grupos_Subgrupos.Alterar(oGrupo_Subgrupo);
                            Globais.Listagem_Grupos_Subgrupos.Remove(objDados);
                            Globais.Listagem_Grupos_Subgrupos.Add(oGrupo_Subgrupo);
                        }
                    }
                }
                else
                {
                    //Não foi possível comunicar com o WEB SERVICE

                    throw new Exception("Erro em SincronizaGrupos_Subgrupos: " + response);
                }
            }
            catch (Exception e)
            {
                //Não foi possível comunicar com o WEB SERVICE

                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Replaces the whole product table and Globais.Listagem_Produtos with the API's product
        /// list, deduplicating by ID as the other full-table syncs do.
        /// </summary>
        public async Task SincronizaProdutos(Label oLabel)
        {
            clsDB_Produto objDados = new clsDB_Produto();

            try
            {
                // oLabel may be null here, which lets callers refresh products without a status
                // label. SincronizaLocalizacoes_Mesas_Comandas is the only other method with this
                // null check.
                if (oLabel != null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        oLabel.Text = "Sincronizando Produtos";
                    });
                }
                var cliente = new HttpClient();
                var response = await cliente.GetAsync(Globais.URLBase_API + "/api/produtos_v3/" + Globais.Token_API + "/");
                var sConteudo = await response.Content.ReadAsStringAsync();
                
                if (response.IsSuccessStatusCode)
                {
                    clsDB_Produto.Limpar_Tabela();

                    Globais.Listagem_Produtos = new List<clsDB_Produto>();

                    List<clsDB_Produto> ListaRetorno = JsonConvert.DeserializeObject<List<clsDB_Produto>>(sConteudo
                        .Replace("\\\"", "\"")
                        .Replace("\"{", "{")
                        .Replace("}\"", "}")
                        .Replace("\"[", "[")
                        .Replace("]\"", "]"));
                    foreach (var oProduto in ListaRetorno)
                    {
                        objDados = Globais.Listagem_Produtos.Find(f => f.ID == oProduto.ID);
                        if (objDados == null)
                        {
                            clsDB_Produto.Inserir(oProduto);
                            Globais.Listagem_Produtos.Add(oProduto);
                        }
                        else
                        {
                            clsDB_Produto.Alterar(oProduto);
                            Globais.Listagem_Produtos.Remove(objDados);
                            Globais.Listagem_Produtos.Add(oProduto);
                        }
                    }
                }
                else
                {
                    //Não foi possível comunicar com o WEB SERVICE

                    throw new Exception("Erro em SincronizaProdutos: " + response);
                }
            }
            catch (Exception e)
            {
                //Não foi possível comunicar com o WEB SERVICE

                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Replaces the local tables and tabs of the current store. The key is the combination of
        /// Loja, Identificacao and ID_Tipo rather than a single ID.
        /// </summary>
        public async Task SincronizaMesas_Comandas(Label oLabel)
        {
            clsDB_Mesa_Comanda objDados = new clsDB_Mesa_Comanda();
            // "-1" is the store value sent when Globais.Loja is null or empty. The checks below
            // keep it in that case, so the path never ends in an empty segment.
            string sLoja = "-1";

            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    oLabel.Text = "Sincronizando Mesas e Comandas";
                });

                // Equivalent to a String.IsNullOrEmpty test: only a non-empty store code replaces
                // the default.
                if (Globais.Loja != null)
                {
                    if (Globais.Loja != "")
                    {
                        sLoja = Globais.Loja;
                    }
                }

                var cliente = new HttpClient();
                var response = await cliente.GetAsync(Globais.URLBase_API + "/api/mesas_comandas/" + Globais.Token_API + "/" + Segmento(sLoja) + "");
                var sConteudo = await response.Content.ReadAsStringAsync();
                if (response.IsSuccessStatusCode)
                {
                    clsDB_Mesa_Comanda.Limpar_Tabela();

                    Globais.Listagem_Mesa_Comanda = new List<clsDB_Mesa_Comanda>();

                    List<clsDB_Mesa_Comanda> ListaRetorno = JsonConvert.DeserializeObject<List<clsDB_Mesa_Comanda>>(sConteudo
                        .Replace("\\\"", "\"")
                        .Replace("\"{", "{")
                        .Replace("}\"", "}")
                        .Replace("\"[", "[")
                        .Replace("]\"", "]"));
                    foreach (var oMesa_Comanda in ListaRetorno)
                    {
                        // Here & on bools has the same result as &&, with every operand evaluated.
                        // A match needs all three fields equal, so the same Identificacao under
                        // another ID_Tipo is a separate entry.
                        objDados = Globais.Listagem_Mesa_Comanda.Find(f => f.Loja == oMesa_Comanda.Loja & f.Identificacao == oMesa_Comanda.Identificacao & f.ID_Tipo == oMesa_Comanda.ID_Tipo);
                        if (objDados == null)
                        {
                            clsDB_Mesa_Comanda.Inserir(oMesa_Comanda);
                            Globais.Listagem_Mesa_Comanda.Add(oMesa_Comanda);
                        }
                        else
                        {
                            clsDB_Mesa_Comanda.Alterar(oMesa_Comanda);
                            Globais.Listagem_Mesa_Comanda.Remove(objDados);
                            Globais.Listagem_Mesa_Comanda.Add(oMesa_Comanda);
                        }
                    }
                }
                else
                {
                    //Não foi possível comunicar com o WEB SERVICE

                    throw new Exception("Erro em SincronizaMesas_Comandas: " + response);
                }
            }
            catch (Exception e)
            {
                //Não foi possível comunicar com o WEB SERVICE

                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Refreshes the items sold on one table or tab, identified by store, identification and
        /// type. Only that slice is deleted and reloaded; data for other tables stays in the
        /// database and in Globais.Listagem_Produtos_Vendidos.
        /// </summary>
        public async Task SincronizaProdutos_Vendidos(string sLoja, string sIdentificacao, long iTipo)
        {
            clsDB_Produto_Vendido objDados = new clsDB_Produto_Vendido();
            string sConteudoAux = "";
            string sConteudoAux2 = "";
            try
            {
                var cliente = new HttpClient();
                var response = await cliente.GetAsync(Globais.URLBase_API + "/api/produtos_vendidos_v2/" + Globais.Token_API + "/" + Segmento(sLoja) + "/" + Segmento(sIdentificacao) + "/" + iTipo.ToString() + "");
                var sConteudo = await response.Content.ReadAsStringAsync();
                if (response.IsSuccessStatusCode)
                {
                    // Limpar_Tabela is called with the key, so only the rows of this table or tab
                    // are removed before the new ones are inserted.
                    clsDB_Produto_Vendido.Limpar_Tabela(sLoja, sIdentificacao, iTipo);

                    // The in-memory list is trimmed with the same three-part key, keeping it in
                    // step with the partial table clear above.
                    Globais.Listagem_Produtos_Vendidos.RemoveAll(p => p.Loja == sLoja && p.Identificacao == sIdentificacao && p.ID_Tipo == iTipo);

                    List<clsDB_Produto_Vendido> ListaRetorno = JsonConvert.DeserializeObject<List<clsDB_Produto_Vendido>>(sConteudo
                        .Replace("\\\"", "\"")
                        .Replace("\"{", "{")
                        .Replace("}\"", "}")
                        .Replace("\"[", "[")
                        .Replace("]\"", "]"));
                    foreach (var oProduto_Vendido in ListaRetorno)
                    {
                        // Items with ID_Produto of zero or less are skipped and written nowhere.
                        if (oProduto_Vendido.ID_Produto > 0)
                        {
                            sConteudoAux = "";
                            // The API separates complements with "|". Each one is put on its own
                            // line, so "Queijo|Bacon" becomes "Queijo" and "Bacon" on two lines.
                            // Both description fields must be non-null, or Replace throws and the
                            // catch rethrows.
                            sConteudoAux = oProduto_Vendido.Descricao_Complementos.Replace("|", "\n");

                            sConteudoAux2 = "";
                            sConteudoAux2 = oProduto_Vendido.Descricao_Observacoes.Replace("|", "\n");
                                                                                     
                            // The key fields are overwritten with the arguments so that the
                            // RemoveAll filter and the partial table clear of the next refresh
                            // match these rows exactly.
                            oProduto_Vendido.Loja = sLoja;
                            oProduto_Vendido.Identificacao = sIdentificacao;
                            oProduto_Vendido.ID_Tipo = iTipo;
                            oProduto_Vendido.Descricao_Complementos = sConteudoAux;
                            oProduto_Vendido.Descricao_Observacoes = sConteudoAux2;

                            clsDB_Produto_Vendido.Inserir(oProduto_Vendido);
                            Globais.Listagem_Produtos_Vendidos.Add(oProduto_Vendido);
                        }
                    }
                }
                else
                {
                    //Não foi possível comunicar com o WEB SERVICE

                    throw new Exception("Erro em SincronizaProdutos_Vendidos: " + response);
                }
            }
            catch (Exception e)
            {
                //Não foi possível comunicar com o WEB SERVICE

                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Replaces the table and tab observations. Every item is inserted without a duplicate
        /// check, so repeated items in the response are stored twice.
        /// </summary>
        public async Task SincronizaObservacao_Mesa_Comanda(Label oLabel)
        {
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    oLabel.Text = "Sincronizando Observações";
                });

                var cliente = new HttpClient();
                var response = await cliente.GetAsync(Globais.URLBase_API + "/api/observacao_mesa_comanda/" + Globais.Token_API + "");
                string sConteudo;
                // The reason phrase stored here is only a placeholder; on success it is replaced
                // by the body, and on failure it is never read.
                sConteudo = response.ReasonPhrase;

                if (response.IsSuccessStatusCode)
                {
                    sConteudo = await response.Content.ReadAsStringAsync();

                    clsDB_Observacao_Mesa_Comanda.Limpar_Tabela();

                    Globais.Listagem_Observacoes = new List<clsDB_Observacao_Mesa_Comanda>();

                    List<clsDB_Observacao_Mesa_Comanda> ListaRetorno = JsonConvert.DeserializeObject<List<clsDB_Observacao_Mesa_Comanda>>(sConteudo
                        .Replace("\\\"", "\"")
                        .Replace("\"{", "{")
                        .Replace("}\"", "}")
                        .Replace("\"[", "[")
                        .Replace("]\"", "]"));
                    // Without a key lookup, the order and the count of stored items follow the
                    // response exactly.
                    foreach (var oObservacao in ListaRetorno)
                    {
                        clsDB_Observacao_Mesa_Comanda.Inserir(oObservacao);
                        Globais.Listagem_Observacoes.Add(oObservacao);
                    }
                }
                else
                {
                    throw new Exception("Erro em SincronizaObservacao_Mesa_Comanda: " + response);
                }
            }
            catch (Exception e)
            {
                //Não foi possível comunicar com o WEB SERVICE

                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Replaces the complements linked to groups and subgroups using plain inserts, with the
        /// same body handling as SincronizaObservacao_Mesa_Comanda.
        /// </summary>
        public async Task SincronizaComplemento_Grupo_SubGrupo(Label oLabel)
        {
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    oLabel.Text = "Sincronizando Complementos Grupos e SubGrupos";
                });

                var cliente = new HttpClient();
                var response = await cliente.GetAsync(Globais.URLBase_API + "/api/complemento_grupo_subgrupo/" + Globais.Token_API + "");
                string sConteudo;
                sConteudo = response.ReasonPhrase;

                if (response.IsSuccessStatusCode)
                {
                    sConteudo = await response.Content.ReadAsStringAsync();

                    clsDB_Grupos_SubGrupos_Complemento.Limpar_Tabela();

                    Globais.Listagem_Complemento_Grupo_SubGrupo = new List<clsDB_Grupos_SubGrupos_Complemento>();

                    List<clsDB_Grupos_SubGrupos_Complemento> ListaRetorno = JsonConvert.DeserializeObject<List<clsDB_Grupos_SubGrupos_Complemento>>(sConteudo
                        .Replace("\\\"", "\"")
                        .Replace("\"{", "{")
                        .Replace("}\"", "}")
                        .Replace("\"[", "[")
                        .Replace("]\"", "]"));
                    // No Find or Alterar is done, so the local table holds exactly what the server
                    // sent, duplicates included.
                    foreach (var oComplemento_Grupo_SubGrupos in ListaRetorno)
                    {
                        clsDB_Grupos_SubGrupos_Complemento.Inserir(oComplemento_Grupo_SubGrupos);
                        Globais.Listagem_Complemento_Grupo_SubGrupo.Add(oComplemento_Grupo_SubGrupos);
                    }
                }
                else
                {
                    throw new Exception("Erro em SincronizaComplemento_Grupo_SubGrupo: " + response);
                }
            }
            catch (Exception e)
            {
                //Não foi possível comunicar com o WEB SERVICE

                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Replaces the observations linked to groups and subgroups; the table clear, list reset
        /// and plain inserts match SincronizaComplemento_Grupo_SubGrupo.
        /// </summary>
        public async Task SincronizaObservacao_Grupo_SubGrupo(Label oLabel)
        {
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    oLabel.Text = "Sincronizando Observações Grupos e SubGrupos";
                });

                var cliente = new HttpClient();
                var response = await cliente.GetAsync(Globais.URLBase_API + "/api/observacao_grupo_subgrupo/" + Globais.Token_API + "");
                string sConteudo;
                sConteudo = response.ReasonPhrase;

                if (response.IsSuccessStatusCode)
                {
                    sConteudo = await response.Content.ReadAsStringAsync();

                    clsDB_Grupos_SubGrupos_Observacao.Limpar_Tabela();

                    Globais.Listagem_Observacao_Grupo_SubGrupo = new List<clsDB_Grupos_SubGrupos_Observacao>();

                    List<clsDB_Grupos_SubGrupos_Observacao> ListaRetorno = JsonConvert.DeserializeObject<List<clsDB_Grupos_SubGrupos_Observacao>>(sConteudo
                        .Replace("\\\"", "\"")
                        .Replace("\"{", "{")
                        .Replace("}\"", "}")
                        .Replace("\"[", "[")
                        .Replace("]\"", "]"));
                    foreach (var oObservacao_Grupo_SubGrupos in ListaRetorno)
                    {
                        clsDB_Grupos_SubGrupos_Observacao.Inserir(oObservacao_Grupo_SubGrupos);
                        Globais.Listagem_Observacao_Grupo_SubGrupo.Add(oObservacao_Grupo_SubGrupos);
                    }
                }
                else
                {
                    throw new Exception("Erro em SincronizaObservacao_Grupo_SubGrupo: " + response);
                }
            }
            catch (Exception e)
            {
                //Não foi possível comunicar com o WEB SERVICE

                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Asks the API whether the register can take sales. A 2xx status with reason "OK" sets
        /// Globais.bOnline to true. Any other outcome either throws the register-closed message,
        /// when bRetorna_Erro is true, or sets bOnline to false.
        /// </summary>
        public async Task SincronizaValidacao_SAT(bool bRetorna_Erro)
        {
            try
            {
                var cliente = new HttpClient();
                var response = await cliente.GetAsync(Globais.URLBase_API + "/api/validacao_sat/" + Globais.Token_API + "");
                string sConteudo;
                sConteudo = response.ReasonPhrase;

                if (response.IsSuccessStatusCode)
                {
                    // As in AcessoWebAPI, the reason phrase and not the body carries the answer,
                    // so a 2xx with any other phrase counts as closed.
                    if (sConteudo != "OK")
                    {
                        if (bRetorna_Erro)
                        {
                            throw new Exception("O caixa encontra-se fechado! Sendo assim, não será possível efetuar a venda.");
                        }
                        else
                        {
                            Globais.bOnline = false;
                        }
                    }
                    else
                    {
                        Globais.bOnline = true;
                    }
                }
                else
                {
                    // An error status is taken as a closed register; the catch below throws or
                    // marks the app offline.
                    throw new Exception("O caixa encontra-se fechado! Sendo assim, não será possível efetuar a venda.");
                }
            }
            catch (Exception)
            {
                // Connection errors and the register-closed exceptions thrown above are handled
                // the same way here, so a network failure is also reported as a closed register.
                if (bRetorna_Erro)
                {
                    throw new Exception("O caixa encontra-se fechado! Sendo assim, não será possível efetuar a venda.");
                }
                else
                {
                    Globais.bOnline = false;
                }
            }
        }

        /// <summary>
        /// Sends every order in Globais.Listagem_Pedidos whose Sincronizado is false, one POST per
        /// order. Each one that the server accepts is marked as synced in the database and in
        /// memory. Orders whose POST gets a non-success status stay pending for the next call. An
        /// exception stops the loop, and orders already sent keep their synced mark.
        /// </summary>
        public async Task SincronizaPedidos_Pendentes()
        {
            List<clsDB_Pedido> Lista = new List<clsDB_Pedido>();
            List<clsDB_Pedido> ListaPedidos = new List<clsDB_Pedido>();
            List<clsAux_Dados> Listagem = new List<clsAux_Dados>();
            bool bGerar_Pre_Venda = false;

            try
            {
                // Modality 1 turns on pre-sale generation. It is read once, so every order in this
                // run is sent with the same flag.
                bGerar_Pre_Venda = (Globais.Modalidade_Atual == 1);

                // FindAll returns a new list. That lets the loop below remove orders from and add
                // them to Globais.Listagem_Pedidos without breaking the enumeration.
                Lista = Globais.Listagem_Pedidos.FindAll(p => p.Sincronizado == false);

                if (Lista != null)
                {
                    if (Lista.Count > 0)
                    {
                        // Orders are posted one at a time, so one rejected order does not block
                        // the others.
                        foreach (var oPedido in Lista)
                        {
                            // The server takes a list, so each order is wrapped in a one-element
                            // list, serialized, passed through Util.Compacta and put into the
                            // Conteudo of a single clsAux_Dados, which is serialized again as a
                            // one-element list.
                            ListaPedidos = new List<clsDB_Pedido>();
                            ListaPedidos.Add(oPedido);                            

                            //Compactar os dados
                            string sRetorno = Util.Compacta(JsonConvert.SerializeObject(ListaPedidos));
                            Listagem = new List<clsAux_Dados>();
                            clsAux_Dados obj = new clsAux_Dados();
                            obj.Conteudo = sRetorno;
                            Listagem.Add(obj);

                            string sConteudoFinal;
                                   
                            // This outer JSON, a list holding one object with Conteudo, is the
                            // request body the endpoint receives.
                            sConteudoFinal = JsonConvert.SerializeObject(Listagem);
                            using (var client = new HttpClient())
                            {
                                // The trailing "/" makes the relative path below resolve under the
                                // base URL. Without it, the last segment of the base path would be
                                // replaced.
                                client.BaseAddress = new Uri(Globais.URLBase_API + "/");

                                // Store and flag travel in the query string. bool.ToString gives
                                // "True" or "False", and a null store becomes an empty value
                                // through Segmento.
                                var request = new HttpRequestMessage(HttpMethod.Post, "api/pedidos_v3/" + "?sLoja=" + Segmento(Globais.Loja) + "&bGerar_Pre_Venda=" + bGerar_Pre_Venda.ToString());
                                request.Content = new StringContent(sConteudoFinal, System.Text.Encoding.UTF8, "application/json");

                                // The HttpRequestMessage is used only to build the relative URI
                                // and the content; PostAsync resolves that URI against
                                // BaseAddress.
                                var response = await client.PostAsync(request.RequestUri, request.Content);
                                var sConteudo = await response.Content.ReadAsStringAsync();
                                // Only a 2xx status marks the order. The response body is read but
                                // not inspected.
                                if (response.IsSuccessStatusCode)
                                {
                                    // Removing the order, updating it and adding it back moves it
                                    // to the end of the in-memory list while the database row is
                                    // updated through Alterar.
                                    Globais.Listagem_Pedidos.Remove(oPedido);

                                    oPedido.Sincronizado = true;
                                    clsDB_Pedido.Alterar(oPedido);

                                    Globais.Listagem_Pedidos.Add(oPedido);
                                }
                            }
                        }

                        // Runs once after the loop whenever there was at least one pending order,
                        // whether or not the posts succeeded.
                        Globais.Atualizar_Imagem_Sincronizacao();
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
            finally
            {
                Lista = null;
            }
        }

        /// <summary>
        /// Fetches the current status text of one table or tab and shows it on lblSituacao_Atual as
        /// "Situação: " plus the unescaped body. A non-success status shows a fixed text instead of
        /// throwing.
        /// </summary>
        public async Task SincronizaSituacao_Atual_Mesa_Comanda(Label lblSituacao_Atual, string sLoja, string sIdentificacao, long iID_Tipo)
        {
            try
            {
                var cliente = new HttpClient();
                var response = await cliente.GetAsync(Globais.URLBase_API + "/api/situacao_mesa_comanda/" + Globais.Token_API + "/" + Segmento(sLoja) + "/" + Segmento(sIdentificacao) + "/" + iID_Tipo.ToString() + "");
                string retornoJSon;
                // This phrase is only a default; the success branch replaces it with the body, and
                // the failure branch does not use it.
                retornoJSon = response.ReasonPhrase;

                if (response.IsSuccessStatusCode)
                {
                    retornoJSon = null;
                    string r;

                    r = await response.Content.ReadAsStringAsync();
                    retornoJSon = r;

                    // These are the same five replacements that the list syncs chain. Here the
                    // result is shown as text rather than parsed, so a quoted body such as "Livre"
                    // loses its escapes but keeps its outer quotes.
                    retornoJSon = retornoJSon.Replace("\\\"", "\"");
                    retornoJSon = retornoJSon.Replace("\"{", "{");
                    retornoJSon = retornoJSon.Replace("}\"", "}");
                    retornoJSon = retornoJSon.Replace("\"[", "[");
                    retornoJSon = retornoJSon.Replace("]\"", "]");

                    // The text is captured by the closure and applied later on the UI thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        lblSituacao_Atual.Text = "Situação: " + retornoJSon;
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        lblSituacao_Atual.Text = "Teste de situação";
                    });
                }
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Asks the API to close a table or tab for the given store, identification and type,
        /// sending a CPF or CNPJ when one is informed.
        /// </summary>
        public async Task SincronizaFechar_Mesa_Comanda(bool bFechou_Mesa, string sLoja, string sIdentificacao, long iID_Tipo, string sCPF_CNPJ_Informado)
        {
            // "NA" stands in for the document when none is given, so the last path segment is
            // never empty.
            string sCPF_CNPJ = "NA";

            try
            {
                // Null and empty both keep "NA"; any other value is sent percent-escaped by
                // Segmento.
                if (!String.IsNullOrEmpty(sCPF_CNPJ_Informado))
                {
                    sCPF_CNPJ = sCPF_CNPJ_Informado;
                }

                var cliente = new HttpClient();
                var response = await cliente.GetAsync(Globais.URLBase_API + "/api/fechar_mesa_comanda_v2/" + Globais.Token_API + "/" + Segmento(sLoja) + "/" + Segmento(sIdentificacao) + "/" + iID_Tipo.ToString() + "/" + Segmento(sCPF_CNPJ) + "");
                string sRetorno;
                
                //Mostra a descrição do Status Http retornado, no nosso caso, Sucesso e Não Encontrado.
                sRetorno = response.ReasonPhrase;

                if (response.IsSuccessStatusCode)
                {
                    if (sRetorno == "OK")
                    {
                        bFechou_Mesa = true;
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Replaces the price tables. A row's key is the pair of table id and product id, so one
        /// product can appear in several price tables.
        /// </summary>
        public async Task SincronizaTabelas_Preco(Label oLabel)
        {
            clsDB_Tabela_Preco objDados = new clsDB_Tabela_Preco();

            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    oLabel.Text = "Sincronizando Tabelas de Preço";
                });

                var cliente = new HttpClient();
                var response = await cliente.GetAsync(Globais.URLBase_API + "/api/tabelas_preco/" + Globais.Token_API + "/");
                var sConteudo = await response.Content.ReadAsStringAsync();
                if (response.IsSuccessStatusCode)
                {
                    clsDB_Tabela_Preco.Limpar_Tabela();

                    Globais.Listagem_Tabelas_Preco = new List<clsDB_Tabela_Preco>();

                    List<clsDB_Tabela_Preco> ListaRetorno = JsonConvert.DeserializeObject<List<clsDB_Tabela_Preco>>(sConteudo
                        .Replace("\\\"", "\"")
                        .Replace("\"{", "{")
                        .Replace("}\"", "}")
                        .Replace("\"[", "[")
                        .Replace("]\"", "]"));
                    foreach (var oTabela_Preco in ListaRetorno)
                    {
                        // A repeated pair within the response is written with Alterar and replaces
                        // the earlier copy, leaving one price per table and product.
                        objDados = Globais.Listagem_Tabelas_Preco.Find(f => f.ID_Tabela_Precos == oTabela_Preco.ID_Tabela_Precos && f.IDProduto == oTabela_Preco.IDProduto);
                        if (objDados == null)
                        {
                            clsDB_Tabela_Preco.Inserir(oTabela_Preco);
                            Globais.Listagem_Tabelas_Preco.Add(oTabela_Preco);
                        }
                        else
                        {
                            clsDB_Tabela_Preco.Alterar(oTabela_Preco);
                            Globais.Listagem_Tabelas_Preco.Remove(objDados);
                            Globais.Listagem_Tabelas_Preco.Add(oTabela_Preco);
                        }
                    }
                }
                else
                {
                    //Não foi possível comunicar com o WEB SERVICE

                    throw new Exception("Erro em SincronizaTabelas_Preco: " + response);
                }
            }
            catch (Exception e)
            {
                //Não foi possível comunicar com o WEB SERVICE

                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Replaces the reminder table and Globais.Listagem_Lembretes with the API list,
        /// deduplicating by ID.
        /// </summary>
        public async Task SincronizaLembretes(Label oLabel)
        {
            clsDB_Lembretes objDados = new clsDB_Lembretes();

            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    oLabel.Text = "Sincronizando Lembretes";
                });

                var cliente = new HttpClient();
                var response = await cliente.GetAsync(Globais.URLBase_API + "/api/lembretes/" + Globais.Token_API + "/");
                var sConteudo = await response.Content.ReadAsStringAsync();
                if (response.IsSuccessStatusCode)
                {
                    clsDB_Lembretes.Limpar_Tabela();

                    Globais.Listagem_Lembretes = new List<clsDB_Lembretes>();

                    List<clsDB_Lembretes> ListaRetorno = JsonConvert.DeserializeObject<List<clsDB_Lembretes>>(sConteudo
                        .Replace("\\\"", "\"")
                        .Replace("\"{", "{")
                        .Replace("}\"", "}")
                        .Replace("\"[", "[")
                        .Replace("]\"", "]"));
                    foreach (var oLembrete in ListaRetorno)
                    {
                        objDados = Globais.Listagem_Lembretes.Find(f => f.ID == oLembrete.ID);
                        if (objDados == null)
                        {
                            clsDB_Lembretes.Inserir(oLembrete);
                            Globais.Listagem_Lembretes.Add(oLembrete);
                        }
                        else
                        {
                            clsDB_Lembretes.Alterar(oLembrete);
                            Globais.Listagem_Lembretes.Remove(objDados);
                            Globais.Listagem_Lembretes.Add(oLembrete);
                        }
                    }
                }
                else
                {
                    //Não foi possível comunicar com o WEB SERVICE

                    throw new Exception("Erro em SincronizaLembretes: " + response);
                }
            }
            catch (Exception e)
            {
                //Não foi possível comunicar com o WEB SERVICE

                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Replaces the store parameters table and Globais.Listagem_Parametros_Loja, deduplicating
        /// by ID like the other catalog syncs.
        /// </summary>
        public async Task SincronizaParametros_Loja(Label oLabel)
        {
            clsDB_Parametros_Loja objDados = new clsDB_Parametros_Loja();

            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    oLabel.Text = "Sincronizando Parâmetros Loja";
                });

                var cliente = new HttpClient();
                var response = await cliente.GetAsync(Globais.URLBase_API + "/api/parametros_loja_v2/" + Globais.Token_API + "/");
                var sConteudo = await response.Content.ReadAsStringAsync();
                if (response.IsSuccessStatusCode)
                {
                    clsDB_Parametros_Loja.Limpar_Tabela();

                    Globais.Listagem_Parametros_Loja = new List<clsDB_Parametros_Loja>();

                    List<clsDB_Parametros_Loja> ListaRetorno = JsonConvert.DeserializeObject<List<clsDB_Parametros_Loja>>(sConteudo
                        .Replace("\\\"", "\"")
                        .Replace("\"{", "{")
                        .Replace("}\"", "}")
                        .Replace("\"[", "[")
                        .Replace("]\"", "]"));
                    foreach (var oParametros_Loja in ListaRetorno)
                    {
                        objDados = Globais.Listagem_Parametros_Loja.Find(f => f.ID == oParametros_Loja.ID);
                        if (objDados == null)
                        {
                            clsDB_Parametros_Loja.Inserir(oParametros_Loja);
                            Globais.Listagem_Parametros_Loja.Add(oParametros_Loja);
                        }
                        else
                        {
                            clsDB_Parametros_Loja.Alterar(oParametros_Loja);
                            Globais.Listagem_Parametros_Loja.Remove(objDados);
                            Globais.Listagem_Parametros_Loja.Add(oParametros_Loja);
                        }
                    }
                }
                else
                {
                    //Não foi possível comunicar com o WEB SERVICE

                    throw new Exception("Erro em SincronizaParametros_Loja: " + response);
                }
            }
            catch (Exception e)
            {
                //Não foi possível comunicar com o WEB SERVICE

                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Replaces the observation types, deduplicating by ID within the response.
        /// </summary>
        public async Task SincronizaTipos_Observacoes(Label oLabel)
        {
            clsDB_Tipo_Observacao objDados = new clsDB_Tipo_Observacao();

            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    oLabel.Text = "Sincronizando Tipos de Observações";
                });

                var cliente = new HttpClient();
                var response = await cliente.GetAsync(Globais.URLBase_API + "/api/tipos_observacao_mesa/" + Globais.Token_API + "/");
                var sConteudo = await response.Content.ReadAsStringAsync();
                if (response.IsSuccessStatusCode)
                {
                    clsDB_Tipo_Observacao.Limpar_Tabela();

                    Globais.Listagem_Tipos_Observacoes = new List<clsDB_Tipo_Observacao>();

                    List<clsDB_Tipo_Observacao> ListaRetorno = JsonConvert.DeserializeObject<List<clsDB_Tipo_Observacao>>(sConteudo
                        .Replace("\\\"", "\"")
                        .Replace("\"{", "{")
                        .Replace("}\"", "}")
                        .Replace("\"[", "[")
                        .Replace("]\"", "]"));
                    foreach (var oTipo_Observacao in ListaRetorno)
                    {
                        objDados = Globais.Listagem_Tipos_Observacoes.Find(f => f.ID == oTipo_Observacao.ID);
                        if (objDados == null)
                        {
                            clsDB_Tipo_Observacao.Inserir(oTipo_Observacao);
                            Globais.Listagem_Tipos_Observacoes.Add(oTipo_Observacao);
                        }
                        else
                        {
                            clsDB_Tipo_Observacao.Alterar(oTipo_Observacao);
                            Globais.Listagem_Tipos_Observacoes.Remove(objDados);
                            Globais.Listagem_Tipos_Observacoes.Add(oTipo_Observacao);
                        }
                    }
                }
                else
                {
                    //Não foi possível comunicar com o WEB SERVICE

                    throw new Exception("Erro em SincronizaTipos_Observacoes: " + response);
                }
            }
            catch (Exception e)
            {
                //Não foi possível comunicar com o WEB SERVICE

                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Replaces the product complements table and list, deduplicating by ID.
        /// </summary>
        public async Task SincronizaProdutos_Complementos(Label oLabel)
        {
            clsDB_Produto_Complemento objDados = new clsDB_Produto_Complemento();

            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    oLabel.Text = "Sincronizando Complementos Produtos";
                });

                var cliente = new HttpClient();
                var response = await cliente.GetAsync(Globais.URLBase_API + "/api/produtos_complementos/" + Globais.Token_API + "/");
                var sConteudo = await response.Content.ReadAsStringAsync();
                if (response.IsSuccessStatusCode)
                {
                    clsDB_Produto_Complemento.Limpar_Tabela();

                    Globais.Listagem_Produtos_Complementos = new List<clsDB_Produto_Complemento>();

                    List<clsDB_Produto_Complemento> ListaRetorno = JsonConvert.DeserializeObject<List<clsDB_Produto_Complemento>>(sConteudo
                        .Replace("\\\"", "\"")
                        .Replace("\"{", "{")
                        .Replace("}\"", "}")
                        .Replace("\"[", "[")
                        .Replace("]\"", "]"));
                    foreach (var oProduto_Complemento in ListaRetorno)
                    {
                        objDados = Globais.Listagem_Produtos_Complementos.Find(f => f.ID == oProduto_Complemento.ID);
                        if (objDados == null)
                        {
                            clsDB_Produto_Complemento.Inserir(oProduto_Complemento);
                            Globais.Listagem_Produtos_Complementos.Add(oProduto_Complemento);
                        }
                        else
                        {
                            clsDB_Produto_Complemento.Alterar(oProduto_Complemento);
                            Globais.Listagem_Produtos_Complementos.Remove(objDados);
                            Globais.Listagem_Produtos_Complementos.Add(oProduto_Complemento);
                        }
                    }
                }
                else
                {
                    //Não foi possível comunicar com o WEB SERVICE

                    throw new Exception("Erro em SincronizaProdutos_Complementos: " + response);
                }
            }
            catch (Exception e)
            {
                //Não foi possível comunicar com o WEB SERVICE

                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Replaces the product observations for tables and tabs, deduplicating by ID.
        /// </summary>
        public async Task SincronizaProdutos_Observacoes(Label oLabel)
        {
            clsDB_Produto_Observacao_Mesa objDados = new clsDB_Produto_Observacao_Mesa();

            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    oLabel.Text = "Sincronizando Observações Produto";
                });

                var cliente = new HttpClient();
                var response = await cliente.GetAsync(Globais.URLBase_API + "/api/produtos_observacoes_mesa/" + Globais.Token_API + "/");
                var sConteudo = await response.Content.ReadAsStringAsync();
                if (response.IsSuccessStatusCode)
                {
                    clsDB_Produto_Observacao_Mesa.Limpar_Tabela();

                    Globais.Listagem_Produtos_Observacoes = new List<clsDB_Produto_Observacao_Mesa>();

                    List<clsDB_Produto_Observacao_Mesa> ListaRetorno = JsonConvert.DeserializeObject<List<clsDB_Produto_Observacao_Mesa>>(sConteudo
                        .Replace("\\\"", "\"")
                        .Replace("\"{", "{")
                        .Replace("}\"", "}")
                        .Replace("\"[", "[")
                        .Replace("]\"", "]"));
                    foreach (var oProduto_Observacao in ListaRetorno)
                    {
                        objDados = Globais.Listagem_Produtos_Observacoes.Find(f => f.ID == oProduto_Observacao.ID);
                        if (objDados == null)
                        {
                            clsDB_Produto_Observacao_Mesa.Inserir(oProduto_Observacao);
                            Globais.Listagem_Produtos_Observacoes.Add(oProduto_Observacao);
                        }
                        else
                        {
                            clsDB_Produto_Observacao_Mesa.Alterar(oProduto_Observacao);
                            Globais.Listagem_Produtos_Observacoes.Remove(objDados);
                            Globais.Listagem_Produtos_Observacoes.Add(oProduto_Observacao);
                        }
                    }
                }
                else
                {
                    //Não foi possível comunicar com o WEB SERVICE

                    throw new Exception("Erro em SincronizaProdutos_Observacoes: " + response);
                }
            }
            catch (Exception e)
            {
                //Não foi possível comunicar com o WEB SERVICE

                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Replaces the holidays table and Globais.Listagem_Feriados, deduplicating by ID.
        /// </summary>
        public async Task SincronizaFeriados(Label oLabel)
        {
            clsDB_Feriado objDados = new clsDB_Feriado();

            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    oLabel.Text = "Sincronizando Feriados";
                });

                var cliente = new HttpClient();
                var response = await cliente.GetAsync(Globais.URLBase_API + "/api/feriados/" + Globais.Token_API + "/");
                var sConteudo = await response.Content.ReadAsStringAsync();
                if (response.IsSuccessStatusCode)
                {
                    clsDB_Feriado.Limpar_Tabela();

                    Globais.Listagem_Feriados = new List<clsDB_Feriado>();

                    List<clsDB_Feriado> ListaRetorno = JsonConvert.DeserializeObject<List<clsDB_Feriado>>(sConteudo
                        .Replace("\\\"", "\"")
                        .Replace("\"{", "{")
                        .Replace("}\"", "}")
                        .Replace("\"[", "[")
                        .Replace("]\"", "]"));
                    foreach (var oFeriado in ListaRetorno)
                    {
                        objDados = Globais.Listagem_Feriados.Find(f => f.ID == oFeriado.ID);
                        if (objDados == null)
                        {
                            clsDB_Feriado.Inserir(oFeriado);
                            Globais.Listagem_Feriados.Add(oFeriado);
                        }
                        else
                        {
                            clsDB_Feriado.Alterar(oFeriado);
                            Globais.Listagem_Feriados.Remove(objDados);
                            Globais.Listagem_Feriados.Add(oFeriado);
                        }
                    }
                }
                else
                {
                    //Não foi possível comunicar com o WEB SERVICE

                    throw new Exception("Erro em SincronizaFeriados: " + response);
                }
            }
            catch (Exception e)
            {
                //Não foi possível comunicar com o WEB SERVICE

                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Searches the server for tables or tabs matching an identification and type in the
        /// current store and fills Globais.Listagem_Pesquisa_Mesas_Comandas with the results. It
        /// never clears the local table. Results that are already stored locally come from the
        /// local record, and new ones are also inserted locally.
        /// </summary>
        public async Task SincronizaPesquisar_Mesas_Comandas(string sIdentificacao, long iID_Tipo)
        {
            clsDB_Mesa_Comanda objDados = new clsDB_Mesa_Comanda();

            try
            {
                var cliente = new HttpClient();
                // Globais.Loja goes last. A null or empty store yields an empty final segment
                // through Segmento, so the URL ends with "/".
                var response = await cliente.GetAsync(Globais.URLBase_API + "/api/pesquisar_mesas_comandas_v2/" + Globais.Token_API + "/" + Segmento(sIdentificacao) + "/" + iID_Tipo.ToString() + "/" + Segmento(Globais.Loja));
                string sConteudo;
                sConteudo = response.ReasonPhrase;
                if (response.IsSuccessStatusCode)
                {
                    sConteudo = await response.Content.ReadAsStringAsync();

                    Globais.Listagem_Pesquisa_Mesas_Comandas = new List<clsDB_Mesa_Comanda>();

                    List<clsDB_Mesa_Comanda> ListaRetorno = JsonConvert.DeserializeObject<List<clsDB_Mesa_Comanda>>(sConteudo
                        .Replace("\\\"", "\"")
                        .Replace("\"{", "{")
                        .Replace("}\"", "}")
                        .Replace("\"[", "[")
                        .Replace("]\"", "]"));
                    foreach (var oMesa_Comanda in ListaRetorno)
                    {
                        // Results with a null or empty Identificacao are dropped, because the
                        // local lookup below needs it.
                        if (!String.IsNullOrEmpty(oMesa_Comanda.Identificacao))
                        {
                            // An ID_Tipo of 0 is looked up as a table and any other value as a
                            // tab. For example, ID_Tipo 2 uses optTP_Comanda.
                            objDados = clsDB_Mesa_Comanda.CarregarRegistro(oMesa_Comanda.Identificacao, oMesa_Comanda.Loja, (oMesa_Comanda.ID_Tipo == 0 ? Globais.optTipo_Operacao.optTP_Mesa : Globais.optTipo_Operacao.optTP_Comanda));
                            // When the record exists locally, the stored copy goes into the search
                            // result and the server's version is discarded, so local data is not
                            // overwritten here.
                            if (objDados != null)
                            {
                                Globais.Listagem_Pesquisa_Mesas_Comandas.Add(objDados);
                            }
                            else
                            {
                                clsDB_Mesa_Comanda.Inserir(oMesa_Comanda);
                                Globais.Listagem_Mesa_Comanda.Add(oMesa_Comanda);
                                Globais.Listagem_Pesquisa_Mesas_Comandas.Add(oMesa_Comanda);
                            }
                        }
                    }
                }
                else
                {
                    throw new Exception("Não foi possível pesquisar a Mesa / Comanda. Verifique sua conexão com a Internet.");
                }
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Registers a new tab with the given identification on the server and, only after a 2xx
        /// answer, stores it locally. A non-success status does nothing and throws nothing.
        /// </summary>
        public async Task SincronizaNova_Comanda_Pos_Definida(string sIdentificacao)
        {
            List<clsDB_Mesa_Comanda> Listagem = new List<clsDB_Mesa_Comanda>();
            clsDB_Mesa_Comanda oComanda_Aux = new clsDB_Mesa_Comanda();
            List<clsAux_Dados> Listagem_Aux = new List<clsAux_Dados>();

            try
            {
                // Type 2 and a limit of one person are fixed for this kind of tab, and the store
                // is the current Globais.Loja.
                oComanda_Aux.Identificacao = sIdentificacao;
                oComanda_Aux.ID_Tipo = 2;
                oComanda_Aux.Loja = Globais.Loja;
                oComanda_Aux.Quantidade_Limite_Pessoas = 1;

                Listagem.Add(oComanda_Aux);

                // The payload uses the same wrapping as pending orders: a one-element list,
                // serialized and passed through Util.Compacta, then put in the Conteudo of a
                // single clsAux_Dados.
                string sRetorno = Util.Compacta(JsonConvert.SerializeObject(Listagem));
                Listagem_Aux = new List<clsAux_Dados>();
                clsAux_Dados obj = new clsAux_Dados();
                obj.Conteudo = sRetorno;
                Listagem_Aux.Add(obj);

                string sConteudoFinal = JsonConvert.SerializeObject(Listagem_Aux);

                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(Globais.URLBase_API + "/");

                    // Unlike the GET endpoints, this path carries no token segment.
                    var request = new HttpRequestMessage(HttpMethod.Post, "api/mesas_comandas");
                    request.Content = new StringContent(sConteudoFinal, System.Text.Encoding.UTF8, "application/json");

                    var response = await client.PostAsync(request.RequestUri, request.Content);
                    var sConteudo = await response.Content.ReadAsStringAsync();
                    // The local insert waits for the server's acceptance, so a failed POST leaves
                    // no local tab.
                    if (response.IsSuccessStatusCode)
                    {
                        clsDB_Mesa_Comanda.Inserir(oComanda_Aux);
                        Globais.Listagem_Mesa_Comanda.Add(oComanda_Aux);
                    }
                }
            }
            catch (Exception e)
            {
                //Não foi possível comunicar com o WEB SERVICE

                throw new Exception(e.Message);
            }
            finally
            {
                Listagem = null;
                oComanda_Aux = null;
            }
        }

        /// <summary>
        /// Replaces the table and tab locations. oLabel may be null, and entries are keyed by
        /// store, type and identification.
        /// </summary>
        public async Task SincronizaLocalizacoes_Mesas_Comandas(Label oLabel)
        {
            clsDB_Localizacoes objDados = new clsDB_Localizacoes();

            try
            {
                if (oLabel != null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        oLabel.Text = "Sincronizando Localizações";
                    });
                }

                var cliente = new HttpClient();
                var response = await cliente.GetAsync(Globais.URLBase_API + "/api/localizacoes_mesas_comandas/" + Globais.Token_API + "/");
                var sConteudo = await response.Content.ReadAsStringAsync();
                if (response.IsSuccessStatusCode)
                {
                    clsDB_Localizacoes.Limpar_Tabela();

                    Globais.Listagem_Localizacoes = new List<clsDB_Localizacoes>();

                    List<clsDB_Localizacoes> ListaRetorno = JsonConvert.DeserializeObject<List<clsDB_Localizacoes>>(sConteudo
                        .Replace("\\\"", "\"")
                        .Replace("\"{", "{")
                        .Replace("}\"", "}")
                        .Replace("\"[", "[")
                        .Replace("]\"", "]"));
                    foreach (var oLocalizacao in ListaRetorno)
                    {
                        // Entries with an empty Loja are skipped; a null Loja is not equal to ""
                        // and so is kept.
                        if (oLocalizacao.Loja != "")
                        {
                            // All three fields must match for an entry to count as a repeat; a
                            // later repeat in the response replaces the earlier one.
                            objDados = Globais.Listagem_Localizacoes.Find(f => f.Loja == oLocalizacao.Loja & f.Tipo == oLocalizacao.Tipo & f.Identificacao == oLocalizacao.Identificacao);
                            if (objDados == null)
                            {
                                clsDB_Localizacoes.Inserir(oLocalizacao);
                                Globais.Listagem_Localizacoes.Add(oLocalizacao);
                            }
                            else
                            {
                                clsDB_Localizacoes.Alterar(oLocalizacao);
                                Globais.Listagem_Localizacoes.Remove(objDados);
                                Globais.Listagem_Localizacoes.Add(oLocalizacao);
                            }
                        }
                    }
                }
                else
                {
                    //Não foi possível comunicar com o WEB SERVICE

                    throw new Exception("Erro em SincronizaLocalizacoes_Mesas_Comandas: " + response);
                }
            }
            catch (Exception e)
            {
                //Não foi possível comunicar com o WEB SERVICE

                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Prepares a value for use as a single path or query segment. Null becomes an empty
        /// string, and reserved characters are percent-escaped, so "Mesa 1/A" becomes
        /// "Mesa%201%2FA" and cannot split the path.
        /// </summary>
        private static string Segmento(string sValor)
        {
            return Uri.EscapeDataString(sValor ?? "");
        }

        /// <summary>
        /// The class owns no disposable fields, so Dispose does nothing but suppress finalization;
        /// it lets callers wrap instances in using blocks.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }
}
