// Stand-in for the game's servers, on 127.0.0.1 only: it serves the ping document the loading
// screen asks for and takes the stats client's posts to /stats/s, printing each counter record.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

public class GameServer : IDisposable
{
    public const string PingPath = "/bins/382t2";
    readonly HttpListener listener = new HttpListener();
    public readonly List<string> records = new List<string>();
    public readonly List<string> posts = new List<string>();
    public string pingDocument = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "ping.json"));
    public readonly string url;

    public GameServer(int port)
    {
        url = "http://127.0.0.1:" + port;
        listener.Prefixes.Add(url + "/");
        listener.Start();
        new Thread(serve) { IsBackground = true }.Start();
    }

    void serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try { context = listener.GetContext(); }
            catch (Exception) { return; }
            string path = context.Request.Url.AbsolutePath, answer = "ok";
            if (context.Request.HttpMethod == "POST" && path == "/stats/s")
                take(new StreamReader(context.Request.InputStream, Encoding.ASCII).ReadToEnd());
            else if (path == PingPath)
                answer = pingDocument;
            else
                context.Response.StatusCode = 404;
            byte[] body = Encoding.UTF8.GetBytes(answer);
            try { context.Response.Close(body, false); }
            catch (Exception) { }
        }
    }

    void take(string body)
    {
        lock (records)
        {
            posts.Add(body);
            string[] parts = body.Split('|');
            for (int i = 1; i < parts.Length; i++)
            {
                records.Add(parts[i]);
                Console.WriteLine("stats record: " + parts[i]);
            }
        }
    }

    public void Dispose() { listener.Close(); }

    public static void Main(string[] args)
    {
        using (GameServer server = new GameServer(args.Length > 0 ? int.Parse(args[0]) : 8080))
        {
            Console.WriteLine("Game server stand-in listening on " + server.url);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
