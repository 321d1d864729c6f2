/*
 * Models one order line that is both a SQLite row and a Xamarin.Forms binding source, with static
 * helpers that read and write it through the shared Globais.conexaoSQLite connection. Setters of
 * the text and quantity properties raise PropertyChanged only when the value really changes, and
 * then cascade into derived values. Each description toggles its matching Mostrar_ flag, and each
 * quantity change recomputes Total from Unitario. Complement rows are held in a list that is
 * filled lazily from the database by this item's ID. Inserir writes the item before its
 * complements so that they can carry the new item ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using Newtonsoft.Json;
using SQLite.Net.Attributes;
using Xamarin.Forms;
using System.Net.Http;


namespace AppRest.Regras
{
    /// <summary>
    /// Each notifying setter below compares before assigning, so assigning the same value again
    /// raises no event and starts no cascade.
    /// </summary>
    public class clsDB_Pedido_Itens : INotifyPropertyChanged
    {
        #region Atributos / Propriedades
        [JsonIgnore]
        private string _Texto_Complementar;
        [JsonIgnore]
        private bool _Mostrar_Texto_Complementar;
        [JsonIgnore]
        private string _Descricao_Complementos;
        [JsonIgnore]
        private bool _Mostrar_Complementos;
        [JsonIgnore]
        private string _Descricao_Observacoes;
        [JsonIgnore]
        private bool _Mostrar_Observacoes;
        [JsonIgnore]
        private double _Quantidade;
        /// <summary>
        /// Editable copy of the quantity; writing it flows into Quantidade, and only Quantidade is
        /// included in JSON.
        /// </summary>
        [JsonIgnore]
        private double _Quantidade_Alteravel;
        [JsonIgnore]
        private double _Total;
        /// <summary>
        /// Read by Sincronizado_Color; because it is a plain field, assigning it raises no
        /// PropertyChanged for that color.
        /// </summary>
        [JsonIgnore]
        public bool Sincronizado;

        /// <summary>
        /// ID é a chave primaria da tabela, e auto incremental.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public long ID { get; set; }


        public long ID_Pedido { get; set; }

        /// <summary>
        /// Sort key for CarregarDados, which lists the highest sequence first.
        /// </summary>
        public long Sequencia_Item { get; set; }

        public long ID_Produto { get; set; }
        
        // Caso o produto tenha complemento, utiliza esse campo para relacionar os complementos com o item do complemento.
        // Isso porque, quando o complemento tem complementos, as quantidades serão diferentes. Se um complemento tiver complemento seu, para cada complemento será reservado uma quantidade de produto.
        public long IDGrupo { get; set; }


        public string Codigo_Produto { get; set; }

        public string Descricao_Produto { get; set; }

        #region Texto Complementar
        public string Texto_Complementar
        {
            get
            {
                return _Texto_Complementar;
            }
            set
            {
                if (_Texto_Complementar != value)
                {
                    _Texto_Complementar = value;
                    OnPropertyChanged("Texto_Complementar");

                    // Keeps the flag in step with the text: true for any non-empty text, false for
                    // null or empty.
                    Atualiza_Mostrar_Texto_Complementar();
                }
            }
        }

        public bool Mostrar_Texto_Complementar
        {
            get
            {
                return _Mostrar_Texto_Complementar;
            }
            set
            {
                if (_Mostrar_Texto_Complementar != value)
                {
                    _Mostrar_Texto_Complementar = value;
                    OnPropertyChanged("Mostrar_Texto_Complementar");
                }
            }
        }
        #endregion

        #region Complementos

        [JsonIgnore]
        public string Descricao_Complementos
        {
            get
            {
                return _Descricao_Complementos;
            }
            set
            {
                if (_Descricao_Complementos != value)
                {
                    _Descricao_Complementos = value;
                    OnPropertyChanged("Descricao_Complementos");

                    Atualiza_Mostrar_Complemento();
                }
            }
        }

        [JsonIgnore]
        public bool Mostrar_Complementos
        {
            get
            {
                return _Mostrar_Complementos;
            }
            set
            {
                if (_Mostrar_Complementos != value)
                {
                    _Mostrar_Complementos = value;
                    OnPropertyChanged("Mostrar_Complementos");
                }
            }
        }
        #endregion

        #region Observacoes
        [JsonIgnore]
        public string Descricao_Observacoes
        {
            get
            {
                return _Descricao_Observacoes;
            }
            set
            {
                if (_Descricao_Observacoes != value)
                {
                    _Descricao_Observacoes = value;
                    OnPropertyChanged("Descricao_Observacoes");

                    Atualiza_Mostrar_Observacoes();
                }
            }
        }
        [JsonIgnore]
        public bool Mostrar_Observacoes
        {
            get
            {
                return _Mostrar_Observacoes;
            }
            set
            {
                if (_Mostrar_Observacoes != value)
                {
                    _Mostrar_Observacoes = value;
                    OnPropertyChanged("Mostrar_Observacoes");
                }
            }
        }
        #endregion

        /// <summary>
        /// Setting this directly recomputes Total, so 2 with Unitario 4.5 gives 9. It does not
        /// touch Quantidade_Alteravel.
        /// </summary>
        public double Quantidade
        {
            get { return _Quantidade; }
            set
            {
                if (_Quantidade != value)
                {
                    _Quantidade = value;
                    OnPropertyChanged("Quantidade");

                    TotalizaItem();
                }
            }
        }

        [JsonIgnore]
        public double Quantidade_Alteravel
        {
            get { return _Quantidade_Alteravel; }
            set
            {
                if (_Quantidade_Alteravel != value)
                {
                    _Quantidade_Alteravel = value;
                    OnPropertyChanged("Quantidade_Alteravel");

                    // TotalizaQuantidade copies the value into Quantidade, whose setter recomputes
                    // Total only when the value differs. The explicit TotalizaItem after it also
                    // refreshes Total when Quantidade already held that value.
                    TotalizaQuantidade();
                    TotalizaItem();
                }
            }
        }

        /// <summary>
        /// Has no notifying setter, so changing it does not refresh Total until a quantity changes
        /// again.
        /// </summary>
        public double Unitario { get; set; }

        public double Total
        {
            get
            {
                return _Total;
            }
            set
            {
                if (_Total != value)
                {
                    _Total = value;
                    OnPropertyChanged("Total");
                }
            }
        }

        [JsonIgnore]
        public string Identificacao { get; set; }

        [JsonIgnore]
        public Color Sincronizado_Color
        {
            get
            {
                // Unsynchronised lines are shown in red; synchronised ones use the platform
                // default colour.
                if (Sincronizado)
                {
                    return Color.Default;
                }
                else
                {
                    return Color.Red;
                }
            }
        }

        #endregion

        #region Construtores
        public clsDB_Pedido_Itens()
        {
        }
        #endregion

        #region Sobrescritos

        public override string ToString()
        {
            return string.Format("{0}", Descricao_Produto);
        }
        #endregion

        #region Estrutura Basica
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Copying the handler to a local first stops a subscriber removed between the null check
        /// and the call from causing a null invocation.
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

        #region Rotina
        /// <summary>
        /// When the editable quantity drops to 0, the complement list is emptied in memory. For a
        /// saved item the getter may first load the rows from the database, and this method does
        /// not delete those rows from the table.
        /// </summary>
        void TotalizaQuantidade()
        {
            Quantidade = Quantidade_Alteravel;

            if (Quantidade_Alteravel == 0)
            {
                Complementos.Clear();
            }
        }

        void TotalizaItem()
        {
            // For example, Quantidade 3 and Unitario 12.5 give Total 37.5; Total raises its own
            // event only if the result differs.
            Total = Convert.ToDouble(Quantidade) * Convert.ToDouble(Unitario);
        }

        void Atualiza_Mostrar_Complemento()
        {
            if (!string.IsNullOrEmpty(Descricao_Complementos))
                Mostrar_Complementos = true;
            else
                Mostrar_Complementos = false;
        }

        void Atualiza_Mostrar_Observacoes()
        {
            if (!string.IsNullOrEmpty(Descricao_Observacoes))
                Mostrar_Observacoes = true;
            else
                Mostrar_Observacoes = false;
        }

        void Atualiza_Mostrar_Texto_Complementar()
        {
            if (!string.IsNullOrEmpty(Texto_Complementar))
                Mostrar_Texto_Complementar = true;
            else
                Mostrar_Texto_Complementar = false;
        }

        #endregion

        #region Rotina Externa
        [JsonIgnore]
        List<clsDB_Pedido_Itens_Complementos> _Complementos;
        public List<clsDB_Pedido_Itens_Complementos> Complementos
        {
            get
            {
                // Loads only once: the first read with ID > 0 queries the complement table, and
                // later reads return the cached list.
                if (_Complementos == null && ID > 0)
                {
                    _Complementos = clsDB_Pedido_Itens_Complementos.CarregarDados(ID);
                }

                // An unsaved item (ID 0 or less) gets a new empty list that callers can fill
                // before Inserir.
                if (_Complementos == null)
                {
                    _Complementos = new List<clsDB_Pedido_Itens_Complementos>();
                }

                return _Complementos;
            }
        }
        #endregion

        #region Dados (CRUD)
        public static void Inserir(clsDB_Pedido_Itens oPedido_Item)
        {
            // Insert must run first because SQLite.Net writes the generated auto-increment key
            // back into ID, and each complement then copies that key into ID_Pedido_Item.
            Globais.conexaoSQLite.Insert(oPedido_Item);

            // If Complementos was never read before this call, the getter now sees the new ID and
            // queries the table, iterating whatever rows it finds.
            foreach (var oPedido in oPedido_Item.Complementos)
            {
                oPedido.ID_Pedido_Item = oPedido_Item.ID;
                clsDB_Pedido_Itens_Complementos.Inserir(oPedido);
            }
        }

        public static void Alterar(clsDB_Pedido_Itens oPedido_Item)
        {
            // Writes only the item row; neither Alterar nor Deletar touches complement rows.
            Globais.conexaoSQLite.Update(oPedido_Item);
        }

        public static void Deletar(clsDB_Pedido_Itens oPedido_Item)
        {
            Globais.conexaoSQLite.Delete(oPedido_Item);
        }

        public static clsDB_Pedido_Itens CarregarRegistro(long id)
        {
            // AsEnumerable pulls the rows into memory before filtering by ID; the method returns
            // null when no row matches.
            return Globais.conexaoSQLite.Table<clsDB_Pedido_Itens>().AsEnumerable().FirstOrDefault(p => p.ID == id);
        }

        public static List<clsDB_Pedido_Itens> CarregarDados(long idPedido)
        {
            // An idPedido of 0 or less returns the items of every order, still with the highest
            // Sequencia_Item first.
            if (idPedido > 0)
            {
                return Globais.conexaoSQLite.Table<clsDB_Pedido_Itens>().Where(p => p.ID_Pedido == idPedido).OrderByDescending(p => p.Sequencia_Item).ToList();
            }
            else
            {
                return Globais.conexaoSQLite.Table<clsDB_Pedido_Itens>().OrderByDescending(p => p.Sequencia_Item).ToList();
            }
        }
        #endregion
    }
}
