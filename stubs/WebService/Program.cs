// Stand-in for GalsaRio's web service: it only takes crash reports.
// POST /api/crash-reports saves the body in ./crash-reports and answers 200; anything else answers 404.
using System.Net;

string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:5080/";
Directory.CreateDirectory("crash-reports");
using var listener = new HttpListener();
listener.Prefixes.Add(prefix);
listener.Start();
Console.WriteLine($"Listening on {prefix}");
while (true)
{
    HttpListenerContext context = listener.GetContext();
    if (context.Request.HttpMethod == "POST" && context.Request.Url?.AbsolutePath == "/api/crash-reports")
    {
        string file = Path.Combine("crash-reports", $"{DateTime.Now:yyyyMMdd-HHmmss-fff}.json");
        using (var output = File.Create(file))
        {
            context.Request.InputStream.CopyTo(output);
        }
        Console.WriteLine($"Saved {file}");
        context.Response.StatusCode = 200;
    }
    else
    {
        context.Response.StatusCode = 404;
    }
    context.Response.Close();
}
