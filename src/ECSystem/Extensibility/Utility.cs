using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using RENRALIO.Exceptions;
using RENRALIO.Logging;

namespace RENRALIO.ECSystem.Extensibility
{
    /// <summary>
    /// Constants and helper methods for interacting with the extension directory.
    /// </summary>
    internal class Utility
    {
        #region Constants

        internal const string CONFIG_EXTENSION_ELEMENT = "Extension";

        internal const string CONFIG_SUPPORTINGPATHS_ATTRIBUTE = "supportingPathList";

        internal const string CONFIG_ASSEMBLYPATH_ATTRIBUTE = "assemblyPath";
        #endregion

        #region Private Construction

        /// <summary>
        /// This class has only static members 
        /// and should not be initialized.
        /// </summary>
        private Utility()
        {
        }
        #endregion

        /// <summary>
        /// Get an instance of the type.
        /// </summary>
        /// <param name="type">The type to instantiate.</param>
        /// <param name="typeConfig">The XmlNode describing the extension class that will be instantiated.</param>
        /// <returns>An instance of the object.</returns>
        /// <remarks>The type is instantiated from one of two ways:
        /// 
        /// <ol>
        /// <li>Standard instantiation when <paramref name="typeConfig"/> is <c>null</c>.
        /// <para>In this case the type contains a parameterless constructor or a static method called GetInstance.</para></li>
        /// <li>Instantiation using extended parameteriezed constuctor.
        /// <para>In this case the type contains a constructor that has parameters that are matched with the <paramref name="typeConfig"/> attributes.</para></li>
        /// </ol>
        /// </remarks>
        internal static object ConstructInstanceOf(Type type, XmlNode typeConfig)
        {
            try
            {
                // Without configuration the type is built from a public parameterless constructor,
                // or failing that from a public static GetInstance method that takes no
                // parameters.
                if (typeConfig == null)
                {
                    ConstructorInfo cInfo = type.GetConstructor(Type.EmptyTypes);
                    if (cInfo == null)
                    {
                        MethodInfo mInfo = type.GetMethod("GetInstance", Type.EmptyTypes);
                        if (mInfo == null)
                        {
                            Logger.Instance.error("Failed to initialize extension type '" +
                                                        type.FullName +
                                                        "' because it does not contain a parameterless constructor and does not have a configuration element in the config file.");
                            return null;
                        }
                        // For a static method the target argument is ignored, so passing the type
                        // has no effect.
                        return mInfo.Invoke(type, null);
                    }
                    return cInfo.Invoke(null);
                }

                // A constructor whose parameters match the config attributes..initialize it with the config data
                foreach (ConstructorInfo cInfo in type.GetConstructors())
                {
                    ParameterInfo[] pInfo = cInfo.GetParameters();
                    // A constructor matches only when every configured attribute name equals a
                    // parameter name and the counts are the same. Argument order follows the XML
                    // attribute order, not the parameter order.
                    if (pInfo.Length == typeConfig.Attributes.Count)
                    {
                        object[] parameters = new object[typeConfig.Attributes.Count];
                        int parameterPosition = 0;

                        foreach (XmlAttribute att in typeConfig.Attributes)
                        {
                            ParameterInfo par = GetParameter(att.Name, pInfo);
                            if (par == null)
                            {
                                // An attribute name with no matching parameter rejects this
                                // constructor, and the next one is tried.
                                break;
                            }

                            // The values are converted with the invariant culture, so numbers in
                            // the configuration must use invariant formatting. A failed conversion
                            // throws and ends the search for all constructors, not just this one.
                            parameters[parameterPosition] = Convert.ChangeType(att.Value, par.ParameterType, System.Globalization.CultureInfo.InvariantCulture);
                            ++parameterPosition;
                        } // end of foreach (XmlAttribute att in typeConfig.Attributes)

                        if (parameterPosition == parameters.Length)
                        {
                            return cInfo.Invoke(parameters);
                        }
                    } // end of if (pInfo.Length == typeConfig.Attributes.Count)
                } // end of foreach (ConstructorInfo cInfo in type.GetConstructors())

                // No constructor matched, so null is returned. This case is traced rather than
                // logged, unlike the parameterless failure above.
                Trace.WriteLine("Failed to initialize extension type <" + type.FullName + "> because it does not contain a constructor that matches the parameters found in the configuration file.");
            }
            catch (Exception ex)
            {
                // Any exception, including one thrown inside a constructor and wrapped by
                // reflection, is traced and turned into a null return. Callers must handle null.
                string message = "Failed to initialize extension type <" + type.FullName + "> because the following error occurred." + "\n" + ex.Message + "\n" + ex.StackTrace;
                if (ex.InnerException != null)
                {
                    message += "\n" + "InnerException:" + ex.InnerException.Message + "\n" + ex.InnerException.StackTrace;
                }
                Trace.WriteLine(message);
            }

            return null;
        }

        /// <summary>
        /// Gets a constructor parameter by its constructor parameter name.
        /// </summary>
        /// <param name="name">The paramater name.</param>
        /// <param name="paramArray">collection of <see cref="ParameterInfo">ParameterInfos</see> from a <see cref="ConstructorInfo"/>.</param>
        /// <returns>The <see cref="ParameterInfo"/> with the matching name.</returns>
        private static ParameterInfo GetParameter(string name, ParameterInfo[] paramArray)
        {
            foreach (ParameterInfo info in paramArray)
            {
                // Names are compared case-sensitively and ordinally, so the XML attribute name
                // must match the parameter name exactly.
                if (info.Name == name)
                {
                    return info;
                }
            }
            return null;
        }
    }
}
