using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using XmlSerializer = System.Xml.Serialization.XmlSerializer;

using RENRALIO.CCLObj.Schema;
using RENRALIO.Collections;
using RENRALIO.Exceptions;
using RENRALIO.Serialization;

namespace RENRALIO.EC.Persistence.Query
{
    /// <summary>
    /// This class is used for grouping a collection of where criterion.
    /// </summary>
    public class WhereCriteria : WhereCriterion
    {
        /// <summary>
        /// Each holder keeps its criterion plus the operator links shared with its neighbours: the
        /// nextOp of entry i and the prevOp of entry i+1 are the same LogicalOperatorHolder, so
        /// setting either one changes both. The first entry never has a prevOp and the last never
        /// has a nextOp.
        /// </summary>
        private List<CriterionHolder> m_criteria = new List<CriterionHolder>();

        public WhereCriteria()
        {
        }

        /// <summary>
        /// Starts the collection with one criterion, which also takes this collection's case
        /// sensitivity.
        /// </summary>
        public WhereCriteria(WhereCriterion whereCriterion)
        {
            if(null == whereCriterion)
                throw ThrowingPolicy.Apply(new ArgumentNullException("whereCriterion"));

            this.Add(whereCriterion);
        }

        /// <summary>
        /// Returns the number of child criterion.
        /// </summary>
        public int Count
        {
            get { return this.m_criteria.Count; }
        }

        /// <summary>
        /// Sets or retrieves the indexed WhereCriterion
        /// </summary>
        public WhereCriterion this[int i]
        {
            get
            {
                // Only valid positions are allowed; the setter below does not grow the list.
                if(0 > i || i >= this.Count)
                    throw ThrowingPolicy.Apply(new System.IndexOutOfRangeException());

                return this.m_criteria[i].criterion;
            }

            set
            {
                // Replacing a criterion keeps its holder, so the operators linking it to its
                // neighbours stay as they were.
                if(0 > i || i >= this.Count)
                    throw ThrowingPolicy.Apply(new System.IndexOutOfRangeException());

                if(null == value)
                    throw ThrowingPolicy.Apply(new ArgumentNullException("value"));

                // Preserve logical operators
                this.m_criteria[i].criterion = value;
            }
        }

        /// <summary>
        /// Override this for the entire collection.
        /// </summary>
        public override bool IsCaseSensitive
        {
            get
            {
                return base.IsCaseSensitive;
            }
            // Setting this pushes the value down to every child, and nested WhereCriteria then
            // push it further, so the whole tree agrees.
            internal set
            {
                base.IsCaseSensitive = value;
                foreach(CriterionHolder holder in this.m_criteria)
                {
                    holder.criterion.IsCaseSensitive = value;
                }
            }
        }

        /// <summary>
        /// Returns the logical operator that precedes the specified index.
        /// </summary>
        public LogicalOperator GetLogicalOperatorBefore(int index)
        {
            // Index 0 has no preceding operator, so the valid range is 1 to Count-1. With three
            // entries, 1 and 2 are accepted.
            if(0 >= index || index >= this.Count)
                throw ThrowingPolicy.Apply(new System.IndexOutOfRangeException());

            return this.m_criteria[index].prevOp.logicalOp;
        }

        /// <summary>
        /// Returns the logical operator that comes after the specified index.
        /// </summary>
        public LogicalOperator GetLogicalOperatorAfter(int index)
        {
            // The last entry has no following operator, so the valid range is 0 to Count-2. With
            // three entries, 0 and 1 are accepted.
            if(0 > index || index >= this.Count - 1)
                throw ThrowingPolicy.Apply(new System.IndexOutOfRangeException());

            return this.m_criteria[index].nextOp.logicalOp;
        }

        /// <summary>
        /// Sets the logical operator that precedes the specified index.
        /// </summary>
        public void SetLogicalOperatorBefore(int index, LogicalOperator logicalOp)
        {
            // The holder is shared with the previous entry's nextOp, so this also changes
            // GetLogicalOperatorAfter(index-1).
            if(0 >= index || index >= this.Count)
                throw ThrowingPolicy.Apply(new System.IndexOutOfRangeException());

            this.m_criteria[index].prevOp.logicalOp = logicalOp;
        }

