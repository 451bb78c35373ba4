using System;
using System.Collections;

using RENRALIO.CCLObj;
using RENRALIO.CCLObj.Schema;
using RENRALIO.EC.Presentation.View;

namespace RENRALIO.EC.AbstractUI
{
    /// <summary>
    /// This is a list of commands that will be displayed in a menu or toolbar.
    /// </summary>
    public class AUICommandItemList : IECNamed, ICollection
    {
        /// <summary>
        /// Initializes a new, unnamed instance of the list.
        /// </summary>
        internal AUICommandItemList() : this("", "") { }

        #region Fields
        /// <summary>
        /// Label that should be shown for the list.
        /// </summary>
        private string m_displayLabel = "";

        /// <summary>
        /// Holds the name of the <see cref="ECGroup"/> to which this command list
        /// applies.
        /// </summary>
        private string m_name = "";

        /// <summary>
        /// ArrayList holding the commands for this list.
        /// </summary>
        private ArrayList m_items = new ArrayList();

        /// <summary>
        /// Internal backing field for Visible flag.
        /// </summary>
        private bool m_visible = true;
        #endregion

        /// <summary>
        /// Initializes a new instance of the list.
        /// </summary>
        /// <param name="name">The name of the list.</param>
        /// <param name="displayLabel">The label that should be shown for the list.</param>
        public AUICommandItemList( string name, string displayLabel )
        {
            // Name and label are stored as given, so they may be null even though the field
            // initializers and the parameterless constructor use empty strings.
            m_name = name;
            m_displayLabel = displayLabel;
        }

        #region Command Items
        #region Properties

        /// <summary>
        /// Gets or sets the display label.
        /// </summary>
        public string DisplayLabel
        {
            get { return m_displayLabel; }
            set { m_displayLabel = value; }
        }

        /// <summary>
        /// Indicates if the display label is defined.
        /// </summary>
        public bool IsDisplayLabelDefined
        {
            // A null or empty label both count as undefined.
            get { return (!string.IsNullOrEmpty(m_displayLabel)); }
        }

        /// <summary>
        /// Returns the name of this group.
        /// </summary>
        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        /// <summary>
        /// Returns whether or not the list is read-only.
        /// </summary>
        public bool IsReadOnly
        {
            get { return m_items.IsReadOnly; }
        }

        /// <summary>
        /// Pure accessor for the command at a specified position
        /// </summary>
        public AUICommandItem this[ int index ]
        {
            // An element that is not an AUICommandItem reads back as null instead of throwing,
            // because the items are held in an untyped list.
            get { return ( m_items[index] as AUICommandItem ); }
            set { m_items[index] = value; }
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// This method MUST only be used by CCLObj when the group this list corresponds to
        /// changes on the server...
        /// </summary>
        public void RemoveAt( int index ) { m_items.RemoveAt( index ); }

        /// <summary>
        /// This method MUST only be used by CCLObj when the group this list corresponds to
        /// changes on the server...
        /// </summary>
        public void Insert( int index, AUICommandItem value ) { m_items.Insert( index, value ); }

        /// <summary>
        /// This method MUST only be used by CCLObj when the group this list corresponds to
        /// changes on the server...
        /// </summary>
        public void Remove( AUICommandItem value ) { m_items.Remove( value ); }

        /// <summary>
        /// This method checks to see if the list contains the specified item.
        /// </summary>
        /// <param name="value">The command to be checked</param>
        /// <returns>True if the command is in this list.</returns>
        public bool Contains( AUICommandItem value ) { return m_items.Contains( value ); }

        /// <summary>
        /// This method MUST only be used by CCLObj when the group this list corresponds to
        /// changes on the server...
        /// </summary>
        public void Clear() { m_items.Clear(); }

        /// <summary>
        /// Really just a useful helper method if soneone is using .Net generic possibly
        /// in their extensions...
        /// </summary>
        public int IndexOf( AUICommandItem value ) { return m_items.IndexOf( value ); }

        /// <summary>
        /// Adds a command to the list.
        /// </summary>
        /// <param name="value">The command to add.</param>
        /// <returns>Returns the index at which the command was added.</returns>
        public int Add( AUICommandItem value ) { return m_items.Add( value ); }
        #endregion Methods
        #endregion Command Items

        #region ICollection members

        /// <summary>
        /// Gets a flag indicating if the collection is of fixed size.
        /// </summary>
        public bool IsFixedSize
        {
            get { return m_items.IsFixedSize; }
        }

        /// <summary>
        /// Gets the synchronization state of the collection.
        /// </summary>
        public bool IsSynchronized
        {
            get { return m_items.IsSynchronized; }
        }

        /// <summary>
        /// Returns the number of elements of the collection.
        /// </summary>
        public int Count
        {
            get { return m_items.Count; }
        }

        /// <summary>
        /// Copies the collection to an array.
        /// </summary>
        public void CopyTo( Array array, int index ) { m_items.CopyTo( array, index ); }

        /// <summary>
        /// read/only property that gets the sync root 
        /// </summary>
        public object SyncRoot
        {
            get { return m_items.SyncRoot; }
        }

        /// <summary>
        /// Gets the enumerator for the collection.
        /// </summary>
        public IEnumerator GetEnumerator() { return m_items.GetEnumerator(); }

        /// <summary>
        /// Gets or sets the visibility of the list.
        /// </summary>
        public bool Visible
        {
            get { return m_visible; }
            set
            {
                m_visible = value;
                // Visibility changes raise Updated even when the value is unchanged; changes to
                // the items themselves raise no event.
                this.RaiseUpdated();
            }
        }
        #endregion

        /// <summary>
        /// Adds the items of one command list to those of the current list
        /// </summary>
        /// <param name="list">The items to add to the current list.</param>
        public void AddRange(AUICommandItemList list)
        {
            // The other list's items are appended in its enumeration order; the same item objects
            // end up in both lists, and a null list throws.
            m_items.AddRange(list);
        }

        /// <summary>
        /// Deletegate for the command list updated event.
        /// </summary>
        /// <param name="commandList">The command list being updated.</param>
        public delegate void UpdatedEventHandler(AUICommandItemList commandList);

        /// <summary>
        /// Event upon update to the command list.
        /// </summary>
        public event UpdatedEventHandler Updated;

        /// <summary>
        /// Helper method for Updated event.
        /// </summary>
        protected void RaiseUpdated()
        {
            if (Updated != null)
                Updated(this);
        }
    }
}
