/*
 * Exposes the selected display items and their count, and selects the items for given ICCLInstance
 * objects.
 */
using System.Collections.Generic;
using RENRALIO.CCLObj.Instance;

namespace RENRALIO.EC.AbstractUI
{
    public interface IAUISelectionControl
    {
        IEnumerable<AUIDisplayItem> SelectedDisplayItems { get; }
        int SelectedDisplayItemsCount { get; }
        void SelectICCLInstances(IEnumerable<ICCLInstance> instances);
    }
} 
