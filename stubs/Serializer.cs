// Stand-in for the reader's SDK (microsensys.DevTools.Serializer): XML load and save on System.Xml.Serialization.
using System;
using System.IO;
using System.Xml.Serialization;

namespace microsensys.DevTools.Serializer
{
    public static class XML
    {
        public static bool LoadFromXML<T>(string path, ref T value, ref string message)
        {
            try
            {
                using (FileStream stream = System.IO.File.OpenRead(path))
                {
                    value = (T)new XmlSerializer(typeof(T)).Deserialize(stream);
                }
                return true;
            }
            catch (Exception ex)
            {
                message = ex.Message;
                return false;
            }
        }

        public static bool SaveToXML<T>(string path, T value, ref string message)
        {
            try
            {
                using (FileStream stream = System.IO.File.Create(path))
                {
                    new XmlSerializer(typeof(T)).Serialize(stream, value);
                }
                return true;
            }
            catch (Exception ex)
            {
                message = ex.Message;
                return false;
            }
        }
    }
}
