/*
 * Signs a user into the app and prepares its local data before opening company selection. A login
 * click reloads the locally stored users, asks the server for the typed user, and then looks for a
 * matching name and password in that list. On a match, the user's IDs go into the shared Globais
 * state, and a chain of server synchronizations fills the local tables while a progress bar
 * advances. All server calls go through one shared clsSincronizacao instance, and each one is
 * preceded by an AcessoWebAPI call.
 */
using AppRest.Componentes;
using AppRest.Regras;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppRest.Componentes
{
    public partial class Login : Xamarin.Forms.ContentPage
    {
        /// <summary>
        /// Shared by BuscaUsuario and Sincronizar, so both login steps use the same synchronization
        /// object.
        /// </summary>
        clsSincronizacao oSincronizacao = new clsSincronizacao();

        /// <summary>
        /// Sets the page colour, builds the XAML controls, hides the navigation bar and fills the
        /// footer labels with fixed text.
        /// </summary>
        public  Login()
        {
            BackgroundColor = Color.FromRgb(179, 229, 252);
            InitializeComponent();
            
            NavigationPage.SetHasNavigationBar(this, false);

            var context = Android.App.Application.Context;
            var packageInfo = context.PackageManager.GetPackageInfo(context.PackageName, 0);

            LabelCopyRight.Text = "www.WelriTo.example\r\n\r\nTodos os Direitos Reservados";
            LabelVersao.Text = "Versão 4.0";
        }

        /// <summary>
        /// When the name entry is completed, focus moves to the password field so the user can keep
        /// typing.
        /// </summary>
        void Nome_Completed(System.Object sender, System.EventArgs e)
        {
            try
            {
                txtSenha.Focus();
            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em [Nome_Completed]", ex.Message, "OK");
            }
        }

        /// <summary>
        /// This handler is async void, so any exception that escaped it could not be observed by a
        /// caller; it catches errors and shows them in an alert.
        /// </summary>
        async void cmdLogar_Click(System.Object sender, System.EventArgs e)
        {
            try
            {
                await Logar();
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro em [cmdLogar_Click]", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Runs the whole login: find the user, check the user's waiter link, store the session
        /// IDs, synchronize, then replace this page.
        /// </summary>
        async Task Logar()
        {
            clsDB_Usuario oUsuario = new clsDB_Usuario();

            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    cmdLogar.BackgroundColor = Color.Green;
                });

                Globais.Listagem_Usuarios = new List<clsDB_Usuario>();
                Globais.Listagem_Usuarios = clsDB_Usuario.CarregarDados();
                
                // BuscaUsuario disables the button before it contacts the server; the finally
                // block turns it back on.
                await BuscaUsuario();

                // The name is compared case-insensitively against the trimmed input, and the
                // password must match the trimmed input exactly. Example: a stored "ANA" matches a
                // typed " ana ". The & operator evaluates both comparisons for every user.
                oUsuario = Globais.Listagem_Usuarios.Find(f => f.Nome.ToUpper() == txtNome.Text.ToUpper().Trim() &
                                                            f.Senha == txtSenha.Text.Trim());

                if (oUsuario == null)
                {
                    cmdLogar.IsEnabled = true;
                    await DisplayAlert("ValbeDor", "Não foi encontrado nenhum usuário com o Nome e Senha informados. Verifique.", "OK");
                    return;
                }

                // A user with no linked waiter (IDVendedor 0 or less) is removed from the local
                // store and denied access.
                if (oUsuario.IDVendedor <= 0)
                {
                    cmdLogar.IsEnabled = true;
                    await DisplayAlert("ValbeDor", "O usuário encontrado não possui garçom vinculado a ele, sendo assim não sera possível acessar o aplicativo. Verifique.", "OK");
                    clsDB_Usuario.Deletar(oUsuario);
                    return;
                }

                // These globals must be set before Sincronizar, which reads ID_Usuario_Logado for
                // companies and ID_Vendedor_Logado for groups.
                Globais.ID_Usuario_Logado = oUsuario.ID;
                Globais.Nome_Usuario_Logado = oUsuario.Nome;
                

				Globais.ID_Vendedor_Logado = oUsuario.IDVendedor;
				
                await Sincronizar(lblSincronizacao);

                Globais.Atualizar_Imagem_Sincronizacao();

				// Inserting Selec_Empresa below this page and then popping this page replaces the
				// login page, so Back does not return to it.
				Navigation.InsertPageBefore(new Selec_Empresa(), this);
				await Navigation.PopAsync();
			}
            catch (Exception ex)
            {
                await DisplayAlert("Erro em [Logar]", ex.Message, "OK");
            }
            finally
            {
                // Runs on every exit, including the early returns and errors. On the main thread
                // it restores the button's orange colour and enables the button again.
                Device.BeginInvokeOnMainThread(() =>
                {
                    cmdLogar.BackgroundColor = Color.FromHex("#f58220");
                    cmdLogar.IsEnabled = true;
                    oUsuario = null;
                });
            }
        }

        /// <summary>
        /// Calls AcessoWebAPI first and then asks the server for the user, using the trimmed name
        /// and password.
        /// </summary>
        async Task BuscaUsuario()
        {
            cmdLogar.IsEnabled = false;

            await oSincronizacao.AcessoWebAPI(true, "");

            await oSincronizacao.SincronizarUsuario(txtNome.Text.Trim(), txtSenha.Text.Trim());
        }

        /// <summary>
        /// Runs twelve server steps in a fixed order, each preceded by AcessoWebAPI(true, "").
        /// After each step the bar animates over 250 ms to a fixed fraction, such as 8/100 = 0.08.
        /// The bar steps by 8, except from 24 to 36, and ends at 1.0.
        /// </summary>
        async Task Sincronizar(Label oLabel)
        {
            try
            {
                cmdLogar.IsEnabled = false;
                progressBar.IsVisible = true;                
                

                await oSincronizacao.AcessoWebAPI(true, "");

                await oSincronizacao.SincronizaEmpresas(Globais.ID_Usuario_Logado, oLabel);
                await progressBar.ProgressTo(((double)8) / 100, 250, Easing.CubicInOut);

                await oSincronizacao.AcessoWebAPI(true, "");

                await oSincronizacao.SincronizaGrupos_Subgrupos(Globais.ID_Vendedor_Logado, oLabel);
                await progressBar.ProgressTo(((double)16) / 100, 250, Easing.CubicInOut);

                await oSincronizacao.AcessoWebAPI(true, "");

                await oSincronizacao.SincronizaProdutos(oLabel);
                await progressBar.ProgressTo(((double)24) / 100, 250, Easing.CubicInOut);

                await oSincronizacao.AcessoWebAPI(true, "");

                await oSincronizacao.SincronizaMesas_Comandas(oLabel);
                await progressBar.ProgressTo(((double)36) / 100, 250, Easing.CubicInOut);

                await oSincronizacao.AcessoWebAPI(true, "");

                await oSincronizacao.SincronizaTipos_Observacoes(oLabel);
                await progressBar.ProgressTo(((double)44) / 100, 250, Easing.CubicInOut);

                await oSincronizacao.AcessoWebAPI(true, "");

                await oSincronizacao.SincronizaProdutos_Complementos(oLabel);
                await progressBar.ProgressTo(((double)52) / 100, 250, Easing.CubicInOut);

                await oSincronizacao.AcessoWebAPI(true, "");

                await oSincronizacao.SincronizaProdutos_Observacoes(oLabel);
                await progressBar.ProgressTo(((double)60) / 100, 250, Easing.CubicInOut);

                await oSincronizacao.AcessoWebAPI(true, "");

                await oSincronizacao.SincronizaTabelas_Preco(oLabel);
                await progressBar.ProgressTo(((double)68) / 100, 250, Easing.CubicInOut);

                await oSincronizacao.AcessoWebAPI(true, "");

                await oSincronizacao.SincronizaLembretes(oLabel);
                await progressBar.ProgressTo(((double)76) / 100, 250, Easing.CubicInOut);

                await oSincronizacao.AcessoWebAPI(true, "");

                await oSincronizacao.SincronizaParametros_Loja(oLabel);
                await progressBar.ProgressTo(((double)84) / 100, 250, Easing.CubicInOut);

                await oSincronizacao.AcessoWebAPI(true, "");

                await oSincronizacao.SincronizaFeriados(oLabel);
                await progressBar.ProgressTo(((double)92) / 100, 250, Easing.CubicInOut);

                await oSincronizacao.AcessoWebAPI(true, "");

                await oSincronizacao.SincronizaLocalizacoes_Mesas_Comandas(oLabel);
                await progressBar.ProgressTo(((double)100) / 100, 250, Easing.CubicInOut);

                // After syncing, loads sold products and orders from local storage and replaces a
                // null result with an empty list.
                Globais.Listagem_Produtos_Vendidos = clsDB_Produto_Vendido.CarregarDados();
                
                if(Globais.Listagem_Produtos_Vendidos == null)
                {
                    Globais.Listagem_Produtos_Vendidos = new List<clsDB_Produto_Vendido>();
                }
                
                Globais.Listagem_Pedidos = clsDB_Pedido.CarregarDados(false);

                if (Globais.Listagem_Pedidos == null)
                {
                    Globais.Listagem_Pedidos = new List<clsDB_Pedido>();
                }
            
            }
            catch (Exception ex)
            {
                // Wraps any failure with a prefix naming this method; Logar catches it and shows
                // it in an alert.
                throw new Exception("Erro em [Sincronizar]:" + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Opens the Configuracao page with true, from which the Web API address can be set when
        /// the server can't be reached.
        /// </summary>
        public async void Definir_WebAPI(System.Object sender, System.EventArgs e)
        {
            try
            {
                await Navigation.PushAsync(new Configuracao(true));
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro em [Definir_WebAPI]", ex.Message, "OK");
            }
        }
    }
}
