/*
 * Adapts a pageable random-access supplier of ICCLInstance values into one of
 * ContentServiceElement values by wrapping each instance with two null arguments. Count and paging
 * pass straight to the inner supplier, and elements are built lazily during enumeration. Disposing
 * this wrapper disposes the inner supplier, so the wrapper takes ownership of it.
 */
using RENRALIO.CCLObj.Instance;
using RENRALIO.Exceptions;
using RENRALIO.ECSystem;
using System;
using System.Collections.Generic;

namespace RENRALIO.EC.Presentation.Content
{
    internal class InstanceToContentServiceElementDataSupplier : IPageableContainerRandomAccessDataSupplier<ContentServiceElement>
    {
        private IPageableContainerRandomAccessDataSupplier<ICCLInstance> m_instanceSupplier;

        /// <summary>
        /// A null supplier is rejected with whatever exception ThrowingPolicy.Apply returns.
        /// </summary>
        public InstanceToContentServiceElementDataSupplier(IPageableContainerRandomAccessDataSupplier<ICCLInstance> instanceSupplier)
        {
            if(instanceSupplier == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("instanceSupplier"));
            }
            m_instanceSupplier = instanceSupplier;
        }

        public int Count
        {
            get { return m_instanceSupplier.Count; }
        }

        /// <summary>
        /// As an iterator, the inner ItemsInRange call runs only when enumeration begins, so any
        /// range errors it raises surface then, not here.
        /// </summary>
        public IEnumerable<ContentServiceElement> ItemsInRange(int index, int count)
        {
            var items = m_instanceSupplier.ItemsInRange(index, count);
            foreach (var item in items)
            {
                yield return new ContentServiceElement(item, null, null);
            }
        }

        /// <summary>
        /// Each enumeration builds new element objects, so repeated passes never yield the same
        /// instances.
        /// </summary>
        public IEnumerable<ContentServiceElement> Items
        {
            get
            {
                var items = m_instanceSupplier.Items;
                foreach (var item in items)
                {
                    yield return new ContentServiceElement(item, null, null);
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// A false argument does nothing.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_instanceSupplier != null)
                {
                    m_instanceSupplier.Dispose();
                }
            }
        }
    }
}