        /// <summary>
        /// Sets the logical operator that comes after the specified index.
        /// </summary>
        public void SetLogicalOperatorAfter(int index, LogicalOperator logicalOp)
        {
            // The holder is shared with the next entry's prevOp, so this also changes
            // GetLogicalOperatorBefore(index+1).
            if(0 > index || index >= this.Count - 1)
                throw ThrowingPolicy.Apply(new System.IndexOutOfRangeException());

            this.m_criteria[index].nextOp.logicalOp = logicalOp;
        }

        /// <summary>
        /// Adds a WhereCriterion to the list, and the logical operator.
        /// </summary>
        public int Add(WhereCriterion criterion)
        {
            if(null == criterion)
                throw ThrowingPolicy.Apply(new ArgumentNullException("criterion"));

            // The new criterion is given this collection's case sensitivity, which overrides any
            // value it carried before.
            CriterionHolder holder = new CriterionHolder();
            holder.criterion = criterion;

            // Preserve case sensitive/insensitive
            holder.criterion.IsCaseSensitive = this.IsCaseSensitive;

            if(0 < this.Count)
            {
                // One holder becomes both the old last entry's nextOp and the new entry's prevOp,
                // and it defaults to AND. The first entry added gets no operator.
                LogicalOperatorHolder prevOp = new LogicalOperatorHolder();
                prevOp.logicalOp = LogicalOperator.AND;
                holder.prevOp = prevOp;
                this.m_criteria[this.Count - 1].nextOp = prevOp;
            }

            this.m_criteria.Add(holder);
            // Returns the new entry's position, which is always the last index.
            return this.m_criteria.Count -1;
        }

        /// <summary>
        /// Inserts a WhereCriterion at the specified index.
        /// </summary>
        public void Insert(int index, WhereCriterion criterion)
        {
            if(null == criterion)
                throw ThrowingPolicy.Apply(new ArgumentNullException("criterion"));

            // Index must point at an existing entry, so Insert cannot append at Count; use Add for
            // that.
            if(0 > index || index >= this.Count)
                throw ThrowingPolicy.Apply(new System.IndexOutOfRangeException());

            CriterionHolder holder = new CriterionHolder();
            holder.criterion = criterion;

            // Preserve case sensitive/insensitive
            holder.criterion.IsCaseSensitive = this.IsCaseSensitive;

            LogicalOperatorHolder nextOp = new LogicalOperatorHolder();
            nextOp.logicalOp = LogicalOperator.AND;
            // At a middle position the new entry takes over the left link, and the new link to its
            // right copies that operator. For "A OR B" with an insert at 1, the result is "A OR X
            // OR B". At index 0 the new link is AND.
            if(0 < index)
            {
                holder.prevOp = this.m_criteria[index-1].nextOp;
                nextOp.logicalOp = holder.prevOp.logicalOp;
            }

            holder.nextOp = nextOp;
            // The entry that moves right now shares the new link as its prevOp.
            this.m_criteria[index].prevOp = nextOp;

            this.m_criteria.Insert(index, holder);
        }

        /// <summary>
        /// Removes the <see cref="WhereCriterion"/> and its logical operator.
        /// Preserves the logic of its siblings if possible.
        /// </summary>
        public void RemoveAt(int index)
        {
            RemoveAt(index, null);
        }

        /// <summary>
        /// Removes the first instance of the specified <see cref="WhereCriterion"/>.
        /// </summary>
        public void Remove(WhereCriterion whereCriterion)
        {
            // IndexOf returns -1 when the criterion is absent, and RemoveAt then throws
            // IndexOutOfRangeException.
            RemoveAt(this.IndexOf(whereCriterion));
        }

