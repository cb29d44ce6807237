/*
 * Reads the embedded Descriptions.xml resource as text each time the property is read, without
 * caching it.
 */
using System.IO;

namespace Draveren.Globalization
{
    internal class Resource
    {
        internal static string Descriptions
        {
            get
            {
                using (var stream = typeof(Resource).Assembly.GetManifestResourceStream("Draveren.Globalization.Descriptions.xml"))
                using (var reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
