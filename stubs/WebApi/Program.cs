// Stand-in for the store's Web API server: the routes the app calls, its state in memory, seeded
// from dados.json (or the file given with --dados). Start: dotnet run -- --urls http://127.0.0.1:5080
using System.IO.Compression;
using System.Text;
using System.Text.Json.Nodes;

namespace WebApi
{
    public static class Servidor
    {
        /// <summary>The token the app sends (Globais.Token_API); any other is refused.</summary>
        public const string Token = "APPREST-3F9A2C71";

        public static void Main(string[] args)
        {
            Criar(args).Run();
        }

        public static WebApplication Criar(string[] args)
        {
            var oConstrutor = WebApplication.CreateBuilder(args);
            oConstrutor.Logging.ClearProviders();
            var oDados = new Dados(oConstrutor.Configuration["dados"] ?? Path.Combine(AppContext.BaseDirectory, "dados.json"));
            oConstrutor.Services.AddSingleton(oDados);
            var oApp = oConstrutor.Build();

            // The settings screen tests an address by asking for its root.
            oApp.MapGet("/", () => Results.Ok());
            oApp.MapGet("/api/Internet/{token}", (string token) => Responder(token, () => Results.Ok()));
            oApp.MapGet("/api/usuarios/{token}/{nome}/{senha}", (string token, string nome, string senha) => Responder(token, () =>
                oDados.Lista("usuarios", u => Igual(u["Nome"], nome) && (string)u["Senha"] == senha)));
            oApp.MapGet("/api/empresas_v2/{token}/{idUsuario}", (string token, long idUsuario) => Responder(token, () =>
                oDados.Lista("empresas", e => oDados.Existe("usuarios_empresas", a => (long)a["ID_Usuario"] == idUsuario && (long)a["ID_Empresa"] == (long)e["ID"]))));
            oApp.MapGet("/api/grupos_subgrupos_v4/{token}/{idVendedor}/{idEmpresa}", (string token, long idVendedor, long idEmpresa) => Responder(token, () =>
                oDados.Lista("grupos_subgrupos", g => idEmpresa == 0 || (long)g["ID_Empresa"] == idEmpresa)));

            foreach (var (sRota, sTabela) in new[] {
                ("produtos_v3", "produtos"), ("tabelas_preco", "tabelas_preco"), ("lembretes", "lembretes"),
                ("parametros_loja_v2", "parametros_loja"), ("tipos_observacao_mesa", "tipos_observacao"),
                ("produtos_complementos", "produtos_complementos"), ("produtos_observacoes_mesa", "produtos_observacoes"),
                ("feriados", "feriados"), ("localizacoes_mesas_comandas", "localizacoes"),
                ("observacao_mesa_comanda", "observacoes_mesa_comanda"), ("complemento_grupo_subgrupo", "complementos_grupo_subgrupo"),
                ("observacao_grupo_subgrupo", "observacoes_grupo_subgrupo") })
            {
                oApp.MapGet("/api/" + sRota + "/{token}", (string token) => Responder(token, () => oDados.Lista(sTabela, r => true)));
            }

            oApp.MapGet("/api/mesas_comandas/{token}/{loja}", (string token, string loja) => Responder(token, () =>
                oDados.Lista("mesas_comandas", m => loja == "-1" || (string)m["Loja"] == loja)));
            oApp.MapPost("/api/mesas_comandas", async (HttpRequest oPedido) =>
            {
                JsonArray lMesas = await Conteudo(oPedido);
                if (lMesas == null) return Results.BadRequest();
                foreach (JsonNode oMesa in lMesas)
                {
                    if (!oDados.Existe("mesas_comandas", m => Mesma_Mesa(m, (string)oMesa["Loja"], (string)oMesa["Identificacao"], (long)oMesa["ID_Tipo"])))
                    {
                        oDados.Incluir("mesas_comandas", oMesa.DeepClone());
                    }
                }
                return Results.Ok();
            });
            oApp.MapGet("/api/pesquisar_mesas_comandas_v2/{token}/{texto}/{tipo}/{loja}", (string token, string texto, long tipo, string loja) => Responder(token, () =>
                oDados.Lista("mesas_comandas", m => (string)m["Loja"] == loja && ((string)m["Identificacao"]).Contains(texto, StringComparison.OrdinalIgnoreCase) &&
                                                     (tipo == -1 || (long)m["ID_Tipo"] == (tipo == 0 ? 0 : 2)))));

            oApp.MapPost("/api/pedidos_v3", async (HttpRequest oPedido, string sLoja) =>
            {
                JsonArray lPedidos = await Conteudo(oPedido);
                if (lPedidos == null) return Results.BadRequest();
                foreach (JsonNode oPedido_App in lPedidos)
                {
                    oDados.Registrar_Pedido(sLoja, oPedido_App);
                }
                return Results.Ok();
            });

            oApp.MapGet("/api/produtos_vendidos_v2/{token}/{loja}/{identificacao}/{tipo}", (string token, string loja, string identificacao, long tipo) => Responder(token, () =>
                oDados.Lista("vendas", v => Mesma_Mesa(v, loja, identificacao, tipo))));
            oApp.MapGet("/api/situacao_mesa_comanda/{token}/{loja}/{identificacao}/{tipo}", (string token, string loja, string identificacao, long tipo) => Responder(token, () =>
                Results.Text(oDados.Existe("fechamentos", f => Mesma_Mesa(f, loja, identificacao, tipo)) ? "Em Fechamento"
                           : oDados.Existe("vendas", v => Mesma_Mesa(v, loja, identificacao, tipo)) ? "Ocupada" : "Livre")));
            oApp.MapGet("/api/fechar_mesa_comanda_v2/{token}/{loja}/{identificacao}/{tipo}/{cpf_cnpj}", (string token, string loja, string identificacao, long tipo, string cpf_cnpj) => Responder(token, () =>
            {
                if (!oDados.Existe("mesas_comandas", m => Mesma_Mesa(m, loja, identificacao, tipo))) return Results.NotFound();
                oDados.Incluir("fechamentos", new JsonObject { ["Loja"] = loja, ["Identificacao"] = identificacao, ["ID_Tipo"] = tipo, ["CPF_CNPJ"] = cpf_cnpj == "NA" ? "" : cpf_cnpj });
                return Results.Ok();
            }));
            oApp.MapGet("/api/validacao_sat/{token}", (string token) => Responder(token, () =>
                oDados.Caixa_Aberto ? Results.Ok() : Results.Accepted()));

            return oApp;
        }

