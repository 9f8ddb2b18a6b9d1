// Stand-in for Microsoft SQL Server: a TDS server on 127.0.0.1 that answers, from the logins and
// databases of an XML file, the login, the database list and the procedures that Talberia.Windows uses.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;

namespace SqlServer
{
    public class Servidor
    {
        private const int TamanhoPacote = 4096;
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        private readonly TcpListener _listener;
        private readonly Dictionary<string, string> _logins = new Dictionary<string, string>();
        // Database name -> its modules (module name -> version); master has no entry.
        private readonly Dictionary<string, Dictionary<string, string>> _modulos =
            new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
        private readonly List<string> _bancos = new List<string> { "master" };

        public int Porta { get; private set; }

        public Servidor(int porta, string arquivo)
        {
            XmlDocument documento = new XmlDocument();
            documento.Load(arquivo);
            foreach (XmlElement login in documento.SelectNodes("/servidor/login"))
                _logins[login.GetAttribute("usuario")] = login.GetAttribute("senha");
            foreach (XmlElement banco in documento.SelectNodes("/servidor/banco"))
            {
                Dictionary<string, string> modulos = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (XmlElement modulo in banco.SelectNodes("modulo"))
                    modulos[modulo.GetAttribute("nome")] = modulo.GetAttribute("versao");
                _modulos[banco.GetAttribute("nome")] = modulos;
                _bancos.Add(banco.GetAttribute("nome"));
            }

            _listener = new TcpListener(IPAddress.Loopback, porta);
            _listener.Start();
            Porta = ((IPEndPoint)_listener.LocalEndpoint).Port;
            new Thread(Aceitar) { IsBackground = true }.Start();
        }

        private void Aceitar()
        {
            while (true)
            {
                TcpClient cliente = _listener.AcceptTcpClient();
                new Thread(() => Atender(cliente)) { IsBackground = true }.Start();
            }
        }

        private void Atender(TcpClient cliente)
        {
            using (cliente)
            using (NetworkStream rede = cliente.GetStream())
            {
                string banco = null;
                byte tipo;
                byte[] corpo;
                try
                {
                    while (LerMensagem(rede, out tipo, out corpo))
                    {
                        MemoryStream resposta = new MemoryStream();
                        BinaryWriter w = new BinaryWriter(resposta);
                        if (tipo == 0x12)
                            PreLogin(w);
                        else if (tipo == 0x10)
                            banco = Login(w, corpo);
                        else if (tipo == 0x01)
                            Lote(w, Encoding.Unicode.GetString(corpo, BitConverter.ToInt32(corpo, 0), corpo.Length - BitConverter.ToInt32(corpo, 0)));
                        else if (tipo == 0x03)
                            Procedimento(w, banco, corpo);
                        EnviarMensagem(rede, resposta.ToArray());
                    }
                }
                catch (IOException)
                {
                    // The client dropped the connection.
                }
            }
        }

        private static void PreLogin(BinaryWriter w)
        {
            // Option table (token, offset and length big-endian), then VERSION, ENCRYPTION = not
            // supported, INSTOPT, THREADID (empty) and MARS off.
            w.Write(new byte[] {
                0x00, 0, 26, 0, 6,  0x01, 0, 32, 0, 1,  0x02, 0, 33, 0, 1,  0x03, 0, 34, 0, 0,  0x04, 0, 34, 0, 1,  0xFF,
                16, 0, 0, 0, 0, 0,  0x02,  0x00,  0x00 });
        }

        private string Login(BinaryWriter w, byte[] corpo)
        {
            string usuario = Campo(corpo, 40);
            string banco = Campo(corpo, 68);
            byte[] senha = new byte[BitConverter.ToUInt16(corpo, 46) * 2];
            for (int i = 0; i < senha.Length; i++)
            {
                int b = corpo[BitConverter.ToUInt16(corpo, 44) + i] ^ 0xA5;
                senha[i] = (byte)((b << 4) | (b >> 4));
            }

            string senhaCerta;
            if (!_logins.TryGetValue(usuario, out senhaCerta) || senhaCerta != Encoding.Unicode.GetString(senha))
            {
                Erro(w, 18456, 14, string.Format("Login failed for user '{0}'.", usuario));
                return null;
            }
            string sessao = banco.Length == 0 ? "master" : _bancos.Find(n => n.Equals(banco, StringComparison.OrdinalIgnoreCase));
            if (sessao == null)
            {
                Erro(w, 4060, 14, string.Format("Cannot open database \"{0}\" requested by the login. The login failed.", banco));
                return null;
            }

            Token(w, 0xE3, t => { t.Write((byte)1); BVarchar(t, sessao); BVarchar(t, "master"); });
            Token(w, 0xE3, t => { t.Write((byte)7); t.Write((byte)5); t.Write(Collation); t.Write((byte)0); });
            Token(w, 0xAD, t => { t.Write((byte)1); t.Write(new byte[] { 0x74, 0, 0, 0x04 }); BVarchar(t, "SqlServer"); t.Write(new byte[] { 16, 0, 0, 0 }); });
            Done(w, 0xFD, 0, 0);
            return sessao;
        }

        private void Lote(BinaryWriter w, string sql)
        {
            if (sql.Trim().Equals("SELECT name FROM master.dbo.sysdatabases", StringComparison.OrdinalIgnoreCase))
                Resultado(w, 0xFD, "name", _bancos);
            else
                Erro(w, 50000, 16, string.Format("The SQL Server stand-in does not run this statement: {0}", sql));
        }

