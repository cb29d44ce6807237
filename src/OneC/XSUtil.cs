using System;
using System.Collections.Generic;  //Dictionary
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
   /// serializers with a root name: each one builds an assembly of its own, so they are kept
   /// </summary>
   static readonly Dictionary<Tuple<Type, string>, XmlSerializer> _rootSerializers = new Dictionary<Tuple<Type, string>, XmlSerializer>();

   /// <summary>
   /// serialize instance into xml string
   /// </summary>
   /// <param name="instance">instance to serialize</param>
   /// <returns>xml results</returns>
   public static string Ser(object instance, string rootName = null)
   {
      Type type = instance.GetType();
      XmlSerializer xmlSer;
      // Only serializers built with a root name are kept here; the framework already caches the
      // ones built from the type alone.
      if ( rootName == null ) xmlSer = new XmlSerializer( type );
      else lock ( _rootSerializers )
      {
         // The same type under two root names needs two serializers, so the key holds both.
         var key = Tuple.Create( type, rootName );
         if ( !_rootSerializers.TryGetValue( key, out xmlSer ) )
            _rootSerializers[key] = xmlSer = new XmlSerializer( type, new XmlRootAttribute( rootName ) );
      }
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
      // Malformed xml makes Deserialize throw InvalidOperationException.
      return xmlSer.Deserialize( new StringReader( xml ) ) as T;
   }

}
}
