/*
 * Wraps a websocket-sharp HttpServer in a Unity component so that web requests and websocket
 * events raised on server threads run on the main thread. Server threads push closures into four
 * queues while holding a lock on this component. Update drains them in order: opens, messages,
 * closes, then web requests. Registered GET paths block their server thread until Update runs the
 * handler; all other paths are served as static files. CreateServer must come before adding
 * handlers or services and before starting.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using WebSocketSharp.Server;
using UnityEngine;
using System.Threading;
using Newtonsoft.Json;
using WebSocketSharp.Net;
using WebSocketSharp;
using Newtonsoft.Json.Linq;

namespace Framework
{
    // Multi-Thread-safe web socket server based on web socket sharp
    // The MainThreadWebSocketBehaviour queues all actions on the Unity Main-Thread.
    // That means the interface is single-threaded as a mono-behaviour

    public class WebSocketServer : MonoBehaviour
    {
        private HttpServer server;
        /// <summary>
        /// Keyed by the exact URL path. Dictionary.Add throws if a path is registered twice.
        /// </summary>
        private Dictionary<string, Action<HttpRequestEventArgs>> requestHandlers = new Dictionary<string, Action<HttpRequestEventArgs>>();
        /// <summary>
        /// The queues are public because ThreadSafeWebSocketBehaviour enqueues into them from
        /// server threads. Every access must hold lock(this) on this component, as Update and the
        /// producers do.
        /// </summary>
        public Queue<Action> openActions = new Queue<Action>();
        public Queue<Action> messageActions = new Queue<Action>();
        public Queue<Action> closeActions = new Queue<Action>();
        public Queue<Action> webRequests = new Queue<Action>();

        public HttpServer Server { get { return server; } }

        public WebSocketServer()
        {
        }

        private void OnEnable()
        {
            // Restarts a server that OnDisable stopped. Before CreateServer there is no server, so
            // nothing happens.
            if (server != null) server.Start();
        }

        public void CreateServer(IPAddress listenAddress, int listenPort)
        {
            CreateServer(listenAddress, listenPort, null);
        }

        public void CreateServer(IPAddress listenAddress, int listenPort, X509Certificate2 certificate)
        {
            // Secure mode is switched on only when a certificate is given, and then that
            // certificate is installed.
            server = new HttpServer(listenAddress, listenPort, certificate != null);

            if (certificate != null)
            {
                server.SslConfiguration.ServerCertificate = certificate;
            }
        }

        /// <summary>
        /// Paths with a registered handler run on the main thread; any other path is served from
        /// rootPath with a content type chosen from its extension.
        /// </summary>
        public void AddDefaultWebHandler(string rootPath)
        {
            server.DocumentRootPath = rootPath;
            server.OnGet += (sender, e) =>
            {
                Action<HttpRequestEventArgs> onRequest;

                var response = e.Response;

                string path = e.Request.Url.AbsolutePath;

                // The root maps to "/index.html" before both the handler lookup and the file
                // lookup.
                if (path == "/")
                    path += "index.html";

                if (requestHandlers.TryGetValue(path, out onRequest))
                {
                    // The server thread waits here until Update has run the handler. The finally
                    // block sets the event even when the handler throws. The request stays blocked
                    // for as long as Update does not run, for example while the component is
                    // disabled.
                    ManualResetEvent waiter = new ManualResetEvent(false);

                    lock (this)
                    {
                        webRequests.Enqueue(delegate
                        {
                            try
                            {
                                onRequest(e);
                            }
                            catch (Exception ex)
                            {
                                Debug.LogException(ex);
                            }
                            finally
                            {
                                waiter.Set();
                            }
                        });
                    }

                    waiter.WaitOne();
                }
                else
                {
                    // A missing file is retried with ".html" appended, so "/about" can be served
                    // from "about.html". The content type still comes from "/about", which has no
                    // extension.
                    byte[] content = server.GetFile(path);

                    if (content == null)
                    {
                        content = server.GetFile(path + ".html");

                        if (content == null)
                        {
                            // Only the 404 status is set; no body is written.
                            response.StatusCode = (int)System.Net.HttpStatusCode.NotFound;
                            return;
                        }
                    }
                    
                    // Static files are labelled by extension; unknown extensions are sent as HTML.
                    response.ContentType = GetContentType(path);
                    response.ContentEncoding = System.Text.Encoding.UTF8;
                    response.WriteContent(content);
                }
            };
        }

        private static string GetContentType(string path)
        {
            // The extension is lower-cased first, so "/app.JS" matches the ".js" case.
            switch (System.IO.Path.GetExtension(path).ToLowerInvariant())
            {
                case ".css": return "text/css";
                case ".js":
                case ".mjs": return "text/javascript";
                case ".json": return "application/json";
                case ".svg": return "image/svg+xml";
                case ".png": return "image/png";
                case ".jpg":
                case ".jpeg": return "image/jpeg";
                case ".gif": return "image/gif";
                case ".ico": return "image/x-icon";
                case ".wasm": return "application/wasm";
                case ".txt": return "text/plain";
                default: return "text/html";
            }
        }

        public void AddWebHandler(string path, Action<HttpRequestEventArgs> onRequest)
        {
            requestHandlers.Add(path, onRequest);
        }

        /// <summary>
        /// onRequest runs on the main thread through the web request queue. Its token is written as
        /// UTF-8 JSON text using JToken.ToString, which is indented.
        /// </summary>
        public void AddJsonWebHandler(string path, Func<JToken> onRequest)
        {
            AddWebHandler(path, delegate(HttpRequestEventArgs e) 
            {
                e.Response.ContentType = "application/json";
                e.Response.ContentEncoding = System.Text.Encoding.UTF8;
                e.Response.WriteContent(System.Text.Encoding.UTF8.GetBytes(onRequest().ToString()));
            });
        }

        public void StartServer()
        {
            server.Start();
        }

        public void StopServer()
        {
            // Closes open websocket sessions with the Away code. Unlike OnDisable, this does not
            // check for a null server, so CreateServer must have run first.
            if (server.IsListening)
            {
                server.Stop(CloseStatusCode.Away, "Server Shutting Down");
            }
        } 
        
        private void OnDisable()
        {
            if (server != null && server.IsListening)
            {
                StopServer();
            }
        } 
        
        private void Update()
        {
            // All four queues drain in one hold of the lock, so server threads trying to enqueue
            // wait until this frame's drain ends. An exception from a websocket callback leaves
            // Update early, and the actions still queued run on a later frame.
            lock (this)
            {
                while (openActions.Count > 0)
                {
                    openActions.Dequeue()();
                }

                while (messageActions.Count > 0)
                {
                    messageActions.Dequeue()();
                }

                while (closeActions.Count > 0)
                {
                    closeActions.Dequeue()();
                }

                while (webRequests.Count > 0)
                {
                    webRequests.Dequeue()();
                }
            }
        }

        public void AddWebSocketService(string path, MainThreadWebSocketBehaviour mainThreadBehaviour)
        {
            // websocket-sharp calls this factory for each new connection. Each call re-points the
            // shared mainThreadBehaviour at the newest connection's object, so its send methods go
            // through that object's Sessions.
            server.AddWebSocketService<ThreadSafeWebSocketBehaviour>(path, delegate
            {
                var result = new ThreadSafeWebSocketBehaviour
                {
                    IgnoreExtensions = true,
                    server = this,
                    mainThreadBehaviour = mainThreadBehaviour
                };

                result.mainThreadBehaviour.webSocketBehaviour = result;

                return result;
            });
        }
    }


    /// <summary>
    /// Per-connection object created by websocket-sharp. Each override copies ID on the server
    /// thread, and that copy is what the main-thread callback later receives.
    /// </summary>
    public class ThreadSafeWebSocketBehaviour : WebSocketBehavior
    {
        public WebSocketServer server;
        public MainThreadWebSocketBehaviour mainThreadBehaviour;

        protected override void OnOpen()
        {
            lock (server)
            {
                var id = ID;
                server.openActions.Enqueue(delegate
                {
                    mainThreadBehaviour.OnOpen(id);
                });
            }
        }

        protected override void OnMessage(MessageEventArgs e)
        {
            lock (server)
            {
                var id = ID;
                server.messageActions.Enqueue(delegate
                {
                    // The event args object itself is handed over and read later on the main
                    // thread, after this server thread has returned.
                    mainThreadBehaviour.OnMessage(id, e);
                } );
            }
        }

        protected override void OnClose(CloseEventArgs e)
        {
            lock (server)
            {
                var id = ID;
                server.closeActions.Enqueue(delegate
                {
                    mainThreadBehaviour.OnClose(id, e);
                });
            }
        }

        public void Send(string msg)
        {
            // Reaches only this connection, whereas SendToSession and Broadcast use the service's
            // session manager.
            base.Send(msg);
        }

        public void SendToSession(string sessionId, string msg)
        {
            Sessions.SendTo(msg, sessionId);
        }

        public void Broadcast(string msg)
        {
            Sessions.Broadcast(msg);
        }
    }

    /// <summary>
    /// Application handler shared by every connection of one service. Its callbacks run on the main
    /// thread from Update. webSocketBehaviour is set only when a connection is created, so sending
    /// needs at least one connection to have opened.
    /// </summary>
    public abstract class MainThreadWebSocketBehaviour
    {
        public ThreadSafeWebSocketBehaviour webSocketBehaviour;

        protected MainThreadWebSocketBehaviour()
        {

        }

        public abstract void OnOpen(string id);
        public abstract void OnMessage(string id, MessageEventArgs e);
        public abstract void OnClose(string id, CloseEventArgs e);

        public void SendToSession(string sessionId, string msg)
        {
            webSocketBehaviour.SendToSession(sessionId, msg);
        }

        public void SendJsonToSession(string sessionId, JObject jObject)
        {
            this.SendToSession(sessionId, jObject.ToString());
        }

        public void SendJsonToSession(string sessionId, string msgType, JObject jObject)
        {
            // Adds "type" to the caller's own JObject. Adding it throws if that property already
            // exists, so the same object cannot be sent twice this way.
            jObject.Add("type", msgType);
            SendJsonToSession(sessionId, jObject);
        }

        public void Broadcast(string msg)
        {
            webSocketBehaviour.Broadcast(msg);
        }

        public void Broadcast(string msgType, JObject jObject)
        {
            jObject.Add("type", msgType);
            this.Broadcast(jObject.ToString());
        }
    }
}
