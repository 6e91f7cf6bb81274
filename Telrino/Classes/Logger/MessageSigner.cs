/*
 * Produces a base64 RSA signature for a SOAP request and writes it into the request's Signature
 * element. SignRequest takes the PartnerID text as a key file name. GetDataToSign builds the text
 * to sign by choosing a namespace from the body's first element, then joining selected header
 * values with the SOAP body's inner XML. SignWithKeyFile encodes that text as UTF-16, hashes it
 * with SHA-1 and signs the hash with an RSA key read from a binary file under KeyFileFolder. No
 * state is kept between calls; each signature opens its own key file and builds its own provider.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Security.Cryptography;

namespace Telrino.Classes.Logger
{
    internal class MessageSigner
    {
        /// <summary>
        /// Prefix used to build the header XPath expressions; it has to match the prefix bound in
        /// GetDataToSign's namespace manager, which is "bnb" in both branches there.
        /// </summary>
        const string WSWS_NS_PREFIX = "bnb";
        const string KEY_FILE_EXTENSION = ".key";

        /// <summary>
        /// Finds the first element literally named soap:Body and returns the Name of its first
        /// child, or an empty string when there is no such element. Matching is by tag name
        /// including the prefix, so an envelope using another prefix yields an empty string.
        /// </summary>
        public string GetSoapBodyType(XmlDocument doc)
        {
            XmlNodeList node = doc.GetElementsByTagName("soap:Body");
            string strSoapBodyType = "";

            if (node.Count > 0)
            {
                XmlNode soapBody = node[0].FirstChild;
                strSoapBodyType = soapBody.Name;
            }
            return strSoapBodyType;
        }


		/// <summary>
		/// Chooses the namespace in which header names are resolved, based on the body's first
		/// element: the listed operations get one service namespace, and anything else, including
		/// an empty name, gets the other. The comparison uses Name, which includes any prefix, so a
		/// prefixed element such as bnb:GlobalDispense falls to the default branch.
		/// </summary>
		private string GetDataToSign(XmlDocument requestDoc)
		{
			string strNamespacePrefix = "bnb";
			string strNamespaceUri = "http://PitneyBowes.com/";

            string strMethodName = GetSoapBodyType(requestDoc);

			switch (strMethodName)
			{
				case "GlobalDispense":
				case "GlobalRetry":
				case "GlobalReprint":
				case "GlobalRefund":
				case "GlobalRatesAV":
				case "CreateStampOrder":
				case "GetStampOrderStatus":
				case "CreateEODScanForm":
					strNamespacePrefix = "bnb";
					strNamespaceUri = "http://iop.pb.com/WebServices/";
					break;
					
				default:
					strNamespacePrefix = "bnb";
					strNamespaceUri = "http://PitneyBowes.com/";
					break;
			}

            return GetDataToSign(requestDoc, strNamespacePrefix, strNamespaceUri);
        }

        /// <exception cref="NullReferenceException">SOAP XML Invalid</exception>
        /// <exception cref="ApplicationException">Missing SOAP Body!</exception>
		private string GetDataToSign(XmlDocument requestDoc, string prefix, string uri)
		{
			// The signed text is the header values followed by the body content. For example,
			// headers "2", "S1", "P1" and "U1" with body <x/> give "2S1P1U1<x/>".
			string strHeader = "";
			string strBody = "";
	
			try
			{
				XmlNode selectedNode;
				string strXPath;
				// The soap prefix is bound to the SOAP 1.1 envelope namespace, so //soap:Body
				// below matches by namespace rather than by literal tag name as in
				// GetSoapBodyType.
				XmlNamespaceManager xmlNsMgr = new XmlNamespaceManager(requestDoc.NameTable);
				xmlNsMgr.AddNamespace(prefix, uri);
				xmlNsMgr.AddNamespace("soap", "http://schemas.xmlsoap.org/soap/envelope/");

				selectedNode = null;

				StringBuilder sbHeader = new StringBuilder();
				StringBuilder sbXPath = new StringBuilder();


				// The header names are the same for global and domestic requests,
				// so the header values are left out of the signed data for CreateEODScanForm.
				if (requestDoc.SelectSingleNode("//bnb:CreateEODScanForm", xmlNsMgr) == null)
				{
					// The signed text depends on this order, and the values are joined with no
					// separator between them.
					string[] arrHeaders = new string[] { "WSVersionNumber", "SiteID", "PartnerID", "PartnerUserID" };
					foreach (string strHeaderName in arrHeaders)
					{
						// Reuses one builder, so each pass yields an expression such as
						// //bnb:SiteID.
						sbXPath.Length = 0;
						sbXPath.Append("//").Append(WSWS_NS_PREFIX).Append(":").Append(strHeaderName);

						strXPath = sbXPath.ToString();

						try
						{
							// A header that is absent returns null and is simply left out of the
							// signed text.
							selectedNode = requestDoc.SelectSingleNode(strXPath, xmlNsMgr);
						}
						catch (System.Xml.XPath.XPathException xpex)
						{
							string dummyStr = xpex.Message;
						}
						catch (NullReferenceException nrex)
						{
							string dummyStr = nrex.Message;
						}

						if (selectedNode != null)
						{
							try
							{
								// Takes the value of the element's first child. An empty element
								// has no child, which surfaces as a NullReferenceException
								// rethrown with the element's name.
								sbHeader.Append(selectedNode.FirstChild.Value);
							}
							catch (NullReferenceException nrex)
							{
								throw new NullReferenceException("Invalid SOAP Element found " + selectedNode.Name, nrex);
							}
						}
					}
				}

				strHeader = sbHeader.ToString();

				string strBodyPath = "//soap:Body";

				// Clear out selected node pointer
				selectedNode = requestDoc.SelectSingleNode(strBodyPath, xmlNsMgr);

				if (selectedNode == null)
				{
					throw new ApplicationException("Missing SOAP Body!");
				}

				// InnerXml excludes the Body tag itself, so only its content is signed.
				strBody = selectedNode.InnerXml;
			}
			catch (NullReferenceException nrex)
			{
				// Rewraps any null reference from this block, including the one naming the
				// element, but keeps only its message text and drops the inner exception.
				throw new NullReferenceException("SOAP Header XML Invalid : " + nrex.Message);
			}

			return strHeader + strBody;
		}

        /// <summary>
        /// Derives a partner's key file name from the WML request and signs it.
        /// </summary>
        /// <param name="reqDoc">WML request document.</param>
        /// <returns>The signed request.</returns>
        public XmlDocument SignRequest(XmlDocument reqDoc)
        {
            // The key name is the first PartnerID's text. When that text is empty and exactly two
            // PartnerID elements exist, the second one's text is used instead; with three or more
            // there is no fallback.
            string keyName = String.Empty;
            XmlNodeList nodes = reqDoc.GetElementsByTagName("PartnerID");
            if (nodes.Count > 0)
            {
                keyName = nodes[0].InnerText;
            }
            // CQ10010385
            // Handle multiple nested elements with same name
            if (String.IsNullOrEmpty(keyName) && nodes.Count == 2)
            {
                keyName = nodes[1].InnerText;
            }
            // With no key name the document is returned unsigned. Otherwise the text of the first
            // Signature element is replaced by the base64 signature.
            if (!String.IsNullOrEmpty(keyName))
            {
                nodes = reqDoc.GetElementsByTagName("Signature");
                // If we don't request a signature it returns Node[0] as my SOAP body
                // in which case we have nowhere to put the generated signature.
                nodes[0].InnerText = CreateSignature(keyName, reqDoc);
            }
            return reqDoc;
        }

        /// <summary>
        /// Resolved on every access from the install path, so key files are looked up in a fixed
        /// subfolder of the product installation.
        /// </summary>
        public static string KeyFileFolder
        {
            get
            {
                return Path.Combine(Telrino.Configuration.Install.Instance.ProductInfo.InstallPath, @"Shipment Server\Web Site\Services\Key Files"); 
            }
        }

        private string CreateSignature(string keyFileName, XmlDocument requestDoc)
        {
            return SignWithKeyFile(keyFileName, GetDataToSign(requestDoc));
        }

        private string SignWithKeyFile(string keyId, string messageToSign)
        {
            Stream keyStream = null;
            string keyPath = null;

            if (keyStream == null)
            {
                try
                {
                    // For example, key id P1 maps to KeyFileFolder\P1.key. If building the path
                    // throws, keyPath is still null in the wrapped message.
                    keyPath = Path.Combine(KeyFileFolder, keyId) + KEY_FILE_EXTENSION;
                    keyStream = new FileStream(keyPath, FileMode.Open, FileAccess.Read);
                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format("Failed to access key file: {0}", keyPath), ex);
                }
            }

            try
            {
                // Default UnicodeEncoding is UTF-16 little-endian, and GetBytes adds no byte order
                // mark. The same text in another encoding would hash differently.
                UnicodeEncoding encoding = new UnicodeEncoding();
                byte[] data = encoding.GetBytes(messageToSign);

                byte[] signature = SignData(ReadPartnerProviderFromBinaryStream(keyStream), data);
                return Convert.ToBase64String(signature);
            }
            catch (Exception ex)
            {
                // Failures from provider creation, ReadKey or signing are wrapped once more here.
                throw new Exception("Failed to sign message", ex);
            }
            finally
            {
                // Releases the file even when provider creation fails before ReadKey takes the
                // stream.
                if (keyStream != null)
                {
                    keyStream.Close();
                    keyStream.Dispose();
                }
                keyStream = null;
            }
        }

        /// <summary>
        /// Hashes the whole buffer with SHA-1 and passes the 20-byte digest on for signing.
        /// </summary>
        private byte[] SignData(RSACryptoServiceProvider provider, byte[] buffer)
        {
            var hash = new SHA1CryptoServiceProvider().ComputeHash(buffer);
            return SignHash(provider, hash);
        }

        private RSACryptoServiceProvider ReadPartnerProviderFromBinaryStream(Stream keyStream)
        {
            const int RSA_KEY_LENGTH = 1024; // 1024 BIT (128 BYTE)
            // The provider starts at 1024 bits in the machine key store. ImportParameters then
            // replaces that key with the one from the file.
            var provider = new RSACryptoServiceProvider(RSA_KEY_LENGTH, GetDefaultCryptoParameters());
            provider.ImportParameters(ReadKey(keyStream));
            return provider;
        }

        private byte[] SignHash(RSACryptoServiceProvider provider, byte[] hash)
        {
            var formatter = new RSAPKCS1SignatureFormatter(provider);
            // The algorithm name must match the digest passed in, because the formatter places its
            // identifier in the PKCS#1 v1.5 signature block.
            formatter.SetHashAlgorithm("SHA1");

            return formatter.CreateSignature(hash);
        }

        // Returns the strong cryptographic service provider.
        private CspParameters GetDefaultCryptoParameters()
        {
            // UseMachineKeyStore puts the key container in the machine store rather than the
            // current user's profile.
            var cspParams = new CspParameters(1, "Microsoft Strong Cryptographic Provider")
            {
                Flags = CspProviderFlags.UseMachineKeyStore
            };
            return cspParams;
        }

        /// <summary>
        /// The file layout is a 32-bit field, then a 32-bit flag, then byte arrays that each carry
        /// a 32-bit length prefix: modulus and exponent, and, when the flag is nonzero, D, DP, DQ,
        /// InverseQ, P and Q in that order.
        /// </summary>
        private RSAParameters ReadKey(Stream keyStream)
        {
            RSAParameters rsaParameters = GetDefaultKey();

            using (BinaryReader binaryReader = new BinaryReader(keyStream))
            {
            try
            {
                // The leading field is read only to advance past it; its value is not used.
                binaryReader.ReadInt32();

                bool includePrivateKey = Convert.ToBoolean(binaryReader.ReadInt32());

                // ReadBytes returns fewer bytes at the end of the stream instead of throwing. A
                // negative length throws, and that exception is wrapped below.
                rsaParameters.Modulus = binaryReader.ReadBytes(binaryReader.ReadInt32());
                rsaParameters.Exponent = binaryReader.ReadBytes(binaryReader.ReadInt32());

                if (includePrivateKey)
                {
                    // include private and public key (used in client signing)
                    rsaParameters.D = binaryReader.ReadBytes(binaryReader.ReadInt32());
                    rsaParameters.DP = binaryReader.ReadBytes(binaryReader.ReadInt32());
                    rsaParameters.DQ = binaryReader.ReadBytes(binaryReader.ReadInt32());
                    rsaParameters.InverseQ = binaryReader.ReadBytes(binaryReader.ReadInt32());
                    rsaParameters.P = binaryReader.ReadBytes(binaryReader.ReadInt32());
                    rsaParameters.Q = binaryReader.ReadBytes(binaryReader.ReadInt32());
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error loading custom key", ex);
            }
            }

            return rsaParameters;
        }

        /// <summary>
        /// Generates a new 1024-bit key pair and exports it with its private parts, giving ReadKey
        /// a fully populated structure whose fields it then overwrites.
        /// </summary>
        private RSAParameters GetDefaultKey()
        {
            const int RSA_KEY_LENGTH = 1024; // 1024 BIT (128 BYTE)
            var rsaProvider = new RSACryptoServiceProvider(RSA_KEY_LENGTH, GetDefaultCryptoParameters());

            return rsaProvider.ExportParameters(true);
        }
    }
}
