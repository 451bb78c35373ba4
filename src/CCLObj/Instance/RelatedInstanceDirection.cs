namespace RENRALIO.CCLObj.Instance
{
    /// <summary>
    /// The direction in which a relationship is followed from an instance to its related instances.
    /// </summary>
    public enum RelatedInstanceDirection
    {
        /// <summary>From the source of the relationship to its target: the related instance is the target.</summary>
        Forward = 1,

        /// <summary>From the target of the relationship to its source: the related instance is the source.</summary>
        Backward = 2,

        /// <summary>Both directions.</summary>
        Either = 3,

        /// <summary>The source end of a relationship class, as named by its strength direction.</summary>
        Source = 4
    }
}
