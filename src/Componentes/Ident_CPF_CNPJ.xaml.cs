/*
 * Asks for an optional CPF or CNPJ, checks it, and stores the accepted text in a global value
 * before closing the page. The field starts with the current global value. Pressing Completed runs
 * the validation; only when it passes is the trimmed text written and the page popped, otherwise
 * the field keeps focus for correction.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppRest.Componentes
{
    public partial class Ident_CPF_CNPJ : ContentPage
    {
        public Ident_CPF_CNPJ()
        {
            BackgroundColor = Color.FromRgb(179, 229, 252);

            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);

            txtCPF_CNPJ.Text = Regras.Globais.CPF_CNPJ_Atual;
        }

        private async void txtCPF_CNPJ_Completed(object sender, EventArgs e)
        {
            await Definir_CPF_CNPJ();
        }

        private async Task Definir_CPF_CNPJ()
        {
            try
            {
                if (ValidaDados())
                {
                    // What gets stored is the trimmed text as typed, punctuation included, not the
                    // stripped digits that ValidaDados checked.
                    Device.BeginInvokeOnMainThread(() => {Regras.Globais.CPF_CNPJ_Atual = (txtCPF_CNPJ.Text ?? "").Trim(); });
                    await Navigation.PopAsync();
                }
            }
            catch (Exception eX)
            {
                await DisplayAlert("Erro em [Definir_CPF_CNPJ]", eX.Message, "OK");
            }
        }

        private bool ValidaDados()
        {
            bool bRetorno = false;
            bool bValido = false;
            string sCPF_CNPJ = (txtCPF_CNPJ.Text ?? "").Trim();

            try
            {
                // Separators are removed before choosing a check. "12.345.678/0001-90" becomes the
                // 14 characters "12345678000190" and goes to the CNPJ check, while anything of 11
                // characters or fewer goes to the CPF check.
                sCPF_CNPJ = sCPF_CNPJ.Replace(".", "");
                sCPF_CNPJ = sCPF_CNPJ.Replace("/", "");
                sCPF_CNPJ = sCPF_CNPJ.Replace("-", "");

                if (sCPF_CNPJ != string.Empty)
                {
                    if (sCPF_CNPJ.Length <= 11)
                    {
                        bValido = Regras.Util.ValidaCPF(sCPF_CNPJ);
                    }
                    else
                    {
                        bValido = Regras.Util.ValidaCNPJ(sCPF_CNPJ);
                    }
                }
                else
                {
                    // An empty entry counts as valid, which lets the user clear the stored value.
                    bValido = true;
                }

                if (bValido == false)
                {
                    DisplayAlert("ValbeDor", "Informe um CPF ou CNPJ válido, ou deixe em branco.", "OK");
                    txtCPF_CNPJ.Focus();
                    return bRetorno;
                }

                bRetorno = true;

                return bRetorno;
            }
            catch (Exception eX)
            {
                DisplayAlert("Erro em [ValidaDados]", eX.Message, "OK");
                return bRetorno;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            txtCPF_CNPJ.Focus();
        }
    }
}
