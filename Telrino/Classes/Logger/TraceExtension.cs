/*
 * Intercepts client SOAP calls to sign outgoing requests that carry partner credential headers and
 * to log each request with its response. ChainStream hands the serializer a memory buffer in place
 * of the real stream. At AfterSerialize the buffered request is parsed, optionally signed and then
 * written onward. At BeforeDeserialize the received response is copied into the buffer and parsed
 * before the deserializer reads it. The request text and start time stored at the first stage are
 * read at the second to log one transaction, and only when the client proxy implements
 * ISoapLogger.
 */
using System.Xml;
using System.Web.Services.Protocols;
using System.IO;
using System;
using System.Reflection;

using System.ServiceModel;




namespace Telrino.Classes.Logger
{
    /// <summary>
    /// Inculdes SOAP message logging.
    /// </summary>
    public class TraceExtension : System.Web.Services.Protocols.SoapExtension
    {
        /// <summary>
        /// The stream beneath this extension, taken from ChainStream: the request is written to it
        /// and the response is read from it.
        /// </summary>
        private Stream outwardStream;
        /// <summary>
        /// The memory buffer returned from ChainStream, which the serializer writes into and the
        /// deserializer reads from.
        /// </summary>
        private Stream inwardStream;

        private string request;
        private DateTime start;
        
        public override Stream ChainStream(Stream stream)
        {

            this.outwardStream = stream;
            this.inwardStream = new MemoryStream();
            return this.inwardStream;
        }

        public override void ProcessMessage(SoapMessage message)
        {
            ISoapLogger logger = GetTraceable(message);
            
            switch (message.Stage)
            {
                case SoapMessageStage.AfterSerialize:

                    StreamWriter writer;
                    writer = new StreamWriter(this.outwardStream);

                    XmlDocument request = GetSoapEnvelope(this.inwardStream);

                    this.request = request.OuterXml;
                    // Start of the timing window logged with the response, so the logged duration
                    // covers sending the request and waiting for the reply.
                    this.start = DateTime.Now;

                    XmlNode sec, pid, puid;
                    bool secondRequired = false;
                    
                    // local-name() matches elements whatever namespace prefix they carry. The
                    // SecuritySoapHeader form needs Signature, PartnerID and PartnerUserID all
                    // present. The Authentication fallback needs only Signature and PartnerID.
                    sec = request.SelectSingleNode("/*[local-name() = 'Envelope']/*[local-name() = 'Header']/*[local-name() = 'SecuritySoapHeader']/*[local-name() = 'Signature']");
                    pid = request.SelectSingleNode("/*[local-name() = 'Envelope']/*[local-name() = 'Header']/*[local-name() = 'SecuritySoapHeader']/*[local-name() = 'PartnerID']");
                    puid = request.SelectSingleNode("/*[local-name() = 'Envelope']/*[local-name() = 'Header']/*[local-name() = 'SecuritySoapHeader']/*[local-name() = 'PartnerUserID']");
                    if (sec != null && pid != null && puid != null)
                    {
                        secondRequired = true;
                    }
                    else
                    {
                        sec = request.SelectSingleNode("/*[local-name() = 'Envelope']/*[local-name() = 'Header']/*[local-name() = 'Authentication']/*[local-name() = 'Signature']");
                        pid = request.SelectSingleNode("/*[local-name() = 'Envelope']/*[local-name() = 'Header']/*[local-name() = 'Authentication']/*[local-name() = 'PartnerID']");
                        if (sec != null && pid != null) { secondRequired = true; }
                    }
                        

                    if (secondRequired)
                    {
                        var messageSigner = new MessageSigner();
                        //signed request doc.
                        request = messageSigner.SignRequest(request);

                        // Replaces the unsigned text captured above, so the logged request matches
                        // the bytes actually written.
                        this.request = request.OuterXml;


                        writer.Write(this.request);
                        writer.Flush();
                    }
                    else
                    {
                        // Unsigned requests pass through unchanged. GetSoapEnvelope left the
                        // buffer at position 0, so the whole request is copied.
                        this.CopyStream(this.inwardStream, this.outwardStream);
                    }
                    if (logger != null && logger.Logger != null)
                        logger.Logger.WriteTransactionEvent(message.Url, string.Format("SOAP Request ({0})", message.MethodInfo.Name), LogLevel.Debug);
                    break;
                case SoapMessageStage.BeforeDeserialize:                
                    // Fills the buffer from the received stream. GetSoapEnvelope then rewinds it,
                    // so the deserializer reads the response from its start.
                    this.CopyStream(this.outwardStream, this.inwardStream);

                    XmlDocument response = GetSoapEnvelope(this.inwardStream);
                    if (logger != null && logger.Logger != null)
                    {
                        logger.Logger.WriteTransactionRequestAndResponse(logger.Description, this.request, response.OuterXml, this.start, DateTime.Now, logger.LogLevel, null);
                    }
                        
                    break;
                default:
                    break;
            }
        }

        
        private ISoapLogger GetTraceable(SoapMessage message)
        {
            if (message is SoapClientMessage)
            {
                // Server-side messages, and proxies that do not implement ISoapLogger, give null,
                // which turns off logging for that call.
                return (message as SoapClientMessage).Client is ISoapLogger ? (message as SoapClientMessage).Client as ISoapLogger : null;
            }
            return null;
        }

        private XmlDocument GetSoapEnvelope(Stream stream)
        {
            XmlDocument document = new XmlDocument();
            stream.Position = 0;
            StreamReader reader = new StreamReader(stream);
            document.LoadXml(reader.ReadToEnd());

            // Rewinds after reading, so the next reader (CopyStream or the deserializer) starts at
            // the beginning rather than at the end of the data.
            stream.Position = 0;

            return document;
        }
        private void CopyStream(Stream from, Stream to)
        {
            TextReader reader = new StreamReader(from);
            TextWriter writer = new StreamWriter(to);
            // WriteLine appends a line break after the copied text. The writer is flushed but not
            // disposed, because disposing it would close the target stream.
            writer.WriteLine(reader.ReadToEnd());
            writer.Flush();
        }

        public override object GetInitializer(LogicalMethodInfo methodInfo, SoapExtensionAttribute attribute)
        {
            return null;
        }

        public override object GetInitializer(System.Type WebServiceType)
        {
            return null;
        }

        public override void Initialize(object initializer)
        {
        }
    }
}
