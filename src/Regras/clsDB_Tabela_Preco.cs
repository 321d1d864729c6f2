using SQLite.Net.Attributes;

namespace AppRest.Regras
{
    /// <summary>
    /// Price of one product in one price table, whose local auto-increment ID is left out of JSON.
    /// </summary>
    public class clsDB_Tabela_Preco
    {
        [AutoIncrement, PrimaryKey, Newtonsoft.Json.JsonIgnore]
        public long ID { get; set; }
        public long ID_Tabela_Precos { get; set; }
        public long IDProduto { get; set; }
        public double Preco { get; set; }

        public static void Inserir(clsDB_Tabela_Preco oTabela_Preco)
        {
            Globais.conexaoSQLite.Insert(oTabela_Preco);
        }

        public static void Alterar(clsDB_Tabela_Preco oTabela_Preco)
        {
            Globais.conexaoSQLite.Update(oTabela_Preco);
        }

        public static void Limpar_Tabela()
        {
            Globais.conexaoSQLite.DeleteAll<clsDB_Tabela_Preco>();
        }
    }
}