        /// <summary>
        /// Removes the <see cref="WhereCriterion"/> and its logical operator.
        /// Uses a conflict handler when its removal alters the semantics of its siblings.
        /// </summary>
        public void RemoveAt(int index, ResolveOperatorConflictHandler resolveConflictHandler)
        {
            if(0 > index || index >= this.Count)
                throw ThrowingPolicy.Apply(new System.IndexOutOfRangeException());

            // A single entry has no links to fix. Removing an end entry drops the one link it had;
            // a middle entry's two links merge into one.
            if(1 < this.Count)
            {
                // Keep a chain. Don't orphan the next object's prevOp
                if(0 == index)
                {
                    this.m_criteria[index + 1].prevOp = null;
                }
                else if(this.Count - 1 == index)
                {
                    this.m_criteria[index - 1].nextOp = null;
                }
                else
                {
                    // The left link survives and becomes the right neighbour's prevOp. When the
                    // two operators differ and a handler is given, the handler picks the one to
                    // keep; with no handler the left operator is kept. For "A AND B OR C",
                    // removing B gives "A AND C".
                    LogicalOperatorHolder oldLink = this.m_criteria[index - 1].nextOp;
                    LogicalOperator oldLeftLogicalOp = oldLink.logicalOp;
                    LogicalOperator oldRightLogicalOp = this.m_criteria[index + 1].prevOp.logicalOp;

                    // If this will be a conflict, then we should ask the consumer to resolve the conflict
                    if(oldLeftLogicalOp != oldRightLogicalOp && null != resolveConflictHandler)
                    {
                        oldLink.logicalOp = resolveConflictHandler(this, index, oldLeftLogicalOp, oldRightLogicalOp);
                    }

                    this.m_criteria[index + 1].prevOp = oldLink;
                }
            }


            this.m_criteria.RemoveAt(index);
        }

        /// <summary>
        /// Return the index of a <see cref="WhereCriterion"/>, -1 if not found.
        /// </summary>
        public int IndexOf(WhereCriterion criterion)
        {
            if(null == criterion)
                throw ThrowingPolicy.Apply(new ArgumentNullException("criterion"));

            for(int i=0;i<this.m_criteria.Count;++i)
            {
                // Matching is by reference, not Equals, so an equal but separate criterion is not
                // found.
                if(ReferenceEquals(this.m_criteria[i].criterion, criterion))
                    return i;
            }
            
            return -1;
        }
        
        /// <summary>
        /// Clears the where clause.
        /// </summary>
        public void Clear()
        {
            // Entries are dropped; the children keep the case sensitivity they were given.
            this.m_criteria.Clear();
        }

        /// <summary>
        /// Returns a textual representation of this criterion.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("(");
            for(int i=0;i<this.Count;++i)
            {
                sb.Append(this[i]);

                if(i < this.Count - 1)
                    sb.Append(this.GetLogicalOperatorAfter(i).ToString() + " ");
            }
            sb.Append(")");
            
            return sb.ToString();
        }

        /// <summary>
        /// Outputs an ECSql fragment corresponding to this criterion.
        /// </summary>
        public override string ToECSql(ICCLan ccLan, Dictionary<string, string> classToAliasMap)
        {
            // An empty group yields null rather than an empty string, so callers must handle null.
            if(0 == this.Count)
                return null;

            StringBuilder ecSql = new StringBuilder();

            ecSql.Append("(");
            for(int i=0;i<this.Count;++i)
            {
                // Every child is rendered against the same class and alias map as this group.
                ecSql.Append(this[i].ToECSql(ccLan, classToAliasMap));

                if(i < this.Count - 1)
                    ecSql.Append(this.GetLogicalOperatorAfter(i).ToString() + " ");
            }
            ecSql.Append(") ");
            
            return ecSql.ToString();
        }

