/*
 * Persists configuration rows holding the API base URL in SQLite through the shared connection in
 * Globais. Each static method passes one insert, update, delete or query straight to that
 * connection.
 */
using System.Collections.Generic;
using System.Linq;
using SQLite.Net.Attributes;

namespace AppRest.Regras
{
    public class clsDB_Configuracao
    {
        /// <summary>
        /// With AutoIncrement, Inserir can leave ID at zero and SQLite assigns the key. Alterar and
        /// Deletar later find the row by that key.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public long ID { get; set; }
        public string URLBase_API { get; set; }

        public static void Inserir(clsDB_Configuracao oConfiguracao)
        {
            Globais.conexaoSQLite.Insert(oConfiguracao);
        }

        public static void Alterar(clsDB_Configuracao oConfiguracao)
        {
            Globais.conexaoSQLite.Update(oConfiguracao);
        }

        public static void Deletar(clsDB_Configuracao oConfiguracao)
        {
            Globais.conexaoSQLite.Delete(oConfiguracao);
        }

        /// <summary>
        /// Returns null when no row has the given ID.
        /// </summary>
        public static clsDB_Configuracao CarregarRegistro(long id)
        {
            return Globais.conexaoSQLite.Table<clsDB_Configuracao>().FirstOrDefault(f => f.ID == id);
        }

        public static List<clsDB_Configuracao> CarregarDados()
        {
            return Globais.conexaoSQLite.Table<clsDB_Configuracao>().ToList();
        }
    }
}
