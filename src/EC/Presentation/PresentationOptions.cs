#pragma warning disable 1591

using System.Collections.Generic;
using RENRALIO.ECSystem.Session;
using RENRALIO.EC.Presentation;

using RENRALIO.Collections;
using RENRALIO.EC.Persistence;

namespace RENRALIO.EC.Presentation
{
    /// <summary>
    /// Helper class to set common options for filtering what is shown in the viewer, among other things.
    /// </summary>
    /// <remarks>
    /// Each browser will differ in the level of support it provides for the different options available
    /// in the <see cref="Node.Options"/> fields.
    /// </remarks>
    public static class PresentationOptions
    {
        /// <summary>
        /// Returns true if the non-container nodes will be shown otherwise returns false
        /// </summary>
        /// <param name="extendedParameters"></param>
        /// <returns></returns>
        public static bool ShowNonContainerNodes(RENRALIO.Collections.IExtendedParameters extendedParameters)
        {
            // Only the presence of the key counts; its stored value is never read, so a stored
            // false still reads as true.
            return (extendedParameters != null && ((IReadAndRemoveNamedValues<object>)extendedParameters).ContainsKey(PresentationConstants.CONTEXT_NAVSERVICE_SHOW_NONCONTAINER_NODES));
        }

        /// <summary>
        /// Sets the extended parameters for non-container nodes
        /// </summary>
        /// <param name="extendedParameters"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool SetShowNonContainerNodes(RENRALIO.Collections.IExtendedParameters extendedParameters, bool value)
        {

            // Returns the earlier state; a null extendedParameters reads as false, so setting
            // false is a no-op and setting true throws.
            bool previous = ShowNonContainerNodes(extendedParameters);
            if (value == previous)
            {
                return previous;
            }

            if (value)
            {
                ((IAddAndSetNamedValues<object>)extendedParameters).Add(PresentationConstants.CONTEXT_NAVSERVICE_SHOW_NONCONTAINER_NODES, true);                       
            }
            else
            {
                ((IReadAndRemoveNamedValues<object>)extendedParameters).Remove(PresentationConstants.CONTEXT_NAVSERVICE_SHOW_NONCONTAINER_NODES);                       
            }

            return previous;

        }

    }
}
#pragma warning restore 1591
