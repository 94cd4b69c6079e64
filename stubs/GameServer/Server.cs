// Stand-in for the game server and its file store (S3 in the game): the wire and HTTP ends.
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using LitJson;
using MongoDB.Bson;

namespace GameServer
{
    // One request per connection: "COMMAND <TripleDES(JSON)>\n" (the client then writes CR LF),
    // answered with TripleDES(JSON of the reply), then closed. Files: GET and POST under filesDir.
    // Bark's events: the event host on port 3152 (Events.cs). serverVersion, if given, replaces GameData.json's.
    public partial class Server
    {
        private TcpListener listener;
        private HttpListener files;
        private Game game;
        private string filesDir;

        // ObjectId crosses as its 24-hex-digit string (an unreadable one as ObjectId.Empty), as at the client.
        static Server()
        {
            JsonMapper.RegisterExporter<ObjectId>((id, writer) => writer.Write(id.ToString()));
            JsonMapper.RegisterImporter<string, ObjectId>(text => { ObjectId id; ObjectId.TryParse(text, out id); return id; });
        }

        public void Start(int port, int filesPort, string filesDir, string serverVersion = null)
        {
            this.filesDir = Path.GetFullPath(filesDir);
            Directory.CreateDirectory(this.filesDir);
            game = new Game(Path.Combine(AppContext.BaseDirectory, "GameData.json"), this.filesDir, "http://127.0.0.1:" + filesPort, serverVersion);
            // The bundle zip that a client with an empty cache downloads: the Android folder's bundles.
            string zip = Path.Combine(this.filesDir, "Android.zip");
            if (!File.Exists(zip))
            {
                using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Create))
                    foreach (string file in Directory.GetFiles(Path.Combine(this.filesDir, "Android"), "*", SearchOption.AllDirectories))
                        archive.CreateEntryFromFile(file, Path.GetRelativePath(this.filesDir, file).Replace('\\', '/'));
            }
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            files = new HttpListener();
            files.Prefixes.Add("http://127.0.0.1:" + filesPort + "/");
            files.Prefixes.Add("http://127.0.0.1:3152/");
            files.Start();
            new Thread(AcceptLoop) { IsBackground = true }.Start();
            new Thread(FilesLoop) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Stop();
            files.Close();
        }

        private void AcceptLoop()
        {
            TcpListener own = listener;
            while (true)
            {
                TcpClient client;
                try { client = own.AcceptTcpClient(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Serve(client));
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    MemoryStream line = new MemoryStream();
                    int b;
                    while ((b = stream.ReadByte()) >= 0 && b != '\n')
                        line.WriteByte((byte)b);
                    string text = Encoding.UTF8.GetString(line.ToArray());
                    int space = text.IndexOf(' ');
                    string json = Crypto.TripleDES.Decrypt(text.Substring(space + 1), false);
                    byte[] reply = Encoding.UTF8.GetBytes(Crypto.TripleDES.Encrypt(game.Handle(text.Substring(0, space), json), false));
                    stream.Write(reply, 0, reply.Length);
                    // Half-close and drain the client's trailing CR LF, so the close sends no reset.
                    client.Client.Shutdown(SocketShutdown.Send);
                    stream.ReadTimeout = 2000;
                    byte[] rest = new byte[64];
                    try { while (stream.Read(rest, 0, rest.Length) > 0) { } }
                    catch (IOException) { }
                }
                catch (Exception e)
                {
                    Console.WriteLine("bad request: " + e.GetType().Name + ": " + e.Message);
                }
            }
        }

        private void FilesLoop()
        {
            HttpListener own = files;
            while (true)
            {
                HttpListenerContext context;
                try { context = own.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => { if (context.Request.Url.AbsolutePath == "/event.aspx") ServeEvent(context); else ServeFile(context); });
            }
        }

        private void ServeFile(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            string path = Path.Combine(filesDir, Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/'));
            try
            {
                if (context.Request.HttpMethod == "POST")
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    using (FileStream file = File.Create(path))
                        context.Request.InputStream.CopyTo(file);
                }
                else if (File.Exists(path))
                {
                    byte[] bytes = File.ReadAllBytes(path);
                    response.ContentLength64 = bytes.Length;
                    response.OutputStream.Write(bytes, 0, bytes.Length);
                }
                else
                    response.StatusCode = 404;
                Console.WriteLine("FILES " + context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " " + response.StatusCode);
                response.Close();
            }
            catch (Exception e)
            {
                Console.WriteLine("FILES " + context.Request.Url.AbsolutePath + " failed: " + e.Message);
            }
        }
    }
}
