// Stand-in for the game's event host (Bark's outside server, event.aspx): takes Bark's events on this machine and logs each one.
// The live host's key is not here: this stand-in has its own pair (EventKey.cs).
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using MongoDB.Bson;

namespace GameServer
{
    public partial class Server
    {
        // "?xi=" an event, "?ix=" an error: base64 of the text of 172-character base64 blocks, each
        // byte-reversed RSA (OAEP) of a piece of "C,accountID,sessionID,level,arg,...,arg,mobileID".
        // Logged as "BARK arg,...,arg player" (an error as "BARK ERROR ...").
        private void ServeEvent(HttpListenerContext context)
        {
            try
            {
                string query = context.Request.RawUrl.Substring(context.Request.RawUrl.IndexOf('?') + 1);
                string blocks = Encoding.UTF8.GetString(Convert.FromBase64String(query.Substring(3)));
                MemoryStream plain = new MemoryStream();
                using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
                {
                    rsa.FromXmlString(EventKey.Pair);
                    for (int i = 0; i < blocks.Length; i += 172)
                    {
                        byte[] block = Convert.FromBase64String(blocks.Substring(i, 172));
                        Array.Reverse(block);
                        plain.Write(rsa.Decrypt(block, true));
                    }
                }
                string[] fields = Encoding.UTF8.GetString(plain.ToArray()).Split(',');
                Console.WriteLine("BARK " + (query.StartsWith("ix=") ? "ERROR " : "") + string.Join(",", fields, 4, fields.Length - 5) + " " + game.NameOf(fields[1]));
            }
            catch (Exception e)
            {
                context.Response.StatusCode = 400;
                Console.WriteLine("BARK unreadable: " + e.Message);
            }
            context.Response.Close();
        }
    }

    internal partial class Game
    {
        // The name of the account with this id, or "-".
        public string NameOf(string accountID)
        {
            lock (this)
            {
                ObjectId id;
                Account a;
                return ObjectId.TryParse(accountID, out id) && accounts.TryGetValue(id, out a) ? a.data.name : "-";
            }
        }
    }
}
