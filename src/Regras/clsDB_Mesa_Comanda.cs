/*
 * Stores rows identified by store, type code and identification text, plus a people limit, in
 * SQLite through Globais. Rows are looked up by that triple instead of by ID. Insert, update,
 * delete, a list sorted by Identificacao and a full clear are also provided.
 */
using System.Collections.Generic;
using System.Linq;
using SQLite.Net.Attributes;

namespace AppRest.Regras
{
    public class clsDB_Mesa_Comanda
    {
        /// <summary>
        /// SQLite generates this key on insert.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public long ID { get; set; }

        [MaxLength(10)]
        public string Loja { get; set; }

        public long ID_Tipo { get; set; }

        [MaxLength(255)]
        public string Identificacao { get; set; }

        public long Quantidade_Limite_Pessoas { get; set; }

        

        public static void Inserir(clsDB_Mesa_Comanda oMesa_Comanda)
        {
            Globais.conexaoSQLite.Insert(oMesa_Comanda);
        }

        public static void Alterar(clsDB_Mesa_Comanda oMesa_Comanda)
        {
            Globais.conexaoSQLite.Update(oMesa_Comanda);
        }

        public static void Deletar(clsDB_Mesa_Comanda oMesa_Comanda)
        {
            Globais.conexaoSQLite.Delete(oMesa_Comanda);
        }

        /// <summary>
        /// optTP_Mesa maps to type 0 and every other operation maps to 2. For example, Loja "01",
        /// identification "5" and optTP_Mesa match only a row with ID_Tipo 0. Returns null when
        /// nothing matches and the first row when several do.
        /// </summary>
        public static clsDB_Mesa_Comanda CarregarRegistro(string sIdentificacao, string sLoja, Globais.optTipo_Operacao optTP_Operacao)
        {
            // The type is worked out before the query, which cannot hold a conditional. The
            // comparison on Identificacao is exact, so case and spacing must match what was stored.
            long iID_Tipo = (optTP_Operacao == Globais.optTipo_Operacao.optTP_Mesa ? 0 : 2);
            return Globais.conexaoSQLite.Table<clsDB_Mesa_Comanda>().FirstOrDefault(f => f.Loja == sLoja && f.ID_Tipo == iID_Tipo && f.Identificacao == sIdentificacao);
        }

        public static List<clsDB_Mesa_Comanda> CarregarDados()
        {
            return Globais.conexaoSQLite.Table<clsDB_Mesa_Comanda>().OrderBy(f => f.Identificacao).ToList();
        }

        public static void Limpar_Tabela()
        {
            Globais.conexaoSQLite.DeleteAll<clsDB_Mesa_Comanda>();
        }

    }
}