        private void Procedimento(BinaryWriter w, string banco, byte[] corpo)
        {
            int inicio = BitConverter.ToInt32(corpo, 0);
            string nome = Encoding.Unicode.GetString(corpo, inicio + 2, BitConverter.ToUInt16(corpo, inicio) * 2);

            Dictionary<string, string> modulos;
            string versao;
            if (!_modulos.TryGetValue(banco, out modulos))
                Erro(w, 2812, 16, string.Format("Could not find stored procedure '{0}'.", nome));
            else if (nome.Equals("_DatabaseName", StringComparison.OrdinalIgnoreCase))
                Resultado(w, 0xFE, "Name", new List<string> { banco });
            else if (nome.StartsWith("_") && nome.EndsWith("Version", StringComparison.OrdinalIgnoreCase)
                     && modulos.TryGetValue(nome.Substring(1, nome.Length - 8), out versao))
                Resultado(w, 0xFE, "Version", new List<string> { versao });
            else
                Erro(w, 2812, 16, string.Format("Could not find stored procedure '{0}'.", nome));
        }

        /// <summary>
        /// A result set of one NVARCHAR column, then DONE (0xFD) or DONEPROC (0xFE) with its row count.
        /// </summary>
        private static void Resultado(BinaryWriter w, byte done, string coluna, List<string> valores)
        {
            w.Write((byte)0x81);
            w.Write((ushort)1);
            w.Write(0);
            w.Write((ushort)1);
            w.Write((byte)0xE7);
            w.Write((ushort)512);
            w.Write(Collation);
            BVarchar(w, coluna);
            foreach (string valor in valores)
            {
                byte[] bytes = Encoding.Unicode.GetBytes(valor);
                w.Write((byte)0xD1);
                w.Write((ushort)bytes.Length);
                w.Write(bytes);
            }
            Done(w, done, 0x0010, valores.Count);
        }

        private static void Erro(BinaryWriter w, int numero, byte classe, string mensagem)
        {
            Token(w, 0xAA, t =>
            {
                t.Write(numero);
                t.Write((byte)1);
                t.Write(classe);
                t.Write((ushort)mensagem.Length);
                t.Write(Encoding.Unicode.GetBytes(mensagem));
                BVarchar(t, "127.0.0.1");
                BVarchar(t, string.Empty);
                t.Write(0);
            });
            Done(w, 0xFD, 0x0002, 0);
        }

        private static void Done(BinaryWriter w, byte token, ushort status, long linhas)
        {
            w.Write(token);
            w.Write(status);
            w.Write((ushort)0xC1);
            w.Write(linhas);
        }

        /// <summary>
        /// A token whose body is preceded by its length in two bytes.
        /// </summary>
        private static void Token(BinaryWriter w, byte token, Action<BinaryWriter> escrever)
        {
            MemoryStream corpo = new MemoryStream();
            escrever(new BinaryWriter(corpo));
            w.Write(token);
            w.Write((ushort)corpo.Length);
            w.Write(corpo.ToArray());
        }

        private static void BVarchar(BinaryWriter w, string texto)
        {
            w.Write((byte)texto.Length);
            w.Write(Encoding.Unicode.GetBytes(texto));
        }

        /// <summary>
        /// A LOGIN7 string: its offset and length in characters stand at the given position.
        /// </summary>
        private static string Campo(byte[] corpo, int posicao)
        {
            return Encoding.Unicode.GetString(corpo, BitConverter.ToUInt16(corpo, posicao), BitConverter.ToUInt16(corpo, posicao + 2) * 2);
        }

        private static bool LerMensagem(Stream rede, out byte tipo, out byte[] corpo)
        {
            MemoryStream mensagem = new MemoryStream();
            byte[] cabecalho = new byte[8];
            tipo = 0;
            corpo = null;
            do
            {
                if (!LerTudo(rede, cabecalho))
                    return false;
                byte[] parte = new byte[((cabecalho[2] << 8) | cabecalho[3]) - 8];
                if (!LerTudo(rede, parte))
                    return false;
                tipo = cabecalho[0];
                mensagem.Write(parte, 0, parte.Length);
            } while ((cabecalho[1] & 0x01) == 0);
            corpo = mensagem.ToArray();
            return true;
        }

        private static bool LerTudo(Stream rede, byte[] destino)
        {
            for (int lidos = 0, n; lidos < destino.Length; lidos += n)
            {
                n = rede.Read(destino, lidos, destino.Length - lidos);
                if (n == 0)
                    return false;
            }
            return true;
        }

        private static void EnviarMensagem(Stream rede, byte[] corpo)
        {
            byte pacote = 1;
            for (int inicio = 0; inicio < corpo.Length; inicio += TamanhoPacote - 8)
            {
                int tamanho = Math.Min(TamanhoPacote - 8, corpo.Length - inicio);
                bool ultimo = inicio + tamanho == corpo.Length;
                rede.Write(new byte[] { 0x04, (byte)(ultimo ? 1 : 0), (byte)((tamanho + 8) >> 8), (byte)(tamanho + 8), 0, 0, pacote++, 0 }, 0, 8);
                rede.Write(corpo, inicio, tamanho);
            }
        }
    }
}
