// Stand-in for the app's content server (ping.php, resourceJSON.php, the files under data/) and its sign-in
// server (login.php, signup.php): serves the sample content of a folder and keeps users in a JSON file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

public class ContentServer : IDisposable
{
    readonly HttpListener listener = new HttpListener();
    readonly string content;
    readonly string usersFile;
    readonly object usersLock = new object();

    /// <summary>Listens on 127.0.0.1 at that port, serving the content folder; users live in usersFile,
    /// copied from the content's users.json when it does not exist yet.</summary>
    public ContentServer(int port, string contentFolder, string usersFile)
    {
        content = Path.GetFullPath(contentFolder);
        this.usersFile = usersFile;
        if (!File.Exists(usersFile))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(usersFile)));
            File.Copy(Path.Combine(content, "users.json"), usersFile);
        }
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        Task.Run(serve);
    }

    public void Dispose() => listener.Close();

    async Task serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext ctx;
            try { ctx = await listener.GetContextAsync(); }
            catch (Exception) { return; }
            _ = Task.Run(() => answer(ctx));
        }
    }

    void answer(HttpListenerContext ctx)
    {
        int status = 200;
        byte[] body;
        try
        {
            string path = Uri.UnescapeDataString(ctx.Request.Url.AbsolutePath).TrimStart('/');
            Dictionary<string, string> form = readForm(ctx.Request);
            switch (path)
            {
                case "ping.php": body = text("pong"); break;
                case "resourceJSON.php": body = text(resourceTable()); break;
                case "login.php": body = text(login(form)); break;
                case "signup.php": body = text(signup(form)); break;
                default:
                    string file = Path.GetFullPath(Path.Combine(content, path));
                    if (path.StartsWith("data/") && file.StartsWith(content + Path.DirectorySeparatorChar) && File.Exists(file))
                    {
                        body = File.ReadAllBytes(file);
                    }
                    else
                    {
                        status = 404;
                        body = text("not found");
                    }
                    break;
            }
        }
        catch (Exception e)
        {
            status = 500;
            body = text(e.Message);
        }
        Console.WriteLine(ctx.Request.HttpMethod + " " + ctx.Request.Url.AbsolutePath + " " + status);
        try
        {
            ctx.Response.StatusCode = status;
            ctx.Response.ContentLength64 = body.Length;
            ctx.Response.OutputStream.Write(body, 0, body.Length);
            ctx.Response.Close();
        }
        catch (Exception) { }
    }

    static byte[] text(string s) => Encoding.UTF8.GetBytes(s);

    static Dictionary<string, string> readForm(HttpListenerRequest request)
    {
        var form = new Dictionary<string, string>();
        if (!request.HasEntityBody) return form;
        string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
        foreach (string pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            string[] kv = pair.Split('=', 2);
            form[WebUtility.UrlDecode(kv[0])] = kv.Length > 1 ? WebUtility.UrlDecode(kv[1]) : "";
        }
        return form;
    }

    /// <summary>A Table in JSON: one row per resource, its MD5 computed from the file served.</summary>
    string resourceTable()
    {
        var rows = new JArray();
        foreach (JObject r in JArray.Parse(File.ReadAllText(Path.Combine(content, "resources.json"))))
        {
            var row = new JObject();
            foreach (var p in r.Properties()) row[p.Name] = p.Value.ToString();
            string file = Path.Combine(content, "data", (string)r["resource_id"], (string)r["resource_filename"]);
            row["resource_md5_hash"] = File.Exists(file) ? Convert.ToHexStringLower(MD5.HashData(File.ReadAllBytes(file))) : "";
            rows.Add(new JObject { ["hashtable"] = row });
        }
        return new JObject { ["occurrences"] = rows }.ToString();
    }

    /// <summary>The hash kept as a user's password: SHA-256 of salt and password, in hex.</summary>
    static string hash(string salt, string password) => Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(salt + password)));

    JObject readUsers() => JObject.Parse(File.ReadAllText(usersFile));

    /// <summary>That client's user with that e-mail and whether the password is theirs, or no row; the
    /// stored hash and salt stay here.</summary>
    string login(Dictionary<string, string> form)
    {
        var rows = new JArray();
        lock (usersLock)
        {
            foreach (JObject u in readUsers()["users"])
            {
                if ((string)u["email"] == form.GetValueOrDefault("email") && (string)u["client"] == form.GetValueOrDefault("clientId"))
                {
                    rows.Add(new JObject
                    {
                        ["hashtable"] = new JObject
                        {
                            ["user_email"] = (string)u["email"],
                            ["user_password_valid"] = hash((string)u["salt"], form.GetValueOrDefault("password")) == (string)u["password"] ? "1" : "0",
                            ["user_active"] = (string)u["active"]
                        }
                    });
                }
            }
        }
        return new JObject { ["occurrences"] = rows }.ToString();
    }

    /// <summary>Records a new, inactive user and prints the mail to the client's administrator.</summary>
    string signup(Dictionary<string, string> form)
    {
        lock (usersLock)
        {
            JObject db = readUsers();
            string client = form.GetValueOrDefault("client");
            string email = form.GetValueOrDefault("email");
            string admin = db["clients"].Where(c => (string)c["id"] == client).Select(c => (string)c["admin"]).FirstOrDefault();
            if (string.IsNullOrEmpty(admin)) return "noAdmin";
            if (db["users"].Any(u => (string)u["client"] == client && (string)u["email"] == email)) return "already";
            string salt = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(8));
            ((JArray)db["users"]).Add(new JObject
            {
                ["client"] = int.Parse(client),
                ["email"] = email,
                ["salt"] = salt,
                ["password"] = hash(salt, form.GetValueOrDefault("password")),
                ["active"] = 0,
                ["firstName"] = form.GetValueOrDefault("firstName"),
                ["lastName"] = form.GetValueOrDefault("lastName"),
                ["company"] = form.GetValueOrDefault("company"),
                ["function"] = form.GetValueOrDefault("function"),
                ["website"] = form.GetValueOrDefault("website"),
                ["phone"] = form.GetValueOrDefault("phone"),
                ["npi"] = form.GetValueOrDefault("npi")
            });
            File.WriteAllText(usersFile, db.ToString());
            Console.WriteLine("Mail to " + admin + ": " + form.GetValueOrDefault("firstName") + " " + form.GetValueOrDefault("lastName")
                + " <" + email + "> asks for access to client " + client + ".");
            return "mailed";
        }
    }
}
