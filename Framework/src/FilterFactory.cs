/*
 * Builds objects from XML definitions embedded as an assembly resource, where each "object"
 * element, keyed by its id, gives a type, constructor-arg refs, properties set by ref or by
 * converted value, and lookup-method entries. CreateFilter builds a new instance of the filter
 * definition with the caller's arguments, and the ids it refers to are resolved recursively and
 * cached, so each referenced id gives one shared instance. Types with lookup methods become Castle
 * class proxies that resolve the named id whenever such a method is called. Every IDisposable that
 * gets created is tracked and disposed by Dispose, all under the _sharedObjects lock.
 */
namespace InterceptorContext
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Reflection;
    using System.Xml.Linq;
    using Castle.DynamicProxy;
    using Enterprise.Common;

    /// <summary>
    /// The container: builds the filter, and the objects it refers to, from an XML resource named
    /// "resource name, assembly name".
    /// </summary>
    public sealed class FilterFactory : IFilterFactory
    {
        private static readonly ProxyGenerator ProxyGenerator = new ProxyGenerator();

        private readonly string _filterId;
        private readonly Dictionary<string, XElement> _definitions;
        private readonly Dictionary<string, object> _sharedObjects = new Dictionary<string, object>();
        private readonly List<IDisposable> _disposables = new List<IDisposable>();

        public FilterFactory(string filterId, string containerName)
        {
            Guard.CheckNotEmpty(filterId, "filterId");
            Guard.CheckNotEmpty(containerName, "containerName");
            _filterId = filterId;

            // For "Factory.xml, SomeAssembly", names[0] is the resource and names[1] the assembly;
            // any further comma-separated parts are ignored.
            var names = containerName.Split(',');
            var assembly = Assembly.Load(names[1].Trim());
            using (var stream = Guard.GetNotNull(assembly.GetManifestResourceStream(names[0].Trim()), () => new ContractViolationException("no container resource " + containerName)))
            {
                // ToDictionary throws on a duplicate id, and also on an element without an id
                // attribute, because its key would be null.
                _definitions = XDocument.Load(stream).Root.Elements("object").ToDictionary(element => (string)element.Attribute("id"));
            }
        }

        public T CreateFilter<T>(params object[] arguments)
        {
            lock (_sharedObjects)
            {
                // The filter itself is not cached, so each call builds a new one, while the
                // objects it references come from the shared cache.
                return (T)Create(GetDefinition(_filterId), arguments);
            }
        }

        public void Dispose()
        {
            lock (_sharedObjects)
            {
                // Disposes in the order construction finished, so dependencies built through
                // Resolve come before the objects that use them.
                _disposables.ForEach(disposable => disposable.Dispose());
                _disposables.Clear();
            }
        }

        private XElement GetDefinition(string id)
        {
            XElement definition;
            if (!_definitions.TryGetValue(id, out definition))
            {
                throw new ContractViolationException("no object with id " + id);
            }

            return definition;
        }

        private object Resolve(string id)
        {
            // Monitor locks are re-entrant, so nested Resolve calls, including those from lookup
            // proxies, do not block on this thread.
            lock (_sharedObjects)
            {
                object instance;
                if (!_sharedObjects.TryGetValue(id, out instance))
                {
                    var definition = GetDefinition(id);
                    var arguments = definition.Elements("constructor-arg").Select(argument => Resolve((string)argument.Attribute("ref"))).ToArray();
                    // The id is cached only after Create returns, so constructor arguments are
                    // resolved before the object that needs them.
                    _sharedObjects[id] = instance = Create(definition, arguments);
                }

                return instance;
            }
        }

        private object Create(XElement definition, object[] arguments)
        {
            var type = Type.GetType((string)definition.Attribute("type"), true);
            var lookups = definition.Elements("lookup-method").ToDictionary(lookup => (string)lookup.Attribute("name"), lookup => (string)lookup.Attribute("object"));
            // With lookups, the type is subclassed and the arguments are passed to its matching
            // constructor.
            var instance = lookups.Count == 0
                ? Activator.CreateInstance(type, arguments)
                : ProxyGenerator.CreateClassProxy(type, arguments, new LookupInterceptor(this, lookups));

            foreach (var property in definition.Elements("property"))
            {
                var propertyInfo = type.GetProperty((string)property.Attribute("name"));
                var reference = (string)property.Attribute("ref");
                // A ref takes precedence over a value; for an Int32 property, value "30" is
                // converted as invariant text to 30.
                propertyInfo.SetValue(instance, reference != null
                    ? Resolve(reference)
                    : TypeDescriptor.GetConverter(propertyInfo.PropertyType).ConvertFromInvariantString((string)property.Attribute("value")));
            }

            var disposable = instance as IDisposable;
            if (disposable != null)
            {
                _disposables.Add(disposable);
            }

            return instance;
        }

        /// <summary>
        /// Answers the lookup methods with the objects they name; other calls go on to the class.
        /// </summary>
        private sealed class LookupInterceptor : IInterceptor
        {
            private readonly FilterFactory _factory;
            private readonly Dictionary<string, string> _lookups;

            public LookupInterceptor(FilterFactory factory, Dictionary<string, string> lookups)
            {
                _factory = factory;
                _lookups = lookups;
            }

            public void Intercept(IInvocation invocation)
            {
                string id;
                // Only the method name is matched, so all overloads with that name return the same
                // resolved object.
                if (_lookups.TryGetValue(invocation.Method.Name, out id))
                {
                    invocation.ReturnValue = _factory.Resolve(id);
                }
                else
                {
                    invocation.Proceed();
                }
            }
        }
    }
}
