// Part of the stand-in repository plug-in: evaluates the where criteria of a query against one stored instance.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;
using RENRALIO.EC.Persistence.Query;
using RENRALIO.Exceptions;

namespace StandInRepository
{
    /// <summary>
    /// Tells whether one instance held by a repository (or one relationship) satisfies a where
    /// criterion. Criteria joined by AND bind before those joined by OR. An expression on a
    /// property the instance's class does not have is not satisfied; a comparison with a null
    /// value is satisfied only by EQ with null, NE with a value, ISNULL and ISNOTNULL. Related
    /// criteria follow the relationships the repository holds.
    /// </summary>
    internal class InstanceCriterionEvaluator : IWhereCriterionEvaluator<bool>
    {
        private readonly RepositoryStore m_store;
        private readonly ICCLInstance m_instance;

        /// <summary>
        /// Creates the evaluator for a stored instance or relationship.
        /// </summary>
        /// <param name="store">The repository holding the instance.</param>
        /// <param name="instance">The instance with all its stored values.</param>
        internal InstanceCriterionEvaluator(RepositoryStore store, ICCLInstance instance)
        {
            m_store = store;
            m_instance = instance;
        }

        #region IWhereCriterionEvaluator<bool>

        /// <summary>
        /// Refuses a criterion of a kind the repository does not know.
        /// </summary>
        public bool CatchUnknown(WhereCriterion criterion)
        {
            throw ThrowingPolicy.Apply(new NotSupportedException("The stand-in repository cannot evaluate the criterion " + criterion.GetType().Name + "."));
        }

        /// <summary>
        /// Evaluates the criteria: an empty set is satisfied; AND binds before OR.
        /// </summary>
        public bool EvaluateWhereCriteria(WhereCriteria whereCriteria)
        {
            if (whereCriteria.Count == 0)
            {
                return true;
            }

            bool satisfied = false;
            bool group = whereCriteria[0].AcceptEvaluator(this);
            for (int i = 1; i < whereCriteria.Count; i++)
            {
                if (whereCriteria.GetLogicalOperatorBefore(i) == LogicalOperator.AND)
                {
                    group = group && whereCriteria[i].AcceptEvaluator(this);
                }
                else
                {
                    satisfied = satisfied || group;
                    group = whereCriteria[i].AcceptEvaluator(this);
                }
            }
            return satisfied || group;
        }

