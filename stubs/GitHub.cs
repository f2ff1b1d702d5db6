// Stand-in for GitHub's contents API and raw files: serves FOLDER as the repository at URL.
// Run: dotnet run stubs/GitHub.cs -- FOLDER URL   (URL as http://127.0.0.1:PORT/)
#:package Newtonsoft.Json@13.0.3
#:property PublishAot=false
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

// Serves GET contents as JSON listing FOLDER's top entries, other paths as file bytes, else 404.
string folder = Path.GetFullPath(args[0]);
string url = args[1];
var listener = new HttpListener();
listener.Prefixes.Add(url);
listener.Start();
Console.WriteLine($"Serving {folder} at {url}");
while (true)
{
    var context = listener.GetContext();
    string path = context.Request.Url!.AbsolutePath.Substring(new Uri(url).AbsolutePath.Length);
    string file = Path.Combine(folder, path);
    byte[]? body = null;
    if (context.Request.HttpMethod == "GET" && path == "contents")
    {
        // Lacks GitHub's sha, size and link fields.
        var entries = Directory.EnumerateFileSystemEntries(folder).Select(entry => new JObject
        {
            ["type"] = Directory.Exists(entry) ? "dir" : "file",
            ["name"] = Path.GetFileName(entry),
            ["path"] = Path.GetFileName(entry),
            ["download_url"] = Directory.Exists(entry) ? null : url + Path.GetFileName(entry)
        });
        body = Encoding.UTF8.GetBytes(new JArray(entries).ToString());
    }
    else if (context.Request.HttpMethod == "GET" && File.Exists(file))
    {
        body = File.ReadAllBytes(file);
    }
    context.Response.StatusCode = body == null ? 404 : 200;
    context.Response.OutputStream.Write(body ?? Array.Empty<byte>());
    context.Response.Close();
}
