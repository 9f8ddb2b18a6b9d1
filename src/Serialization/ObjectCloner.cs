using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace Talberia.Serialization
{
    public static class ObjectCloner
    {
        /// <summary>
        /// Writes the object to the file as XML in the given encoding; LoadCloneXml reads it back.
        /// </summary>
        public static void SaveCloneXml(object obj, string caminho, Encoding encoding)
        {
            using (StreamWriter writer = new StreamWriter(caminho, false, encoding))
            {
                new XmlSerializer(obj.GetType()).Serialize(writer, obj);
            }
        }

        public static T LoadCloneXml<T>(string caminho, Encoding encoding)
        {
            using (StreamReader reader = new StreamReader(caminho, encoding))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }
    }
}
