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
    /// This operation behavior allows us to insert a new IClientMessageInspector at the operation
    /// level for proxy classes
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class AddClientParameterInspectorBehavior : Attribute, IOperationBehavior
    {
        /// <summary>
        /// Keys are the type's short Name in the Type constructor, or the string exactly as given
        /// in the string constructor. A duplicate key makes Dictionary.Add throw ArgumentException.
        /// </summary>
        private Dictionary<string, IParameterInspector> m_parameterInspectors;

        /// <summary>
        /// Constructor that creates a new instance of the specified IClientMessageInspector and 
        /// adds it to the proxy
        /// </summary>
        /// <param name="clientParameterInspectorBehavior"></param>
        public AddClientParameterInspectorBehavior(Type clientParameterInspectorBehavior)
        {
            // Argument tests
            if (null == clientParameterInspectorBehavior)
                throw ThrowingPolicy.Apply(new ArgumentNullException("clientParameterInspectorBehavior"));
            
            if (false == typeof(IParameterInspector).IsAssignableFrom(clientParameterInspectorBehavior))
                throw ThrowingPolicy.Apply(new ArgumentException("clientParameterInspectorBehavior must be an IParameterInspector"));

            m_parameterInspectors = new Dictionary<string, IParameterInspector>();
            // One instance is created per attribute and shared by every client operation it is
            // applied to. The type needs a public parameterless constructor.
            m_parameterInspectors.Add(clientParameterInspectorBehavior.Name, (IParameterInspector)Activator.CreateInstance(clientParameterInspectorBehavior));
        }

        /// <summary>
        /// The name of the specified IParameterInspectors for the attribute.  Separate multiple type names
        /// with a ';'
        /// </summary>
        public AddClientParameterInspectorBehavior(string listOfClientParameterInspectors)
        {
            if (null == listOfClientParameterInspectors)
                throw ThrowingPolicy.Apply(new ArgumentNullException("listOfClientParameterInspectors"));

            // Each name is resolved with Type.GetType, so types outside the calling assembly and
            // mscorlib need an assembly-qualified name.
            string[] inspectors = listOfClientParameterInspectors.Split(';');
            m_parameterInspectors = new Dictionary<string, IParameterInspector>();

            foreach (string name in inspectors)
            {
                Type serverParameterInspector = Type.GetType(name);
                // An unresolved name gives null, which IsAssignableFrom rejects, so the
                // constructor throws ArgumentException rather than adding nothing.
                if (false == typeof(IParameterInspector).IsAssignableFrom(serverParameterInspector))
                    throw ThrowingPolicy.Apply(new ArgumentException("clientParameterInspectorBehavior must be an IParameterInspector"));

                m_parameterInspectors.Add(name, (IParameterInspector)Activator.CreateInstance(serverParameterInspector));
            }
        }

        /// <summary>
        /// String listing of all of the client parameter inspector behaviors that will be added to the proxy
        /// </summary>
        public Type ClientParameterInspectorBehavior
        {
            get 
            {
                // Only the first inspector's type is reported. With several inspectors, the others
                // are not visible through this property.
                Dictionary<string, IParameterInspector>.ValueCollection.Enumerator enumer = m_parameterInspectors.Values.GetEnumerator();
                enumer.MoveNext();
                return enumer.Current.GetType();
            }
        }
        /// <summary>
        /// The string listing of the IParameterInspector types
        /// </summary>
        public string ListOfClientParameterInspectors
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                // The names are joined with ';', so "A;B" passed in comes back as two names
                // separated by ';'.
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
        /// Adds the new client parameter inspector to the proxy
        /// </summary>
        /// <param name="description"></param>
        /// <param name="proxy"></param>
        public void ApplyClientBehavior(OperationDescription description, ClientOperation proxy)
        {
            // Add appends, so these inspectors run after any already on the proxy operation.
            foreach (IParameterInspector inspector in m_parameterInspectors.Values)
            {
                proxy.ParameterInspectors.Add(inspector);
            }
        }
        /// <summary>
        /// Does nothing
        /// </summary>
        /// <param name="description"></param>
        /// <param name="dispatch"></param>
        public void ApplyDispatchBehavior(OperationDescription description, DispatchOperation dispatch) { }

        /// <summary>
        /// Does nothing
        /// </summary>
        /// <param name="description"></param>
        public void Validate(OperationDescription description) { }

        #endregion
    }
}
