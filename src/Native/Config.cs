using System.Xml.Serialization;

namespace Draveren.Native
{
    /// <summary>
    /// Настройки подключения экземпляра ККТ
    /// </summary>
    public class Config
    {
        /// <summary>
        /// Строка подключения: "serial://com:1" или "udp://127.0.0.1:5600"
        /// </summary>
        [XmlAttribute("port")]
        public string Port;

        /// <summary>
        /// XmlSerializer keeps this initializer value when the attribute is absent.
        /// </summary>
        [XmlAttribute("baudrate")]
        public int BaudRate = 57600;
    }
}