        /// <summary>
        /// Satisfied when a relationship the specifier describes leads from the instance to an
        /// instance satisfying the related criteria, the relationship satisfying the relationship
        /// criteria.
        /// </summary>
        public bool EvaluateRelatedCriterion(RelatedCriterion relatedCriterion)
        {
            foreach (KeyValuePair<StoredRelationship, StoredInstance> related in m_store.GetRelated(m_instance.InstanceId, relatedCriterion.RelatedClassSpecifier))
            {
                if (relatedCriterion.RelatedWhereCriteria.AcceptEvaluator(new InstanceCriterionEvaluator(m_store, related.Value.Instance))
                    && relatedCriterion.RelationshipWhereCriteria.AcceptEvaluator(new InstanceCriterionEvaluator(m_store, related.Key.Relationship)))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Satisfied when the instance id is one of the ids.
        /// </summary>
        public bool EvaluateInstanceIdExpression(CCLInstanceIdExpression ecInstanceIdExpression)
        {
            return ecInstanceIdExpression.InstanceIds.Contains(m_instance.InstanceId);
        }

        /// <summary>
        /// Satisfied when a key names the instance; a part a key leaves null matches anything.
        /// </summary>
        public bool EvaluateKeyExpression(ECKeyExpression ecKeyExpression)
        {
            ICCLan ccLan = m_instance.ClassDefinition;
            foreach (ECKey key in ecKeyExpression.ECKeySet)
            {
                if ((key.CCLName == null || key.CCLName == ccLan.Schema.Name || key.CCLName == ccLan.Schema.FullName)
                    && (key.ClassName == null || key.ClassName == ccLan.Name)
                    && key.InstanceId == m_instance.InstanceId)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Satisfied when one of the monikers is the permanent moniker of the instance.
        /// </summary>
        public bool EvaluateMonikerExpression(MonikerExpression monikerExpression)
        {
            return monikerExpression.Monikers.Contains(StandInPlugin.GetPermanentMoniker(m_instance.InstanceId));
        }

        /// <summary>
        /// Compares the value of the left property with the filter, the right property's value or
        /// the right value.
        /// </summary>
        public bool EvaluateExpression(Expression expression)
        {
            string propertyName = expression.LeftSideProperty.Name;
            if (m_instance.ClassDefinition[propertyName] == null)
            {
                return false;
            }

            object left = GetNativeValue(propertyName);
            object right;
            FilterExpression filterExpression = expression as FilterExpression;
            PropertyExpression propertyExpression = expression as PropertyExpression;
            if (filterExpression != null)
            {
                right = filterExpression.Filter;
                left = left == null ? null : ToText(left);
            }
            else if (propertyExpression != null)
            {
                if (propertyExpression.RightSideProperty != null)
                {
                    if (m_instance.ClassDefinition[propertyExpression.RightSideProperty.Name] == null)
                    {
                        return false;
                    }
                    right = GetNativeValue(propertyExpression.RightSideProperty.Name);
                }
                else
                {
                    right = propertyExpression.RightSideValue;
                }
            }
            else
            {
                return CatchUnknown(expression);
            }

            return Compare(expression.Operator, left, right, expression.IsCaseSensitive);
        }

        /// <summary>
        /// Refuses a spatial criterion: the repository holds no geometry.
        /// </summary>
        public bool EvaluateSpatialPropertyAccessorExpression(SpatialPropertyAccessorExpression spatialPropertyAccessorExpression)
        {
            return CatchUnknown(spatialPropertyAccessorExpression);
        }

        /// <summary>
        /// Refuses a spatial criterion: the repository holds no geometry.
        /// </summary>
        public bool EvaluateSpatialExpression(SpatialExpression spatialExpression)
        {
            return CatchUnknown(spatialExpression);
        }

        #endregion

        #region Comparison

        private object GetNativeValue(string propertyName)
        {
            IECPropertyValue value = m_instance.GetPropertyValue(propertyName);
            return (value == null || value.IsNull || value.IsArray || value.IsStruct) ? null : value.NativeValue;
        }

        private static bool Compare(RelationalOperator relationalOperator, object left, object right, bool caseSensitive)
        {
            switch (relationalOperator)
            {
                case RelationalOperator.ISNULL:
                    return left == null;
                case RelationalOperator.ISNOTNULL:
                    return left != null;
                case RelationalOperator.EQ:
                    return right == null ? left == null : left != null && CompareValues(left, right, caseSensitive) == 0;
                case RelationalOperator.NE:
                    return right == null ? left != null : left != null && CompareValues(left, right, caseSensitive) != 0;
                case RelationalOperator.IN:
                case RelationalOperator.NOTIN:
                    return left != null && IsIn(left, right, caseSensitive) == (relationalOperator == RelationalOperator.IN);
            }

            if (left == null || right == null)
            {
                return false;
            }

            string leftText = ToText(left);
            string rightText = ToText(right);
            StringComparison comparison = caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            RegexOptions options = RegexOptions.CultureInvariant | RegexOptions.Singleline | (caseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase);
            switch (relationalOperator)
            {
                case RelationalOperator.GT:
                    return CompareValues(left, right, caseSensitive) > 0;
                case RelationalOperator.GTEQ:
                    return CompareValues(left, right, caseSensitive) >= 0;
                case RelationalOperator.LT:
                    return CompareValues(left, right, caseSensitive) < 0;
                case RelationalOperator.LTEQ:
                    return CompareValues(left, right, caseSensitive) <= 0;
                case RelationalOperator.LIKE:
                    return LikeToRegex(rightText, options).IsMatch(leftText);
                case RelationalOperator.NOTLIKE:
                    return !LikeToRegex(rightText, options).IsMatch(leftText);
                case RelationalOperator.STARTSWITH:
                    return leftText.StartsWith(rightText.Trim('%'), comparison);
                case RelationalOperator.ENDSWITH:
                    return leftText.EndsWith(rightText.Trim('%'), comparison);
                case RelationalOperator.CONTAINS:
                    return leftText.IndexOf(rightText.Trim('%'), comparison) >= 0;
                case RelationalOperator.CONTAINSWHOLEWORD:
                    return Regex.IsMatch(leftText, @"\b" + Regex.Escape(rightText.Trim('%')) + @"\b", options);
                case RelationalOperator.MATCHESREGEX:
                    return Regex.IsMatch(leftText, rightText, options);
                default:
                    throw ThrowingPolicy.Apply(new NotSupportedException("The stand-in repository cannot evaluate the operator " + relationalOperator + "."));
            }
        }

        /// <summary>
        /// Tells whether the value equals one of the right side's values: the elements of a
        /// collection, or the comma separated parts of a string.
        /// </summary>
        private static bool IsIn(object left, object right, bool caseSensitive)
        {
            IEnumerable values = right as IEnumerable;
            string text = right as string;
            if (text != null)
            {
                values = text.Split(',');
            }
            if (values == null)
            {
                values = new object[] { right };
            }

            foreach (object value in values)
            {
                object candidate = value is string ? ((string)value).Trim() : value;
                if (candidate != null && CompareValues(left, candidate, caseSensitive) == 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Compares a stored value with a value converted to its type: strings ordinally, other
        /// values by their own order.
        /// </summary>
        private static int CompareValues(object left, object right, bool caseSensitive)
        {
            string leftText = left as string;
            if (leftText != null)
            {
                return string.Compare(leftText, ToText(right),
                    caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
            }
            return ((IComparable)left).CompareTo(ConvertTo(right, left.GetType()));
        }

        /// <summary>
        /// Returns the string form of a value, as property values give it: dates in the round-trip
        /// format, numbers in the invariant culture.
        /// </summary>
        private static string ToText(object value)
        {
            if (value is DateTime)
            {
                return ((DateTime)value).ToString("o", CultureInfo.InvariantCulture);
            }
            if (value is double)
            {
                return ((double)value).ToString("R", CultureInfo.InvariantCulture);
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static object ConvertTo(object value, Type type)
        {
            if (type.IsInstanceOfType(value))
            {
                return value;
            }
            string text = value as string;
            if (text != null)
            {
                if (type == typeof(DateTime))
                {
                    return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                }
                return TypeDescriptor.GetConverter(type).ConvertFromInvariantString(text);
            }
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Turns a LIKE pattern into a regular expression matching the whole text: '%' and '*'
        /// stand for any characters, '_' and '?' for one, [a-z] and [!a-z] for one of or none of a
        /// set, and '\' takes the next character as it is.
        /// </summary>
        private static Regex LikeToRegex(string pattern, RegexOptions options)
        {
            StringBuilder expression = new StringBuilder("^");
            for (int i = 0; i < pattern.Length; i++)
            {
                char c = pattern[i];
                int close = c == '[' ? pattern.IndexOf(']', i + 1) : -1;
                if (c == '\\' && i + 1 < pattern.Length)
                {
                    expression.Append(Regex.Escape(pattern[++i].ToString()));
                }
                else if (c == '%' || c == '*')
                {
                    expression.Append(".*");
                }
                else if (c == '_' || c == '?')
                {
                    expression.Append('.');
                }
                else if (close > i + 1)
                {
                    string set = pattern.Substring(i + 1, close - i - 1);
                    expression.Append('[');
                    if (set[0] == '!' || set[0] == '^')
                    {
                        expression.Append('^');
                        set = set.Substring(1);
                    }
                    expression.Append(set.Replace("\\", "\\\\").Replace("[", "\\[")).Append(']');
                    i = close;
                }
                else
                {
                    expression.Append(Regex.Escape(c.ToString()));
                }
            }
            return new Regex(expression.Append('$').ToString(), options);
        }

        #endregion
    }
}
