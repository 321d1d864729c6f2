using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace AppRest.Regras
{
    public static class Util
    {
        /// <summary>
        /// GZip of the UTF-8 text, in Base64, as the Web API expects in clsAux_Dados.Conteudo.
        /// </summary>
        public static string Compacta(string sTexto)
        {
            using (var oSaida = new MemoryStream())
            {
                using (var oGZip = new GZipStream(oSaida, CompressionLevel.Optimal))
                {
                    byte[] bDados = Encoding.UTF8.GetBytes(sTexto);
                    oGZip.Write(bDados, 0, bDados.Length);
                }

                return Convert.ToBase64String(oSaida.ToArray());
            }
        }

        /// <summary>
        /// True when the whole text is an integer that Convert.ToInt32 takes, as the callers do next.
        /// </summary>
        public static bool IsNumeric(string sTexto)
        {
            int iValor;
            return !string.IsNullOrEmpty(sTexto) && int.TryParse(sTexto, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out iValor);
        }

        public static bool ValidaCPF(string sCPF)
        {
            return Digitos_Conferem(sCPF, 11, new[] { 10, 9, 8, 7, 6, 5, 4, 3, 2 }, new[] { 11, 10, 9, 8, 7, 6, 5, 4, 3, 2 });
        }

        public static bool ValidaCNPJ(string sCNPJ)
        {
            return Digitos_Conferem(sCNPJ, 14, new[] { 5, 4, 3, 2, 9, 8, 7, 6, 5, 4, 3, 2 }, new[] { 6, 5, 4, 3, 2, 9, 8, 7, 6, 5, 4, 3, 2 });
        }

        /// <summary>
        /// Modulo 11 check of the two last digits; a text of one repeated digit is refused.
        /// </summary>
        static bool Digitos_Conferem(string sNumero, int iTamanho, int[] iPesos1, int[] iPesos2)
        {
            if (sNumero == null || sNumero.Length != iTamanho || !sNumero.All(char.IsAsciiDigit) || sNumero.Distinct().Count() == 1)
            {
                return false;
            }

            return Digito(sNumero, iPesos1) == sNumero[iTamanho - 2] - '0' && Digito(sNumero, iPesos2) == sNumero[iTamanho - 1] - '0';
        }

        static int Digito(string sNumero, int[] iPesos)
        {
            int iResto = iPesos.Select((iPeso, i) => (sNumero[i] - '0') * iPeso).Sum() % 11;
            return iResto < 2 ? 0 : 11 - iResto;
        }
    }
}
