/*
 * Turns PUT, POST, GET and DELETE requests on the file-serving web server into events, so it acts
 * as a REST endpoint. The base listener loop passes each HttpListenerContext to the overridden
 * ProcessRequest on a thread-pool thread. ProcessRequest picks a handler by HTTP method and
 * answers every other method with 405. Each handler reads the whole request body as text, raises
 * its event with that text and the live context, then writes a 200 or 400 status line and closes
 * the response. Subscribers therefore run synchronously on the request's thread, before the reply
 * is written.
 */
using System;
using System.Net;
using System.Text;

using System.IO;

namespace Crestron.Net.Utils.Http.Server
{
    /// <summary>
    /// Replaces the base routing. PUT no longer writes files to the root folder and GET no longer
    /// reads from it, because both now go to the event-raising handlers below.
    /// </summary>
    public class RESTWebServer : WebServer
    {
        /// <summary>
        /// Each of these events fires at most once per request, on the pool thread handling it, so
        /// subscribers for different requests can run at the same time.
        /// </summary>
        public event EventHandler<RESTPostWebServerEventArgs> RESTPostEventServerEvent;
        public event EventHandler<RESTPutWebServerEventArgs> RESTPutEventServerEvent;
        public event EventHandler<RESTGetWebServerEventArgs> RESTGetEventServerEvent;
        public event EventHandler<RESTDeleteWebServerEventArgs> RESTDeleteEventServerEvent;

        #region Constructors
        /// <summary>
        /// All settings are passed to WebServer unchanged. None of the REST handlers here read or
        /// write files under rFolder.
        /// </summary>
        public RESTWebServer(string uriPrefix = "http://*:9595/", string rFolder = "c:\\webserver", bool uAuthenication = false, AuthenticationSchemes authenticationSchemes = AuthenticationSchemes.None) : base(uriPrefix, rFolder, uAuthenication, authenticationSchemes)
        {

        }
        #endregion

        #region Overridden Methods
        /// <summary>
        /// Reached from the base Start loop with the context boxed as object. The method string is
        /// upper-cased before comparison, so "put" and "Put" both reach ProcessRequestPut. Any
        /// other method, such as HEAD or OPTIONS, gets 405 and an empty, closed response.
        /// </summary>
        public override void ProcessRequest(object listenerContext)
        {
            try
            {
                String type =  ((HttpListenerContext)listenerContext).Request.HttpMethod.ToUpper();

                if (type.CompareTo("PUT") == 0)
                {
                    ProcessRequestPut(ref listenerContext);
                }

                else if (type.CompareTo("POST") == 0)
                {
                    ProcessRequestPost(ref listenerContext);
                }
                else if (type.CompareTo("GET") == 0)
                {
                    ProcessRequestGet(ref listenerContext);
                }
                else if (type.CompareTo("DELETE") == 0)
                {
                    ProcessRequestDelete(ref listenerContext);
                }
                else
                {
                    ((HttpListenerContext)listenerContext).Response.StatusCode = (int)HttpStatusCode.MethodNotAllowed;
                    ((HttpListenerContext)listenerContext).Response.Close();
                }
            }
            catch (Exception exp)
            {
                // Exceptions that escape a handler are only logged here. The handlers set the
                // status and close the response on the paths they control.
                Log("Request  error:  " + exp);
            }
        }


        /// <summary>
        /// Overrides the base PUT, which writes the body to a file. Here a PUT only reads the body
        /// as text and raises RESTPutEventServerEvent.
        /// </summary>
        public override void ProcessRequestPut(ref object listenerContext)
        {
            bool success = false;
            HttpListenerContext httpListenerContext = (HttpListenerContext)listenerContext;

            StreamReader JSONPostStream = null;


            try
            {
                JSONPostStream = new StreamReader(httpListenerContext.Request.InputStream);
                Int64 length = httpListenerContext.Request.ContentLength64;
                string line = string.Empty;
                string jsonString = string.Empty;
                // ReadLine strips line terminators and the loop joins the lines with nothing
                // between them. A body sent as "{", "\"a\":1" and "}" on three lines therefore
                // arrives as {"a":1}. An empty body yields an empty string.
                while ((line = JSONPostStream.ReadLine()) != null)
                {
                    jsonString += line;
                }

                JSONPostStream.Close();
                // success is set before the event fires. If a subscriber throws, the catch below
                // logs it and the client still receives 200 with "OK Put".
                success = true;
                // Fire Off Post Event
                if (RESTPutEventServerEvent != null)
                {
                    // The subscriber gets the same live context. The status code and reply text
                    // are set only after it returns.
                    RESTPutEventServerEvent(this, new RESTPutWebServerEventArgs(jsonString, httpListenerContext));
                }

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

            // Failure path: 400 with FAILED in ASCII. The reader is closed again only if it was
            // created, which covers an exception thrown mid-read before the Close inside the try.
            if (success == false)
            {
                httpListenerContext.Response.StatusCode = 400;
                httpListenerContext.Response.ContentType = "text/html";
                // Disposing the writer flushes the text and closes the response output stream
                // before Response.Close.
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
                // Success path: 200 and a fixed acknowledgement. Nothing a subscriber produced is
                // echoed back.
                httpListenerContext.Response.StatusCode = 200;
                httpListenerContext.Response.ContentType = "text/html";
                using (StreamWriter writer = new StreamWriter(httpListenerContext.Response.OutputStream, Encoding.ASCII))
                {
                    writer.WriteLine("OK Put");
                }

                httpListenerContext.Response.Close();
            }
        }

        /// <summary>
        /// Same flow as the PUT handler, but it raises RESTPostEventServerEvent and replies "OK
        /// Post". It overrides the base POST, which reads the body and replies without raising
        /// anything.
        /// </summary>
        public override void ProcessRequestPost(ref object listenerContext)
        {
            bool success = false;
            HttpListenerContext httpListenerContext = (HttpListenerContext)listenerContext;

            StreamReader JSONPostStream = null;


            try
            {
 
                JSONPostStream = new StreamReader(httpListenerContext.Request.InputStream);
                Int64 length = httpListenerContext.Request.ContentLength64;
                
                string line = string.Empty;
                string jsonString = string.Empty;
                // As with PUT, a body such as "a\r\nb" becomes "ab", so whitespace-sensitive
                // payloads lose their line breaks.
                while ((line = JSONPostStream.ReadLine()) != null)
                {
                    jsonString += line;
                }


                JSONPostStream.Close();
                // A subscriber that throws still leaves the reply at 200 "OK Post", because
                // success is already true.
                success = true;
                // Fire Off Post Event
                if (RESTPostEventServerEvent != null)
                {
                    RESTPostEventServerEvent(this, new RESTPostWebServerEventArgs(jsonString, httpListenerContext));
                }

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
                    writer.WriteLine("OK Post");
                }

                httpListenerContext.Response.Close();
            }
        }

