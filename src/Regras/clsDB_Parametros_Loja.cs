/*
 * Persists per-store parameter rows in SQLite through Globais. Each row holds two ID references
 * and two boolean switches. The static methods cover insert, update, delete, fetch by ID, a list
 * sorted by Loja, and clearing the table.
 */
using System.Collections.Generic;
using System.Linq;
using SQLite.Net.Attributes;

namespace AppRest.Regras
{
    public class clsDB_Parametros_Loja
    {
        /// <summary>
        /// Keyed by an ID the caller supplies. Lookups here go by ID, not by Loja, and Loja is not
        /// unique, so one store can hold several rows.
        /// </summary>
        [PrimaryKey]
        public long ID { get; set; }
        public string Loja { get; set; }
        public long ID_Forma_Recebimento_Vendas_App { get; set; }
        public long ID_Operacao_App { get; set; }
        public bool Ind_Permitir_Letras_Identificacao_App { get; set; }
        public bool Ind_Obrigar_Vendas_Somente_Comanda_Em_Aberto { get; set; }
        

        public static void Inserir(clsDB_Parametros_Loja oParametro_Loja)
        {
            Globais.conexaoSQLite.Insert(oParametro_Loja);
        }

        public static void Alterar(clsDB_Parametros_Loja oParametro_Loja)
        {
            Globais.conexaoSQLite.Update(oParametro_Loja);
        }

        public static void Deletar(clsDB_Parametros_Loja oParametro_Loja)
        {
            Globais.conexaoSQLite.Delete(oParametro_Loja);
        }

        public static clsDB_Parametros_Loja CarregarRegistro(long id)
        {
            return Globais.conexaoSQLite.Table<clsDB_Parametros_Loja>().FirstOrDefault(f => f.ID == id);
        }

        /// <summary>
        /// Sorted by Loja as text, so "10" comes before "9".
        /// </summary>
        public static List<clsDB_Parametros_Loja> CarregarDados()
        {
            return Globais.conexaoSQLite.Table<clsDB_Parametros_Loja>().OrderBy(c => c.Loja).ToList();
        }

        public static void Limpar_Tabela()
        {

            Globais.conexaoSQLite.DeleteAll<clsDB_Parametros_Loja>();
        }

    }
}
