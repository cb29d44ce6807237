using System;
using System.IO;  //StringWriter
using System.Xml.Serialization; //XmlSerializer & Co

namespace Draveren.OneC
{

/// <summary>
/// Top class for xml serialization/deserialization facility
/// </summary>
public static class XS 
{
   /// <summary>
   /// serialize instance into xml string
   /// </summary>
   /// <param name="instance">instance to serialize</param>
   /// <returns>xml results</returns>
   public static string Ser(object instance, string rootName = null)
   {
      Type type = instance.GetType();
      XmlSerializer xmlSer =
         rootName == null ? new XmlSerializer( type ) :
         new XmlSerializer( type, new XmlRootAttribute( rootName ) )
      ;
      StringWriter sw = new StringWriter();
      xmlSer.Serialize(sw, instance);
      return sw.ToString();
   }

   /// <summary>
   /// deserialize string instance into xml string
   /// </summary>
   /// <param name="xml">xml string</param>
   /// <typeparam name="T">type to deserialize</typeparam>
   /// <returns>deserialized results</returns>
   public static T Deser<T>(string xml) where T : class
   {
      XmlSerializer xmlSer = new XmlSerializer( typeof( T ) );
      return xmlSer.Deserialize( new StringReader( xml ) ) as T;
   }

}
}
