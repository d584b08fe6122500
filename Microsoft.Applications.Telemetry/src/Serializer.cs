using Microsoft.Bond;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Microsoft.Applications.Telemetry
{
    /// <summary>
    /// A Bond serializer used to convert Bond records into a stream (or byte array) so that they are ready to be sent to the collector/ingestion service
    /// </summary>
    internal static class Serializer
    {
        /// <summary>
        /// When the key equals this value, no HMAC slot is written and the stream holds bare Bond.
        /// </summary>
        public const string DisableHmacClientIdAndKey = "NO_AUTH";

        public static void Serialize(IBondSerializable objToSerialize, Stream outStream)
        {
            objToSerialize.Write(new CompactBinaryProtocolWriter(outStream, 1));
        }

        public static void SerializeWithHmac(IBondSerializable objToSerialize, string authenicationKey, Stream outStream)
        {
            if (authenicationKey == DisableHmacClientIdAndKey)
            {
                Serialize(objToSerialize, outStream);
            }
            else
            {
                SerializeWithHmacInternal(objToSerialize, authenicationKey, outStream);
            }
            // Both branches leave the stream at position 0.
            outStream.Position = 0;
        }

        private static void SerializeWithHmacInternal(IBondSerializable objToSerialize, string authenicationKey, Stream outStream)
        {
            // Key bytes are ASCII; characters outside that range encode as '?'.
            using (HMACSHA256 hmacsha256 = new HMACSHA256(Encoding.ASCII.GetBytes(authenicationKey)))
            {
                // We want to run our serialization before we compute our HMAC hash, but our signature needs to be first in the bytes we send
                // Therefore, we leave space for our hash at the "front" of our array, then come back to it after the fact to fill in our HMAC hash
                int hashSize = hmacsha256.HashSize / 8;
                outStream.Position = hashSize;
                Serialize(objToSerialize, outStream);

                outStream.Position = hashSize;
                // Hashes from byte 32 to the end, so the signature covers only the Bond body.
                var hmac = hmacsha256.ComputeHash(outStream);

                outStream.Position = 0;
                // Fills the reserved slot. The final layout is 32 HMAC bytes followed by the body.
                outStream.Write(hmac, 0, hmac.Length);
            }
        }
    }
}
