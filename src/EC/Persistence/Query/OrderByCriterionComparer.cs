/*
 * Sorts CCL instances by walking the items of an OrderByCriterion in order and returning the first
 * nonzero comparison, negated for descending items. Each key value is fetched by a property lookup
 * that can follow relationships, optionally replaced by its display string, then compared
 * naturally (string-typed values with natural sorting on) or through IComparable. Compare moves
 * the criterion's own internal cursor with Reset and MoveNext, and GetInstancePropertyValues reads
 * Current from that cursor, so the criterion must not be iterated elsewhere during a sort. An
 * optional cache keyed by instance and accessor skips repeated lookups.
 */
using System;
using System.Collections.Generic;

using RENRALIO.CCLObj;
using RENRALIO.CCLObj.Instance;
using RENRALIO.General;
using RENRALIO.CCLObj.UI;

namespace RENRALIO.EC.Persistence.Query
{
    /// <summary>
    /// Sorts instances by one or more properties.
    /// </summary>
    public class OrderByCriterionComparer : IComparer<ICCLInstance>
    {
        private OrderByCriterion m_criterion;
        private object m_schemaContext;

        /// <summary>
        /// Null unless natural sorting was requested; when null, every comparison falls back to
        /// IComparable.CompareTo.
        /// </summary>
        private NaturalStringComparer m_naturalComparer;

        /// <summary>
        /// Left null until the DisplayStringGetter property first needs it, which happens only for
        /// items with SortByDisplayString set.
        /// </summary>
        private ECPropertyValueDisplayStringGetter m_displayStringGetter;

        /// <summary>
        /// Constructs the comparer to sort results by the specified criterion.
        /// </summary>
        /// <param name="criterion"></param>
        /// <param name="schemaContext"></param>
        public OrderByCriterionComparer(OrderByCriterion criterion, object schemaContext)
        {
            m_criterion = criterion;
            m_schemaContext = schemaContext;
        }

        /// <summary>
        /// Constructs a new comparer to sort by the specified criterion, and also with the option of performing
        /// natural-based sorting (so that text "1, 10, 2" sort as "1, 2, 10" instead of "1, 10, 2".
        /// </summary>
        /// <param name="criterion"></param>
        /// <param name="schemaContext"></param>
        /// <param name="isNaturalSorting"></param>
        /// <param name="cachePropertyValue"></param>
        public OrderByCriterionComparer(OrderByCriterion criterion, object schemaContext, bool isNaturalSorting, bool cachePropertyValue)
            : this(criterion, schemaContext)
        {
            m_naturalComparer = (isNaturalSorting ? new NaturalStringComparer() : null);
            m_cachePropertyValue = cachePropertyValue;
            if (cachePropertyValue)
            {
                // The cache exists only when caching is requested; every use checks
                // m_cachePropertyValue first, so it is never read while null.
                m_propertyValues = new Dictionary<KeyValuePair<ICCLInstance, string>, KeyValuePair<IECPropertyValue, object>?>();
            }
        }

        private ECPropertyValueDisplayStringGetter DisplayStringGetter
        {
            get
            {
                if (m_displayStringGetter == null)
                {
                    m_displayStringGetter = new ECPropertyValueDisplayStringGetter();
                }
                return m_displayStringGetter;
            }
        }

        #region IComparer<ICCLInstance> Members

