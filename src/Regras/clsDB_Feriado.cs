/*
 * Stores holiday rows through the shared SQLite connection in Globais. The static methods insert,
 * update and delete single rows by primary key, fetch one by ID, list all rows ordered by
 * Descricao, or empty the table.
 */
using System.Collections.Generic;
using System.Linq;
using SQLite.Net.Attributes;

namespace AppRest.Regras
{
    public class clsDB_Feriado
    {
        /// <summary>
        /// ID is not generated, so it must be filled in before Inserir; a repeated ID makes the
        /// insert fail.
        /// </summary>
        [PrimaryKey]
        public long ID { get; set; }
        public string Tipo { get; set; }
        public string Descricao { get; set; }
        public long Dia { get; set; }
        public long Mes { get; set; }
        public string UF { get; set; }
        public string Cidade { get; set; }
        

        public static void Inserir(clsDB_Feriado oFeriado)
        {
            Globais.conexaoSQLite.Insert(oFeriado);
        }

        public static void Alterar(clsDB_Feriado oFeriado)
        {
            Globais.conexaoSQLite.Update(oFeriado);
        }

        public static void Deletar(clsDB_Feriado oFeriado)
        {
            Globais.conexaoSQLite.Delete(oFeriado);
        }

        public static clsDB_Feriado CarregarRegistro(long id)
        {
            return Globais.conexaoSQLite.Table<clsDB_Feriado>().FirstOrDefault(f => f.ID == id);
        }

        public static List<clsDB_Feriado> CarregarDados()
        {
            return Globais.conexaoSQLite.Table<clsDB_Feriado>().OrderBy(f => f.Descricao).ToList();
        }

        /// <summary>
        /// Removes every row in one call and keeps the table itself, ready to be loaded again.
        /// </summary>
        public static void Limpar_Tabela()
        {
            Globais.conexaoSQLite.DeleteAll<clsDB_Feriado>();
        }

    }
}
