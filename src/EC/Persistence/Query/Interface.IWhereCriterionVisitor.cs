namespace RENRALIO.EC.Persistence.Query
{
    /// <summary>Generic interface for a class visiting WhereCriterion</summary>
    public interface IWhereCriterionVisitor
    {
        /// <summary>Handles any unknown criteria that were not expected</summary>
        void CatchUnknown(WhereCriterion criterion);

        /// <summary>the visitor routine for WhereCriteria</summary>
        void VisitWhereCriteria(WhereCriteria whereCriteria);

        /// <summary>The visitor routine for RelatedCriterion</summary>
        void VisitRelatedCriterion(RelatedCriterion relatedCriterion);

        /// <summary>The visitor routine for CCLInstanceIdExpression</summary>
        void VisitInstanceIdExpression(CCLInstanceIdExpression ecInstanceIdExpression);
        
        /// <summary>The visitor routine for ECKeyExpression</summary>
        void VisitKeyExpression(ECKeyExpression ecKeyExpression);

        /// <summary>The visitor routine for MonikerExpression</summary>
        void VisitMonikerExpression(MonikerExpression monikerExpression);
        
        /// <summary>The visitor routine for ECSearchClauses</summary>
        void VisitExpression(Expression expression);

        /// <summary>Visitor routine for a SpatialPropertyAccessor</summary>
        void VisitSpatialPropertyAccessorExpression(SpatialPropertyAccessorExpression spatialPropertyAccessorExpression);

        /// <summary>The visitor routine for ECSpatialExpression</summary>
        void VisitSpatialExpression(SpatialExpression spatialExpression);
    }
}
