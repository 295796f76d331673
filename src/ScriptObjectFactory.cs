/*
 * Keeps a single shared registry that maps a type's simple name to its Type. CreateTestAction
 * looks up the script element's name in that registry and creates the action through its
 * parameterless constructor. It then converts each attribute string to the type of the matching
 * [Param] property and finally checks that every mandatory parameter is present. Lookups of both
 * actions and properties are case-sensitive.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Xml;

namespace Microsoft.Tools.WICGrinder
{
    /// <summary>
    /// Keeps the declared test action types and creates actions from script elements.
    /// </summary>
    public class ScriptObjectFactory
    {
        /// <summary>
        /// The static initializer creates one instance, so actions declared through GetInst are
        /// seen by every caller.
        /// </summary>
        private static ScriptObjectFactory _Inst = new ScriptObjectFactory();
        private Dictionary<String, Type> _TestActions = new Dictionary<String, Type>();

        public static ScriptObjectFactory GetInst()
        {
            return _Inst;
        }

        public void DeclareTestAction(Type actionType)
        {
            // The indexer overwrites, so declaring a type again, or a second type with the same
            // simple name, replaces the entry without an exception.
            _TestActions[actionType.Name] = actionType;
        }

        public IEnumerable<Type> TestActions
        {
            get { return _TestActions.Values; }
        }

        /// <summary>
        /// Creates the action that the element names and sets its parameters from the element's
        /// attributes. Each problem is logged as an Error; the result is then null.
        /// </summary>
        public TestAction CreateTestAction(XmlElement element, TestLogger logger)
        {
            Type actionType;
            if (!_TestActions.TryGetValue(element.Name, out actionType))
            {
                logger.WriteLine("Unknown action '" + element.Name + "'", MessageType.Error);
                return null;
            }

            // Needs a public parameterless constructor; an exception from Activator is not caught
            // here.
            TestAction action = (TestAction)Activator.CreateInstance(actionType);
            bool valid = true;
            // The loop keeps going after an error, so every bad attribute is logged in one pass.
            foreach (XmlAttribute attribute in element.Attributes)
            {
                // A public property without [Param] counts as unknown, exactly like a name that
                // matches no property.
                PropertyInfo prop = actionType.GetProperty(attribute.Name);
                if (null == prop || !prop.IsDefined(typeof(ParamAttribute), true))
                {
                    logger.WriteLine("Unknown parameter '" + attribute.Name + "' of '" + element.Name + "'", MessageType.Error);
                    valid = false;
                    continue;
                }
                try
                {
                    // The conversion uses the invariant culture. For example, Throw='true' becomes
                    // the bool true, while 'maybe' throws and is logged as a bad value.
                    prop.SetValue(action, TypeDescriptor.GetConverter(prop.PropertyType).ConvertFromInvariantString(attribute.Value), null);
                }
                catch (Exception e)
                {
                    logger.WriteLine("Bad value '" + attribute.Value + "' for parameter '" + attribute.Name + "': " + e.Message, MessageType.Error);
                    valid = false;
                }
            }

            foreach (PropertyInfo prop in actionType.GetProperties())
            {
                ParamAttribute param = (ParamAttribute)Attribute.GetCustomAttribute(prop, typeof(ParamAttribute));
                // Only presence is checked here; an attribute that is present but has a bad value
                // was already reported above.
                if (null != param && param.Mandatory && !element.HasAttribute(prop.Name))
                {
                    logger.WriteLine("Mandatory parameter '" + prop.Name + "' missing from '" + element.Name + "'", MessageType.Error);
                    valid = false;
                }
            }
            // Any error gives null rather than a partly configured action.
            return valid ? action : null;
        }
    }
}
