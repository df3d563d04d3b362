// Base of the HTTP stand-ins (stubs/StandIns): an HttpListener on the given prefix, one request a work item.
using System;
using System.Net;
using System.Text;
using System.Threading;

namespace StandIns
{
    abstract class HttpStandIn
    {
        protected HttpListener _listener = new HttpListener();

        public void Start(string prefix)
        {
            this._listener.Prefixes.Add(prefix);
            this._listener.Start();
            new Thread(delegate()
            {
                while (true)
                {
                    HttpListenerContext context = this._listener.GetContext();
                    ThreadPool.QueueUserWorkItem(delegate
                    {
                        try
                        {
                            Handle(context);
                        }
                        catch (Exception e)
                        {
                            Console.Error.WriteLine(e);
                            context.Response.StatusCode = 500;
                        }
                        context.Response.Close();
                    });
                }
            }) { IsBackground = true }.Start();
        }

        protected abstract void Handle(HttpListenerContext context);

        protected static void Send(HttpListenerContext context, int status, byte[] body)
        {
            context.Response.StatusCode = status;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
        }

        protected static void Send(HttpListenerContext context, int status, string text)
        {
            Send(context, status, Encoding.UTF8.GetBytes(text));
        }
    }
}
