/*
 * Gathers context-menu command items for a single display item, a multi-item selection or a
 * column. It does this by asking a process-wide singleton's three extension lists, plus the shared
 * implementations that ExtensionDirectory publishes for the same interface. Each GetCommandItems
 * overload merges registered and shared extensions keyed by their ToString text, asks each one for
 * its items, and builds one AUICommandItemList named "ContextMenu". The display-item and selection
 * overloads sort all items by descending Priority, put empty-label separator items between groups
 * from different extensions, and collapse repeated separators. The column overload joins each
 * extension's items with a separator between groups. Each call reads the lists afresh, so a
 * registration change affects the next call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENRALIO.ECSystem;
using RENRALIO.ECSystem.Session;
using RENRALIO.ECSystem.Extensibility;
using RENRALIO.Collections;

namespace RENRALIO.EC.AbstractUI
{
	/// <summary>
	/// Collects the commands offered by the registered command manager extensions.
	/// </summary>
	public class AUICommandManager
	{
		/// <summary>
		/// Created lazily by GetInstance; every caller shares this one instance and therefore the
		/// same three extension lists.
		/// </summary>
		private static AUICommandManager m_instance = null;
		/// <summary>
		/// Extensions consulted by the AUIDisplayItem overload of GetCommandItems.
		/// </summary>
		private List<IAUICommandManagerExtension> m_extensions;
        /// <summary>
        /// Extensions consulted by the IAUISelectionControl overload of GetCommandItems.
        /// </summary>
        private List<IAUIMultiItemCommandManagerExtension> m_extensionsMultiItems;
        /// <summary>
        /// Extensions consulted by the AUIColumn overload of GetCommandItems.
        /// </summary>
        private List<IAUIColumnCommandManagerExtension> m_extensionsColumns;
	
		private AUICommandManager()
		{
			m_extensions = new List<IAUICommandManagerExtension>();
            m_extensionsMultiItems = new List<IAUIMultiItemCommandManagerExtension>();
            m_extensionsColumns = new List<IAUIColumnCommandManagerExtension>();
		}
	
		/// <summary>
		/// Builds the instance on the first call and returns that same object on every later call.
		/// </summary>
		public static AUICommandManager GetInstance()
		{
			if(m_instance == null)
			{
				m_instance = new AUICommandManager();
			}
	
			return m_instance;
		}
	
		/// <summary>
		/// Adds a new extension to the command manager
		/// </summary>
		/// <param name="extension">Extension to be added</param>
		/// <returns></returns>
		public bool RegisterExtension(IAUICommandManagerExtension extension)
		{
			// The check uses the list's default equality, so registering the same extension twice
			// keeps one entry and the second call returns false.
			if(!m_extensions.Contains(extension))
			{
				m_extensions.Add(extension);
				return true;
			} 
			return false;
		}

        /// <summary>
        /// Adds a new extension to the command manager
        /// </summary>
        /// <param name="extension">Extension to be added</param>
        /// <returns></returns>
        public bool RegisterExtension(IAUIMultiItemCommandManagerExtension extension)
        {
            if (!m_extensionsMultiItems.Contains(extension))
            {
                m_extensionsMultiItems.Add(extension);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Adds a new extension to the command manager
        /// </summary>
        /// <param name="extension">Extension to be added</param>
        /// <returns></returns>
        public bool RegisterExtension(IAUIColumnCommandManagerExtension extension)
        {
            if (!m_extensionsColumns.Contains(extension))
            {
                m_extensionsColumns.Add(extension);
                return true;
            }
            return false;
        }

	
		/// <summary>
		/// Removes an extension
		/// </summary>
		/// <param name="extension">Extension to be deleted</param>
		/// <returns></returns>
		public bool UnregisterExtension(IAUICommandManagerExtension extension)
		{
			// Returns false and leaves the list unchanged when the extension is not currently
			// registered.
			if(m_extensions.Contains(extension))
			{
				m_extensions.Remove(extension);
				return true;
			}
			return false;
		}

        /// <summary>
        /// Removes an extension
        /// </summary>
        /// <param name="extension">Extension to be deleted</param>
        /// <returns></returns>
        public bool UnregisterExtension(IAUIMultiItemCommandManagerExtension extension)
        {
            if (m_extensionsMultiItems.Contains(extension))
            {
                m_extensionsMultiItems.Remove(extension);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Removes an extension
        /// </summary>
        /// <param name="extension">Extension to be deleted</param>
        /// <returns></returns>
        public bool UnregisterExtension(IAUIColumnCommandManagerExtension extension)
        {
            if (m_extensionsColumns.Contains(extension))
            {
                m_extensionsColumns.Remove(extension);
                return true;
            }
            return false;
        }
	
		/// <summary>
		/// Obtain a list of all ICommandManager extensions and ask them for their commands
		/// </summary>
		/// <param name="displayItem">The display item the commands are requested for</param>
		/// <param name="context">Collection of extra info. Example: m.targetRepositoryItem - target Repository Item</param>
		/// <returns></returns>
        public AUICommandItemList GetCommandItems(ECSession session, 
            AUIDisplayItem displayItem, 
            IExtendedParameters context)
        {
            // With no registered single-item extensions the method returns null before shared
            // implementations are looked at, so shared extensions alone never produce a menu here.
            if (m_extensions == null || m_extensions.Count == 0)
            {
                return null;
            }

            // Obtain all extensions
            Dictionary<string, IAUICommandManagerExtension> availableExtensions
                = new Dictionary<string, IAUICommandManagerExtension>();
            
            // Load standand extensions
            foreach (IAUICommandManagerExtension extension in m_extensions)
            {
                // Extensions are keyed by their ToString text, and the first one seen for a given
                // text stays. Registered extensions are added before shared ones, so a registered
                // extension hides a shared one whose text is the same.
                if (!availableExtensions.ContainsKey(extension.ToString()))
                {
                    availableExtensions[extension.ToString()] = extension;
                }
            }


            // Get shared implementations
            IAUICommandManagerExtension[] sharedExtensions = 
                ExtensionDirectory.GetSharedImplementationsOf(typeof(IAUICommandManagerExtension)) 
                as IAUICommandManagerExtension[];

            // The as cast yields null when the directory returns anything other than an array of
            // this interface type; then only the registered extensions are used.
            if (sharedExtensions != null && sharedExtensions.Length > 0)
            {
                foreach (IAUICommandManagerExtension extension in sharedExtensions)
                {
                    if (!availableExtensions.ContainsKey(extension.ToString()))
                    {
                        availableExtensions[extension.ToString()] = extension;
                    }
                }
            }

            // Create new list to append all commands
            AUICommandItemList tempmenu = new AUICommandItemList("ContextMenu", "");
            // Records which extension produced each command, so the ordering pass below can tell
            // where one extension's group ends and the next begins.
            IDictionary<IAUICommandManagerExtension, IList<AUICommandItem>> commandsByExtension = 
                new Dictionary<IAUICommandManagerExtension, IList<AUICommandItem>>();

            // joins all
            IList<AUICommandItem> allCommands = new List<AUICommandItem>();
            foreach (KeyValuePair<string, IAUICommandManagerExtension> item in availableExtensions)
            {
                // Reset for each extension. An item with an empty label, which this code treats as
                // a separator, takes the priority of the item before it in the same extension's
                // list, or 0 when it comes first.
                int defaultPriority = 0;
                // Each extension is asked once; a null or empty result adds nothing and gives the
                // extension no entry in commandsByExtension.
                AUICommandItemList extensionMenu = item.Value.GetCommandItems(session, displayItem, context);
                if (extensionMenu != null && extensionMenu.Count > 0)
                {
                    List<AUICommandItem> localList = new List<AUICommandItem>(extensionMenu.Count);

                    foreach (AUICommandItem c in extensionMenu)
                    {
                        if (string.IsNullOrEmpty(c.Label))
                        {
                            // This writes to the item object the extension returned, so the
                            // changed Priority stays on that object after the call.
                            c.Priority = defaultPriority;
                        }
                        
                        localList.Add(c);
                        allCommands.Add(c);

                        // Example: an extension returning Open (priority 10), a separator, then
                        // Copy (priority 5) gives the separator priority 10, so after sorting it
                        // stays after Open and before Copy.
                        defaultPriority = c.Priority;
                    }
                    commandsByExtension.Add(item.Value, localList);
                }
            }

            IAUICommandManagerExtension previousExtension = null;
            List<AUICommandItem> tempResult = new List<AUICommandItem>();
            // Sorting by the negated priority puts higher priorities first. OrderBy is a stable
            // sort, so items with equal priority keep the order in which extensions and their
            // items were joined above.
            foreach (AUICommandItem displayCommandItem in allCommands.OrderBy<AUICommandItem, int>(menuItem => { return -menuItem.Priority; }))
            {
                IAUICommandManagerExtension commandExtension = null;
                // Finds the command's owner by reference identity, scanning every extension's
                // list; if the same instance sits in several lists, the last match found is kept.
                foreach (IAUICommandManagerExtension extension in commandsByExtension.Keys)
                {
                    foreach (AUICommandItem extensionCommandItem in commandsByExtension[extension])
                    {
                        if (object.ReferenceEquals(extensionCommandItem, displayCommandItem))
                        {
                            commandExtension = extension;
                        }
                    }
                }

                // Every item in allCommands was also added to some localList, so an owner is found
                // for each one.
                if (commandExtension != null)
                {
                    // A separator goes in only when the owning extension changes and the incoming
                    // item has a label, so a separator item arriving at a group boundary does not
                    // get a second one in front of it.
                    if (previousExtension != null && !object.ReferenceEquals(previousExtension, commandExtension)
                        && !string.IsNullOrEmpty(displayCommandItem.Label))
                    {
                        // Example: sorted A:Open(10), B:Paste(8), A:Copy(5) gives Open, separator,
                        // Paste, separator, Copy, because ownership changes twice.
                        tempResult.Add(new AUICommandItem("", "", "", "", true, true, true));
                    }
                    tempResult.Add(displayCommandItem);
                    previousExtension = commandExtension;
                }
            }

            // Elimina duplicados de separadores
            bool lastCommandIsSeparator = false;
            // Collapses each run of consecutive empty-label items into its first item, e.g.
            // separator, separator, Paste becomes separator, Paste; a separator at the very start
            // or end is kept.
            foreach (AUICommandItem m in tempResult)
            {
                if (string.IsNullOrEmpty(m.Label))
                {
                    if (lastCommandIsSeparator)
                    {
                        continue;
                    }
                    
                    lastCommandIsSeparator = true;
                }
                else
                {
                    lastCommandIsSeparator = false;
                }

                tempmenu.Add(m);
            }

            // return the menuitems
            if (tempmenu.Count > 0)
            {
                // Null rather than an empty list is returned when no item survived, so callers
                // must check for null.
                return tempmenu;
            }
            return null;
        }
	
		/// <summary>
		/// Obtain a list of all ICommandManager extensions and ask them for their commands
		/// </summary>
		/// <param name="selectionControl">The selection control holding the selected items</param>
		/// <param name="context">Collection of extra info. Example: m.targetRepositoryItem - target Repository Item</param>
		/// <returns></returns>
        public AUICommandItemList GetCommandItems(ECSession session, 
            IAUISelectionControl selectionControl, IExtendedParameters context)
        {
            // Same flow as the single-item overload, but over the multi-item extension list; with
            // none registered it returns null without reading shared implementations.
            if (m_extensionsMultiItems == null || m_extensionsMultiItems.Count == 0)
            {
                return null;
            }

            // Obtain all extensions
            Dictionary<string, IAUIMultiItemCommandManagerExtension> availableExtensions
                = new Dictionary<string, IAUIMultiItemCommandManagerExtension>();
            
            // Load standand extensions
            foreach (IAUIMultiItemCommandManagerExtension extension in m_extensionsMultiItems)
            {
                // Keyed by ToString text with first-seen winning, registered before shared, as in
                // the single-item overload.
                if (!availableExtensions.ContainsKey(extension.ToString()))
                {
                    availableExtensions[extension.ToString()] = extension;
                }
            }


            // Get shared implementations
            IAUIMultiItemCommandManagerExtension[] sharedExtensions = 
                ExtensionDirectory.GetSharedImplementationsOf(typeof(IAUIMultiItemCommandManagerExtension)) 
                as IAUIMultiItemCommandManagerExtension[];

            // A null result from the as cast means only registered multi-item extensions are used.
            if (sharedExtensions != null && sharedExtensions.Length > 0)
            {
                foreach (IAUIMultiItemCommandManagerExtension extension in sharedExtensions)
                {
                    if (!availableExtensions.ContainsKey(extension.ToString()))
                    {
                        availableExtensions[extension.ToString()] = extension;
                    }
                }
            }

            // Create new list to append all commands
            AUICommandItemList tempmenu = new AUICommandItemList("ContextMenu", "");
            IDictionary<IAUIMultiItemCommandManagerExtension, IList<AUICommandItem>> commandsByExtension = 
                new Dictionary<IAUIMultiItemCommandManagerExtension, IList<AUICommandItem>>();

            // joins all
            IList<AUICommandItem> allCommands = new List<AUICommandItem>();
            foreach (var item in availableExtensions)
            {
                int defaultPriority = 0;
                // Each extension receives the selection control rather than a single display item;
                // null or empty results are skipped.
                AUICommandItemList extensionMenu = item.Value.GetCommandItems(session, selectionControl, context);
                if (extensionMenu != null && extensionMenu.Count > 0)
                {
                    List<AUICommandItem> localList = new List<AUICommandItem>(extensionMenu.Count);

                    foreach (AUICommandItem c in extensionMenu)
                    {
                        if (string.IsNullOrEmpty(c.Label))
                        {
                            // Empty-label items inherit the previous item's priority, or 0 at the
                            // start, so they sort beside that item.
                            c.Priority = defaultPriority;
                        }
                        
                        localList.Add(c);
                        allCommands.Add(c);

                        defaultPriority = c.Priority;
                    }
                    commandsByExtension.Add(item.Value, localList);
                }
            }

            IAUIMultiItemCommandManagerExtension previousExtension = null;
            List<AUICommandItem> tempResult = new List<AUICommandItem>();
            // Descending priority, stable for ties, as in the single-item overload.
            foreach (AUICommandItem displayCommandItem in allCommands.OrderBy<AUICommandItem, int>(menuItem => { return -menuItem.Priority; }))
            {
                IAUIMultiItemCommandManagerExtension commandExtension = null;
                foreach (IAUIMultiItemCommandManagerExtension extension in commandsByExtension.Keys)
                {
                    foreach (AUICommandItem extensionCommandItem in commandsByExtension[extension])
                    {
                        if (object.ReferenceEquals(extensionCommandItem, displayCommandItem))
                        {
                            commandExtension = extension;
                        }
                    }
                }

                if (commandExtension != null)
                {
                    // A separator is added only at a change of owning extension before a labelled
                    // item.
                    if (previousExtension != null && !object.ReferenceEquals(previousExtension, commandExtension)
                        && !string.IsNullOrEmpty(displayCommandItem.Label))
                    {
                        tempResult.Add(new AUICommandItem("", "", "", "", true, true, true));
                    }
                    tempResult.Add(displayCommandItem);
                    previousExtension = commandExtension;
                }
            }

            // Elimina duplicados de separadores
            bool lastCommandIsSeparator = false;
            // Runs of consecutive empty-label items collapse to one.
            foreach (AUICommandItem m in tempResult)
            {
                if (string.IsNullOrEmpty(m.Label))
                {
                    if (lastCommandIsSeparator)
                    {
                        continue;
                    }
                    
                    lastCommandIsSeparator = true;
                }
                else
                {
                    lastCommandIsSeparator = false;
                }

                tempmenu.Add(m);
            }

            // return the menuitems
            if (tempmenu.Count > 0)
            {
                // Null is returned instead of an empty menu.
                return tempmenu;
            }
            return null;
        }

        /// <summary>
        /// Obtain a list of all ICommandManager extensions and ask them for their commands
        /// </summary>
        /// <param name="column">The column the commands are requested for</param>
        /// <param name="context">Collection of extra info. Example: m.targetRepositoryItem - target Repository Item</param>
        /// <returns></returns>
        public AUICommandItemList GetCommandItems(ECSession session,
            AUIColumn column, IExtendedParameters context)
        {
            // The column overload merges registered and shared extensions the same way but applies
            // no priority sorting or ownership tracking.
            if (m_extensionsColumns == null || m_extensionsColumns.Count == 0)
            {
                return null;
            }

            // Obtain all extensions
            Dictionary<string, IAUIColumnCommandManagerExtension> availableExtensions
                = new Dictionary<string, IAUIColumnCommandManagerExtension>();

            // Load standand extensions
            foreach (IAUIColumnCommandManagerExtension extension in m_extensionsColumns)
            {
                // Keyed by ToString text with the first one seen kept; registered extensions are
                // added before shared ones.
                if (!availableExtensions.ContainsKey(extension.ToString()))
                {
                    availableExtensions[extension.ToString()] = extension;
                }
            }

            // Get shared implementations
            IAUIColumnCommandManagerExtension[] sharedExtensions =
                ExtensionDirectory.GetSharedImplementationsOf(typeof(IAUIColumnCommandManagerExtension))
                as IAUIColumnCommandManagerExtension[];

            // A null result from the as cast leaves only the registered column extensions.
            if (sharedExtensions != null && sharedExtensions.Length > 0)
            {
                foreach (IAUIColumnCommandManagerExtension extension in sharedExtensions)
                {
                    if (!availableExtensions.ContainsKey(extension.ToString()))
                    {
                        availableExtensions[extension.ToString()] = extension;
                    }
                }
            }

            // Create new list to append all commands
            AUICommandItemList tempmenu = new AUICommandItemList("ContextMenu", "");

            // joins all
            foreach (var item in availableExtensions)
            {
                // Groups follow the enumeration order of availableExtensions, and each group keeps
                // the item order its extension returned.
                AUICommandItemList extensionMenu = item.Value.GetCommandItems(session, column, context);
                if (extensionMenu != null && extensionMenu.Count > 0)
                {
                    tempmenu.AddRange(extensionMenu);
                    // A separator is appended after every non-empty group; the trailing one is
                    // removed below.
                    tempmenu.Add(new AUICommandItem("", "", "", "", true, true, true));
                }
            }

            // return the menuitems
            if (tempmenu.Count > 1)
            {
                // remove last separator
                tempmenu.RemoveAt(tempmenu.Count - 1);
                // Count is either 0 or at least 2 at the check above, since each contributing
                // extension adds at least one item plus a separator. For example, groups of 2 and
                // 3 items give 7 entries, then 6 after the last separator is removed.
                return tempmenu;
            }
            return null;
        }
    }
}
