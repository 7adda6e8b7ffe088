// Stand-in for the launcher's web server (a sign-in service, not rebuilt): signs users in from a
// users file, reports their version presets, and refuses every simulator start (a licence request).
// Usage: dotnet run --project stubs/WebServer -- <users.json> [http://127.0.0.1:8080/]
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;

public static class WebServerStandIn
{
    public static void Main(string[] args)
    {
        Start(args[0], args.Length > 1 ? args[1] : "http://127.0.0.1:8080/");
        Console.WriteLine("Web server stand-in listening");
        Thread.Sleep(Timeout.Infinite);
    }

    public static HttpListener Start(string usersFile, string prefix)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add(prefix);
        listener.Start();
        new Thread(() =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (HttpListenerException) { return; }
                catch (ObjectDisposedException) { return; }
                using var reader = new StreamReader(context.Request.InputStream);
                JsonNode answer = Answer(context.Request.Url.AbsolutePath.Trim('/'), JsonNode.Parse(reader.ReadToEnd()), usersFile);
                byte[] body = Encoding.UTF8.GetBytes(answer.ToJsonString());
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(body);
                context.Response.Close();
            }
        }) { IsBackground = true }.Start();
        return listener;
    }

    // Users file: [{ id, password, userIDX, userID, expireTime, optionList: [{option_id, State}], versionList: [..] }]
    static JsonNode Answer(string api, JsonNode req, string usersFile)
    {
        var users = JsonNode.Parse(File.ReadAllText(usersFile)).AsArray();
        switch (api)
        {
            case "login":
                var user = users.FirstOrDefault(u => (string)u["id"] == (string)req["id"] && (string)u["password"] == (string)req["pw"]);
                if (user == null) return new JsonObject { ["result"] = "INVALID_ID_PW" };
                return new JsonObject
                {
                    ["result"] = "SUCCESS",
                    ["userInfo"] = new JsonObject { ["userIDX"] = user["userIDX"].DeepClone(), ["userID"] = user["userID"].DeepClone(), ["expireTime"] = user["expireTime"].DeepClone() },
                    ["optionList"] = user["optionList"].DeepClone(),
                };
            case "versions":
                var owner = users.FirstOrDefault(u => u["userIDX"].ToString() == (string)req["userIDX"]);
                if (owner == null) return new JsonObject { ["result"] = "INVALID_ID_PW" };
                return new JsonObject { ["result"] = "SUCCESS", ["versionList"] = owner["versionList"].DeepClone() };
            case "simulator/start":
                return new JsonObject { ["result"] = "LICENSE_DENIED" };
            default:
                return new JsonObject { ["result"] = "UNKNOWN_API" };
        }
    }
}
