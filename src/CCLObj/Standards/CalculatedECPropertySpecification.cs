namespace RENRALIO.CCLObj.Standards
{
    /// <summary>
    /// The standard custom attribute marking a property whose value is calculated from an
    /// expression over the other values of its instance, held in the attribute's "ECExpression"
    /// property. The name of this class is the name of the attribute's class.
    /// </summary>
    public class CalculatedECPropertySpecification
    {
        /// <summary>
        /// The property of the attribute holding the expression.
        /// </summary>
        internal const string ECEXPRESSION = "ECExpression";
    }
}
