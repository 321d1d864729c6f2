// The state of the Web API stand-in: the tables of its data file, kept in memory.
using System.Text.Json.Nodes;

namespace WebApi
{
    public class Dados
    {
        readonly JsonObject oTabelas;
        readonly object oTrava = new object();

        public Dados(string sArquivo)
        {
            oTabelas = JsonNode.Parse(File.ReadAllText(sArquivo)).AsObject();
        }

        public bool Caixa_Aberto
        {
            get { lock (oTrava) return (bool)oTabelas["caixa_aberto"]; }
            set { lock (oTrava) oTabelas["caixa_aberto"] = value; }
        }

        JsonArray Tabela(string sNome)
        {
            if (oTabelas[sNome] == null) oTabelas[sNome] = new JsonArray();
            return oTabelas[sNome].AsArray();
        }

        public IResult Lista(string sTabela, Func<JsonNode, bool> fFiltro)
        {
            lock (oTrava)
            {
                return Results.Content(new JsonArray(Tabela(sTabela).Where(fFiltro).Select(r => r.DeepClone()).ToArray()).ToJsonString(), "application/json");
            }
        }

        public bool Existe(string sTabela, Func<JsonNode, bool> fFiltro)
        {
            lock (oTrava)
            {
                return Tabela(sTabela).Any(fFiltro);
            }
        }

        public void Incluir(string sTabela, JsonNode oRegistro)
        {
            lock (oTrava)
            {
                Tabela(sTabela).Add(oRegistro);
            }
        }

        /// <summary>
        /// Each item becomes an item sold to the order's table or tab, with its add-ons and notes
        /// joined by "|"; an order already recorded (same Chave_App) is skipped.
        /// </summary>
        public void Registrar_Pedido(string sLoja, JsonNode oPedido)
        {
            lock (oTrava)
            {
                string sChave = (string)oPedido["Chave_App"];
                if (Tabela("pedidos").Any(p => (string)p == sChave)) return;
                Tabela("pedidos").Add(sChave);

                string sIdentificacao = (string)oPedido["Identificacao_Mesa_Comanda"];
                long iTipo = (long)oPedido["ID_Tipo_Mesa_Comanda"];
                JsonArray lVendas = Tabela("vendas");
                long iSequencia = lVendas.Where(v => Servidor.Mesma_Mesa(v, sLoja, sIdentificacao, iTipo)).Select(v => (long)v["Sequencia_Item"]).DefaultIfEmpty(0).Max();

                foreach (JsonNode oItem in oPedido["Itens"].AsArray())
                {
                    var lComplementos = oItem["Complementos"]?.AsArray().ToList() ?? new List<JsonNode>();
                    lVendas.Add(new JsonObject
                    {
                        ["Loja"] = sLoja,
                        ["Identificacao"] = sIdentificacao,
                        ["ID_Tipo"] = iTipo,
                        ["Sequencia_Item"] = ++iSequencia,
                        ["ID_Produto"] = (long)oItem["ID_Produto"],
                        ["IDGrupo"] = (long)oItem["IDGrupo"],
                        ["Codigo_Produto"] = (string)oItem["Codigo_Produto"] ?? "",
                        ["Descricao_Produto"] = (string)oItem["Descricao_Produto"] ?? "",
                        ["Descricao_Complementos"] = string.Join("|", lComplementos.Where(c => (long)c["ID_Produto"] > 0).Select(c => (string)c["Descricao_Produto"])),
                        ["Descricao_Observacoes"] = string.Join("|", lComplementos.Where(c => (long)c["ID_Observacao_Complemento"] > 0)
                                                                                  .Select(c => (string)c["Descricao_Tipo_Observacao_Complemento"] + ": " + (string)c["Descricao_Observacao_Complemento"])),
                        ["Quantidade"] = (double)oItem["Quantidade"],
                        ["Unitario"] = (double)oItem["Unitario"],
                        ["Total"] = (double)oItem["Total"] + lComplementos.Sum(c => (double)c["Total"]),
                        ["Texto_Complementar"] = (string)oItem["Texto_Complementar"] ?? "",
                    });
                }

                JsonArray lLocais = Tabela("localizacoes");
                JsonNode oLocal = lLocais.FirstOrDefault(l => (string)l["Loja"] == sLoja && (long)l["Tipo"] == iTipo && (string)l["Identificacao"] == sIdentificacao);
                if (oLocal == null)
                {
                    lLocais.Add(new JsonObject { ["Loja"] = sLoja, ["Tipo"] = iTipo, ["Identificacao"] = sIdentificacao, ["Localizacao"] = (string)oPedido["Localizacao"] ?? "" });
                }
                else
                {
                    oLocal["Localizacao"] = (string)oPedido["Localizacao"] ?? "";
                }
            }
        }
    }
}
