using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;
using IBM.Taltavel.SecurityPolicyManager.RTSS.Client.SVCProxyPDPReference;

namespace IBM.Taltavel.SecurityPolicyManager.RTSS
{
    /// <summary>
    /// Gives the decision cache its key: the SHA-256 of the request's XML, so equal requests
    /// share a key and requests that differ in any attribute do not.
    /// </summary>
    public static class SerializeRequestType
    {
        private static XmlSerializer serializer = new XmlSerializer(typeof(RequestType));

        public static String GetHashCode(RequestType request)
        {
            StringWriter xml = new StringWriter();
            lock (serializer)
            {
                serializer.Serialize(xml, request);
            }
            using (SHA256 sha = SHA256.Create())
            {
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(xml.ToString())));
            }
        }
    }
}
