/*
 * Plain data holders that describe external methods and the menu objects they belong to. An
 * ExternalMenuMethod carries a delegate with its parameter and return metadata. A MenuObject
 * groups such methods under an Id and a Name, and MethodParameter describes one argument. None of
 * these types holds any logic beyond initializing the Methods list.
 */
using System;
using System.Collections.Generic;

namespace quameVik.CoreCefSharp.Menu
{
    public class ExternalMenuMethod
    {
        public Func<object, object[], object> Function { get; set; }

        public long Id { get; set; }

        public string ManageName { get; set; }

        public string MethodName { get; set; }

        public List<MethodParameter> Parameters { get; set; }

        public bool HasParamArray { get; set; }

        public int ParameterCount { get; set; }

        public Type ReturnType { get; set; }
    }

    public class MenuObject
    {
        public long Id { get; set; }

        public string Name { get; set; }

        public string MethodName { get; set; }

        /// <summary>
        /// Created by the constructor and settable only inside the class, so it is never null and
        /// callers add methods to the existing list.
        /// </summary>
        public List<ExternalMenuMethod> Methods { get; private set; }

        public object Value { get; set; }

        public MenuObject()
        {
            Methods = new List<ExternalMenuMethod>();
        }
    }

    public class MethodParameter
    {
        public bool IsParamArray { get; set; }

        public Type Type { get; set; }
    }
}
