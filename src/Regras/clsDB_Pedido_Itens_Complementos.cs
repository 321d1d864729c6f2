/*
 * Models one complement attached to an order line, stored in its own SQLite table and linked to
 * the line through ID_Pedido_Item. The Selecionado flag drives a check-box image name through a
 * notifying setter, so a bound view can follow selection changes. Static helpers insert, update,
 * delete and query rows through Globais.conexaoSQLite. clsDB_Pedido_Itens.Inserir fills
 * ID_Pedido_Item on each complement before calling Inserir here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using Newtonsoft.Json;
using SQLite.Net.Attributes;

namespace AppRest.Regras
{
    public class clsDB_Pedido_Itens_Complementos : INotifyPropertyChanged
    {
        #region Atributos / Propriedades
        [JsonIgnore]
        private bool _Selecionado;
        [JsonIgnore]
        private String _imgCheck;

        /// <summary>
        /// ID é a chave primaria da tabela, e auto incremental.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public long ID { get; set; }

        /// <summary>
        /// Holds the parent clsDB_Pedido_Itens.ID; the parent's Complementos getter selects rows by
        /// this value through CarregarDados.
        /// </summary>
        public long ID_Pedido_Item { get; set; }

        public long ID_Produto { get; set; }

        public string Descricao_Produto { get; set; }

        public double Quantidade { get; set; }

        public double Unitario { get; set; }

        public double Total { get; set; }

        public long ID_Observacao_Complemento { get; set; }

        public String Descricao_Observacao_Complemento { get; set; }

        public String Descricao_Tipo_Observacao_Complemento { get; set; }

        /// <summary>
        /// JsonIgnore keeps this and the next two type and ordering values out of serialized
        /// payloads; nothing in this class reads them.
        /// </summary>
        [JsonIgnore]
        public long ID_Tipo_Observacao_Complemento { get; set; }

        [JsonIgnore]
        public long Limite_Itens_Tipo_Observacao_Complemento { get; set; }

        [JsonIgnore]
        public long Ordem_Apresentacao_Observacao_Complemento { get; set; }

        #region Complemento Obrigatorio
        /// <summary>
        /// Only a real change raises the event and updates imgCheck. Because the field starts
        /// false, assigning false to a new object leaves imgCheck null.
        /// </summary>
        public bool Selecionado
        {
            get
            {
                return _Selecionado;
            }
            set
            {
                if (_Selecionado != value)
                {
                    _Selecionado = value;
                    OnPropertyChanged("Selecionado");

                    Alterar_Imagem_Check();

                }
            }
        }

        [JsonIgnore]
        public string imgCheck
        {
            get
            {
                return _imgCheck;
            }
            set
            {
                if (_imgCheck != value)
                {
                    _imgCheck = value;
                    OnPropertyChanged("imgCheck");
                }

            }
        }

        #endregion
        #endregion

        #region Estrutura Basica
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Uses the same local-copy pattern as the order item, so a handler removed between the
        /// check and the call cannot cause a null invocation.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler changed = PropertyChanged;
            if (changed != null)
            {
                changed(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region Construtores
        public clsDB_Pedido_Itens_Complementos()
        {
        }

        #endregion

        #region Rotinas
        /// <summary>
        /// Called only from the Selecionado setter, so imgCheck always reflects the latest change
        /// of the flag.
        /// </summary>
        void Alterar_Imagem_Check()
        {
            if (Selecionado)
            {
                imgCheck = "Marcado.png";
            }
            else
            {
                imgCheck = "Desmarcado.png";
            }

        }
        #endregion

        #region Dados (CRUD)
        /// <summary>
        /// ID_Pedido_Item must already be set by the caller; this only writes the row and lets
        /// SQLite.Net fill ID.
        /// </summary>
        public static void Inserir(clsDB_Pedido_Itens_Complementos oPedido_Item_Complemento)
        {
            Globais.conexaoSQLite.Insert(oPedido_Item_Complemento);
        }

        public static void Alterar(clsDB_Pedido_Itens_Complementos oPedido_Item_Complemento)
        {
            Globais.conexaoSQLite.Update(oPedido_Item_Complemento);
        }

        public static void Deletar(clsDB_Pedido_Itens_Complementos oPedido_Item_Complemento)
        {
            Globais.conexaoSQLite.Delete(oPedido_Item_Complemento);
        }

        public static clsDB_Pedido_Itens_Complementos CarregarRegistro(long id)
        {
            // Filters in memory after AsEnumerable and returns null when no complement has that
            // ID.
            return Globais.conexaoSQLite.Table<clsDB_Pedido_Itens_Complementos>().AsEnumerable().FirstOrDefault(p => p.ID == id);
        }

        public static List<clsDB_Pedido_Itens_Complementos> CarregarDados(long idPedido_Item)
        {
            if (idPedido_Item > 0)
            {
                // The later OrderBy replaces the earlier OrderByDescending as the main key, so the
                // results come out alphabetically by Descricao_Produto.
                return Globais.conexaoSQLite.Table<clsDB_Pedido_Itens_Complementos>().Where(p => p.ID_Pedido_Item == idPedido_Item).OrderByDescending(p => p.ID_Pedido_Item).OrderBy(f => f.Descricao_Produto).ToList();
            }
            else
            {
                // With 0 or less, complements of all items are returned in the same alphabetical
                // order and are not grouped by item.
                return Globais.conexaoSQLite.Table<clsDB_Pedido_Itens_Complementos>().OrderByDescending(p => p.ID_Pedido_Item).OrderBy(f => f.Descricao_Produto).ToList();
            }
        }
        #endregion
    }
}
