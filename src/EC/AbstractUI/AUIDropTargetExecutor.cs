using System;
using System.Collections.Generic;
using RENRALIO.ECSystem.Extensibility;

namespace RENRALIO.EC.AbstractUI
{
    /// <summary>
    /// Executes registered <see cref="IDropTarget"/> extensions
    /// </summary>
    public class AUIDropTargetExecutor
    {
        /// <summary>
        /// Gets the instance.
        /// </summary>
        public static AUIDropTargetExecutor GetInstance()
        {
            // A lazy singleton without locking. Shared drop targets are registered when it is
            // first built.
            if (m_instance == null)
            {
                m_instance = new AUIDropTargetExecutor();
            }

            return m_instance;
        }

        /// <summary>
        /// Register an extension
        /// </summary>
        /// <param name="extension">The extension to register.</param>
        public bool RegisterExtension(IDropTarget extension)
        {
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
        public bool UnregisterExtension(IDropTarget extension)
        {
            if (m_extensions.Contains(extension))
            {
                m_extensions.Remove(extension);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Executes a drop operation over a registered AUI items and AUI views, using registered extensions
        /// </summary>
        /// <param name="args">Drag Event arguments</param>
        public void Drop(AUIDragEventArgs args)
        {
            // A null args value throws as soon as the first target reads Handled. With no targets
            // registered, nothing happens.
            foreach (object item in m_extensions)
            {
                ((IDropTarget)item).Drop(args);
                // Setting Handled stops dispatch, so targets registered earlier take precedence.
                if (args.Handled) { return; }
            }
        }

        /// <summary>
        /// Executes a dragover operation over a registered AUI item or a registered
        /// AUI view, using registered extensions
        /// </summary>
        /// <param name="args">Drag Event arguments</param>
        public void DragOver(AUIDragEventArgs args)
        {
            foreach (object item in m_extensions)
            {
                ((IDropTarget)item).DragOver(args);
                if (args.Handled) { return; }
            }
        }
        
        #region Private

        private static AUIDropTargetExecutor m_instance = null;
        private System.Collections.ArrayList m_extensions;

        private AUIDropTargetExecutor()
        {
            m_extensions = new System.Collections.ArrayList();

            // Register default extensions
            IDropTarget[] extensions =
                ExtensionDirectory.GetSharedImplementationsOf(typeof(IDropTarget)) 
                as IDropTarget[];

            if (extensions != null && extensions.Length > 0)
            {
                foreach (IDropTarget extension in extensions)
                {
                    // Registration goes through the duplicate check, so shared implementations are
                    // added only once.
                    RegisterExtension(extension);
                }
            }
        }

        #endregion Private
    }
}
