/*
 * Keeps a list of observation texts in SQLite through the shared Globais connection. Static
 * methods write single rows by key, fetch one by ID, list them sorted by Descricao, or delete them
 * all.
 */
using System.Collections.Generic;
using System.Linq;
using SQLite.Net.Attributes;

namespace AppRest.Regras
{
    public class clsDB_Observacao_Mesa_Comanda
    {
        /// <summary>
        /// The key is supplied by the caller; a second Inserir with the same ID fails on the
        /// primary key.
        /// </summary>
        [PrimaryKey]
        public long ID { get; set; }
        public string Descricao { get; set; }
        

        public static void Inserir(clsDB_Observacao_Mesa_Comanda oObservacao)
        {
            Globais.conexaoSQLite.Insert(oObservacao);
        }

        public static void Alterar(clsDB_Observacao_Mesa_Comanda oObservacao)
        {
            Globais.conexaoSQLite.Update(oObservacao);
        }

        public static void Deletar(clsDB_Observacao_Mesa_Comanda oObservacao)
        {
            Globais.conexaoSQLite.Delete(oObservacao);
        }

        /// <summary>
        /// Returns null for an ID that is not stored.
        /// </summary>
        public static clsDB_Observacao_Mesa_Comanda CarregarRegistro(long id)
        {
            return Globais.conexaoSQLite.Table<clsDB_Observacao_Mesa_Comanda>().FirstOrDefault(f => f.ID == id);
        }

        public static List<clsDB_Observacao_Mesa_Comanda> CarregarDados()
        {
            return Globais.conexaoSQLite.Table<clsDB_Observacao_Mesa_Comanda>().OrderBy(f => f.Descricao).ToList();
        }

        public static void Limpar_Tabela()
        {
            Globais.conexaoSQLite.DeleteAll<clsDB_Observacao_Mesa_Comanda>();
        }


    }
}
