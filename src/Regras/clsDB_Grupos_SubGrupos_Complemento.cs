/*
 * Persists link rows that pair a group/subgroup ID with a product ID, using the shared SQLite
 * connection in Globais. Nothing in this class checks that either ID exists in its own table.
 */
using System.Collections.Generic;
using System.Linq;
using SQLite.Net.Attributes;

namespace AppRest.Regras
{
    public class clsDB_Grupos_SubGrupos_Complemento
    {
        /// <summary>
        /// The caller supplies this key; SQLite does not generate it. Calling Inserir with an ID
        /// that is already stored fails.
        /// </summary>
        [PrimaryKey]
        public long ID { get; set; }
        public long ID_GrupoSubGrupo { get; set; }
        public long ID_Produto { get; set; }



        public static void Inserir(clsDB_Grupos_SubGrupos_Complemento oComplemento_Grupo_SubGrupo)
        {
            Globais.conexaoSQLite.Insert(oComplemento_Grupo_SubGrupo);
        }

        public static void Alterar(clsDB_Grupos_SubGrupos_Complemento oComplemento_Grupo_SubGrupo)
        {
            Globais.conexaoSQLite.Update(oComplemento_Grupo_SubGrupo);
        }

        public static void Deletar(clsDB_Grupos_SubGrupos_Complemento oComplemento_Grupo_SubGrupo)
        {
            Globais.conexaoSQLite.Delete(oComplemento_Grupo_SubGrupo);
        }

        public static clsDB_Grupos_SubGrupos_Complemento CarregarRegistro(long id)
        {
            return Globais.conexaoSQLite.Table<clsDB_Grupos_SubGrupos_Complemento>().FirstOrDefault(f => f.ID == id);
        }

        /// <summary>
        /// Rows come back in whatever order SQLite returns them, since no OrderBy is applied.
        /// </summary>
        public static List<clsDB_Grupos_SubGrupos_Complemento> CarregarDados()
        {
            return Globais.conexaoSQLite.Table<clsDB_Grupos_SubGrupos_Complemento>().ToList();
        }

        /// <summary>
        /// Deletes every link row in one call.
        /// </summary>
        public static void Limpar_Tabela()
        {
            Globais.conexaoSQLite.DeleteAll<clsDB_Grupos_SubGrupos_Complemento>();
        }

    }
}
