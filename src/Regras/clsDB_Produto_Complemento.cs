/*
 * Stores each complement linked to a product in the local SQLite table, with its description,
 * price and display order. Static insert, update, delete, load and clear methods run over the
 * shared Globais.conexaoSQLite connection.
 */
using System;
using SQLite.Net.Attributes;
using System.Collections.Generic;
using System.Linq;

namespace AppRest.Regras {
    /// <summary>
    /// Keyed by ID, which Alterar and Deletar use.
    /// </summary>
    public class clsDB_Produto_Complemento {
        [PrimaryKey]
        public Int64 ID { get; set; }
        public Int64 ID_Produto { get; set; }
        public Int64 ID_Produto_Complemento { get; set; }
        public string Descricao_Produto_Complemento { get; set; }
        public Double Preco_Produto_Complemento { get; set; }
        /// <summary>
        /// CarregarDados returns rows in the order of this value, and SQLite decides the order
        /// among rows with equal values.
        /// </summary>
        public Int64 Ordem_Apresentacao { get; set; }

        public static void Inserir(clsDB_Produto_Complemento oProduto_Complemento) {
            Globais.conexaoSQLite.Insert(oProduto_Complemento);
        }
        public static void Alterar(clsDB_Produto_Complemento oProduto_Complemento) {
            Globais.conexaoSQLite.Update(oProduto_Complemento);
        }
        public static void Deletar(clsDB_Produto_Complemento oProduto_Complemento) {
            Globais.conexaoSQLite.Delete(oProduto_Complemento);
        }
        /// <summary>
        /// Yields null when no row carries that ID.
        /// </summary>
        public static clsDB_Produto_Complemento CarregarRegistro(Int64 id) {
            return (from f in Globais.conexaoSQLite.Table<clsDB_Produto_Complemento>()
                    where f.ID == id
                    select f).FirstOrDefault();
        }
        /// <summary>
        /// Loads the complements of all products at once without filtering by ID_Produto, so any
        /// per-product selection has to happen on the returned list.
        /// </summary>
        public static List<clsDB_Produto_Complemento> CarregarDados() {
            return (from c in Globais.conexaoSQLite.Table<clsDB_Produto_Complemento>()
                    orderby c.Ordem_Apresentacao
                    select c).ToList();
        }
        /// <summary>
        /// Empties the table so that a full reload starts with no leftover rows.
        /// </summary>
        public static void Limpar_Tabela() {
            Globais.conexaoSQLite.DeleteAll<clsDB_Produto_Complemento>();
        }
    }

}