        /// <summary>
        /// Write this object to an XML stream.
        /// </summary>
        public override void WriteXml(XmlWriter writer, IExtendedParameters parameters)
        {
            if(null == writer)
                throw ThrowingPolicy.Apply(new ArgumentNullException("writer"));

            // Wrap this in a ECQuery.XmlNamespace_1_0 namespaced element
            writer.WriteStartElement(WhereCriteria.XmlElementName, ECQuery.XmlNamespace_1_0);

            // Write out the concrete type in the expected element
            DynamicXmlSerializer.WriteTypeAttribute(writer, this);

            // Write properties of the base class
            base.WriteXml(writer, parameters);
            
            // Write out where criterion, and the next logical operator
            foreach(CriterionHolder holder in this.m_criteria)
            {
                DynamicXmlSerializer.Serialize(writer, parameters, holder.criterion);

                // The operator is written after its left criterion and only while a next entry
                // exists, so the XML alternates criterion, operator, criterion and has no operator
                // at either end.
                if(null != holder.nextOp)
                {
                    XmlSerializer logicalSerializer = new XmlSerializer(typeof(LogicalOperator), ECQuery.XmlNamespace_1_0);
                    logicalSerializer.Serialize(writer, holder.nextOp.logicalOp);
                }
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Read this object from an XML stream.
        /// </summary>
        public override void ReadXml(XmlReader reader, IExtendedParameters parameters)
        {
            if(null == reader)
                throw ThrowingPolicy.Apply(new ArgumentNullException("reader"));

            XmlHelper.MoveToExpectedElement(reader, XmlElementName);
            
            // This element is empty. Skip it and return.
            if(reader.IsEmptyElement)
            {
                reader.Skip();
                return;
            }

            // An element holding only a start and end tag is read as an empty collection.
            if(XmlHelper.ReadStartElementAndCheckForEnd(reader, XmlElementName))
                return;
            
            // Read properties of the base class
            base.ReadXml(reader, parameters);

            // Read all the start elements until we reach the enclosing end element
            LogicalOperator? nextOp = null;
            // An operator element is remembered and applied as the prevOp of the next criterion
            // read. A missing operator leaves Add's default AND in place.
            while(reader.IsStartElement())
            {
                // Determine if it's a LogicalOperator
                if(reader.LocalName == typeof(LogicalOperator).Name)
                {
                    XmlSerializer logicalSerializer = new XmlSerializer(typeof(LogicalOperator), ECQuery.XmlNamespace_1_0);
                    nextOp = (LogicalOperator)logicalSerializer.Deserialize(reader);
                }
                else
                {
                    WhereCriterion criterion = DynamicXmlSerializer.Deserialize(reader, parameters) as WhereCriterion;
                    if(null == criterion)
                        throw ThrowingPolicy.Apply(new XmlFormatError("A non WhereCriterion type was encountered while deserializing WhereCriteria", reader));

                    // Add applies this collection's case sensitivity to the read criterion, which
                    // overrides whatever it carried in the XML.
                    this.Add(criterion);

                    if(null != nextOp)
                        this.SetLogicalOperatorBefore(this.Count - 1, nextOp.Value);
                }

                reader.MoveToContent();
            }
            
            XmlHelper.ReadEndElement(reader, XmlElementName);
        }

        /// <summary>
        /// Invoke an IWhereCriterionEvaluator
        /// </summary>
        public override TResult AcceptEvaluator<TResult>(IWhereCriterionEvaluator<TResult> evaluator)
        {
            ArgumentChecker.ThrowIfNull(evaluator, "evaluator");

            return evaluator.EvaluateWhereCriteria(this);
        }


        /// <summary>
        /// Inform a visitor of a new WhereCriteria
        /// </summary>
        public override void AcceptVisitor(IWhereCriterionVisitor visitor)
        {
            ArgumentChecker.ThrowIfNull(visitor);

            visitor.VisitWhereCriteria(this);
        }

        private static string XmlElementName = "WhereCriteria";
        private class CriterionHolder
        {
            public WhereCriterion criterion;
            public LogicalOperatorHolder prevOp;
            public LogicalOperatorHolder nextOp;
        }
        private class LogicalOperatorHolder
        {
            public LogicalOperator logicalOp;
        }
    }
}
