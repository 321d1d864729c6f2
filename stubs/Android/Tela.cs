// Stand-in for the Android screen: prints the page that is shown and takes the user's touches as
// commands, one a line (README: "The text screen"). Main launches the MainLauncher activity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Android.Simulador
{
    public static class Tela
    {
        public const string Fim_Tela = "========================================";

        static Application App;
        static readonly List<object> Dialogos = new List<object>();
        static readonly HashSet<NavigationPage> Navegacoes = new HashSet<NavigationPage>();

        public static void Main(string[] args)
        {
            Console.OutputEncoding = Encoding.UTF8;
            Console.WriteLine(Ligar());
            string sLinha;
            while ((sLinha = Console.ReadLine()) != null && sLinha.Trim() != "quit")
            {
                if (sLinha.Trim() != "") Console.WriteLine(Comando(sLinha.Trim()));
            }
        }

        /// <summary>Starts the main thread and the launcher activity, as tapping the app's icon does.</summary>
        public static string Ligar()
        {
            Principal.Iniciar();
            Principal.Executar(() =>
            {
                Type oTipo = Assembly.GetExecutingAssembly().GetTypes()
                    .First(t => t.GetCustomAttribute<global::Android.App.ActivityAttribute>()?.MainLauncher == true);
                ((global::Android.App.Activity)Activator.CreateInstance(oTipo)).Criar(null);
                return true;
            });
            return Mostrar();
        }

        internal static void Carregar(Application oApp)
        {
            App = oApp;
            // Alerts and action sheets are only recorded here, not shown in native dialogs. The
            // task a page awaits stays pending until an "answer" command sets its result.
            MessagingCenter.Subscribe<Page, AlertArguments>(oApp, Page.AlertSignalName, (p, a) => Dialogos.Add(a));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(oApp, Page.ActionSheetSignalName, (p, a) => Dialogos.Add(a));
            oApp.DescendantAdded += (s, e) => Habilitar(e.Element as Page);
            oApp.PropertyChanging += (s, e) =>
            {
                if (e.PropertyName == "MainPage") oApp.MainPage?.SendDisappearing();
            };
            oApp.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName != "MainPage") return;
                Page oPagina = oApp.MainPage;
                Habilitar(oPagina);
                Principal.Enfileirar(() => oPagina.SendAppearing());
            };
            oApp.SendStart();
        }

        /// <summary>Lets a page that entered the tree show its dialogs, and follows its navigation.</summary>
        static void Habilitar(Page oPagina)
        {
            if (oPagina == null) return;
            // On a device the renderer sets this when the page gets a native view. Until it is
            // true, Forms holds a page's DisplayAlert and DisplayActionSheet calls instead of
            // sending them through MessagingCenter.
            oPagina.IsPlatformEnabled = true;
            if (oPagina is NavigationPage oNavegacao && Navegacoes.Add(oNavegacao))
            {
                oNavegacao.Pushed += (s, e) =>
                {
                    var lPilha = oNavegacao.Navigation.NavigationStack;
                    if (lPilha.Count > 1) lPilha[lPilha.Count - 2].SendDisappearing();
                    e.Page.SendAppearing();
                };
                oNavegacao.Popped += (s, e) => { e.Page.SendDisappearing(); oNavegacao.CurrentPage.SendAppearing(); };
                oNavegacao.PoppedToRoot += (s, e) => oNavegacao.CurrentPage.SendAppearing();
                var oControle = (INavigationPageController)oNavegacao;
                oControle.PushRequested += (s, e) => e.Task = Transicao();
                oControle.PopRequested += (s, e) => e.Task = Transicao();
                oControle.PopToRootRequested += (s, e) => e.Task = Transicao();
            }
            foreach (Page oFilha in ((IElementController)oPagina).LogicalChildren.OfType<Page>()) Habilitar(oFilha);
        }

        /// <summary>As on the device, a push or pop ends after its transition, on a later turn of the main thread.</summary>
        static Task<bool> Transicao()
        {
            var oFim = new TaskCompletionSource<bool>();
            Principal.Enfileirar(() => oFim.SetResult(true));
            return oFim.Task;
        }

        static Page Pagina_Mostrada()
        {
            Page oPagina = App?.MainPage;
            while (oPagina is NavigationPage oNavegacao) oPagina = oNavegacao.CurrentPage;
            return oPagina;
        }

        static Page Conteudo_Mostrado()
        {
            Page oPagina = Pagina_Mostrada();
            return oPagina is TabbedPage oAbas ? oAbas.CurrentPage : oPagina;
        }

        /// <summary>Waits for the app to settle, then prints the page that is shown.</summary>
        public static string Mostrar()
        {
            Principal.Aguardar(() => Dialogos.Count > 0);
            return Principal.Executar(Desenhar);
        }

        static string Desenhar()
        {
            var oTexto = new StringBuilder();
            Page oPagina = Pagina_Mostrada();
            if (oPagina == null) return "(no app)\n" + Fim_Tela;

            oTexto.AppendLine("# " + oPagina.Title);
            if (oPagina is TabbedPage oAbas)
            {
                oTexto.AppendLine("tabs: " + string.Join(" | ", oAbas.Children.Select(c => c == oAbas.CurrentPage ? "[" + c.Title + "]" : c.Title)));
            }
            for (int i = 0; i < oPagina.ToolbarItems.Count; i++)
            {
                ToolbarItem oItem = oPagina.ToolbarItems[i];
                oTexto.AppendLine("tool " + (i + 1) + ": " + (string.IsNullOrEmpty(oItem.Text) ? (oItem.IconImageSource as FileImageSource)?.File : oItem.Text));
            }

            Dictionary<object, string> dNomes = Nomes(oPagina);
            foreach (Element oElemento in Visiveis(Conteudo_Mostrado()))
            {
                string sLinha = Descrever(oElemento);
                if (sLinha == null) continue;
                string sNome;
                oTexto.AppendLine(dNomes.TryGetValue(oElemento, out sNome) ? sNome + ": " + sLinha : sLinha);
                if (oElemento is ListView oLista)
                {
                    var lCelulas = oLista.TemplatedItems;
                    for (int i = 0; i < lCelulas.Count; i++)
                    {
                        oTexto.AppendLine("  " + (i + 1) + ". " + Descrever_Celula(lCelulas[i]));
                    }
                }
            }

            object oDialogo = Dialogos.LastOrDefault();
            if (oDialogo is AlertArguments oAlerta)
            {
                oTexto.AppendLine("alert: " + oAlerta.Title);
                oTexto.AppendLine("  " + (oAlerta.Message ?? "").Replace("\r", "").Replace("\n", "\n  "));
                oTexto.AppendLine("  " + string.Join(" ", new[] { oAlerta.Accept, oAlerta.Cancel }.Where(b => b != null).Select(b => "[" + b + "]")));
            }
            else if (oDialogo is ActionSheetArguments oOpcoes)
            {
                oTexto.AppendLine("action sheet: " + oOpcoes.Title);
                oTexto.AppendLine("  " + string.Join(" ", Botoes(oOpcoes).Select(b => "[" + b + "]")));
            }
            oTexto.Append(Fim_Tela);
            return oTexto.ToString();
        }

        static IEnumerable<string> Botoes(ActionSheetArguments oOpcoes)
        {
            return new[] { oOpcoes.Destruction }.Concat(oOpcoes.Buttons ?? Enumerable.Empty<string>()).Concat(new[] { oOpcoes.Cancel })
                .Where(b => !string.IsNullOrEmpty(b));
        }

        /// <summary>A page's x:Names, read from its name scope.</summary>
        static Dictionary<object, string> Nomes(Element oPagina)
        {
            var dNomes = new Dictionary<object, string>();
            object oEscopo = NameScope.GetNameScope(oPagina);
            var dEscopo = oEscopo?.GetType().GetField("_names", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(oEscopo) as IDictionary<string, object>;
            if (dEscopo != null)
            {
                foreach (var oPar in dEscopo) dNomes[oPar.Value] = oPar.Key;
            }
            return dNomes;
        }

        /// <summary>The visible elements in the order the page lays them out; a list's rows are its own.</summary>
        static IEnumerable<Element> Visiveis(Element oElemento)
        {
            if (oElemento == null || (oElemento is VisualElement oVisual && !oVisual.IsVisible)) yield break;
            yield return oElemento;
            if (oElemento is ListView) yield break;
            foreach (Element oFilho in ((IElementController)oElemento).LogicalChildren.ToList())
            {
                foreach (Element oNeto in Visiveis(oFilho)) yield return oNeto;
            }
        }

        static string Descrever(Element oElemento)
        {
            switch (oElemento)
            {
                case Label l: return "label: " + Uma_Linha(l.Text);
                case Entry e: return "entry: \"" + e.Text + "\"" + (string.IsNullOrEmpty(e.Placeholder) ? "" : " (" + e.Placeholder + ")");
                case SearchBar b: return "search: \"" + b.Text + "\"" + (string.IsNullOrEmpty(b.Placeholder) ? "" : " (" + b.Placeholder + ")");
                case Button b: return "button: " + b.Text + (b.IsEnabled ? "" : " (disabled)");
                case Image i: return "image: " + ((i.Source as FileImageSource)?.File ?? (i.Source as UriImageSource)?.Uri?.ToString());
                case Stepper s: return "stepper: " + s.Value.ToString(CultureInfo.InvariantCulture);
                case ProgressBar p: return "progress: " + p.Progress.ToString("0.00", CultureInfo.InvariantCulture);
                case ListView _: return "list:";
                default: return null;
            }
        }

        static string Descrever_Celula(Cell oCelula)
        {
            if (oCelula is TextCell oTexto) return Uma_Linha(oTexto.Text) + (string.IsNullOrEmpty(oTexto.Detail) ? "" : " | " + Uma_Linha(oTexto.Detail));
            if (oCelula is ViewCell oVista)
            {
                return string.Join(" | ", Visiveis(oVista.View).Select(Descrever).Where(s => s != null && s != "label: "));
            }
            return oCelula?.BindingContext?.ToString();
        }

        static string Uma_Linha(string sTexto)
        {
            return (sTexto ?? "").Replace("\r", "").Replace("\n", " / ");
        }

        /// <summary>Runs one command on the main thread, then shows the screen once the app settles.</summary>
        public static string Comando(string sLinha)
        {
            string[] sPartes = sLinha.Split(new[] { ' ' }, 2);
            string sResto = sPartes.Length > 1 ? sPartes[1] : "";
            if (sPartes[0] == "wait")
            {
                long iLimite = Environment.TickCount64 + 10000;
                string sTela = Mostrar();
                while (!sTela.Contains(sResto) && Environment.TickCount64 < iLimite)
                {
                    Thread.Sleep(100);
                    sTela = Mostrar();
                }
                return sTela;
            }
            string sErro = Principal.Executar(() => Agir(sPartes[0], sResto));
            return sErro == null ? Mostrar() : "error: " + sErro + "\n" + Fim_Tela;
        }

        static string Agir(string sComando, string sResto)
        {
            string[] sArgs = sResto.Split(new[] { ' ' }, 2);
            switch (sComando)
            {
                case "tap":
                    Element oAlvo = Achar(sResto);
                    if (oAlvo is Button oBotao)
                    {
                        if (!oBotao.IsEnabled) return sResto + " is disabled";
                        // Goes straight to SendClicked with no pressed state. Where a device
                        // ignores a tap on a disabled button, here the command returns an error
                        // line.
                        oBotao.SendClicked();
                        return null;
                    }
                    var lToques = (oAlvo as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
                    if (lToques == null || lToques.Count == 0) return "nothing to tap: " + sResto;
                    lToques.ForEach(t => t.SendTapped((View)oAlvo));
                    return null;
                case "type":
                    Element oCampo = Achar(sArgs[0]);
                    string sTexto = sArgs.Length > 1 ? sArgs[1] : "";
                    if (oCampo is InputView oEntrada) oEntrada.Text = sTexto;
                    else if (oCampo is SearchBar oBusca) oBusca.Text = sTexto;
                    else return "no field: " + sArgs[0];
                    return null;
                case "enter":
                    if (Achar(sResto) is Entry oEntry) { oEntry.SendCompleted(); return null; }
                    return "no entry: " + sResto;
                case "row":
                case "step":
                    ListView oLista = Achar(sArgs[0]) as ListView;
                    string[] sNumeros = (sArgs.Length > 1 ? sArgs[1] : "").Split(' ');
                    int iLinha;
                    if (oLista == null || !int.TryParse(sNumeros[0], out iLinha) || iLinha < 1 || iLinha > oLista.TemplatedItems.Count) return "no row: " + sResto;
                    Cell oCelula = oLista.TemplatedItems[iLinha - 1];
                    if (sComando == "row")
                    {
                        oLista.NotifyRowTapped(iLinha - 1, null);
                        return null;
                    }
                    Stepper oStepper = Visiveis((oCelula as ViewCell)?.View).OfType<Stepper>().FirstOrDefault();
                    double dValor;
                    if (oStepper == null || sNumeros.Length < 2 || !double.TryParse(sNumeros[1], NumberStyles.Float, CultureInfo.InvariantCulture, out dValor)) return "no stepper: " + sResto;
                    // Sets Value in one step instead of through the increment buttons; Stepper
                    // clamps a value outside Minimum and Maximum.
                    oStepper.Value = dValor;
                    return null;
                case "tab":
                    TabbedPage oAbas = Pagina_Mostrada() as TabbedPage;
                    Page oAba = oAbas?.Children.FirstOrDefault(c => c.Title == sResto);
                    if (oAba == null) return "no tab: " + sResto;
                    oAbas.CurrentPage = oAba;
                    return null;
                case "tool":
                    int iItem;
                    Page oPagina = Pagina_Mostrada();
                    if (!int.TryParse(sResto, out iItem) || iItem < 1 || iItem > oPagina.ToolbarItems.Count) return "no toolbar item: " + sResto;
                    ((IMenuItemController)oPagina.ToolbarItems[iItem - 1]).Activate();
                    return null;
                case "pull":
                    if (Achar(sResto) is ListView oPuxada && oPuxada.IsPullToRefreshEnabled)
                    {
                        oPuxada.IsRefreshing = true;
                        ((IListViewController)oPuxada).SendRefreshing();
                        return null;
                    }
                    return "no pull to refresh: " + sResto;
                case "back":
                    // On Android, when no page handles back, the activity finishes; here an
                    // unhandled back does nothing.
                    App.MainPage.SendBackButtonPressed();
                    return null;
                case "answer":
                    object oDialogo = Dialogos.LastOrDefault();
                    if (oDialogo is AlertArguments oAlerta && (sResto == oAlerta.Accept || sResto == oAlerta.Cancel))
                    {
                        Dialogos.Remove(oDialogo);
                        oAlerta.SetResult(sResto == oAlerta.Accept);
                        return null;
                    }
                    if (oDialogo is ActionSheetArguments oOpcoes && Botoes(oOpcoes).Contains(sResto))
                    {
                        Dialogos.Remove(oDialogo);
                        oOpcoes.SetResult(sResto);
                        return null;
                    }
                    return "no such answer: " + sResto;
                default:
                    return "unknown command: " + sComando;
            }
        }

        /// <summary>A visible element of the shown page, by x:Name, else by its text.</summary>
        static Element Achar(string sNome)
        {
            List<Element> lVisiveis = Visiveis(Conteudo_Mostrado()).ToList();
            Dictionary<object, string> dNomes = Nomes(Pagina_Mostrada());
            return lVisiveis.FirstOrDefault(e => dNomes.TryGetValue(e, out string n) && n == sNome)
                ?? lVisiveis.FirstOrDefault(e => (e as Button)?.Text == sNome || (e as Label)?.Text == sNome);
        }
    }
}
