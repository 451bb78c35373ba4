namespace RENRALIO.EC.Persistence.Query
{
    using RENRALIO.CCLObj.Instance;

    /// <summary>Decides which logical operator applies where the operators before and after a criterion differ</summary>
    public delegate LogicalOperator ResolveOperatorConflictHandler(WhereCriteria criteria, int index, LogicalOperator beforeOp, LogicalOperator nextOp);

    /// <summary>Evaluates a where-criterion against an instance of a model</summary>
    public delegate bool WhereCriterionEvaluationHandler(ICCLInstance instance, IECModel model);
}