        static IResult Responder(string sToken, Func<IResult> fResposta)
        {
            return sToken == Token ? fResposta() : Results.Unauthorized();
        }

        static bool Igual(JsonNode oValor, string sTexto)
        {
            return string.Equals((string)oValor, sTexto, StringComparison.OrdinalIgnoreCase);
        }

        internal static bool Mesma_Mesa(JsonNode oRegistro, string sLoja, string sIdentificacao, long iTipo)
        {
            return (string)oRegistro["Loja"] == sLoja && (string)oRegistro["Identificacao"] == sIdentificacao && (long)oRegistro["ID_Tipo"] == iTipo;
        }

        /// <summary>The records of a body [{"Conteudo": Base64 of the GZip of their JSON}]; null when unreadable.</summary>
        static async Task<JsonArray> Conteudo(HttpRequest oPedido)
        {
            try
            {
                var oCorpo = JsonNode.Parse(await new StreamReader(oPedido.Body).ReadToEndAsync());
                var oTexto = new MemoryStream();
                using (var oGZip = new GZipStream(new MemoryStream(Convert.FromBase64String((string)oCorpo[0]["Conteudo"])), CompressionMode.Decompress))
                {
                    oGZip.CopyTo(oTexto);
                }
                return JsonNode.Parse(Encoding.UTF8.GetString(oTexto.ToArray())).AsArray();
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
