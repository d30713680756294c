// Stand-in for the outside library Fenvevo.Core (SOAP adaptor), which no package registry serves.
// SoapRequest builds a SOAP 1.1 envelope and posts it over HTTP(S); the printer's self-signed
// certificate is accepted.
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Fenvevo.Core.Adaptors.Soap
{
    public class SoapParams
    {
        public enum AuthenticationModeValues { Normal, Digest }

        private readonly bool useHttps;
        private readonly int port;

        public SoapParams(string address)
        {
            Address = address;
            port = 9090;
            SoapTimeout = 10000;
            AuthenticationMode = AuthenticationModeValues.Normal;
        }

        /// <summary>
        /// useHttps picks the scheme, soapTimeout is in milliseconds and digest selects Digest
        /// authentication; this stand-in does not use useAuthentication, domain and realm.
        /// </summary>
        public SoapParams(string address, bool useHttps, bool useAuthentication, int port, int soapTimeout,
                          string user, string password, string domain, string realm, bool digest) : this(address)
        {
            this.useHttps = useHttps;
            this.port = port;
            SoapTimeout = soapTimeout;
            User = user;
            Password = password;
            AuthenticationMode = digest ? AuthenticationModeValues.Digest : AuthenticationModeValues.Normal;
        }

        public string Address { get; set; }
        public int SoapTimeout { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
        public AuthenticationModeValues AuthenticationMode { get; set; }

        /// <summary>scheme://address:port of the printer's SOAP services.</summary>
        public string Uri
        {
            get { return (useHttps ? "https" : "http") + "://" + Address + ":" + port.ToString(CultureInfo.InvariantCulture); }
        }
    }

    /// <summary>
    /// One SOAP call: the method element in its namespace, its parameters, and the user token in
    /// the header when one is given.
    /// </summary>
    public class SoapRequest
    {
        private const string EnvelopeNamespace = "http://schemas.xmlsoap.org/soap/envelope/";
        private readonly string prefix;
        private readonly string method;
        private readonly string methodNamespace;
        private readonly string token;
        private readonly StringBuilder parameters = new StringBuilder();

        public SoapRequest(string prefix, string method, string methodNamespace, string token)
        {
            this.prefix = prefix;
            this.method = method;
            this.methodNamespace = methodNamespace;
            this.token = token;
        }

        /// <summary>
        /// Simple values are written as text, enums by name and other objects through XmlSerializer.
        /// </summary>
        public void addParam(string prefix, string paramNamespace, string name, object value)
        {
            if (value == null)
            {
                return;
            }
            var settings = new XmlWriterSettings { OmitXmlDeclaration = true };
            using (var writer = XmlWriter.Create(parameters, settings))
            {
                if (value is string || value is Enum || value.GetType().IsPrimitive)
                {
                    string text = value is bool flag ? XmlConvert.ToString(flag)
                                : value is IFormattable formattable && !(value is Enum) ? formattable.ToString(null, CultureInfo.InvariantCulture)
                                : value.ToString();
                    writer.WriteElementString(prefix, name, paramNamespace, text);
                }
                else
                {
                    var serializer = new XmlSerializer(value.GetType(), null, new Type[0], new XmlRootAttribute(name) { Namespace = paramNamespace }, paramNamespace);
                    var names = new XmlSerializerNamespaces();
                    names.Add(prefix, paramNamespace);
                    serializer.Serialize(writer, value, names);
                }
            }
        }

        /// <summary>
        /// A request whose parameters are the public fields of message, in declaration order.
        /// </summary>
        internal static SoapRequest FromMessage(string prefix, string method, string methodNamespace, string token, object message)
        {
            var request = new SoapRequest(prefix, method, methodNamespace, token);
            foreach (var field in message.GetType().GetFields())
            {
                request.addParam(prefix, methodNamespace, field.Name, field.GetValue(message));
            }
            return request;
        }

        internal string ToEnvelope()
        {
            string header = token == null ? string.Empty
                : $"<soap:Header><{prefix}:usertoken xmlns:{prefix}=\"{methodNamespace}\">{System.Security.SecurityElement.Escape(token)}</{prefix}:usertoken></soap:Header>";
            return $"<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"{EnvelopeNamespace}\">{header}<soap:Body>"
                 + $"<{prefix}:{method} xmlns:{prefix}=\"{methodNamespace}\">{parameters}</{prefix}:{method}></soap:Body></soap:Envelope>";
        }

        /// <summary>
        /// Posts the envelope to url within timeout milliseconds and reads the first element of the
        /// response body into responseType. A transport failure throws its WebException.
        /// </summary>
        internal object Send(string url, int timeout, Type responseType)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "text/xml; charset=utf-8";
            request.Headers.Add("SOAPAction", "\"" + methodNamespace + "/" + method + "\"");
            request.Timeout = timeout;
            request.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;
            byte[] body = Encoding.UTF8.GetBytes(ToEnvelope());
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }
            var document = new XmlDocument();
            using (WebResponse response = request.GetResponse())
            using (Stream stream = response.GetResponseStream())
            {
                document.Load(stream);
            }
            var names = new XmlNamespaceManager(document.NameTable);
            names.AddNamespace("soap", EnvelopeNamespace);
            XmlElement element = document.SelectSingleNode("/soap:Envelope/soap:Body/*", names) as XmlElement;
            if (element == null)
            {
                throw new InvalidOperationException("The SOAP response has no body element.");
            }
            var serializer = new XmlSerializer(responseType, null, new Type[0], new XmlRootAttribute(element.LocalName) { Namespace = element.NamespaceURI }, element.NamespaceURI);
            using (var reader = new XmlNodeReader(element))
            {
                return serializer.Deserialize(reader);
            }
        }
    }
}
