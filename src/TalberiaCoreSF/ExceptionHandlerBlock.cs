using System;

namespace TalberiaCoreSF
{
    public static class ExceptionHandlerBlock
    {
        /// <summary>
        /// Records in the message that a fetch failed, with the exception's message.
        /// </summary>
        public static void CatchGetBlock(Exception e, ref Mensagem mensagem)
        {
            mensagem.Sucesso = false;
            mensagem.Texto = e.Message;
        }
    }
}
