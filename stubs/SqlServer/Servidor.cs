// Stand-in for Microsoft SQL Server: a TDS server on 127.0.0.1 that answers, from the logins and
// databases of an XML file, the login, the database list and the procedures that Talberia.Windows uses.
// Usage: mono SqlServer.exe <port, 0 for a free one, which it prints> <data file, such as servidor.xml>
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
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        // PRELOGIN answer: option table (token, offset and length big-endian), then VERSION,
        // ENCRYPTION = not supported, INSTOPT, THREADID (empty) and MARS off.
        private static readonly byte[] PreLogin = {
            0, 0, 26, 0, 6,  1, 0, 32, 0, 1,  2, 0, 33, 0, 1,  3, 0, 34, 0, 0,  4, 0, 34, 0, 1,  0xFF,
            16, 0, 0, 0, 0, 0,  2,  0,  0 };

        private readonly TcpListener _listener;
        private readonly Dictionary<string, string> _logins = new Dictionary<string, string>();
        private readonly List<string> _bancos = new List<string> { "master" };
        // Each database of the file (not master) with its modules: module name -> version.
        private readonly Dictionary<string, Dictionary<string, string>> _modulos =
            new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        public int Porta { get; private set; }

        public static void Main(string[] args)
        {
            Console.WriteLine(new Servidor(int.Parse(args[0]), args[1]).Porta);
            Thread.Sleep(Timeout.Infinite);
        }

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
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient cliente = _listener.AcceptTcpClient();
                    new Thread(() => Atender(cliente)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        private void Atender(TcpClient cliente)
        {
            using (cliente)
            using (NetworkStream rede = cliente.GetStream())
            {
                BinaryReader leitor = new BinaryReader(rede);
                string banco = null;
                byte tipo = 0;
                byte[] corpo;
                try
                {
                    while ((corpo = LerMensagem(leitor, ref tipo)) != null)
                    {
                        MemoryStream resposta = new MemoryStream();
                        BinaryWriter w = new BinaryWriter(resposta);
                        // A batch and an RPC start with ALL_HEADERS, whose first 4 bytes are its length.
                        int inicio = tipo == 0x01 || tipo == 0x03 ? BitConverter.ToInt32(corpo, 0) : 0;
                        if (tipo == 0x12)
                            w.Write(PreLogin);
                        else if (tipo == 0x10)
                            banco = Login(w, corpo);
                        else if (tipo == 0x01)
                            Lote(w, Encoding.Unicode.GetString(corpo, inicio, corpo.Length - inicio));
                        else if (tipo == 0x03)
                            Procedimento(w, banco, Encoding.Unicode.GetString(corpo, inicio + 2, BitConverter.ToUInt16(corpo, inicio) * 2));
                        EnviarMensagem(rede, resposta.ToArray());
                    }
                }
                catch (IOException)
                {
                    // The client dropped the connection.
                }
            }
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
            // Only this exact statement, ignoring case and surrounding spaces, returns rows. SQL
            // Server would run any other batch, which here ends in error 50000 instead.
            if (sql.Trim().Equals("SELECT name FROM master.dbo.sysdatabases", StringComparison.OrdinalIgnoreCase))
                Resultado(w, 0xFD, "name", _bancos);
            else
                Erro(w, 50000, 16, string.Format("The SQL Server stand-in does not run this statement: {0}", sql));
        }

        private void Procedimento(BinaryWriter w, string banco, string nome)
        {
            Dictionary<string, string> modulos;
            string versao;
            _modulos.TryGetValue(banco, out modulos);
            // A database answers only _DatabaseName and _<module>Version for modules listed under
            // it in the file, and master answers neither; any other name gives error 2812, whereas
            // SQL Server runs whatever procedures a database holds.
            if (modulos != null && nome.Equals("_DatabaseName", StringComparison.OrdinalIgnoreCase))
                Resultado(w, 0xFE, "Name", new List<string> { banco });
            else if (modulos != null && nome.StartsWith("_") && nome.EndsWith("Version", StringComparison.OrdinalIgnoreCase)
                     && modulos.TryGetValue(nome.Substring(1, nome.Length - 8), out versao))
                Resultado(w, 0xFE, "Version", new List<string> { versao });
            else
                Erro(w, 2812, 16, string.Format("Could not find stored procedure '{0}'.", nome));
        }

        // A result set of one NVARCHAR column, then DONE (0xFD) or DONEPROC (0xFE) with its row count.
        private static void Resultado(BinaryWriter w, byte done, string coluna, List<string> valores)
        {
            // COLMETADATA: 1 column, user type 0, nullable, NVARCHAR of 512 bytes at most.
            w.Write(new byte[] { 0x81, 1, 0, 0, 0, 0, 0, 1, 0, 0xE7, 0, 2 });
            w.Write(Collation);
            BVarchar(w, coluna);
            foreach (string valor in valores)
            {
                w.Write((byte)0xD1);
                w.Write((ushort)(valor.Length * 2));
                w.Write(Encoding.Unicode.GetBytes(valor));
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

        // A token whose body is preceded by its length in two bytes.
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

        // A LOGIN7 string, whose offset and length in characters stand at the given position.
        private static string Campo(byte[] corpo, int posicao)
        {
            return Encoding.Unicode.GetString(corpo, BitConverter.ToUInt16(corpo, posicao), BitConverter.ToUInt16(corpo, posicao + 2) * 2);
        }

        // Joins the packets of one message; null when the client has closed the connection.
        private static byte[] LerMensagem(BinaryReader rede, ref byte tipo)
        {
            MemoryStream mensagem = new MemoryStream();
            byte[] cabecalho;
            do
            {
                cabecalho = rede.ReadBytes(8);
                if (cabecalho.Length < 8)
                    return null;
                tipo = cabecalho[0];
                byte[] parte = rede.ReadBytes(((cabecalho[2] << 8) | cabecalho[3]) - 8);
                mensagem.Write(parte, 0, parte.Length);
            } while ((cabecalho[1] & 0x01) == 0);
            return mensagem.ToArray();
        }

        // One packet a message: the answers here stay well below the client's packet size.
        private static void EnviarMensagem(Stream rede, byte[] corpo)
        {
            int tamanho = corpo.Length + 8;
            rede.Write(new byte[] { 0x04, 0x01, (byte)(tamanho >> 8), (byte)tamanho, 0, 0, 1, 0 }, 0, 8);
            rede.Write(corpo, 0, corpo.Length);
        }
    }
}
