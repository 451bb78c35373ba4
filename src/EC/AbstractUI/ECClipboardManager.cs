using System;
using System.Collections;
using RENRALIO.ECSystem.Repository;
using RENRALIO.ECSystem.Session;

namespace RENRALIO.EC.AbstractUI
{
    /// <summary>
    /// Clipboard Event Args for passing additional information to the callbacks.
    /// The Source paramter and context map can be 
    /// of any object type <see cref="System.Object"/> since this is the root 
    /// in .NET.
    /// </summary>
    public class ClipboardEventArgs
    {
        /// <summary>
        /// Backing field for the ECSession.
        /// </summary>
        private ECSession _session;

        /// <summary>
        /// Backing field for the source.
        /// </summary>
        private Object _source;

        /// <summary>
        /// Backing field for the context map.
        /// </summary>
        private Hashtable _contextMap;

        /// <summary>
        /// Initializes a new instance of the <see cref="ClipboardEventArgs"/> class.
        /// </summary>
        /// <param name="session">The ECSession.</param>
        /// <param name="source">The object to instantiate the ClipboardEventArgs with.</param>
        /// <param name="contextMap">The context map to instantiate the ClipboardEventArgs with.</param>
        public ClipboardEventArgs(ECSession session, Object source, Hashtable contextMap)
        {
            // The arguments are stored as given without null checks, so session, source and
            // context map may each be null for handlers.
            this._session    = session;
            this._source     = source;
            this._contextMap = contextMap;
        }

        /// <summary>
        /// Gets the ECSession.
        /// </summary>
        /// <value>The Session field.</value>
        public ECSession Session
        {
            get
            {
                return this._session;
            }
        }

        /// <summary>
        /// Gets the source.
        /// </summary>
        /// <value>The Source field.</value>
        public Object Source
        {
            get
            {
                return this._source;
            }
        }

        /// <summary>
        /// Gets the context map.
        /// </summary>
        /// <value>The <see cref="Hashtable"/> [contextMap].</value>
        public Hashtable ContextMap
        {
            get
            {
                return this._contextMap;
            }
        }
    }

    /// <summary>
    /// Manager for the extensions implementing the extension point <see cref="IAUIClipboardExtension"/>.
    /// It's a singleton instance and processes the clipboard events cut, copy and paste
    /// by simply forwarding them to all registered extensions.
    /// </summary>
    public class AUIClipboardManager
    {
        /// <summary>
        /// Static singleton instance of the clipboard manager.
        /// </summary>
        static private AUIClipboardManager m_instance = null;

        /// <summary>
        /// List of registered extensions.
        /// </summary>
        private System.Collections.Generic.List<IAUIClipboardExtension> m_extensions;

        /// <summary>
        /// Hide the constructor for singleton access.
        /// </summary>
        private AUIClipboardManager()
        {
            this.m_extensions = new System.Collections.Generic.List<IAUIClipboardExtension>();
        }

        /// <summary>
        /// Singleton accessor to the ClipboardManager.
        /// </summary>
        /// <returns>The singleton instance of the clipboard manager.</returns>
        static public AUIClipboardManager GetInstance()
        {
            // Lazy creation has no locking, so concurrent first calls from two threads could each
            // create an instance; callers are expected to reach this from one thread.
            if (m_instance == null)
            {
                m_instance = new AUIClipboardManager();
            }
            return m_instance;
        }


        /// <summary>
        /// Registers a clipboard extension. 
        /// </summary>
        /// <param name="extension">The field IAUIClipboardExtension.</param>
        /// <returns>A bool, TRUE if registration succeeds, FALSE if the extension is
        /// already registered.</returns>
        public bool RegisterExtension(IAUIClipboardExtension extension)
        {
            // Registration compares by Equals through List.Contains, so an extension is never
            // registered twice and a repeated call returns false without side effects.
            if (!this.m_extensions.Contains(extension))
            {
                this.m_extensions.Add(extension);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Unregisters a clipboard extension.
        /// </summary>
        /// <param name="extension">The field IAUIClipboardExtension.</param>
        /// <returns>A bool value, TRUE if the extension was registered, otherwise FALSE.</returns>
        public bool UnregisterExtension(IAUIClipboardExtension extension)
        {
            // Contains is checked first so the return value reports whether the extension had been
            // registered.
            if (this.m_extensions.Contains(extension))
            {
                this.m_extensions.Remove(extension);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Fires the Cut event for normal (folder area) and Multi-Tree (HorizontalSplitPanel areas) clipboards.
        /// The event is forwarded to all registered <see cref="IAUIClipboardExtension"/> extensions.
        /// </summary>
        /// <param name="args">A <see cref="ClipboardEventArgs"/> object.</param>
        public void OnCut(ClipboardEventArgs args)
        {
            // Extensions receive the event in registration order; an exception from one stops
            // delivery to those registered after it.
            if (this.m_extensions != null)
            {
                foreach (IAUIClipboardExtension anExtension in this.m_extensions)
                {
                    // Registering or unregistering an extension from inside this callback changes
                    // the list during enumeration and throws.
                    anExtension.OnCut(args);
                }
            }
        }

        /// <summary>
        /// Fires Copy event for normal (folder area) and Multi-Tree (HorizontalSplitPanel areas) clipboards.
        /// The event is forwarded to all registered <see cref="IAUIClipboardExtension"/> extensions.
        /// </summary>
        /// <param name="args">A <see cref="ClipboardEventArgs"/> object.</param>
        public void OnCopy(ClipboardEventArgs args)
        {
            // Extensions receive the event in registration order; an exception from one stops
            // delivery to the rest.
            if (this.m_extensions != null)
            {
                foreach (IAUIClipboardExtension anExtension in this.m_extensions)
                {
                    anExtension.OnCopy(args);
                }
            }
        }

        /// <summary>
        /// Fires OnPaste event for normal (folder area) and Multi-Tree (HorizontalSplitPanel areas) clipboards.
        /// The event is forwarded to all registered <see cref="IAUIClipboardExtension"/> extensions.
        /// </summary>
        /// <param name="args">A <see cref="ClipboardEventArgs"/> object.</param>
        public void OnPaste(ClipboardEventArgs args)
        {
            // Extensions receive the event in registration order; an exception from one stops
            // delivery to the rest.
            if (this.m_extensions != null)
            {
                foreach (IAUIClipboardExtension anExtension in this.m_extensions)
                {
                    anExtension.OnPaste(args);
                }
            }
        }
    }
}