        /// <summary>
        /// Not an override. The base class sends GET to file serving, so this handler is reached
        /// only through the ProcessRequest override above. A GET without a body produces an empty
        /// Message.
        /// </summary>
        public void ProcessRequestGet(ref object listenerContext)
        {
            bool success = false;
            HttpListenerContext httpListenerContext = (HttpListenerContext)listenerContext;

            StreamReader JSONPostStream = null;


            try
            {
                JSONPostStream = new StreamReader(httpListenerContext.Request.InputStream);
                Int64 length = httpListenerContext.Request.ContentLength64;
                string line = string.Empty;
                string jsonString = string.Empty;
                while ((line = JSONPostStream.ReadLine()) != null)
                {
                    jsonString += line;
                }

                JSONPostStream.Close();
                // Set before the event, so the reply is "OK Get" even when a subscriber throws.
                success = true;
                // Fire Off Post Event
                if (RESTGetEventServerEvent != null)
                {
                    RESTGetEventServerEvent(this, new RESTGetWebServerEventArgs(jsonString, httpListenerContext));
                }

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
                    writer.WriteLine("OK Get");
                }

                httpListenerContext.Response.Close();
            }
        }
        /// <summary>
        /// Same flow for DELETE: it raises RESTDeleteEventServerEvent with the flattened body and
        /// replies "OK Delete" or 400 FAILED.
        /// </summary>
        public void ProcessRequestDelete(ref object listenerContext)
        {
            bool success = false;
            HttpListenerContext httpListenerContext = (HttpListenerContext)listenerContext;

            StreamReader JSONPostStream = null;
               
            try
            {
                JSONPostStream = new StreamReader(httpListenerContext.Request.InputStream);
                Int64 length = httpListenerContext.Request.ContentLength64;
                string line = string.Empty;
                string jsonString = string.Empty;
                while ((line = JSONPostStream.ReadLine()) != null)
                {
                    jsonString += line;
                }

                JSONPostStream.Close();
                // Set before the event, so the reply is "OK Delete" even when a subscriber throws.
                success = true;
                // Fire Off Post Event
                if (RESTDeleteEventServerEvent != null)
                {
                    RESTDeleteEventServerEvent(this, new RESTDeleteWebServerEventArgs(jsonString, httpListenerContext));
                }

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
                    writer.WriteLine("OK Delete");
                }

                httpListenerContext.Response.Close();
            }
        }
        #endregion


    }

    /// <summary>
    /// Carries the flattened body text and the still-open context for the POST event. Both values
    /// are fixed when the handler creates the object.
    /// </summary>
    public class RESTPostWebServerEventArgs : EventArgs
    {
        public string Message { get; private set; }
        public HttpListenerContext ListenerContext { get; private set; }

        public RESTPostWebServerEventArgs(string message, HttpListenerContext listenerContext)
        {
            Message = message;
            ListenerContext = listenerContext;
        }
    }
    /// <summary>
    /// Same shape as the POST arguments, created only by the PUT handler.
    /// </summary>
    public class RESTPutWebServerEventArgs : EventArgs
    {
        public string Message { get; private set; }
        public HttpListenerContext ListenerContext { get; private set; }

        public RESTPutWebServerEventArgs(string message, HttpListenerContext listenerContext)
        {
            Message = message;
            ListenerContext = listenerContext;
        }
    }
    /// <summary>
    /// Same shape, created only by the GET handler. Message is usually empty because GET requests
    /// seldom carry a body.
    /// </summary>
    public class RESTGetWebServerEventArgs : EventArgs
    {
        public string Message { get; private set; }
        public HttpListenerContext ListenerContext { get; private set; }

        public RESTGetWebServerEventArgs(string message, HttpListenerContext listenerContext)
        {
            Message = message;
            ListenerContext = listenerContext;
        }
    }
    /// <summary>
    /// Same shape, created only by the DELETE handler.
    /// </summary>
    public class RESTDeleteWebServerEventArgs : EventArgs
    {
        public string Message { get; private set; }
        public HttpListenerContext ListenerContext { get; private set; }

        public RESTDeleteWebServerEventArgs(string message, HttpListenerContext listenerContext)
        {
            Message = message;
            ListenerContext = listenerContext;
        }
    }


}
