/*
 * Maps company rows to a SQLite table through the shared connection in Globais. Static methods
 * cover insert, update, delete, lookup by ID, a list sorted by RazaoSocial, and wiping the whole
 * table.
 */
using System.Collections.Generic;
using System.Linq;
using SQLite.Net.Attributes;

namespace AppRest.Regras
{
    public class clsDB_Empresa
    {
        /// <summary>
        /// There is no AutoIncrement here, so the caller must set ID before Inserir. Inserting an
        /// ID that is already stored fails on the primary key.
        /// </summary>
        [PrimaryKey]
        public long ID { get; set; }
        [MaxLength(20)]
        public string CPF_CNPJ { get; set; }
        [MaxLength(255)]
        public string RazaoSocial { get; set; }
        [MaxLength(255)]
        public string NomeFantasia { get; set; }
        public string Loja { get; set; }
        public long ID_Tabela_Precos_Padrao { get; set; }
        public long Modalidade { get; set; }
        public string UF { get; set; }
        public string Cidade { get; set; }

        /// <summary>
        /// Returns RazaoSocial alone; string.Format turns a null RazaoSocial into an empty string
        /// rather than throwing.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}", this.RazaoSocial);
        }


        public static void Inserir(clsDB_Empresa oEmpresa)
        {
            Globais.conexaoSQLite.Insert(oEmpresa);
        }

        public static void Alterar(clsDB_Empresa oEmpresa)
        {
            Globais.conexaoSQLite.Update(oEmpresa);
        }

        public static void Deletar(clsDB_Empresa oEmpresa)
        {
            Globais.conexaoSQLite.Delete(oEmpresa);
        }

        /// <summary>
        /// Returns null when no row has the given ID.
        /// </summary>
        public static clsDB_Empresa CarregarRegistro(long id)
        {
            return Globais.conexaoSQLite.Table<clsDB_Empresa>().FirstOrDefault(f => f.ID == id);
        }

        public static List<clsDB_Empresa> CarregarDados()
        {
            return Globais.conexaoSQLite.Table<clsDB_Empresa>().OrderBy(c => c.RazaoSocial).ToList();
        }

        public static void Limpar_Tabela()
        {
            Globais.conexaoSQLite.DeleteAll<clsDB_Empresa>();
        }

    }
}
