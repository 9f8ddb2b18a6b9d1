/*
 * Stores connection strings as encrypted files, one per project and connection name, under a
 * common folder, and reads them back. Save encrypts the string with Rijndael using a fixed key and
 * IV and writes it through ObjectCloner; Get loads the file and decrypts it with the same pair.
 * Get, Save and Delete all build the path from CaminhoComum, which is resolved and created once on
 * first use. TestarConexao only checks whether a connection string can be opened.
 */
using System;
using System.Xml.Serialization;
using System.Text;
using System.IO;
using System.Reflection;
using Talberia.Windows.Exceptions;
using Talberia.Serialization;
using System.Security.Cryptography;
using System.Data.SqlClient;

namespace Talberia.Windows.UI.DatabaseControl.Core
{
    public static class DatabaseConnection
    {
        /// <summary>
        /// Evaluated on every read: the executing assembly's folder when
        /// Parametros.ArquivoConexaoBancoLocal is set, otherwise a Talberia Sistemas folder under
        /// ALLUSERSPROFILE.
        /// </summary>
        private static string _diretorioArquivo
        {
            get
            {
                if (Parametros.ArquivoConexaoBancoLocal)
                    return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                else
                    return string.Format(@"{0}\Talberia Sistemas", Environment.GetEnvironmentVariable("ALLUSERSPROFILE"));
            }


        }
        public static string CaminhoComum
        {
            get
            {                
                // The folder is resolved and created once and then cached, so later changes to
                // Parametros.ArquivoConexaoBancoLocal have no effect in this process.
                if (string.IsNullOrEmpty(_caminhoComum))
                {
                    if (!Directory.Exists(_diretorioArquivo))
                        Directory.CreateDirectory(_diretorioArquivo);
                    _caminhoComum = _diretorioArquivo; 
                }

                return _caminhoComum;
            }
        }

        public static DatabaseConnectionData Get(string nomeProjeto, string conexaoNome)
        {
            // For project Proj and connection Main, this gives {CaminhoComum}\Proj\Main.ocs, the
            // same path that Save and Delete build.
            string caminhoArquivo =
                string.Format(@"{0}\{1}\{2}{3}", CaminhoComum, nomeProjeto, conexaoNome, ExtensaoArquivo);
            DatabaseConnectionString stringConfig = null;
            try
            {
                stringConfig = ObjectCloner.LoadCloneXml<DatabaseConnectionString>(caminhoArquivo, Encoding.UTF8);
            }
            catch (Exception e)
            {
                // Only reading and deserializing are wrapped in FileLoadException; a decryption
                // failure below reaches the caller unwrapped.
                throw new FileLoadException(@"Falha ao tentar ler arquivo de configuração", e);
            }

            return new DatabaseConnectionData()
            {
                ConnectionString = Decriptografar(stringConfig.ConnectionString),
                UrlInstalacaoBanco = stringConfig.UrlInstalacaoBanco
            };
        }
        static string _caminhoComum = string.Empty;
        static string ExtensaoArquivo
        {
            get { return ".ocs"; }
        }

        public static bool Save(string nomeProjeto, string conexaoNome, string connectionString)
        {
            try
            {
                // The project subfolder is created here if it is missing; the common folder was
                // already created by CaminhoComum.
                if (!Directory.Exists(string.Format(@"{0}\{1}", CaminhoComum, nomeProjeto)))
                    Directory.CreateDirectory(string.Format(@"{0}\{1}", CaminhoComum, nomeProjeto));

                string caminho = string.Format(@"{0}\{1}\{2}{3}", CaminhoComum, nomeProjeto, conexaoNome, ExtensaoArquivo);

                DatabaseConnectionString databaseConnectionString = new DatabaseConnectionString();
                // Only the encrypted connection string is set, so a file written by Save carries a
                // null UrlInstalacaoBanco.
                databaseConnectionString.ConnectionString = Criptografar(connectionString);

                try
                {
                    ObjectCloner.SaveCloneXml(databaseConnectionString, caminho, Encoding.UTF8);
                }
                catch (Exception e)
                {
                    throw new FileSaveException(@"Falha ao tentar salvar arquivo de configuração", e);
                }
                return true;
            }
            catch (Exception ex)
            {
                // Every failure, including the FileSaveException above, reaches the caller as a
                // plain Exception holding only the message; on success the method always returns
                // true.
                throw new Exception(ex.Message);
            }
        }

        public static void Delete(string nomeProjeto, string nomeConnection)
        {
            FileInfo file =
                new FileInfo(string.Format(@"{0}\{1}\{2}{3}", CaminhoComum, nomeProjeto, nomeConnection, ExtensaoArquivo));
            // A missing file is ignored, so deleting twice does nothing.
            if (file.Exists)
                file.Delete();
        }

        private static byte[] Criptografar(string stringConnection)
        {
            UTF8Encoding utf8 = new UTF8Encoding();
            // Encrypts the UTF-8 bytes with the fixed key and IV; Decriptografar must use the same
            // pair to recover the text.
            ICryptoTransform transform = Rijndael.Create().CreateEncryptor(ObterKey(), ObterIV());
            byte[] encBytes = utf8.GetBytes(stringConnection);

            return transform.TransformFinalBlock(encBytes, 0, encBytes.Length);
        }

        private static string Decriptografar(byte[] stringConnection)
        {
            UTF8Encoding utf8 = new UTF8Encoding();
            ICryptoTransform transform = Rijndael.Create().CreateDecryptor(ObterKey(), ObterIV());
            return utf8.GetString(transform.TransformFinalBlock(stringConnection, 0, stringConnection.Length));
        }

        private static byte[] ObterIV()
        {
            // With the default 128-bit block size this is a 16-byte IV filled with 0, 1, ..., 15.
            byte[] b = new byte[new RijndaelManaged().BlockSize / 8];
            for (int i = 0; i < b.Length; i++)
            {
                b[i] = (byte)i;
            }
            return b;
        }

        private static byte[] ObterKey()
        {
            ASCIIEncoding asciiEncoding = new ASCIIEncoding();
            // The key is the ASCII bytes of a fixed string, so the string's length decides the
            // Rijndael key size.
            return asciiEncoding.GetBytes("PLACEHOLDER_KEY!");
        }

        /// <summary>
        /// Opens and immediately disposes a connection; on failure it rethrows when throwException
        /// is true and otherwise returns false.
        /// </summary>
        public static bool TestarConexao(string stringConexao, bool throwException)
        {
            try
            {
                using (SqlConnection cn = new SqlConnection(stringConexao))
                {
                    cn.Open();
                }
            }
            catch (Exception e)
            {
                if (throwException)
                    throw e;
                return false;
            }
            return true;
        }
    }

    [Serializable]
    public class DatabaseConnectionString
    {
        /// <summary>
        /// Holds the encrypted bytes from Criptografar, not readable text.
        /// </summary>
        public byte[] ConnectionString;
        public string UrlInstalacaoBanco;

        public DatabaseConnectionString()
        {
        }
    }
}
