// A stand-in for the vendor's report dispatcher: it prints each call it gets and answers with the report it received.
using System;
using System.IO;
using System.Net;
using System.Text;

namespace Telmeria.Stubs {
    public class ReportDispatcher
    {
        public static void Main(string[] args)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(args.Length > 0 ? args[0] : "http://127.0.0.1:8080/");
            listener.Start();
            while (true) {
                var context = listener.GetContext();
                var body = new StreamReader(context.Request.InputStream).ReadToEnd();
                Console.WriteLine(context.Request.Url.Segments[^1] + " " + body);
                context.Response.Close(Encoding.UTF8.GetBytes(body), false);
            }
        }
    }
}
