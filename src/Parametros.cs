using System;
using System.Configuration;

namespace Talberia.Windows
{
    public static class Parametros
    {
        #region Propriedades
        /// <summary>
        /// Define se esta aplicacao utilizara o arquivo de conexao da pasta do usuario
        /// </summary>
        public static Boolean ArquivoConexaoBancoLocal {
            get {
                Boolean _result = false;
                // A missing or unparsable setting leaves the result false, so only a value parsing
                // as true, such as "True", turns the local connection file on.
                Boolean.TryParse(ConfigurationManager.AppSettings["ArquivoConexaoBancoLocal"], out _result);
                return _result;
            }
        }
        #endregion
    }
}
