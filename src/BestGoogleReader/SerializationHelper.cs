/*
 * Writes and reads objects of type T as XML through XmlSerializer on a stream the caller opens.
 * Neither method closes the stream.
 */
using System.IO;
using System.Xml.Serialization;


namespace BestGoogleReader
{
    public static class SerializationHelper
    {
        public static string SerializeData<T>(T obj,Stream outStream)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
            xmlSerializer.Serialize(outStream, obj);
            return outStream.ToString();
        }

        public static T DeserializeData<T>(Stream serialized)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));

            // Reading starts at the stream's current position. The result is cast to T.
            return (T)xmlSerializer.Deserialize(serialized);   
       }
    }
}
