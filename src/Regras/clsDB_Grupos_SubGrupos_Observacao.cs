/*
 * Persists link rows that pair a group/subgroup ID with an observation ID through the shared
 * SQLite connection in Globais. Both IDs are plain longs, and this class does no foreign-key check
 * on them.
 */
using System.Collections.Generic;
using System.Linq;
using SQLite.Net.Attributes;

namespace AppRest.Regras
{
    public class clsDB_Grupos_SubGrupos_Observacao
    {
        /// <summary>
        /// The key is assigned by the caller. Alterar and Deletar locate the row by this ID, so it
        /// must match the stored one.
        /// </summary>
        [PrimaryKey]
        public long ID { get; set; }
        public long ID_GrupoSubGrupo { get; set; }
        public long ID_Observacao { get; set; }



        public static void Inserir(clsDB_Grupos_SubGrupos_Observacao oObservacao_Grupo_SubGrupo)
        {
            Globais.conexaoSQLite.Insert(oObservacao_Grupo_SubGrupo);
        }

        public static void Alterar(clsDB_Grupos_SubGrupos_Observacao oObservacao_Grupo_SubGrupo)
        {
            Globais.conexaoSQLite.Update(oObservacao_Grupo_SubGrupo);
        }

        public static void Deletar(clsDB_Grupos_SubGrupos_Observacao oObservacao_Grupo_SubGrupo)
        {
            Globais.conexaoSQLite.Delete(oObservacao_Grupo_SubGrupo);
        }

        public static clsDB_Grupos_SubGrupos_Observacao CarregarRegistro(long id)
        {
            // Returns null when no row has the given ID.
            return Globais.conexaoSQLite.Table<clsDB_Grupos_SubGrupos_Observacao>().FirstOrDefault(f => f.ID == id);
        }

        public static List<clsDB_Grupos_SubGrupos_Observacao> CarregarDados()
        {
            // The list is unsorted and follows whatever order SQLite returns.
            return Globais.conexaoSQLite.Table<clsDB_Grupos_SubGrupos_Observacao>().ToList();
        }

        public static void Limpar_Tabela()
        {
            Globais.conexaoSQLite.DeleteAll<clsDB_Grupos_SubGrupos_Observacao>();
        }

    }
}
