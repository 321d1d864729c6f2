/*
 * Keeps reminder texts in a SQLite table through the shared connection in Globais. Static methods
 * add, change, remove or fetch one row, list all rows alphabetically by text, or clear the table.
 */
using System.Collections.Generic;
using System.Linq;
using SQLite.Net.Attributes;

namespace AppRest.Regras
{
    /// <summary>
    /// Reminder text row, keyed by its ID.
    /// </summary>
    public class clsDB_Lembretes
    {
        /// <summary>
        /// ID is not generated, so Inserir needs an ID that is not yet present.
        /// </summary>
        [PrimaryKey]
        public long ID { get; set; }
        public string Descricao_Lembrete { get; set; }

        public static void Inserir(clsDB_Lembretes oLembrete)
        {
            Globais.conexaoSQLite.Insert(oLembrete);
        }

        public static void Alterar(clsDB_Lembretes oLembrete)
        {
            Globais.conexaoSQLite.Update(oLembrete);
        }

        public static void Deletar(clsDB_Lembretes oLembrete)
        {
            Globais.conexaoSQLite.Delete(oLembrete);
        }

        public static clsDB_Lembretes CarregarRegistro(long id)
        {
            return Globais.conexaoSQLite.Table<clsDB_Lembretes>().FirstOrDefault(f => f.ID == id);
        }

        /// <summary>
        /// Ordered by Descricao_Lembrete using SQLite's default text comparison, which is
        /// case-sensitive.
        /// </summary>
        public static List<clsDB_Lembretes> CarregarDados()
        {
            return Globais.conexaoSQLite.Table<clsDB_Lembretes>().OrderBy(c => c.Descricao_Lembrete).ToList();
        }

        public static void Limpar_Tabela()
        {
            Globais.conexaoSQLite.DeleteAll<clsDB_Lembretes>();
        }


    }
}
