/*
 * Maps one product row of the local SQLite table, with its price, group data and per-weekday
 * display flags. Its static methods wrap the basic table operations, and all of them go through
 * the shared Globais.conexaoSQLite connection. Inserir, Alterar and Deletar pass the whole object
 * to SQLite.Net, which matches rows for update and delete by the ID primary key.
 */
using System;
using SQLite.Net.Attributes;
using System.Collections.Generic;
using System.Linq;

namespace AppRest.Regras {
    public class clsDB_Produto {

        /// <summary>
        /// ID must be set before Alterar or Deletar because SQLite.Net finds the row through it,
        /// and inserting an ID that already exists breaks the primary key constraint, so Inserir
        /// fails.
        /// </summary>
        [PrimaryKey]
        public Int64 ID { get; set; }
        public string CodigoInterno { get; set; }
        public string CodigoDeBarras { get; set; }
        public string Descricao { get; set; }
        public string UnidadeMedida { get; set; }
        public Double Preco { get; set; }
        public string Grupo { get; set; }
        public string SubGrupo { get; set; }
        public Int64 IDGrupoSubgrupo { get; set; }
        public bool Complemento { get; set; }
        public bool Inativo { get; set; }

        public bool Ind_Exibir_Domingo { get; set; }
        public bool Ind_Exibir_Segunda { get; set; }
        public bool Ind_Exibir_Terca { get; set; }
        public bool Ind_Exibir_Quarta { get; set; }
        public bool Ind_Exibir_Quinta { get; set; }
        public bool Ind_Exibir_Sexta { get; set; }
        public bool Ind_Exibir_Sabado { get; set; }
        public bool Ind_Exibir_Feriado { get; set; }

        public static void Inserir(clsDB_Produto oProduto) {
            Globais.conexaoSQLite.Insert(oProduto);
        }
        public static void Alterar(clsDB_Produto oProduto) {
            Globais.conexaoSQLite.Update(oProduto);
        }
        public static void Deletar(clsDB_Produto oProduto) {
            Globais.conexaoSQLite.Delete(oProduto);
        }
        /// <summary>
        /// Returns null when no row has that ID, so callers must check the result before using it.
        /// </summary>
        public static clsDB_Produto CarregarRegistro(Int64 id) {
            return (from f in Globais.conexaoSQLite.Table<clsDB_Produto>()
                    where f.ID == id
                    select f).FirstOrDefault();
        }
        /// <summary>
        /// Loads every product, sorted alphabetically by Descricao.
        /// </summary>
        public static List<clsDB_Produto> CarregarDados() {
            return (from f in Globais.conexaoSQLite.Table<clsDB_Produto>()
                    orderby f.Descricao
                    select f).ToList();
        }
        /// <summary>
        /// Removes every product row in one statement but leaves the table itself in place.
        /// </summary>
        public static void Limpar_Tabela() {
            Globais.conexaoSQLite.DeleteAll<clsDB_Produto>();
        }

    }

}
