// Stand-in for the game's update and statistics server (not the real one): on 127.0.0.1 at the
// port it is given, it serves the files of a folder, the update check's answer among them. The
// query is not read; a POST is taken like a GET; Range is honoured with 206. Each request is
// written to the console. A rate in KB a second, when given, slows the answers down as a real
// network would.
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace UpdateServer
{
    public class Server
    {
        readonly HttpListener _listener = new HttpListener();
        readonly string _prefix;
        readonly string _folder;
        readonly int _rate;

        public Server(int port, string folder, int rateKb = 0)
        {
            _prefix = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(_prefix);
            _folder = folder;
            _rate = rateKb * 1024;
        }

        public static void Main(string[] args)
        {
            new Server(int.Parse(args[0]), args[1], args.Length > 2 ? int.Parse(args[2]) : 0).Start();
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            _listener.Start();
            Console.WriteLine("[UpdateServer] serving " + _folder + " at " + _prefix);
            new Thread(() =>
            {
                while (_listener.IsListening)
                {
                    try
                    {
                        HttpListenerContext context = _listener.GetContext();
                        // a thread of its own: the pool is the client's, and small on two cores
                        new Thread(() => Answer(context)) { IsBackground = true }.Start();
                    }
                    catch (Exception)
                    {
                        // stopped
                    }
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Close();
        }

        void Answer(HttpListenerContext context)
        {
            HttpListenerRequest req = context.Request;
            HttpListenerResponse rsp = context.Response;
            // no connection outlives its answer, nor a stopped server
            rsp.KeepAlive = false;
            try
            {
                string body = new StreamReader(req.InputStream).ReadToEnd();
                string range = req.Headers["Range"];
                Console.WriteLine("[UpdateServer] " + req.HttpMethod + " " + req.Url.PathAndQuery + " " + body + (range == null ? "" : " Range: " + range));
                string file = Path.Combine(_folder, req.Url.AbsolutePath.TrimStart('/'));
                if (!File.Exists(file))
                {
                    rsp.StatusCode = 404;
                    return;
                }
                byte[] data = File.ReadAllBytes(file);
                long from = 0, to = data.Length - 1;
                if (range != null)
                {
                    string[] bounds = range.Substring("bytes=".Length).Split('-');
                    from = long.Parse(bounds[0]);
                    to = bounds[1] == "" ? to : Math.Min(to, long.Parse(bounds[1]));
                    if (from > to)
                    {
                        rsp.StatusCode = 416;
                        return;
                    }
                    rsp.StatusCode = 206;
                    rsp.AddHeader("Content-Range", "bytes " + from + "-" + to + "/" + data.Length);
                }
                rsp.ContentLength64 = to + 1 - from;
                for (long at = from; at <= to; at += 4096)
                {
                    rsp.OutputStream.Write(data, (int)at, (int)Math.Min(4096, to + 1 - at));
                    if (_rate > 0)
                    {
                        Thread.Sleep(4096 * 1000 / _rate);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("[UpdateServer] " + e.Message);
            }
            finally
            {
                try
                {
                    rsp.Close();
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
