using System.ComponentModel;
using System.Xml;
using System.Globalization;

namespace Draveren
{
    /// <summary>
    /// Переопредление медтода Description в соотвествии с текущей культурой.
    /// Описание берется из значения DescriptionValue для культуры ru
    /// или из ресурсов (Resources.resx [ru]={DescriptionValue}).
    /// </summary>
    public class DescriptionSLAttribute : DescriptionAttribute
    {
        private const string cnRU = "ru-RU";
        private static XmlElement _xeDescriptions = null;

        /// <summary>
        /// Конструктор с локальной переменной
        /// </summary>
        public DescriptionSLAttribute(string description) : base(description)
        {
        }

        /// <summary>
        /// Переопределение значения в соотвествии с текущей культурой
        /// </summary>
        public override string Description
        {
            get
            {
                // Only the exact name ru-RU returns the built-in text; other Russian cultures such
                // as plain ru still go through the resource lookup.
                if (CultureInfo.CurrentCulture.Name == cnRU)
                    return DescriptionValue; // значение заложенно разработчиком
                else
                    return GetDescriptionFromResource(DescriptionValue);
            }
        }

        /// <summary>
        /// Получение локализованного описания из xml-ресурса. Если xml - нет/кривой/отсутствует ключ - возвращается ключ
        /// </summary>
        /// <param name="key">Ключ</param>
        /// <returns>Значение или ключ</returns>
        internal static string GetDescriptionFromResource(string key)
        {
            try
            {
                // The resource is parsed on first use and kept for later calls; if parsing throws,
                // the field stays null and the next call tries again.
                if (_xeDescriptions == null)
                {
                    XmlDocument xd = new XmlDocument();
                    // With no resolver, external entities and DTD references in the resource are
                    // not fetched.
                    xd.XmlResolver = null;
                    xd.LoadXml(Globalization.Resource.Descriptions);
                    _xeDescriptions = xd.DocumentElement;
                }
                XmlNode xnLocal = null;
                foreach (XmlNode xn in _xeDescriptions.ChildNodes)
                {
                    XmlElement xe = xn as XmlElement;
                    // The first element whose key matches and that has a val attribute wins; a
                    // matching element without val is skipped and the search continues.
                    if (xe != null && xe.HasAttribute("key") && xe.GetAttribute("key") == key)
                    {
                        xnLocal = xe.GetAttributeNode("val");
                        if (xnLocal != null)
                            break;
                    }
                }
                return xnLocal == null ? key : xnLocal.InnerText;
            }
            catch
            {
                return key;
            }
        }
    }
}
