namespace TalberiaCoreSF
{
    /// <summary>
    /// Outcome of an operation handed to its caller: a new Mensagem means success.
    /// </summary>
    public class Mensagem
    {
        public bool Sucesso = true;
        public string Texto = string.Empty;
    }
}
