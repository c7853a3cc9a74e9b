// Automation.cs
//
// Part of the stand-in for Visual Studio 2008 (see Program.cs): one automation object of
// the stand-in IDE. A transparent proxy of it passes for any of the IDE's interfaces and
// answers the members that the add-in calls, from a property bag, a list, a few named
// methods and, for a project's parts, the attributes of its .vcproj element. Any other
// member throws NotImplementedException naming it.
//

using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Xml;

namespace VisualStudio
{
    /// <summary>
    /// Answers each call made through its transparent proxy: a delegate in Methods first, then
    /// GetEnumerator, Count and Item from Items, then a get_ or set_ from the property bag or, when
    /// Element is set, from the element's attributes.
    /// </summary>
    internal class Automation : RealProxy, IRemotingTypeInfo
    {
        private const string GetPrefix = "get_";
        private const string SetPrefix = "set_";

        public readonly Dictionary<string, object> Properties = new Dictionary<string, object>();
        public readonly Dictionary<string, Func<object[], object>> Methods = new Dictionary<string, Func<object[], object>>();
        public readonly List<object> Items = new List<object>();
        public XmlElement Element;

        public Automation(Type type) : base(type)
        {
        }

        public Automation(Type type, XmlElement element) : base(type)
        {
            Element = element;
        }

        /// <summary>The automation object behind a proxy.</summary>
        public static Automation Of(object proxy)
        {
            return (Automation)RemotingServices.GetRealProxy(proxy);
        }

        public object Proxy
        {
            get { return GetTransparentProxy(); }
        }

        public string TypeName
        {
            get { return GetProxiedType().FullName; }
            set { }
        }

        /// <summary>
        /// Any cast of the proxy succeeds here, while a COM object of the IDE throws
        /// InvalidCastException for an interface it does not implement.
        /// </summary>
        public bool CanCastTo(Type fromType, object o)
        {
            return true;
        }

        public override IMessage Invoke(IMessage message)
        {
            IMethodCallMessage call = (IMethodCallMessage)message;
            object[] args = call.Args;
            object result = Call(call.MethodBase.DeclaringType.Name + "." + call.MethodName, call.MethodName, ((MethodInfo)call.MethodBase).ReturnType, args);
            return new ReturnMessage(result, args, args.Length, call.LogicalCallContext, call);
        }

        private object Call(string member, string name, Type returnType, object[] args)
        {
            Func<object[], object> method;
            if (Methods.TryGetValue(name, out method))
            {
                return method(args);
            }

            string property = name.Length > GetPrefix.Length ? name.Substring(GetPrefix.Length) : name;
            object value;
            switch (name)
            {
                case "GetEnumerator":
                    return Items.GetEnumerator();
                case "get_Count":
                    return Items.Count;
                case "Item":
                    return ItemOf(args[0]);
            }
            if (name.StartsWith(GetPrefix) && Properties.TryGetValue(property, out value))
            {
                return value;
            }
            if (name.StartsWith(GetPrefix) && Element != null)
            {
                return FromText(Element.GetAttribute(property), returnType);
            }
            if (name.StartsWith(SetPrefix) && Element != null && !Properties.ContainsKey(property))
            {
                Element.SetAttribute(property, args[0] is bool ? args[0].ToString().ToLowerInvariant() : args[0].ToString());
                return null;
            }
            if (name.StartsWith(SetPrefix))
            {
                Properties[property] = args[0];
                return null;
            }
            throw new NotImplementedException(member);
        }

        /// <summary>
        /// An item by its 1-based index, or by its name; null when there is none.
        /// </summary>
        private object ItemOf(object index)
        {
            if (index is int)
            {
                int i = (int)index;
                return (i >= 1 && i <= Items.Count) ? Items[i - 1] : null;
            }
            foreach (object item in Items)
            {
                Automation automation = Of(item);
                object name;
                if (!automation.Properties.TryGetValue("Name", out name) && automation.Element != null)
                {
                    name = automation.Element.GetAttribute("Name");
                }
                if (Equals(name, index))
                {
                    return item;
                }
            }
            return null;
        }

        private static object FromText(string text, Type type)
        {
            if (type.IsEnum)
            {
                return text == string.Empty ? Enum.ToObject(type, 0) : Enum.Parse(type, text);
            }
            if (type == typeof(bool))
            {
                return text == "true";
            }
            if (type == typeof(int))
            {
                return text == string.Empty ? 0 : int.Parse(text);
            }
            return text;
        }
    }
}
