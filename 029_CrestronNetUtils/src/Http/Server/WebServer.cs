/*
 * Runs an HttpListener server that serves files from a root folder, stores PUT bodies as files and
 * acknowledges POST bodies. Start blocks in a GetContext loop and queues each incoming context to
 * ProcessRequest on the thread pool. Requests therefore run concurrently and share only the
 * listener, root folder and default page. ProcessRequest routes PUT and POST to their handlers and
 * every other method to file serving; each handler sets a status, writes a body and closes the
 * response itself. The handlers and Log are virtual, so subclasses can replace the routing and
 * replies. Call Start or StartAsync after construction, and Stop from another thread to end the
 * loop.
 */
using System;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.IO;

namespace Crestron.Net.Utils.Http.Server
{
    public class WebServer
    {
        #region Fields
        /// <summary>
        /// Created once in the constructor. Start, Stop and StartAsync all act on this single
        /// instance.
        /// </summary>
        private HttpListener _listener;
        private string _rootFolder;
        /// <summary>
        /// Served only when the request URL is exactly "/". The file name is resolved relative to
        /// the root folder.
        /// </summary>
        private string _defaultURL = "index.html";
        private bool _UserAuthenication;
        
        #endregion
        
        #region Properties
        public string DefaultURL
        {
            get
            {
                return _defaultURL;
            }
            set
            {
                _defaultURL = value;
            }
        }
        public string RootFolder
        {
            get
            {
                return _rootFolder;
            }
            set
            {
                _rootFolder = value;
            }
        }
        /// <summary>
        /// Read only by StartAsync. The constructor's uAuthenication argument does not set it.
        /// </summary>
        public Boolean UserAuthenication
        {
            get
            {
                return _UserAuthenication;
            }
            set
            {
                _UserAuthenication = value;
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// The ThreadPool limits set here apply to the whole process. At least 50 worker and 50 I/O
        /// threads are allowed without waiting for pool growth, with at most 50 worker and 1000 I/O
        /// threads. The authentication schemes are applied only when uAuthenication is true;
        /// otherwise the listener keeps its default.
        /// </summary>
        public WebServer(string uriPrefix = "http://*:9595/", string rFolder = "c:\\webserver", bool uAuthenication = false, AuthenticationSchemes authenticationSchemes = AuthenticationSchemes.None) 
        {
            try
            {
                ThreadPool.SetMaxThreads(50, 1000);
                ThreadPool.SetMinThreads(50, 50);
                _listener = new HttpListener();

                if (uAuthenication)
                {
                    _listener.AuthenticationSchemes = authenticationSchemes;
                }

                // A badly formed prefix, for example one not ending in "/", throws
                // ArgumentException. The catch below handles it, and _rootFolder is then never
                // assigned and stays null.
                _listener.Prefixes.Add(uriPrefix);

                _rootFolder = rFolder;

            }
            catch (ArgumentException exp)
            {
                Log("Starting Web Server  error:  " + exp);
            }
        }
        #endregion

        #region Methods


        /// <summary>
        /// Blocks the calling thread until the listener fails or is stopped. Stopping first lets
        /// Start run again on a listener that was already started. The loop exits only through the
        /// two catches (for example when Stop on another thread interrupts GetContext), so a normal
        /// return yields false. Any other exception propagates to the caller.
        /// </summary>
        public bool Start()
        {
            _listener.Stop();
            bool ret = true;
            _listener.Start();
            while (true)
            {
                try
                {

                    HttpListenerContext listenerContext = _listener.GetContext();
                    // The context is boxed as object to fit WaitCallback, and ProcessRequest casts
                    // it back. Handing it to the pool lets the loop accept the next connection at
                    // once.
                    ThreadPool.QueueUserWorkItem(new WaitCallback(ProcessRequest), listenerContext);

                }
                catch (HttpListenerException)
                {
                    ret = false;
                    break;
                }
                catch (InvalidOperationException)
                {
                    ret = false;
                    break;
                }
            }
            return ret;
        }
        Task task;

        /// <summary>
        /// Runs Start on a task so the caller is not blocked. If UserAuthenication is true,
        /// IntegratedWindowsAuthentication replaces any scheme chosen in the constructor. The
        /// property must therefore be set before this call to have an effect.
        /// </summary>
        public void StartAsync()
        {
             if (_UserAuthenication)
                        {
                            _listener.AuthenticationSchemes = AuthenticationSchemes.IntegratedWindowsAuthentication;
                        }
            task = Task.Factory.StartNew(() =>
           {
               return Start();
           });
        }
        /// <summary>
        /// Makes the GetContext call blocked in Start throw, which ends that loop.
        /// </summary>
        public void Stop()
        {
            _listener.Stop();
        }
        /// <summary>
        /// Methods are compared after upper-casing. Anything other than PUT or POST, including HEAD
        /// and DELETE, is served as a file read by ProcessRequestDefault. Exceptions from a handler
        /// are only logged.
        /// </summary>
        public virtual void ProcessRequest(object listenerContext)
        {
            try
            {
                String type = ((HttpListenerContext)listenerContext).Request.HttpMethod.ToUpper();
                
                if (type.CompareTo("PUT")==0)
                {
                    Log("Rec HTTP request  Type:  PUT");
                    ProcessRequestPut(ref listenerContext);
                }
                else if (type.CompareTo("POST")==0)
                {
                    Log("Rec HTTP request  Type:  POST");
                    ProcessRequestPost(ref listenerContext);
                }
                else
                {
                    Log("Rec HTTP request  Type:  GET");
                    ProcessRequestDefault(ref listenerContext);
                }
            }
            catch (Exception exp)
            {
                Log("Request  error:  " + exp);
            }
        }
        /// <summary>
        /// Writes the request body to the file named by the raw URL under the root folder.
        /// FileMode.Create overwrites any existing file of that name.
        /// </summary>
        public virtual void ProcessRequestPut(ref object listenerContext)
        {
            bool success = false;
            HttpListenerContext httpListenerContext = (HttpListenerContext)listenerContext;

            FileStream fileStream = null;
            BinaryReader binaryReader = null;
            byte[] readBuffer = new byte[2048];

            try
            {
                int count = 0;
                
                // Both paths go through GetFullPath so ".." segments resolve before the prefix
                // check. For example, root c:\webserver with RawUrl /../x.txt gives c:\x.txt,
                // which does not begin with c:\webserver\ and is rejected; /docs/a.txt gives
                // c:\webserver\docs\a.txt and passes. The trailing backslash keeps a sibling
                // folder such as c:\webserver2 from matching.
                string rootPath = Path.GetFullPath((_rootFolder ?? string.Empty) + "\\");
                string targetPath = Path.GetFullPath((_rootFolder + httpListenerContext.Request.RawUrl).Replace('/', '\\'));
                if (!targetPath.StartsWith(rootPath, StringComparison.OrdinalIgnoreCase))
                {
                    // Only the final generic catch handles this exception, so the client gets the
                    // 400 reply.
                    throw new UnauthorizedAccessException("Requested path is outside the root folder.");
                }

                // Missing subdirectories are not created. A request for one raises
                // DirectoryNotFoundException and gets the 400 reply.
                fileStream = new FileStream(targetPath, FileMode.Create, FileAccess.Write);
                binaryReader = new BinaryReader(httpListenerContext.Request.InputStream);
                Int64 length = httpListenerContext.Request.ContentLength64;

                // Copies the body in 2048-byte chunks until Read returns 0 at the end of the body.
                // The last pass writes zero bytes, which leaves the file unchanged.
                do
                {
                    count = binaryReader.Read(readBuffer, 0, 2048);
                    fileStream.Write(readBuffer, 0, count);
                } while (count > 0);

                fileStream.Close();
                binaryReader.Close();
                
                // success
                success = true;
                readBuffer = null;
            }
            catch (DirectoryNotFoundException exp)
            {
                Log("Request  error:  " + exp);
            }
            catch (IOException exp)
            {
                Log("Request  error:  " + exp);
            }
            catch (ObjectDisposedException exp)
            {
                Log("Request  error:  " + exp);
            }
            catch (ArgumentOutOfRangeException exp)
            {
                Log("Request  error:  " + exp);
            }
            catch (ArgumentNullException exp)
            {
                Log("Request  error:  " + exp);
            }
            catch (ArgumentException exp)
            {
                Log("Request  error:  " + exp);
            }
            catch (Exception exp)
            {
                Log("Request  error:  " + exp);
            }

            // On failure the status is 400, but the body text is the same as on success, so only
            // the status code tells the outcomes apart.
            if (success == false)
            {
                httpListenerContext.Response.StatusCode = 400;
                httpListenerContext.Response.ContentType = "text/html";
                using (StreamWriter writer = new StreamWriter(httpListenerContext.Response.OutputStream, Encoding.UTF8))
                {
                    writer.WriteLine("File Uploaded");
                }

                // Closes whichever of the file and the reader were opened before the failure. A
                // partly written file is released but left on disk.
                if (fileStream != null)
                {
                    fileStream.Close();
                }

                if (binaryReader != null)
                {
                    binaryReader.Close();
                }
                readBuffer = null;

                httpListenerContext.Response.Close();
            }
            else
            {
                httpListenerContext.Response.StatusCode = 200;
                httpListenerContext.Response.ContentType = "text/html";
                using (StreamWriter writer = new StreamWriter(httpListenerContext.Response.OutputStream, Encoding.UTF8))
                {
                    writer.WriteLine("File Uploaded");
                }

                httpListenerContext.Response.Close();
            }
        }
        /// <summary>
        /// Serves one file from the root folder. Only the last URL segment is used, so
        /// /a/b/page.html and /page.html both map to page.html in the root and subfolders cannot be
        /// reached.
        /// </summary>
        public virtual void ProcessRequestDefault(ref object listenerContext)
        {
            bool success = false;
            HttpListenerContext httpListenerContext = (HttpListenerContext)listenerContext;

            FileStream fileStream = null;
            BinaryReader binaryReader = null;
            byte[] readBuffer = new byte[2048];

            try
            {
                string filename = Path.GetFileName(httpListenerContext.Request.RawUrl);
                string path = Path.Combine(_rootFolder, filename);
                byte[] msg;
                
                // Only the exact URL "/" maps to DefaultURL. If that file is missing, ReadAllBytes
                // throws FileNotFoundException, an IOException, and the 400 branch replies instead
                // of a 404.
                if (httpListenerContext.Request.RawUrl == "/")
                {
                    path = Path.Combine(_rootFolder, _defaultURL);
                    msg = File.ReadAllBytes(path);
                    httpListenerContext.Response.StatusCode = (int)HttpStatusCode.OK;
                }
                else if (File.Exists(path) == false)
                {
                    // A missing named file is a normal outcome: 404 with a short text body, and
                    // success still becomes true.
                    httpListenerContext.Response.StatusCode = (int)HttpStatusCode.NotFound;
                    msg = Encoding.UTF8.GetBytes("Sorry,  that  page  does  not  exist");
                }
                else
                {
                    httpListenerContext.Response.StatusCode = (int)HttpStatusCode.OK;
                    msg = File.ReadAllBytes(path);
                }
                
                // The content length is set from the byte count before writing. Disposing the
                // output stream sends the body.
                httpListenerContext.Response.ContentLength64 = msg.Length;
                using (Stream s = httpListenerContext.Response.OutputStream)
                {
                    s.Write(msg, 0, msg.Length);
                }
                success = true;
            }
            catch (DirectoryNotFoundException exp)
            {
                Log("Request  error:  " + exp);
            }
            catch (IOException exp)
            {
                Log("Request  error:  " + exp);
            }
            catch (ObjectDisposedException exp)
            {
                Log("Request  error:  " + exp);
            }
            catch (ArgumentOutOfRangeException exp)
            {
                Log("Request  error:  " + exp);
            }
            catch (ArgumentNullException exp)
            {
                Log("Request  error:  " + exp);
            }
            catch (ArgumentException exp)
            {
                Log("Request  error:  " + exp);
            }
            catch (Exception exp)
            {
                Log("Request  error:  " + exp);
            }

            // Reached when reading the file or writing the reply throws.
            if (success == false)
            {
                httpListenerContext.Response.StatusCode = 400;
                httpListenerContext.Response.ContentType = "text/html";
                using (StreamWriter writer = new StreamWriter(httpListenerContext.Response.OutputStream, Encoding.UTF8))
                {
                    writer.WriteLine("File Uploaded");
                }

                if (fileStream != null)
                {
                    fileStream.Close();
                }

                if (binaryReader != null)
                {
                    binaryReader.Close();
                }


                httpListenerContext.Response.Close();
            }
            else
            {
                // On success the body is already written and its stream disposed, so only the
                // response is closed.
                httpListenerContext.Response.Close();
            }
        }
        /// <summary>
        /// Reads and joins the body lines, dropping the line breaks, then replies 200 "OK" without
        /// using the text. Subclasses override this method to act on the body.
        /// </summary>
        public virtual void ProcessRequestPost(ref object listenerContext)
        {
            bool success = false;
            HttpListenerContext httpListenerContext = (HttpListenerContext)listenerContext;

            StreamReader JSONPostStream = null;


                try
                {
                    string filename = httpListenerContext.Request.RawUrl;
                    string path = _rootFolder + httpListenerContext.Request.RawUrl;
                    JSONPostStream = new StreamReader(httpListenerContext.Request.InputStream);
                    Int64 length = httpListenerContext.Request.ContentLength64;
                    string line = string.Empty;
                    string jsonString = string.Empty;
                    while ((line = JSONPostStream.ReadLine()) != null)
                    {
                        jsonString += line;
                    }

                    JSONPostStream.Close();
                    success = true;
                    
                }
                catch (DirectoryNotFoundException exp)
                {
                    Log("Request  error:  " + exp);
                }
                catch (IOException exp)
                {
                    Log("Request  error:  " + exp);
                }
                catch (ObjectDisposedException exp)
                {
                    Log("Request  error:  " + exp);
                }
                catch (ArgumentOutOfRangeException exp)
                {
                    Log("Request  error:  " + exp);
                }
                catch (ArgumentNullException exp)
                {
                    Log("Request  error:  " + exp);
                }
                catch (ArgumentException exp)
                {
                    Log("Request  error:  " + exp);
                }
                catch (Exception exp)
                {
                    Log("Request  error:  " + exp);
                }


            
            if (success == false)
            {
                httpListenerContext.Response.StatusCode = 400;
                httpListenerContext.Response.ContentType = "text/html";
                using (StreamWriter writer = new StreamWriter(httpListenerContext.Response.OutputStream, Encoding.ASCII))
                {
                    writer.WriteLine("FAILED");
                }

                if (JSONPostStream != null)
                {
                    JSONPostStream.Close();
                }

                httpListenerContext.Response.Close();
            }
            else
            {
                httpListenerContext.Response.StatusCode = 200;
                httpListenerContext.Response.ContentType = "text/html";
                using (StreamWriter writer = new StreamWriter(httpListenerContext.Response.OutputStream, Encoding.ASCII))
                {
                    writer.WriteLine("OK");
                }

                httpListenerContext.Response.Close();
            }
        }
        /// <summary>
        /// The constructor and every handler report errors through this method. Override it to send
        /// the messages elsewhere.
        /// </summary>
        public virtual void Log(string msg)
        {
            DbgTrace.TraceAlways(msg);
        }
        #endregion
    }    
}
