using Xamarin.Forms.Xaml;
using Xamarin.Forms;
using System;
using static AppRest.Regras.Globais;
using AppRest.Regras;

namespace AppRest.Componentes
{
    public partial class Selec_Operacao : ContentPage
    {
        /// <summary>
        /// The background colour matches Selec_Mesa.
        /// </summary>
        public Selec_Operacao()
        {
            /// seta a cor do fundo
            BackgroundColor = Color.FromRgb(179, 229, 252);

            InitializeComponent();
        }

        /// <summary>
        /// Descrição/Finalidade: Seleciona a opção de operação como Mesa e carrega a tela de pesquisa de Código
        /// </summary>
        private void cmdMesa_Clicked(object sender, EventArgs e)
        {
            try
            {
                /// Mantem a cor de selecão na tela
                Device.BeginInvokeOnMainThread(() =>
                {
                    cmdMesas.BackgroundColor = Color.Green;
                });

                // The button colour is reset in finally as soon as this returns, because
                // Setar_Tipo_Operacao is async void and is not awaited.
                Setar_Tipo_Operacao(optTipo_Operacao.optTP_Mesa);
            }
            catch (Exception f)
            {
                // Exceptions from the navigation in Setar_Tipo_Operacao are caught there and never
                // reach this catch.
                DisplayAlert("Erro em [cmdMesa_Clicked]", f.Message, "OK");
            }
            finally
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    cmdMesas.BackgroundColor = Color.FromHex("#f58220");
                });
            }
        }

        /// <summary>
        /// Descrição/Finalidade: Seleciona a opção de operação como Comanda e carrega a tela de pesquisa de Código
        /// </summary>
        private void cmdComanda_Clicked(object sender, EventArgs e)
        {
            try
            {
                /// Mantem a cor de selecão na tela
                Device.BeginInvokeOnMainThread(() =>
                {
                    cmdComandas.BackgroundColor = Color.Green;
                });

                Setar_Tipo_Operacao(optTipo_Operacao.optTP_Comanda);
            }
            catch (Exception f)
            {
                DisplayAlert("Erro em [cmdComanda_Clicked]", f.Message, "OK");
            }
            finally
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    cmdComandas.BackgroundColor = Color.FromHex("#f58220");
                });
            }
        }

        /// <summary>
        /// Descrição/Finalidade: Seleciona ou outra opção de operação e carrega a tela de pesquisa de Código
        /// </summary>
        private void cmdMesas_Comandas_Clicked(object sender, EventArgs e)
        {
            try
            {
                /// Mantem a cor de selecão na tela
                Device.BeginInvokeOnMainThread(() =>
                {
                    cmdMesas_Comandas.BackgroundColor = Color.Green;
                });

                // The combined mode goes to Selec_Mesa, where the user picks table or tab for each
                // order.
                Setar_Tipo_Operacao(optTipo_Operacao.optTP_Mesa_Comanda);
            }
            catch (Exception f)
            {
                DisplayAlert("Erro em [cmdMesas_Comandas_Clicked]", f.Message, "OK");
            }
            finally
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    cmdMesas_Comandas.BackgroundColor = Color.FromHex("#f58220");
                });
            }
        }

        /// <summary>
        /// Grava o Tipo de Operacão que sera usada na operação atual e carrega a respectiva tela
        /// </summary>
        /// <param name="_optTP_Operacao"></param>
        private async void Setar_Tipo_Operacao(optTipo_Operacao _optTP_Operacao)
        {
            // Each mode inserts its page below this one and then pops this one, so this screen is
            // not kept on the back stack.
            try
            {
                /// Seta a variável global do tipo de operação
                optTP_Operacao = _optTP_Operacao;

                /// Pesquisa pela mesa
                if (_optTP_Operacao == optTipo_Operacao.optTP_Mesa)
                {
                    this.Navigation.InsertPageBefore(new Ident_Mesa(optTipo_Operacao.optTP_Mesa, false), this);
                }
                /// Pesquisa pela comanda
                else if (_optTP_Operacao == optTipo_Operacao.optTP_Comanda)
                {
                    this.Navigation.InsertPageBefore(new Ident_Mesa(optTipo_Operacao.optTP_Comanda, false), this);
                }
                /// Selec_Mesa com a opcão de Mesa e Comanda
                else if (_optTP_Operacao == optTipo_Operacao.optTP_Mesa_Comanda)
                {
                    this.Navigation.InsertPageBefore(new Selec_Mesa(), this);
                }

                // If the mode matches no branch, nothing is inserted and PopAsync goes back to the
                // page below.
                await this.Navigation.PopAsync();

            }
            catch (Exception f)
            {
                await DisplayAlert("Erro em [Setar_Tipo_Operacao]", f.Message, "OK");
            }
        }
    }
}
