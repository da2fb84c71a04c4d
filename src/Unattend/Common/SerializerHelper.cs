/*
 * Converts between objects and LINQ to XML elements using XmlSerializer. Serialize writes the
 * object into a memory stream and loads it back as an XElement. Its serializer is built with
 * overrides that make the Settings member named by Replace_Component_Node_Name emit "component"
 * elements of the class chosen by the component type, and these serializers are cached per type,
 * component type and default namespace. Deserialize builds a plain serializer with no overrides
 * and reads from the element's reader. Both methods log failures and return null or default(T)
 * instead of throwing.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Xml.Linq;
using System.Xml.Serialization;
using UnattendUtils.Components;

namespace UnattendUtils.Helper
{
    public class SerializerHelper
    {
        /// <summary>
        /// This must match the name of the member on Settings whose elements get renamed to
        /// "component".
        /// </summary>
        public const string Replace_Component_Node_Name = "ComponentBases";
        /// <summary>
        /// The XmlSerializer constructor that takes overrides generates a new serialization
        /// assembly on every call, and the framework does not cache it. The key includes the
        /// component type and namespace because each combination needs different overrides.
        /// </summary>
        private static readonly ConcurrentDictionary<Tuple<Type, ComponentType, string>, XmlSerializer> serializers = new ConcurrentDictionary<Tuple<Type, ComponentType, string>, XmlSerializer>();

        /// <summary>
        /// Serialize the input object to xml element.
        /// </summary>
        /// <typeparam name="T">type of input.</typeparam>
        /// <param name="input">object to serialize.</param>
        /// <param name="ns">xml namespaces.</param>
        /// <param name="defaultNamespace">default namespace.</param>
        /// <param name="componentType">type of component written as "component" node.</param>
        /// <returns></returns>
        public static XElement Serialize<T>(T input, XmlSerializerNamespaces ns = null, string defaultNamespace = null, ComponentType componentType = ComponentType.UnKnown)
        {
            if (input == null)
            {
                LogWrapper.Logger.Warn("SerializerHelper Serialize, input is null!");
                return null;
            }

            XElement element = null;
            MemoryStream stream = new MemoryStream();
            try
            {
                // Under contention GetOrAdd may run the factory more than once, but only one
                // serializer is stored and returned for each key.
                XmlSerializer serializer = serializers.GetOrAdd(Tuple.Create(typeof(T), componentType, defaultNamespace), key =>
                {
                    XmlAttributeOverrides overrides = new XmlAttributeOverrides();
                    XmlAttributes attributes = new XmlAttributes();
                    attributes.XmlElements.Add(new XmlElementAttribute("component", getComponentType(componentType)));
                    // The override always targets Settings, whatever T is, so it only matters when
                    // a Settings instance is part of T's object graph.
                    overrides.Add(typeof(Settings), Replace_Component_Node_Name, attributes);
                    return new XmlSerializer(typeof(T), overrides, null, null, defaultNamespace);
                });
                serializer.Serialize(stream, input, ns);
                // Writing leaves the stream at its end, so it is rewound before XElement.Load
                // reads it.
                stream.Position = 0;
                element = XElement.Load(stream);
                LogWrapper.Logger.Info(string.Format("SerializerHelper Serialize success! defaultNamespace is {0}", defaultNamespace));
            }
            catch (Exception e)
            {
                LogWrapper.Logger.Error("SerializerHelper Serialize exception: " + e.ToString());
                element = null;
            }
            return element;
        }

        /// <summary>
        /// Maps a component type to the class written under "component"; UnKnown and any unlisted
        /// value give null.
        /// </summary>
        private static Type getComponentType(ComponentType componentType)
        {
            switch (componentType)
            {
                case ComponentType.Deployment:
                    return typeof(DeploymentComponent);
                case ComponentType.InternationalCore:
                    return typeof(InternationalCoreComponent);
                case ComponentType.ShellSetup:
                    return typeof(ShellSetupComponent);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Deserialize the xml element to object.
        /// </summary>
        /// <typeparam name="T">type of result.</typeparam>
        /// <param name="element">xml element.</param>
        /// <param name="defaultNamespace">default namespace.</param>
        /// <returns></returns>
        public static T Deserialize<T>(XElement element, string defaultNamespace = null)
        {
            if (element == null)
            {
                LogWrapper.Logger.Warn("SerializerHelper Deserialize, element is null!");
                return default(T);
            }

            T result = default(T);
            try
            {
                // This (Type, string) constructor is one the framework caches internally, so
                // building it on every call does not generate new assemblies.
                XmlSerializer serializer = new XmlSerializer(typeof(T), defaultNamespace);
                object obj = serializer.Deserialize(element.CreateReader());
                if (obj is T)
                {
                    result = (T)obj;
                }
                else
                {
                    LogWrapper.Logger.Warn(string.Format("SerializerHelper ParseToMStream, type of [{0}] is not same type of [{1}]! set result to default value.", obj.GetType(), typeof(T)));
                    result = default(T);
                }
            }
            catch (Exception e)
            {
                // Malformed XML, or a root element that does not match T and the namespace, ends
                // up here and yields default(T).
                LogWrapper.Logger.Error("SerializerHelper ParseToMStream exception: " + e.ToString());
                result = default(T);
            }
            return result;
        }
    }
}
