/*
 * Static helpers that turn objects into XML text and back with XmlSerializer.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace lib.rssp.exsig;

public class Serializer
{
    public static T Deserialize<T>(string input) where T : class
    {
        var ser = new XmlSerializer(typeof(T));
        // DTDs are prohibited and no resolver is set, so input containing a DTD throws
        // XmlException.
        using (StringReader sr = new StringReader(input))
        using (var reader = XmlReader.Create(sr, new XmlReaderSettings
               {
                   DtdProcessing = DtdProcessing.Prohibit,
                   XmlResolver = null
               }))
            return (T)ser.Deserialize(reader);
    }

    public static string Serialize<T>(T ObjectToSerialize)
    {
        using (var stringwriter = new System.IO.StringWriter())
        {
            // Uses the runtime type rather than T, so a derived object's own members are written.
            var serializer = new XmlSerializer(ObjectToSerialize.GetType());
            serializer.Serialize(stringwriter, ObjectToSerialize);
            return stringwriter.ToString();
        }
    }
}
