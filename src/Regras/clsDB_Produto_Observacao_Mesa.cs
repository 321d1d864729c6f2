/*
 * Keeps the observations allowed for each product in the local SQLite table, each tied to an
 * observation type with its description, display order and item limit. The static insert, update,
 * delete, load and clear wrappers follow the same pattern as the other product tables.
 * Retorna_Tipos_Observacao_Produto does not query the database. It works on the in-memory lists
 * Globais.Listagem_Produtos_Observacoes and Globais.Listagem_Tipos_Observacoes, so those lists
 * must be filled before it is called. It reduces a product's observations to the distinct set of
 * types they belong to.
 */
using System;
using SQLite.Net.Attributes;
using System.Collections.Generic;
using System.Linq;

namespace AppRest.Regras {
    public class clsDB_Produto_Observacao_Mesa {
        [PrimaryKey]
        public Int64 ID { get; set; }
        public Int64 ID_Produto { get; set; }
        public Int64 ID_Observacao_Mesa { get; set; }
        public string Descricao_Observacao_Mesa { get; set; }
        public Int64 ID_Tipo_Observacao_Mesa { get; set; }
        public string Descricao_Tipo_Observacao_Mesa { get; set; }
        public Int64 Ordem_Apresentacao { get; set; }
        public Int64 Limite_Itens_Tipo_Observacao_Mesa { get; set; }

        public static void Inserir(clsDB_Produto_Observacao_Mesa oProduto_Observacao_Mesa) {
            Globais.conexaoSQLite.Insert(oProduto_Observacao_Mesa);
        }
        public static void Alterar(clsDB_Produto_Observacao_Mesa oProduto_Observacao_Mesa) {
            Globais.conexaoSQLite.Update(oProduto_Observacao_Mesa);
        }
        public static void Deletar(clsDB_Produto_Observacao_Mesa oProduto_Observacao_Mesa) {
            Globais.conexaoSQLite.Delete(oProduto_Observacao_Mesa);
        }
        /// <summary>
        /// Returns null for an ID that is not in the table.
        /// </summary>
        public static clsDB_Produto_Observacao_Mesa CarregarRegistro(Int64 id) {
            return (from f in Globais.conexaoSQLite.Table<clsDB_Produto_Observacao_Mesa>()
                    where f.ID == id
                    select f).FirstOrDefault();
        }
        /// <summary>
        /// Returns all observations of all products, ordered by their own Ordem_Apresentacao.
        /// </summary>
        public static List<clsDB_Produto_Observacao_Mesa> CarregarDados() {
            return (from c in Globais.conexaoSQLite.Table<clsDB_Produto_Observacao_Mesa>()
                    orderby c.Ordem_Apresentacao
                    select c).ToList();
        }
        public static void Limpar_Tabela() {
            Globais.conexaoSQLite.DeleteAll<clsDB_Produto_Observacao_Mesa>();
        }
        public static List<clsDB_Tipo_Observacao> Retorna_Tipos_Observacao_Produto(Int64 iID_Produto) {
            List<clsDB_Tipo_Observacao> lstDB_Tipo_Observacao = new List<clsDB_Tipo_Observacao>();
            List<clsDB_Produto_Observacao_Mesa> lstProduto_Observacoes = new List<clsDB_Produto_Observacao_Mesa>();
            clsDB_Tipo_Observacao oDB_Tipo_Observacao_Aux = new clsDB_Tipo_Observacao();
            clsDB_Tipo_Observacao oDB_Tipo_Observacao = new clsDB_Tipo_Observacao();

            try {

                //Carrega os tipos baseados nas observacoes do produto
                lstDB_Tipo_Observacao = new List<clsDB_Tipo_Observacao>();
                // When the product has no observations, FindAll returns an empty list rather than
                // null, and the method then returns an empty list too.
                lstProduto_Observacoes = Globais.Listagem_Produtos_Observacoes.FindAll(f => f.ID_Produto == iID_Produto);
                if (lstProduto_Observacoes != null) {
                    if (lstProduto_Observacoes.Count > 0) {
                        foreach (clsDB_Produto_Observacao_Mesa oObservacao_Produto in lstProduto_Observacoes) {
                            // Types already collected are skipped, so several observations of one
                            // type add it only once: observations with types 3, 5 and 3 yield
                            // types 3 and 5.
                            oDB_Tipo_Observacao_Aux = lstDB_Tipo_Observacao.Find(f => f.ID == oObservacao_Produto.ID_Tipo_Observacao_Mesa);
                            if (oDB_Tipo_Observacao_Aux == null) {
                                // A type ID that is absent from the global types list is dropped
                                // without raising an error.
                                oDB_Tipo_Observacao = Globais.Listagem_Tipos_Observacoes.Find(f => f.ID == oObservacao_Produto.ID_Tipo_Observacao_Mesa);
                                if (oDB_Tipo_Observacao != null) {
                                    lstDB_Tipo_Observacao.Add(oDB_Tipo_Observacao);
                                }
                            }
                        }
                    }
                }

                // Sorting uses each type's own Ordem_Apresentacao, not the order of the
                // observations that brought it in.
                return lstDB_Tipo_Observacao.OrderBy(f=> f.Ordem_Apresentacao).ToList();
            } catch (Exception ex) {
                // Rethrows as a plain Exception carrying only the original message, so callers
                // cannot catch by the original exception type.
                throw new Exception(ex.Message);
            }
        }
    }
}
