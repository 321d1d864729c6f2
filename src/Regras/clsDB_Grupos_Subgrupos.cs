/*
 * Stores group/subgroup rows in the SQLite table reached through Globais. Each row is tied to a
 * company by ID_Empresa and carries one visibility flag per weekday plus one for holidays. The
 * static methods insert, update, delete, fetch by ID, list by description, or clear the table.
 */
using System.Collections.Generic;
using System.Linq;
using SQLite.Net.Attributes;

namespace AppRest.Regras
{
    public class clsDB_Grupos_Subgrupos
    {
        /// <summary>
        /// The key is assigned by the caller rather than generated by SQLite.
        /// </summary>
        [PrimaryKey]
        public long ID { get; set; }
        public string CodigoGrupo { get; set; }
        public string CodigoSubGrupo { get; set; }
        public string Descricao { get; set; }
        public long ID_Empresa { get; set; }
        /// <summary>
        /// There are eight independent flags: Sunday through Saturday, then holidays. Nothing in
        /// this class ties them to a date.
        /// </summary>
        public bool Ind_Aparece_Domingo { get; set; }
        public bool Ind_Aparece_Segunda { get; set; }
        public bool Ind_Aparece_Terca { get; set; }
        public bool Ind_Aparece_Quarta { get; set; }
        public bool Ind_Aparece_Quinta { get; set; }
        public bool Ind_Aparece_Sexta { get; set; }
        public bool Ind_Aparece_Sabado { get; set; }
        public bool Ind_Aparece_Feriado { get; set; }
        public long Ordem_Apresentacao_App { get; set; }
        


        public static void Inserir(clsDB_Grupos_Subgrupos oGrupo_Subgrupo)
        {
            Globais.conexaoSQLite.Insert(oGrupo_Subgrupo);
        }

        public static void Alterar(clsDB_Grupos_Subgrupos oGrupo_Subgrupo)
        {
            Globais.conexaoSQLite.Update(oGrupo_Subgrupo);
        }

        public static void Deletar(clsDB_Grupos_Subgrupos oGrupo_Subgrupo)
        {
            Globais.conexaoSQLite.Delete(oGrupo_Subgrupo);
        }

        public static clsDB_Grupos_Subgrupos CarregarRegistro(long id)
        {
            return Globais.conexaoSQLite.Table<clsDB_Grupos_Subgrupos>().FirstOrDefault(f => f.ID == id);
        }

        /// <summary>
        /// Sorted by Descricao, not by Ordem_Apresentacao_App, so callers that need the
        /// presentation order must sort again.
        /// </summary>
        public static List<clsDB_Grupos_Subgrupos> CarregarDados()
        {
            return Globais.conexaoSQLite.Table<clsDB_Grupos_Subgrupos>().OrderBy(f => f.Descricao).ToList();
        }

        public static void Limpar_Tabela()
        {
            Globais.conexaoSQLite.DeleteAll<clsDB_Grupos_Subgrupos>();
        }

    }
}
