/*
 * Stores orders in SQLite through Globais, with their items kept in clsDB_Pedido_Itens. Itens
 * loads and caches an order's items on first read. Inserir writes the order and then its items
 * under the new ID. CarregarDados can return only the rows whose Sincronizado flag is false.
 */
using System.Collections.Generic;
using System.Linq;
using SQLite.Net.Attributes;

namespace AppRest.Regras
{
    public class clsDB_Pedido
    {
        [AutoIncrement, PrimaryKey]
        public long ID { get; set; }
        public long ID_Mesa_Comanda { get; set; }
        public string Identificacao_Mesa_Comanda { get; set; }
        public long ID_Tipo_Mesa_Comanda { get; set; }
        public long ID_Garcom { get; set; }
        public bool Sincronizado { get; set; }
        public string CPF_CNPJ { get; set; }
        public string Chave_App { get; set; }
        public string Localizacao { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        private List<clsDB_Pedido_Itens> _Itens;
        public List<clsDB_Pedido_Itens> Itens
        {
            get
            {
                // Queries only for a saved order (ID above zero) that has nothing cached; a new
                // order with ID 0 skips the database.
                if (_Itens == null && this.ID > 0)
                {
                    this._Itens = clsDB_Pedido_Itens.CarregarDados(this.ID);
                }

                // Always returns a list, so items can be added to a new order before Inserir is
                // called.
                if (this._Itens == null)
                {
                    this._Itens = new List<clsDB_Pedido_Itens>();
                }

                return this._Itens;
            }
        }

        public static void Inserir(clsDB_Pedido oPedido)
        {
            Globais.conexaoSQLite.Insert(oPedido);
            // Runs after Insert has written the generated ID into oPedido, so each item receives
            // its order's key.
            foreach (var oItens in oPedido.Itens)
            {
                oItens.ID_Pedido = oPedido.ID;
                clsDB_Pedido_Itens.Inserir(oItens);
            }
        }

        public static void Alterar(clsDB_Pedido oPedido)
        {
            Globais.conexaoSQLite.Update(oPedido);
        }

        public static void Deletar(clsDB_Pedido oPedido)
        {
            Globais.conexaoSQLite.Delete(oPedido);
        }

        public static clsDB_Pedido CarregarRegistro(long id)
        {
            return Globais.conexaoSQLite.Table<clsDB_Pedido>().FirstOrDefault(p => p.ID == id);
        }

        public static List<clsDB_Pedido> CarregarDados(bool bSomente_Pedidos_Pendentes)
        {
            if (bSomente_Pedidos_Pendentes)
            {
                // Pending means Sincronizado is false; ordering by the auto-incremented ID returns
                // those orders oldest first.
                return Globais.conexaoSQLite.Table<clsDB_Pedido>().Where(p => p.Sincronizado == false).OrderBy(p => p.ID).ToList();
            }
            else
            {
                return Globais.conexaoSQLite.Table<clsDB_Pedido>().OrderBy(p => p.ID).ToList();
            }
        }
    }
}
