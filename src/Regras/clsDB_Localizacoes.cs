/*
 * Saves location rows (store, type, identification and location text) into SQLite through Globais.
 * Only insert, update, delete and a full clear are offered; there is no query method.
 */
using SQLite.Net.Attributes;

namespace AppRest.Regras
{
    public class clsDB_Localizacoes
    {
        /// <summary>
        /// SQLite generates ID on insert. JsonIgnore leaves ID out when Newtonsoft.Json serializes
        /// the row, so the JSON carries only the four data fields.
        /// </summary>
        [AutoIncrement, PrimaryKey, Newtonsoft.Json.JsonIgnore]
        public long ID { get; set; }
        public string Loja { get; set; }
        public long Tipo { get; set; }
        public string Identificacao { get; set; }
        public string Localizacao { get; set; }
        
        public static void Inserir(clsDB_Localizacoes oLocalizacao)
        {
            Globais.conexaoSQLite.Insert(oLocalizacao);
        }

        public static void Alterar(clsDB_Localizacoes oLocalizacao)
        {
            Globais.conexaoSQLite.Update(oLocalizacao);
        }

        public static void Deletar(clsDB_Localizacoes oLocalizacao)
        {
            Globais.conexaoSQLite.Delete(oLocalizacao);
        }

        public static void Limpar_Tabela()
        {
            Globais.conexaoSQLite.DeleteAll<clsDB_Localizacoes>();
        }
        

    }
}
