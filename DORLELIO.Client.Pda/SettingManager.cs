/*
 * Loads settings of type T from the XML file whose relative name a subclass returns. If that file
 * is absent, it serializes a new T with its field defaults to that file and returns it.
 */
using System.IO;
using System.Xml.Serialization;

namespace DORLELIO.Client
{
    /// <summary>
    /// 配置管理基类：从当前目录下的XML文件读取配置，文件不存在时写入默认配置
    /// </summary>
    public abstract class SettingManager<T> where T : new()
    {
        protected abstract string GetFileName();

        public T LoadSetting()
        {
            string fileName = GetFileName();
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            if (File.Exists(fileName))
            {
                using (FileStream stream = File.OpenRead(fileName))
                {
                    // A malformed file makes Deserialize throw InvalidOperationException; no
                    // fallback to defaults happens then.
                    return (T)serializer.Deserialize(stream);
                }
            }

            T setting = new T();
            using (FileStream stream = File.Create(fileName))
            {
                serializer.Serialize(stream, setting);
            }
            return setting;
        }
    }
}
