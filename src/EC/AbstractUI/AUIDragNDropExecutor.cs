/*
 * Keeps a lazily created singleton list of IAUIDragNDropExecutor extensions and forwards
 * drag-and-drop calls to them in list order. The list is seeded from ExtensionDirectory's shared
 * implementations when the instance is first built. ExecuteCommand stops at the first extension
 * that returns a data object. The drag event methods call every extension in turn with the same
 * arguments. Each public call throws ArgumentNullException for a null session before any extension
 * runs.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using RENRALIO.ECSystem.Session;
using RENRALIO.ECSystem.Extensibility;

namespace RENRALIO.EC.AbstractUI
{
    /// <summary>
    /// This class invokes the registered drag-and-drop executors one after another
    /// </summary>
    public class AUIDragNDropExecutor
    {
        /// <summary>
        /// Gets the instance.
        /// </summary>
        public static AUIDragNDropExecutor GetInstance()
        {
            // The first call runs the constructor, the only place shared implementations are read;
            // extensions that appear later must be added through RegisterExtension.
            if (m_instance == null)
            {
                m_instance = new AUIDragNDropExecutor();
            }

            return m_instance;
        }

        /// <summary>
        /// Register an extension
        /// </summary>
        /// <param name="extension">The extension to register.</param>
        public bool RegisterExtension(IAUIDragNDropExecutor extension)
        {
            // ArrayList.Contains uses default equality, so a second registration of the same
            // extension returns false and leaves one entry.
            if (!m_extensions.Contains(extension))
            {
                m_extensions.Add(extension);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Unregister an extension
        /// </summary>
        /// <param name="extension">The extension to unregister.</param>
        public bool UnregisterExtension(IAUIDragNDropExecutor extension)
        {
            // Returns false and changes nothing when the extension is not in the list.
            if (m_extensions.Contains(extension))
            {
                m_extensions.Remove(extension);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Executes a drag-and-drop command.
        /// </summary>
        /// <returns>A data object obtained from the command execution (e.g. a Map selection). Null if non applicable.</returns>
        public IDataObject ExecuteCommand(
            ECSession session, 
            Hashtable args,
            Hashtable context)
        {
            if (session == null)
                throw new ArgumentNullException("session");

            foreach (object item in m_extensions)
            {
                // Extensions are tried in registration order. The first non-null data object is
                // returned and later extensions are not called; null means no extension produced
                // one.
                IDataObject obj = ((IAUIDragNDropExecutor)item).ExecuteCommand(session, args, context);
                
                if (obj != null)
                    return obj;
            }

            return null;
        }

        public void DragDrop(ECSession session, Hashtable context, DragEventArgs eventArgs)
        {
            if (session == null)
                throw new ArgumentNullException("session");

            // Every extension receives the same eventArgs object, so a change one extension makes
            // to it, such as its Effect, is seen by the extensions after it.
            foreach (object item in m_extensions)
            {
                ((IAUIDragNDropExecutor)item).DragDrop(session, context, eventArgs);
            }
        }

        public void DragEnter(ECSession session, Hashtable context, DragEventArgs eventArgs)
        {
            if (session == null)
                throw new ArgumentNullException("session");

            foreach (object item in m_extensions)
            {
                ((IAUIDragNDropExecutor)item).DragEnter(session, context, eventArgs);
            }
        }

        public void DragLeave(ECSession session, Hashtable context, EventArgs eventArgs)
        {
            if (session == null)
                throw new ArgumentNullException("session");

            foreach (object item in m_extensions)
            {
                ((IAUIDragNDropExecutor)item).DragLeave(session, context, eventArgs);
            }
        }

        public void DragOver(ECSession session, Hashtable context, DragEventArgs eventArgs)
        {
            if (session == null)
                throw new ArgumentNullException("session");

            foreach (object item in m_extensions)
            {
                ((IAUIDragNDropExecutor)item).DragOver(session, context, eventArgs);
            }
        }

        public void GiveFeedback(ECSession session, Hashtable context, GiveFeedbackEventArgs eventArgs)
        {
            if (session == null)
                throw new ArgumentNullException("session");

            foreach (object item in m_extensions)
            {
                ((IAUIDragNDropExecutor)item).GiveFeedback(session, context, eventArgs);
            }
        }

        public void QueryContinueDrag(ECSession session, Hashtable context, QueryContinueDragEventArgs eventArgs)
        {
            if (session == null)
                throw new ArgumentNullException("session");

            foreach (object item in m_extensions)
            {
                ((IAUIDragNDropExecutor)item).QueryContinueDrag(session, context, eventArgs);
            }
        }
        
        #region Private

        private static AUIDragNDropExecutor m_instance = null;
        /// <summary>
        /// Holds IAUIDragNDropExecutor instances; their order here is the order in which they are
        /// invoked.
        /// </summary>
        private ArrayList m_extensions;

        private AUIDragNDropExecutor()
        {
            m_extensions = new ArrayList();

            // Register default extensions
            IAUIDragNDropExecutor[] extensions =
                ExtensionDirectory.GetSharedImplementationsOf(typeof(IAUIDragNDropExecutor))
                as IAUIDragNDropExecutor[];

            // The as cast yields null when the directory result is not an array of this interface
            // type, leaving the list empty.
            if (extensions != null && extensions.Length > 0)
            {
                foreach (IAUIDragNDropExecutor extension in extensions)
                {
                    // Going through RegisterExtension skips an extension that appears twice in the
                    // directory's array.
                    RegisterExtension(extension);
                }
            }
        }

        #endregion Private
    }
}
