// Stand-in of the game server and CDN for running the game here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;

namespace GameServer
{
    public class Server
    {
        private class User
        {
            public string Id, Email, Udid;
            public long Cash = 100000, Exp, SpinCount;
            public int Level = 1;
        }

        private readonly string dataFolder;
        private readonly object gate = new object();
        private readonly List<User> users = new List<User>();
        private readonly Queue<string[]> reels = new Queue<string[]>();
        private readonly List<string> iaps = new List<string>();
        private readonly List<string> userLogs = new List<string>();
        private readonly Random random = new Random();
        private HttpListener listener;

        public Server(string dataFolder)
        {
            this.dataFolder = dataFolder;
        }

        public Func<DateTime> Clock { get; set; } = () => DateTime.UtcNow;

        public string Url { get; private set; }

        public IReadOnlyList<string> Iaps
        {
            get { lock (gate) { return iaps.ToArray(); } }
        }

        public IReadOnlyList<string> UserLogs
        {
            get { lock (gate) { return userLogs.ToArray(); } }
        }

        public static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void QueueReel(string[] reel)
        {
            lock (gate)
            {
                reels.Enqueue(reel);
            }
        }

        public void ClearReels()
        {
            lock (gate)
            {
                reels.Clear();
            }
        }

        public void Start(int port)
        {
            Url = "http://127.0.0.1:" + port + "/";
            listener = new HttpListener();
            listener.Prefixes.Add(Url);
            listener.Start();
            Thread thread = new Thread(Loop);
            thread.IsBackground = true;
            thread.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private void Loop()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Handle(context);
                }
                catch (Exception)
                {
                    context.Response.Abort();
                }
            }
        }

        private void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string path = request.Url.AbsolutePath.TrimEnd('/');
            int status = 200;
            string type = "text/plain; charset=utf-8";
            byte[] body = new byte[0];

            if (request.HttpMethod == "GET" && path.Contains("/cdn/"))
            {
                string name = path.Substring(path.LastIndexOf('/') + 1);
                string file = Path.Combine(dataFolder, "cdn", name);
                if (Regex.IsMatch(name, "^[A-Za-z0-9_.-]+\\z") && name.Trim('.').Length > 0 && File.Exists(file))
                {
                    body = File.ReadAllBytes(file);
                    type = "application/octet-stream";
                }
                else
                {
                    status = 404;
                }
            }
            else if (request.HttpMethod == "POST")
            {
                string text = Route(path, ReadForm(request));
                if (text == null)
                {
                    status = 404;
                }
                else
                {
                    body = Encoding.UTF8.GetBytes(text);
                    if (text.StartsWith("{"))
                    {
                        type = "application/json; charset=utf-8";
                    }
                }
            }
            else
            {
                status = 404;
            }

            Console.WriteLine(request.HttpMethod + " " + request.Url.AbsolutePath + " " + status);
            context.Response.StatusCode = status;
            context.Response.ContentType = type;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        // Returns the answer text, or null for an unknown route.
        private string Route(string path, Dictionary<string, string> form)
        {
            lock (gate)
            {
                if (path.EndsWith("/version"))
                {
                    return File.ReadAllText(Path.Combine(dataFolder, "version.json"));
                }
                if (path.EndsWith("/bonoslots/auth"))
                {
                    return Auth(Field(form, "auth"));
                }
                if (path.EndsWith("/bonoslots/auth/getservertime"))
                {
                    return Clock().ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                }
                if (path.EndsWith("/bonoslots/machinedata/getmachineinfo"))
                {
                    return ReadMachine(Field(form, "machine")) ?? "";
                }
                if (path.EndsWith("/bonoslots/machinedata/getrnd"))
                {
                    return GetRnd(Field(form, "machine"));
                }
                if (path.EndsWith("/bonoslots/userdata/saveuserdata"))
                {
                    SaveUserData(Field(form, "userdata"));
                    return "";
                }
                if (path.EndsWith("/queuereel"))
                {
                    reels.Enqueue(Field(form, "reel").Split(','));
                    return "";
                }
                if (path.EndsWith("/bonoslots/auth/registeriap"))
                {
                    iaps.Add(Field(form, "iap"));
                    return "";
                }
                if (path.EndsWith("/bonoslots/userdata/loguserLog"))
                {
                    userLogs.Add(Field(form, "userlog"));
                    return "";
                }
                return null;
            }
        }

        private string Auth(string authText)
        {
            JsonElement auth = JsonDocument.Parse(authText).RootElement;
            string email = Text(auth, "email");
            string id = Text(auth, "id").Trim('"');
            string udid = Text(auth, "udid");
            User user;
            if (email != "")
            {
                user = users.Find(u => u.Email == email);
            }
            else if (id != "")
            {
                user = users.Find(u => u.Id == id);
            }
            else
            {
                user = users.Find(u => u.Udid == udid);
            }
            if (user == null)
            {
                user = new User { Id = (users.Count + 1).ToString(), Email = email, Udid = udid };
                users.Add(user);
            }
            return JsonSerializer.Serialize(new
            {
                id = user.Id,
                email = user.Email,
                cash = user.Cash,
                level = user.Level,
                exp = user.Exp,
                spincount = user.SpinCount
            });
        }

        private void SaveUserData(string userText)
        {
            JsonElement data = JsonDocument.Parse(userText).RootElement;
            string id = Text(data, "id").Trim('"');
            User user = users.Find(u => u.Id == id);
            if (user != null)
            {
                user.Cash = long.Parse(Text(data, "cash"));
                user.Level = int.Parse(Text(data, "level"));
                user.Exp = long.Parse(Text(data, "exp"));
                user.SpinCount = long.Parse(Text(data, "spincount"));
            }
        }

        private string GetRnd(string machine)
        {
            string info = ReadMachine(machine);
            if (info == null)
            {
                return "";
            }
            string[] reel;
            if (reels.Count > 0)
            {
                // A queued null answers nothing, as a failed fetch.
                reel = reels.Dequeue();
                if (reel == null)
                {
                    return "";
                }
            }
            else
            {
                List<string> ids = new List<string>();
                foreach (JsonElement entry in JsonDocument.Parse(info).RootElement.GetProperty("paytable").EnumerateArray())
                {
                    ids.Add(entry.GetProperty("id").GetString());
                }
                reel = new string[15];
                for (int i = 0; i < reel.Length; i++)
                {
                    reel[i] = ids[random.Next(ids.Count)];
                }
            }
            return JsonSerializer.Serialize(new { reel = reel });
        }

        private string ReadMachine(string machine)
        {
            string file = Path.Combine(dataFolder, "machines", machine + ".json");
            if (!Regex.IsMatch(machine, "^[A-Za-z0-9_-]+\\z") || !File.Exists(file))
            {
                return null;
            }
            return File.ReadAllText(file);
        }

        private static string Field(Dictionary<string, string> form, string name)
        {
            return form.TryGetValue(name, out string value) ? value : "";
        }

        // A string value as is, any other value as its JSON text, a missing one as "".
        private static string Text(JsonElement obj, string name)
        {
            if (!obj.TryGetProperty(name, out JsonElement value))
            {
                return "";
            }
            return value.ValueKind == JsonValueKind.String ? value.GetString() : value.GetRawText();
        }

        private static Dictionary<string, string> ReadForm(HttpListenerRequest request)
        {
            Dictionary<string, string> form = new Dictionary<string, string>();
            string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
            foreach (string pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] kv = pair.Split('=', 2);
                form[Decode(kv[0])] = kv.Length > 1 ? Decode(kv[1]) : "";
            }
            return form;
        }

        private static string Decode(string s)
        {
            return Uri.UnescapeDataString(s.Replace('+', ' '));
        }
    }
}
