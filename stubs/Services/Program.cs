/*
 * Stand-in for the outside servers that can't be had here, on 127.0.0.1: one HTTP port for the SMS
 * gateway, the group-chat robot, the fever-info server, the WeChat API and the data-sync API, and
 * an SMTP server with STARTTLS and AUTH. Each part does its work (issues batch ids and tokens,
 * checks tokens and parameters, encrypts the fever records) and keeps what it receives under the
 * data folder: sms.jsonl, robot.jsonl and robot/<room>/, wechat.jsonl, datasync.jsonl, mail.jsonl
 * and mail/. Fever records to send are read from fever.json there (none: an empty list).
 * Arguments: data folder, HTTP port, SMTP port, certificate (.pfx), WeChat appid, WeChat secret,
 * fever-info key text.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using java.security;
using javax.crypto;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandInServices
{
    internal static class Program
    {
        private static readonly object fileLock = new object();
        private static readonly ConcurrentDictionary<string, DateTime> tokens = new ConcurrentDictionary<string, DateTime>();
        private static string data;
        private static string appId;
        private static string appSecret;
        private static string feverKey;
        private static X509Certificate2 certificate;

        private static void Main(string[] args)
        {
            data = args[0];
            int httpPort = int.Parse(args[1]);
            int smtpPort = int.Parse(args[2]);
            certificate = new X509Certificate2(args[3], "");
            appId = args[4];
            appSecret = args[5];
            feverKey = args[6];
            Directory.CreateDirectory(data);
            TcpListener smtp = new TcpListener(IPAddress.Loopback, smtpPort);
            smtp.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = smtp.AcceptTcpClient();
                    ThreadPool.QueueUserWorkItem(_ => Serve(() => Smtp(client)));
                }
            }) { IsBackground = true }.Start();
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + httpPort + "/");
            listener.Start();
            Console.WriteLine("stand-in services: http 127.0.0.1:" + httpPort + ", smtp 127.0.0.1:" + smtpPort + ", data " + data);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Serve(() => Http(context)));
            }
        }

        private static void Serve(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
            }
        }

        private static void Http(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string path = request.Url.AbsolutePath;
            NameValueCollection query = HttpUtility.ParseQueryString(request.Url.Query, Encoding.UTF8);
            byte[] body;
            using (MemoryStream buffer = new MemoryStream())
            {
                request.InputStream.CopyTo(buffer);
                body = buffer.ToArray();
            }
            object answer;
            int status = 200;
            if (path == "/api/http/SendSmsMessage")
            {
                answer = Sms(query);
            }
            else if (path == "/room/send/file")
            {
                answer = Robot(query, FilePart(request.ContentType, body));
            }
            else if (path == "/edu_health/api/GetfeverInfo.jsp")
            {
                answer = Fever();
            }
            else if (path == "/cgi-bin/token")
            {
                answer = Token(query);
            }
            else if (path == "/cgi-bin/message/template/send")
            {
                answer = Template(query, body);
            }
            else if (path == "/api/YbqqDetails" || path.StartsWith("/api/YbqqDetails/Deleted/"))
            {
                answer = DataSync(request, path, body, ref status);
            }
            else
            {
                status = 404;
                answer = new { code = 404, msg = "no such service: " + path };
            }
            byte[] reply = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = reply.Length;
            context.Response.OutputStream.Write(reply, 0, reply.Length);
            context.Response.Close();
        }

        /// <summary>
        /// SMS gateway: one message for each number of destAddr.
        /// </summary>
        private static object Sms(NameValueCollection query)
        {
            string numbers = query["destAddr"];
            string content = query["content"];
            if (string.IsNullOrEmpty(numbers) || string.IsNullOrEmpty(content))
            {
                return new { batchId = "", code = 400 };
            }
            string batchId = Guid.NewGuid().ToString("N");
            foreach (string phone in numbers.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                Record("sms.jsonl", new { batchId, username = query["username"], phone, content, reqReport = query["reqReport"], time = DateTime.Now });
            }
            return new { batchId, code = 200 };
        }

        /// <summary>
        /// Group-chat robot: the file part of the multipart/form-data body is the file sent to the room.
        /// </summary>
        private static object Robot(NameValueCollection query, byte[] body)
        {
            string room = query["room"];
            string type = query["type"];
            if (string.IsNullOrEmpty(room) || (type != "jpg" && type != "xls") || body == null || body.Length == 0)
            {
                return new { code = 400, msg = "room, type (jpg or xls) and a multipart/form-data part named file are needed" };
            }
            string folder = Path.Combine(data, "robot", room);
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, DateTime.Now.ToString("yyyyMMddHHmmssfff") + "-" + Guid.NewGuid().ToString("N").Substring(0, 6) + "." + type);
            File.WriteAllBytes(file, body);
            Record("robot.jsonl", new { room, type, fileName = query["fileName"], file, bytes = body.Length, time = DateTime.Now });
            return new { code = 0, msg = "sent", file = Path.GetFileName(file) };
        }

        /// <summary>
        /// The content of the part named file of a multipart/form-data body; null when there is none.
        /// </summary>
        private static byte[] FilePart(string contentType, byte[] body)
        {
            Match boundary = Regex.Match(contentType ?? "", "boundary=\"?([^;\"]+)");
            if (!boundary.Success)
            {
                return null;
            }
            // Latin-1 maps each byte to one char and back, so the file's bytes come through unchanged.
            Encoding bytes = Encoding.GetEncoding("ISO-8859-1");
            foreach (string part in bytes.GetString(body).Split(new[] { "--" + boundary.Groups[1].Value }, StringSplitOptions.None))
            {
                int headersEnd = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                if (headersEnd >= 0 && part.Length >= headersEnd + 6 && part.EndsWith("\r\n") && Regex.IsMatch(part.Substring(0, headersEnd), "^\\s*Content-Disposition: *form-data;.*\\bname=\"file\"", RegexOptions.IgnoreCase | RegexOptions.Multiline))
                {
                    return bytes.GetBytes(part.Substring(headersEnd + 4, part.Length - headersEnd - 6));
                }
            }
            return null;
        }

        /// <summary>
        /// Fever-info server: the records of fever.json, AES-128-ECB with PKCS7 under the key that
        /// Java's SHA1PRNG derives from the key text, in base64.
        /// </summary>
        private static object Fever()
        {
            string file = Path.Combine(data, "fever.json");
            string records = File.Exists(file) ? File.ReadAllText(file, Encoding.UTF8) : "[]";
            KeyGenerator generator = KeyGenerator.getInstance("AES");
            SecureRandom random = SecureRandom.getInstance("SHA1PRNG");
            random.setSeed(Encoding.ASCII.GetBytes(feverKey));
            generator.init(128, random);
            using (Aes aes = Aes.Create())
            {
                aes.Key = generator.generateKey().getEncoded();
                aes.Mode = CipherMode.ECB;
                aes.Padding = PaddingMode.PKCS7;
                byte[] plain = Encoding.UTF8.GetBytes(records);
                byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
                return new { code = "200", msg = "success", items = Convert.ToBase64String(cipher) };
            }
        }

        /// <summary>
        /// WeChat token API: a new token valid for 7200 seconds for the known appid and secret.
        /// </summary>
        private static object Token(NameValueCollection query)
        {
            if (query["grant_type"] != "client_credential" || query["appid"] != appId || query["secret"] != appSecret)
            {
                return new { errcode = 40125, errmsg = "invalid appid or secret" };
            }
            string token = Guid.NewGuid().ToString("N");
            tokens[token] = DateTime.Now.AddSeconds(7200);
            return new { access_token = token, expires_in = 7200 };
        }

        /// <summary>
        /// WeChat template message API: needs a token it issued and a body with touser and
        /// template_id.
        /// </summary>
        private static object Template(NameValueCollection query, byte[] body)
        {
            DateTime expires;
            string token = query["access_token"] ?? "";
            if (!tokens.TryGetValue(token, out expires) || expires < DateTime.Now)
            {
                return new { errcode = 40001, errmsg = "invalid credential, access_token is invalid or not latest" };
            }
            JObject message;
            try
            {
                message = JObject.Parse(Encoding.UTF8.GetString(body));
            }
            catch (JsonException)
            {
                return new { errcode = 47001, errmsg = "data format error" };
            }
            if (string.IsNullOrEmpty((string)message["touser"]) || string.IsNullOrEmpty((string)message["template_id"]))
            {
                return new { errcode = 47001, errmsg = "data format error" };
            }
            long msgid = DateTime.Now.Ticks;
            Record("wechat.jsonl", new { msgid, token, message, time = DateTime.Now });
            return new { errcode = 0, errmsg = "ok", msgid };
        }

        /// <summary>
        /// Data-sync API: POST api/YbqqDetails takes an absence record, GET
        /// api/YbqqDetails/Deleted/{code} a deletion; both need a bearer token.
        /// </summary>
        private static object DataSync(HttpListenerRequest request, string path, byte[] body, ref int status)
        {
            string authorization = request.Headers["Authorization"] ?? "";
            if (!authorization.StartsWith("Bearer ") || authorization.Length <= 7)
            {
                status = 401;
                return new { code = 401, id = "" };
            }
            string token = authorization.Substring(7);
            if (request.HttpMethod == "POST" && path == "/api/YbqqDetails")
            {
                JObject record = JObject.Parse(Encoding.UTF8.GetString(body));
                string id = (string)record["absenceCode"] ?? Guid.NewGuid().ToString();
                Record("datasync.jsonl", new { action = "post", token, record, time = DateTime.Now });
                return new { code = 200, id };
            }
            if (request.HttpMethod == "GET" && path.StartsWith("/api/YbqqDetails/Deleted/"))
            {
                string code = Uri.UnescapeDataString(path.Substring("/api/YbqqDetails/Deleted/".Length));
                Record("datasync.jsonl", new { action = "delete", token, code, time = DateTime.Now });
                return new { code = 200, id = code };
            }
            status = 405;
            return new { code = 405, id = "" };
        }

        /// <summary>
        /// SMTP on one connection: STARTTLS with the certificate, then AUTH (PLAIN or LOGIN), then
        /// mails, each stored as mail/&lt;n&gt;.eml.
        /// </summary>
        private static void Smtp(TcpClient client)
        {
            using (client)
            {
                Stream stream = client.GetStream();
                StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                StreamWriter writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
                writer.WriteLine("220 localhost ESMTP stand-in");
                bool secure = false;
                string user = null;
                string from = null;
                JArray to = new JArray();
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string command = line.Split(' ')[0].ToUpperInvariant();
                    if (command == "EHLO" || command == "HELO")
                    {
                        writer.WriteLine(secure ? "250-localhost\r\n250 AUTH PLAIN LOGIN" : "250-localhost\r\n250 STARTTLS");
                    }
                    else if (command == "STARTTLS" && !secure)
                    {
                        writer.WriteLine("220 ready to start TLS");
                        SslStream ssl = new SslStream(stream);
                        ssl.AuthenticateAsServer(certificate);
                        stream = ssl;
                        reader = new StreamReader(stream, Encoding.ASCII);
                        writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
                        secure = true;
                    }
                    else if (command == "AUTH" && secure)
                    {
                        string[] parts = line.Split(' ');
                        string mechanism = parts.Length > 1 ? parts[1].ToUpperInvariant() : "";
                        string password;
                        if (mechanism == "PLAIN")
                        {
                            string encoded = parts.Length > 2 ? parts[2] : Ask(reader, writer, "334 ");
                            string[] fields = Encoding.UTF8.GetString(Convert.FromBase64String(encoded)).Split('\0');
                            user = fields.Length == 3 ? fields[1] : "";
                            password = fields.Length == 3 ? fields[2] : "";
                        }
                        else if (mechanism == "LOGIN")
                        {
                            user = Encoding.UTF8.GetString(Convert.FromBase64String(Ask(reader, writer, "334 VXNlcm5hbWU6")));
                            password = Encoding.UTF8.GetString(Convert.FromBase64String(Ask(reader, writer, "334 UGFzc3dvcmQ6")));
                        }
                        else
                        {
                            writer.WriteLine("504 unrecognized authentication type");
                            continue;
                        }
                        if (user == "" || password == "")
                        {
                            user = null;
                            writer.WriteLine("535 authentication failed");
                            continue;
                        }
                        writer.WriteLine("235 authenticated");
                    }
                    else if (command == "MAIL")
                    {
                        if (user == null)
                        {
                            writer.WriteLine("530 authentication required");
                            continue;
                        }
                        from = Address(line);
                        to = new JArray();
                        writer.WriteLine("250 OK");
                    }
                    else if (command == "RCPT" && from != null)
                    {
                        to.Add(Address(line));
                        writer.WriteLine("250 OK");
                    }
                    else if (command == "DATA" && to.Count > 0)
                    {
                        writer.WriteLine("354 end data with <CR><LF>.<CR><LF>");
                        StringBuilder mail = new StringBuilder();
                        while ((line = reader.ReadLine()) != null && line != ".")
                        {
                            mail.Append(line.StartsWith("..") ? line.Substring(1) : line).Append("\r\n");
                        }
                        Directory.CreateDirectory(Path.Combine(data, "mail"));
                        string file = Path.Combine(data, "mail", DateTime.Now.ToString("yyyyMMddHHmmssfff") + "-" + Guid.NewGuid().ToString("N").Substring(0, 6) + ".eml");
                        File.WriteAllText(file, mail.ToString(), Encoding.ASCII);
                        Record("mail.jsonl", new { user, from, to, file, time = DateTime.Now });
                        from = null;
                        writer.WriteLine("250 OK queued");
                    }
                    else if (command == "RSET" || command == "NOOP")
                    {
                        from = null;
                        writer.WriteLine("250 OK");
                    }
                    else if (command == "QUIT")
                    {
                        writer.WriteLine("221 bye");
                        return;
                    }
                    else
                    {
                        writer.WriteLine(secure ? "503 bad sequence of commands" : "530 must issue STARTTLS first");
                    }
                }
            }
        }

        private static string Ask(StreamReader reader, StreamWriter writer, string prompt)
        {
            writer.WriteLine(prompt);
            return reader.ReadLine() ?? "";
        }

        private static string Address(string line)
        {
            int start = line.IndexOf('<');
            int end = line.IndexOf('>');
            return start >= 0 && end > start ? line.Substring(start + 1, end - start - 1) : line.Substring(line.IndexOf(':') + 1).Trim();
        }

        private static void Record(string file, object entry)
        {
            lock (fileLock)
            {
                File.AppendAllText(Path.Combine(data, file), JsonConvert.SerializeObject(entry) + "\n", new UTF8Encoding(false));
            }
        }
    }
}
