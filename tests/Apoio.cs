using System.Diagnostics;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AppRest.Tests
{
    /// <summary>The store's Web API stand-in on a free loopback port, with the seed data.</summary>
    public sealed class Servidor : IDisposable
    {
        readonly WebApplication oApp;

        public Servidor(int iPorta = 0)
        {
            oApp = WebApi.Servidor.Criar(new[] { "--urls", "http://127.0.0.1:" + iPorta });
            oApp.StartAsync().GetAwaiter().GetResult();
            Endereco = oApp.Urls.First().Replace("http://", "");
            Dados = oApp.Services.GetRequiredService<WebApi.Dados>();
        }

        /// <summary>As the settings screen takes it: host and port, without http://.</summary>
        public string Endereco { get; }
        public int Porta => int.Parse(Endereco.Split(':')[1]);
        public WebApi.Dados Dados { get; }

        public string Obter(string sRota)
        {
            using var oCliente = new HttpClient();
            return oCliente.GetStringAsync("http://" + Endereco + "/api/" + sRota.Replace("{token}", WebApi.Servidor.Token)).GetAwaiter().GetResult();
        }

        public void Dispose()
        {
            oApp.StopAsync().GetAwaiter().GetResult();
        }
    }

    /// <summary>
    /// The app started from its launcher activity on the Android stand-in, in a process of its own
    /// with its own HOME, driven by the text screen's commands.
    /// </summary>
    public sealed class Aparelho : IDisposable
    {
        static readonly string Programa = Path.Combine(AppContext.BaseDirectory, "AppRest.dll");
        Process oProcesso;

        public Aparelho(string sHome = null)
        {
            Home = sHome ?? Directory.CreateTempSubdirectory("apprest-").FullName;
            var oInicio = new ProcessStartInfo("dotnet", "\"" + Programa + "\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            oInicio.Environment["HOME"] = Home;
            oProcesso = Process.Start(oInicio);
            oProcesso.ErrorDataReceived += (s, e) => { };
            oProcesso.BeginErrorReadLine();
            Tela = Ler();
        }

        public string Home { get; }

        /// <summary>The app's database, in the Personal folder under its HOME.</summary>
        public string Banco => Directory.GetFiles(Home, "AppRest.db3", SearchOption.AllDirectories).Single();
        public string Tela { get; private set; }

        /// <summary>Runs a command and returns the screen shown after it.</summary>
        public string Fazer(string sComando)
        {
            oProcesso.StandardInput.WriteLine(sComando);
            return Tela = Ler();
        }

        /// <summary>Several commands; each must leave no error on the screen.</summary>
        public string Fazer(params string[] sComandos)
        {
            foreach (string sComando in sComandos)
            {
                string sAntes = Tela;
                Fazer(sComando);
                Assert.False(Tela.StartsWith("error:"), sAntes + "\n" + sComando + "\n" + Tela);
            }
            return Tela;
        }

        string Ler()
        {
            var oLeitura = Task.Run(() =>
            {
                var sLinhas = new List<string>();
                string sLinha;
                while ((sLinha = oProcesso.StandardOutput.ReadLine()) != null && sLinha != Android.Simulador.Tela.Fim_Tela) sLinhas.Add(sLinha);
                return string.Join("\n", sLinhas);
            });
            Assert.True(oLeitura.Wait(TimeSpan.FromSeconds(60)), "the app did not answer");
            return oLeitura.Result;
        }

        /// <summary>Saves the server's address on the first start, logs in and picks a company.</summary>
        public string Entrar(Servidor oServidor, string sEmpresa, string sNome = "joao", string sSenha = "123")
        {
            if (Tela.StartsWith("# Configuração")) Fazer("type txtURL_WebAPI " + oServidor.Endereco, "tap cmdConfirmar");
            Fazer("type txtNome " + sNome, "type txtSenha " + sSenha, "tap cmdLogar", "wait Selecione a Empresa");
            return Fazer("row lstEmpresas " + Linha("lstEmpresas", sEmpresa));
        }

        /// <summary>The rows a list shows, without their numbers.</summary>
        public List<string> Linhas(string sLista)
        {
            return Tela.Split('\n').SkipWhile(l => !l.StartsWith(sLista + ": list:")).Skip(1)
                       .TakeWhile(l => l.StartsWith("  ") && char.IsDigit(l.TrimStart()[0]))
                       .Select(l => l.Substring(l.IndexOf(". ") + 2)).ToList();
        }

        /// <summary>The number of the first row of the list that shows the text.</summary>
        public int Linha(string sLista, string sTexto)
        {
            int iLinha = Linhas(sLista).FindIndex(l => l.Contains(sTexto)) + 1;
            Assert.True(iLinha > 0, sTexto + " not in " + sLista + "\n" + Tela);
            return iLinha;
        }

        /// <summary>On the products tab: sets the product's quantity with its stepper.</summary>
        public string Quantidade(string sProduto, int iQuantidade)
        {
            return Fazer("step lstProdutos " + Linha("lstProdutos", "| label: " + sProduto + " |") + " " + iQuantidade);
        }

        /// <summary>From the operation screen: opens the order screen of that table or tab.</summary>
        public string Abrir(string sOperacao, string sIdentificacao)
        {
            if (!Tela.Contains("txtCodigo_Mesa_Comanda")) Fazer("tap " + sOperacao);
            Fazer("type txtCodigo_Mesa_Comanda " + sIdentificacao, "enter txtCodigo_Mesa_Comanda");
            return Fazer("wait cmdConfirmar_Adicionar_Produtos");
        }

        public void Dispose()
        {
            try
            {
                oProcesso.StandardInput.WriteLine("quit");
                if (!oProcesso.WaitForExit(5000)) oProcesso.Kill();
            }
            catch (Exception) { }
        }
    }
}