        /// <summary>
        /// Compares the two CCLInstance objects.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns>-1 if x &lt; y, 0 if x == y, 1 if x &gt; y based on the sort criteria.</returns>
        public int Compare(ICCLInstance x, ICCLInstance y)
        {
            // Without this Reset the cursor stays at the end from the previous call, MoveNext
            // returns false, and every pair would compare as equal.
            m_criterion.Reset();
            while (m_criterion.MoveNext())
            {
                IECPropertyValue xValue = null;
                IECPropertyValue yValue = null;
                object xNative = null;
                object yNative = null;
                GetInstancePropertyValues(x, out xValue, out xNative);
                GetInstancePropertyValues(y, out yValue, out yNative);

                IComparable xComparable = xNative as IComparable;
                IComparable yComparable = yNative as IComparable;
                // When neither value is comparable (both null, say), this key is treated as equal
                // and the next item decides.
                if (xComparable != null || yComparable != null)
                {
                    // A missing value sorts first when ascending: x null and y 5 under an
                    // ascending item returns -1, and +1 under a descending one.
                    if (xComparable == null)
                    {
                        return m_criterion.Current.SortAscending ? -1 : 1;
                    }
                    if (yComparable == null)
                    {
                        return m_criterion.Current.SortAscending ? 1 : -1;
                    }

                    // Natural comparison needs both properties to be string-typed; for "2" against
                    // "10" it gives a negative result, while the ordinary string CompareTo gives a
                    // positive one.
                    int cmpResult = ((m_naturalComparer != null) 
                        && (xValue.Type == CCLObj.CCLObj.StringType) 
                        && (yValue.Type == CCLObj.CCLObj.StringType))
                                    ? m_naturalComparer.Compare(xNative.ToString(), yNative.ToString())
                                    : xComparable.CompareTo(yComparable);
                    if (cmpResult != 0)
                    {
                        return m_criterion.Current.SortAscending ? cmpResult : -cmpResult;
                    }
                }
            }

            // All items compared equal, or the criterion has no items.
            return 0;
        }

        #endregion

        private bool m_cachePropertyValue = false;
        /// <summary>
        /// A null entry records that the property was missing or null, so such lookups are also
        /// served from the cache.
        /// </summary>
        private IDictionary<KeyValuePair<ICCLInstance, string>, KeyValuePair<IECPropertyValue, object>?> m_propertyValues = null;

        private void GetInstancePropertyValues(ICCLInstance instance, out IECPropertyValue propertyValue, out object value)
        {
            propertyValue = null;
            value = null;

            if (instance == null)
            {
                throw new RENRALIO.CCLObj.CCLObjException.ArgumentError("CantBeNullExceptionMessage", "instance");
            }

            KeyValuePair<ICCLInstance, string> key = new KeyValuePair<RENRALIO.CCLObj.Instance.ICCLInstance,string>(instance, m_criterion.Current.PropertyAccessor);
            KeyValuePair<IECPropertyValue, object>? cachedValues;
            if (m_cachePropertyValue && m_propertyValues.TryGetValue(key, out cachedValues))
            {
                // A cached null leaves both outputs null, matching what a fresh lookup of a
                // missing value returns.
                if (!cachedValues.HasValue)
                {
                    return;
                }
                propertyValue = cachedValues.Value.Key;
                value = cachedValues.Value.Value;
            }
            else
            {
                propertyValue = CCLRelationshipUtility.GetRelatedPropertyValue(instance, m_criterion.Current.PropertyAccessor, m_schemaContext);
                if ((propertyValue != null) && !propertyValue.IsNull)
                {
                    if (m_criterion.Current.SortByDisplayString)
                    {
                        // The display string replaces the native value, so the comparison is
                        // between strings; natural sorting still applies only if the underlying
                        // property is string-typed.
                        value = DisplayStringGetter.GetDisplayString(propertyValue);
                    }
                    else
                    {
                        // The result of TryGetNativeValue is ignored; value holds whatever the
                        // call wrote to it.
                        propertyValue.TryGetNativeValue(out value);
                    }

                    if (m_cachePropertyValue)
                    {
                        m_propertyValues[key] = new KeyValuePair<IECPropertyValue, object>(propertyValue, value);
                    }

                }
                else if (m_cachePropertyValue)
                {
                    // Stored even though nothing was found, so the next Compare involving this
                    // instance and accessor skips the lookup.
                    m_propertyValues[key] = null;
                }
            }
        }
    }
}
