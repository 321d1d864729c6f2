using System.Collections.Generic;
using System.Linq;
using SQLite.Net.Attributes;

namespace AppRest.Regras
{
    /// <summary>
    /// User allowed to log in, keyed by the ID the Web API gives; IDVendedor is the waiter linked
    /// to the user.
    /// </summary>
    public class clsDB_Usuario
    {
        [PrimaryKey]
        public long ID { get; set; }
        public string Nome { get; set; }
        public string Senha { get; set; }
        public long IDVendedor { get; set; }

        public static void Inserir(clsDB_Usuario oUsuario)
        {
            Globais.conexaoSQLite.Insert(oUsuario);
        }

        public static void Alterar(clsDB_Usuario oUsuario)
        {
            Globais.conexaoSQLite.Update(oUsuario);
        }

        public static void Deletar(clsDB_Usuario oUsuario)
        {
            Globais.conexaoSQLite.Delete(oUsuario);
        }

        public static List<clsDB_Usuario> CarregarDados()
        {
            return Globais.conexaoSQLite.Table<clsDB_Usuario>().OrderBy(u => u.Nome).ToList();
        }
    }
}
