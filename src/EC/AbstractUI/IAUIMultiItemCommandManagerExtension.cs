/*
 * Declares a source of command items for a whole selection control rather than for one display
 * item.
 */
using RENRALIO;
using RENRALIO.Collections;
using RENRALIO.ECSystem.Session;

namespace RENRALIO.EC.AbstractUI
{
    public interface IAUIMultiItemCommandManagerExtension
    {
        AUICommandItemList GetCommandItems(ECSession session, IAUISelectionControl selectionControl, IExtendedParameters context);
    }
} 
