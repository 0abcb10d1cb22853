/*
 * Runs a local HTTPS listener on port 5200 that lets a catalogue web page talk to the plugin
 * through the IValdeFenApp callbacks. start adds the prefix, starts the shared listener and starts
 * a thread that repeatedly calls ProcessRequest, which posts one BeginGetContext and waits for it.
 * ListenerCallback then handles that request. Non-local requests, and those whose Origin header
 * differs from origin, get 403. A GET to /product returns the app's query data. A POST to /product
 * parses the body into the nested ProductData classes for importJsonProperties. Every other
 * response carries the plugin data as JSON.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows;
using Formatting = Newtonsoft.Json.Formatting;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.IO;



namespace AldeRex
{
	public class SimpleLocalServer
	{

		/// <summary>
		/// Filled by Newtonsoft from the POST body; Newtonsoft matches JSON keys to property names
		/// ignoring case, so renaming a property changes which key fills it.
		/// </summary>
		public class ProductData
        {
            public string Descriptor { get; set; }
            public Content Content { get; set; }
            public string Name { get; set; }
            public string Uuid { get; set; }
        }
        public class Content
        {
            public string Uuid { get; set; }
            public string Type { get; set; }
            public string Namespace { get; set; }
            public HasPropertySets HasPropertySets { get; set; }
            public string Name { get; set; }
        }
        public class HasPropertySets
        {
            public List<PropertySet> CONTAINS { get; set; }
            public string Uuid { get; set; }
        }
        public class PropertySet
        {
            public string Type { get; set; }
            public Description Description { get; set; }
            public string Name { get; set; }
            public HasProperties HasProperties { get; set; }
            public Names Names { get; set; }
            public string Namespace { get; set; }
            public string Uuid { get; set; }
            public string guid { get; set; }
        }
        public class Description
        {
            public string Type { get; set; }
            public string Uuid { get; set; }
            public string @default { get; set; }
            public string en { get; set; }
        }

        public class HasProperties
        {
            public string Namespace { get; set; }
            public string Type { get; set; }
            public List<Property> CONTAINS { get; set; }
            public string Uuid { get; set; }
        }

        public class Property
        {
            public Unit Unit { get; set; }
            public string Type { get; set; }
            public Description Description { get; set; }
            /// <summary>
            /// Typed as object because the value's JSON type varies; Newtonsoft stores a primitive,
            /// or a JToken for objects and arrays.
            /// </summary>
            public object NominalValue { get; set; }
            public Names Names { get; set; }
            public string Name { get; set; }
            public string RawType { get; set; }
            public string Namespace { get; set; }
            public string Uuid { get; set; }
            public string guid { get; set; }
            public object LowerBoundValue { get; set; }
            public object UpperBoundValue { get; set; }
            public List<object> ListValues { get; set; }
        }
        public class Names
        {
            public string Type { get; set; }
            public string Uuid { get; set; }
            public string @default { get; set; }
            public string en { get; set; }
        }
        public class Unit
        {
            public List<object> Elements { get; set; }
            public string Name { get; set; }
            public string Namespace { get; set; }
            public string Type { get; set; }
            public string Uuid { get; set; }
            public UnitType UnitType { get; set; }
            public string UserDefinedType { get; set; }
        }
        public class Logo
        {
        }

        public class Localizations
        {
        }

        public class Summary
        {
            public Localizations localizations { get; set; }
        }










		public class Supplier
        {
            public string name { get; set; }
            public string uuid { get; set; }
            public Logo logo { get; set; }
            public Summary summary { get; set; }
        }

        public class SearchContext
        {
            public List<Basic_Filters> basic_filters { get; set; }

            public List<Property_Filters> property_filters { get; set; }
            public List<Native_Filters> native_filters { get; set; }
            public Context context { get; set; }
        }
        public class Context
        {
            public Sourcecontent source { get; set; }
        }
        public class Sourcecontent
        {
            public string Software { get; set; }

            public string Version { get; set; }
            public string PluginVersion { get; set; }
            public string language { get; set; }
            public Data Data { get; set; }
            public Project Project { get; set; }
        }
        public class Data
        {
            public int currentSelection { get; set; }
            public List<string> uuids { get; set; }
        }
        public class Project
        {
            public string Id { get; set; }
            public string Name { get; set; }
            public Location Location { get; set; }
            public string language { get; set; }
        }
        public class Location
        {
            public string Longitude { get; set; }
            public string Latitude { get; set; }
            public string Address { get; set; }
        }
        public class Basic_Filters
        {
            public string name { get; set; }
            public List<string> value { get; set; }
        }
        public class Property_Filters
        {
            public string name { get; set; }
            public object value { get; set; }
            public Unit unit { get; set; }
        }
        public class Native_Filters
        {
            public string name { get; set; }
            public int value { get; set; }
            public Unit unit { get; set; }
            public Maps_To[] maps_to { get; set; }
        }
        public class Maps_To
        {
            public string name { get; set; }
            public int value { get; set; }
            public Unit unit { get; set; }
        }
        public class UnitType
        {
            public string Name { get; set; }
            public string Namespace { get; set; }
            public string Type { get; set; }
            public string Uuid { get; set; }
		}



        /// <summary>
        /// Implementations are called from the listener's callback thread, not from Revit's API
        /// context.
        /// </summary>
        public interface IValdeFenApp
		{
            string getQueryData();
            void importRfa(string downloadUrl);
            void importJsonProperties(List<ProductData> productData);
            string getPluginData();
        }

		private Thread listenThread;
		/// <summary>
		/// Static, so every SimpleLocalServer instance shares one listener and one prefix list, and
		/// IsRunning reflects that shared listener.
		/// </summary>
		private static HttpListener _httpListener = new HttpListener();
		IValdeFenApp app;
		/// <summary>
		/// origin of the catalogue page, the only one whose browser requests are answered
		/// </summary>
		public string origin { get; set; } = "";
		public SimpleLocalServer(IValdeFenApp app)
		{
			this.app = app;
		}
		public void start()
		{
			if (!this.IsRunning)
			{
				// Wildcard host on port 5200 over HTTPS; on Windows this needs a certificate bound
				// to the port for TLS, and Start needs a URL reservation or elevated rights.
				_httpListener.Prefixes.Add("https://*:5200/");
				_httpListener.Start();
				// The loop gets its own thread so start returns at once; it keeps looping until
				// stop makes IsListening false.
				listenThread = new Thread(new ParameterizedThreadStart(startlistener));
				listenThread.Start();
            }
		}

		public void stop()
		{
			// Stopping completes the pending BeginGetContext, so EndGetContext throws in
			// ListenerCallback, which returns quietly, and the loop exits at its next IsRunning
			// check.
			_httpListener.Stop();
		}

		/// <summary>
		/// start listener
		/// </summary>
		/// <param name="s"></param>
		private void startlistener(object s)
		{

			while (IsRunning)
				ProcessRequest();
		}

		private void ProcessRequest()
		{
			// Blocks until the posted accept completes, so the loop issues one BeginGetContext per
			// request instead of spinning.
			var result = _httpListener.BeginGetContext(ListenerCallback, _httpListener);
			result.AsyncWaitHandle.WaitOne();
		}

		public bool IsRunning
		{
			get { return _httpListener.IsListening; }
		}

        /// <summary>
		/// returns the search data according to the property query
		/// </summary>
		/// <returns></returns>
		public string getQueryData()
        {
            // Without an app this returns an empty string, which ListenerCallback answers with 204
            // No Content.
            if (app != null)
                return app.getQueryData();
            return "";
        }

        public void importSingleProduct(string downloadUrl)
        {
            if (app != null)
                app.importRfa(downloadUrl);
        }
        public void importProductJson(string jsonstring)
        {
            if(app != null)
            {
                List<ProductData> importList = createProductDataFromJson(jsonstring);
                app.importJsonProperties(importList);
            }
        }
        private string getPluginData()
        {
            if (app != null)
                return app.getPluginData();
            return "";
        }

        private void ListenerCallback(IAsyncResult result)        {

            //create the context
            HttpListenerContext context;
            try
            {
                // Ending the accept also sets status 200, the JSON content type and the CORS
                // headers, so every branch below starts from those defaults.
                context = readAndConfigureContext(result);
            }
            catch (Exception)
            {
                //the listener was stopped while it waited for a request
                return;
            }
            string requestOrigin = context.Request.Headers["Origin"];
            // Only loopback callers pass; a request carrying an Origin header must match origin
            // exactly, while requests without one, as from non-browser clients, are let through.
            if (!context.Request.IsLocal || (requestOrigin != null && !requestOrigin.Equals(origin)))
            {
                context.Response.StatusCode = (int)HttpStatusCode.Forbidden;
                try
                {
                    context.Response.KeepAlive = false;
                    context.Response.Close();
                }
                catch (Exception)
                {
                    //do nothing here just catch the reponse error
                }
                return;
            }
            // Fetched for every accepted request, and sent as the body on all paths except a GET
            // to product.
            var pluginObject = getPluginData();
            byte[] buffer = Encoding.UTF8.GetBytes(pluginObject);
            string methodname = readMethodname(context);

            if("product".Equals(methodname))
            {

                if (context.Request.HttpMethod == "GET")
                {

                    string searchString = getQueryData();
                    if(searchString != null)
                    {
                        // Empty query data gives 204 with a zero-length body; a null result gives
                        // 400 with the plugin data still as the body.
                        if(searchString.Length == 0)
                        { context.Response.StatusCode = (int)HttpStatusCode.NoContent; }
                        buffer = Encoding.UTF8.GetBytes(searchString);
                    }
                    else
                    {
                        context.Response.StatusCode = (int)HttpStatusCode.BadRequest;
                    }
                }
                else if (context.Request.HttpMethod == "POST")
                {
                    // The import runs before the response is written, so the caller waits until
                    // importJsonProperties returns; the reply body is the plugin data.
                    string text = null;
                    using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    {
                        text = reader.ReadToEnd();
                    }

                    if (text != null)
                    {
                        importProductJson(text);
                    }

                }
            }
                        
            try
            { 
                // KeepAlive goes before the body: Mono's listener refuses it once headers are sent.
                context.Response.KeepAlive = false;
                // A client that disconnects early makes Write or Close throw; the catch keeps that
                // exception from escaping the callback.
                context.Response.OutputStream.Write(buffer, 0, buffer.Length);
                context.Response.Close(); }
            catch (Exception exc)
            {
                //do nothing here just catch the reponse error
            }
        }

        private HttpListenerContext readAndConfigureContext(IAsyncResult result)
        {
            HttpListenerContext context = _httpListener.EndGetContext(result);
            context.Response.StatusCode = (int)HttpStatusCode.OK;
            context.Response.StatusDescription = "OK";
            context.Response.ContentType = "application/json";
            // These CORS headers go on every response, 403 ones included. Allow-Origin echoes the
            // configured origin, not the request's. Max-Age lets a browser cache the preflight for
            // 1728000 seconds, which is 20 days. An OPTIONS preflight falls to the default branch
            // and gets 200 with these headers.
            context.Response.AddHeader("Access-Control-Allow-Headers", "Content-Type, Accept, X-Requested-With");
            context.Response.AddHeader("Access-Control-Allow-Methods", "GET, POST");
            context.Response.AddHeader("Access-Control-Max-Age", "1728000");
            context.Response.AppendHeader("Access-Control-Allow-Origin", origin);
            return context;
        }

        private static string readMethodname(HttpListenerContext context)
        {
            string method = "";
            if (1 < context.Request.Url.Segments.Length)
                method = context.Request.Url.Segments[1];
            method = method.Replace("/","");
            return method;
        }

        private List<ProductData> createProductDataFromJson(string jsonstring)
        {
            List<ProductData> productData = new List<ProductData>();
            try
            {
                // Parses one object, not an array. Invalid JSON leaves the list empty, and that
                // empty list is still handed to importJsonProperties. The literal null adds a null
                // entry.
                productData.Add(Newtonsoft.Json.JsonConvert.DeserializeObject<ProductData>(jsonstring)); 
 
            }
            catch(Exception e)
            {
                //do nothing
            }
            return productData;
        }
    }
}
