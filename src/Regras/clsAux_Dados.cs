namespace AppRest.Regras
{
    /// <summary>
    /// Envelope posted to the Web API: Conteudo holds the JSON of the records, compacted by
    /// Util.Compacta.
    /// </summary>
    public class clsAux_Dados
    {
        public string Conteudo { get; set; }
    }
}
