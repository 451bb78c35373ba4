/*
 * Declares a named query criterion bound to a class and a WhereCriterion, with natural-language
 * text and a query-update hook.
 */
using RENRALIO.CCLObj.Schema;
using RENRALIO.EC.Persistence.Query;

namespace RENRALIO.EC.AbstractUI
{
    public interface ICustomCriterion
    {
        string Name { get; }
        ICCLan Class { get; set; }
        WhereCriterion WhereCriterion { get; set; }
        string NaturalLanguage { get; }
        void OnUpdateQuery(WhereCriteria whereCriteria, WhereCriterion whereCriterion);
    }
}
