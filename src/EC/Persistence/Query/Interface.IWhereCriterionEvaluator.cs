namespace RENRALIO.EC.Persistence.Query
{
    /// <summary>Generic interface for a class evaluating WhereCriterion</summary>
    /// <typeparam name="TResult">The result the evaluator is expected to return</typeparam>
    public interface IWhereCriterionEvaluator<TResult>
    {
        /// <summary>Handles any unknown criteria that were not expected</summary>
        TResult CatchUnknown(WhereCriterion criterion);

        /// <summary>The evaluation routine for WhereCriteria</summary>
        TResult EvaluateWhereCriteria(WhereCriteria whereCriteria);

        /// <summary>The evaluation routine for RelatedCriterion</summary>
        TResult EvaluateRelatedCriterion(RelatedCriterion relatedCriterion);

        /// <summary>The evaluation routine for CCLInstanceIdExpression</summary>
        TResult EvaluateInstanceIdExpression(CCLInstanceIdExpression ecInstanceIdExpression);

        /// <summary>The evaluation routine for ECKeyExpression</summary>
        TResult EvaluateKeyExpression(ECKeyExpression ecKeyExpression);

        /// <summary>The evaluation routine for MonikerExpression</summary>
        TResult EvaluateMonikerExpression(MonikerExpression monikerExpression);

        /// <summary>The evaluation routine for ECSearchClauses</summary>
        TResult EvaluateExpression(Expression expression);

        /// <summary>The evaluation routine for a SpatialPropertyAccessor</summary>
        TResult EvaluateSpatialPropertyAccessorExpression(SpatialPropertyAccessorExpression spatialPropertyAccessorExpression);

        /// <summary>The evaluation routine for ECSpatialExpression</summary>
        TResult EvaluateSpatialExpression(SpatialExpression spatialExpression);
    }
}
