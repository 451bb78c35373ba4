/*
 * Declares a source of command items for a single display item, given a session and context.
 */
using RENRALIO;
using RENRALIO.Collections;
using RENRALIO.ECSystem.Session;

namespace RENRALIO.EC.AbstractUI
{
    public interface IAUICommandManagerExtension
    {
        AUICommandItemList GetCommandItems(ECSession session, AUIDisplayItem displayItem, IExtendedParameters context);
    }
} 
