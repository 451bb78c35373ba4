/*
 * Declares a source of command items for a column, given a session and context parameters.
 */
using RENRALIO;
using RENRALIO.Collections;
using RENRALIO.ECSystem.Session;

namespace RENRALIO.EC.AbstractUI
{
    public interface IAUIColumnCommandManagerExtension
    {
        AUICommandItemList GetCommandItems(ECSession session, AUIColumn column, IExtendedParameters context);
    }
} 
