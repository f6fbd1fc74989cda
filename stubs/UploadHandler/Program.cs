// A stand-in for the page's upload handler: a POST to ...?filename=F&folder=D stores its body as
// D/F under the folder it was started with, and answers the stored path D/F as plain text.
// Usage: UploadHandler PORT FOLDER
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

public static class UploadHandler
{
    public static void Main(string[] args)
    {
        Start(int.Parse(args[0]), args[1]);
        Console.WriteLine("upload handler on http://127.0.0.1:{0}/, saving under {1}", args[0], args[1]);
        Thread.Sleep(Timeout.Infinite);
    }

    // Serves on a background thread until the process ends.
    public static void Start(int port, string folder)
    {
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        new Thread(() =>
        {
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string stored = Path.Combine(context.Request.QueryString["folder"] ?? "", context.Request.QueryString["filename"]);
                string path = Path.Combine(folder, stored);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using (FileStream file = File.Create(path))
                {
                    context.Request.InputStream.CopyTo(file);
                }
                byte[] answer = Encoding.UTF8.GetBytes(stored);
                context.Response.ContentType = "text/plain; charset=utf-8";
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
                Console.WriteLine("stored " + stored);
            }
        }) { IsBackground = true }.Start();
    }
}
