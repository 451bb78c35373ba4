using System;

namespace RENRALIO.ECSystem
{
    /// <summary>
    /// Information about an element a container has loaded; see <see cref="OnElementLoadHandler{T}"/>.
    /// </summary>
    /// <typeparam name="T">The element type of the container.</typeparam>
    public class ElementLoadedEventArgs<T> : EventArgs
    {
        private T m_element;

        /// <summary>
        /// Creates the information about a loaded element.
        /// </summary>
        /// <param name="element">The loaded element.</param>
        public ElementLoadedEventArgs(T element)
        {
            m_element = element;
        }

        /// <summary>
        /// Gets the loaded element.
        /// </summary>
        public T Element
        {
            get { return m_element; }
        }
    }
}
