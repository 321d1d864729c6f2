using SQLite.Net.Attributes;

namespace AppRest.Regras
{
    /// <summary>
    /// Kind of observation (e.g. cooking point); Limite_Itens is how many of its observations one
    /// item may take.
    /// </summary>
    public class clsDB_Tipo_Observacao
    {
        [PrimaryKey]
        public long ID { get; set; }
        public string Descricao { get; set; }
        public long Ordem_Apresentacao { get; set; }
        public long Limite_Itens { get; set; }

        public static void Inserir(clsDB_Tipo_Observacao oTipo_Observacao)
        {
            Globais.conexaoSQLite.Insert(oTipo_Observacao);
        }

        public static void Alterar(clsDB_Tipo_Observacao oTipo_Observacao)
        {
            Globais.conexaoSQLite.Update(oTipo_Observacao);
        }

        public static void Limpar_Tabela()
        {
            Globais.conexaoSQLite.DeleteAll<clsDB_Tipo_Observacao>();
        }
    }
}
