using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Text;
using System.Collections.Generic;
using RENRALIO.Exceptions;

namespace RENRALIO.ECSystem.ServiceModel
{
    /// <summary>
    /// This operation behavior allows us to insert a new IParameterInspector at the operation
    /// level for senario classes
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class AddServerParameterInspectorBehavior : Attribute, IOperationBehavior
    {
        /// <summary>
        /// Keys are the short type Name for the Type constructor or the raw string for the string
        /// constructor. A repeated name throws ArgumentException from Dictionary.Add.
        /// </summary>
        private Dictionary<string, IParameterInspector> m_parameterInspectors;

        /// <summary>
        /// Constructor that creates a new instance of the specified IClientMessageInspector and 
        /// adds it to the proxy
        /// </summary>
        /// <param name="serverParameterInspectorBehavior"></param>
        public AddServerParameterInspectorBehavior(Type serverParameterInspectorBehavior)
        {
            // Argument tests
            if (null == serverParameterInspectorBehavior)
                throw ThrowingPolicy.Apply(new ArgumentNullException("serverParameterInspectorBehavior"));

            if (false == typeof(IParameterInspector).IsAssignableFrom(serverParameterInspectorBehavior))
                throw ThrowingPolicy.Apply(new ArgumentException("serverParameterInspectorBehavior must be an IParameterInspector", "serverParameterInspectorBehavior"));

            m_parameterInspectors = new Dictionary<string, IParameterInspector>();
            // A single instance is created here and shared by every dispatch operation the
            // attribute applies to. The type needs a public parameterless constructor.
            m_parameterInspectors.Add(serverParameterInspectorBehavior.Name, (IParameterInspector)Activator.CreateInstance(serverParameterInspectorBehavior));
        }

        /// <summary>
        /// The name of the specified IParameterInspectors for the attribute.  Separate multiple type names
        /// with a ';'
        /// </summary>
        public AddServerParameterInspectorBehavior(string listOfServerParameterInspectors)
        {
            if (null == listOfServerParameterInspectors)
                throw ThrowingPolicy.Apply(new ArgumentNullException("listOfServerParameterInspectors"));

            // Names are split on ';' and resolved with Type.GetType, so types from other
            // assemblies need an assembly-qualified name.
            string[] inspectors = listOfServerParameterInspectors.Split(';');
            m_parameterInspectors = new Dictionary<string, IParameterInspector>();

            foreach (string name in inspectors)
            {
                Type serverParameterInspector = Type.GetType(name);
                // Type.GetType returns null for an unknown name, and IsAssignableFrom(null) is
                // false, so a misspelt name surfaces as this ArgumentException.
                if (false == typeof(IParameterInspector).IsAssignableFrom(serverParameterInspector))
                    throw ThrowingPolicy.Apply(new ArgumentException("serverParameterInspectorBehavior must be an IParameterInspector"));

                m_parameterInspectors.Add(name, (IParameterInspector)Activator.CreateInstance(serverParameterInspector));
            }
        }

        /// <summary>
        /// String listing of all of the client parameter inspector behaviors that will be added to the service
        /// </summary>
        public Type ServerParameterInspectorBehavior
        {
            get 
            {
                // Reports only the first inspector's type, even when the string constructor
                // registered several.
                Dictionary<string, IParameterInspector>.ValueCollection.Enumerator enumer = m_parameterInspectors.Values.GetEnumerator();
                enumer.MoveNext();
                return enumer.Current.GetType();
            }
        }
        /// <summary>
        /// The string listing of the IParameterInspector types
        /// </summary>
        public string ListOfServerParameterInspectors
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                // Rebuilds the ';'-separated form from the keys, e.g. two inspectors "A" and "B"
                // give "A;B".
                foreach (string item in m_parameterInspectors.Keys)
                {
                    if (sb.Length != 0)
                    {
                        sb.Append(";");
                    }

                    sb.Append(item);
                }
                return sb.ToString();
            }
        }

        #region IOperationBehavior Members

        /// <summary>
        /// Does nothing
        /// </summary>
        /// <param name="description"></param>
        /// <param name="parameters"></param>
        public void AddBindingParameters(OperationDescription description, BindingParameterCollection parameters) { }

        /// <summary>
        /// Does nothing
        /// </summary>
        /// <param name="description"></param>
        /// <param name="proxy"></param>
        public void ApplyClientBehavior(OperationDescription description, ClientOperation proxy)
        {
        }
        /// <summary>
        /// Adds the new server parameter inspector to the dispatcher
        /// </summary>
        /// <param name="description"></param>
        /// <param name="dispatch"></param>
        public void ApplyDispatchBehavior(OperationDescription description, DispatchOperation dispatch) 
        {
            // This attaches only on the service side, and the client proxy is left unchanged.
            // Inspectors are appended after any already present.
            foreach (IParameterInspector inspector in m_parameterInspectors.Values)
            {
                dispatch.ParameterInspectors.Add(inspector);
            }
        }

        /// <summary>
        /// Does nothing
        /// </summary>
        /// <param name="description"></param>
        public void Validate(OperationDescription description) { }

        #endregion
    }
}
