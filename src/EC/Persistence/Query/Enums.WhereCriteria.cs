namespace RENRALIO.EC.Persistence.Query
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Xml.Serialization;

    /// <summary>Describes the possible relational operators found inside a ECSearchClause expressed in the EC Querying API  </summary>
    [Serializable]
    public enum RelationalOperator
    {
        /// <summary>The IN SQL operator</summary>
        IN,

        /// <summary>The greater-than operator</summary>
        GT,

        /// <summary>The greater-than-or-equal-to operator</summary>
        GTEQ,

        /// <summary>The less-than operator</summary>
        LT,

        /// <summary>The less-than-or-equal-to operator</summary>
        LTEQ,

        /// <summary>The equal-to operator</summary>
        EQ,

        /// <summary>The not-equal-to operator</summary>
        NE,

        /// <summary>The SQL LIKE operator</summary>
        LIKE,

        /// <summary>
        /// Sits between LIKE and NOTLIKE, so removing or moving it would shift the int values of
        /// every later operator.
        /// </summary>
        X,

        /// <summary>The SQL NOT-LIKE operator</summary>
        NOTLIKE,

        /// <summary>The SQL NOT-IN operator</summary>
        NOTIN,

        /// <summary>The 'starts-with' operator used by regular expression serializers.  This operator is actually
        /// serialized in terms of the '=' with a surrounding right-side of '%'.  The service can treat this operator
        /// as a special token that has a modified behavior, but generally since it has already been wraped with '%%',
        /// the LIKE operator is appropriate.
        /// </summary>
        STARTSWITH,

        /// <summary>The 'ends-with' operator used by regular expression serializers.  This operator is actually
        /// serialized in terms of the '=' with a surrounding right-side of '%'.  The service can treat this operator
        /// as a special token that has a modified behavior, but generally since it has already been wraped with '%%',
        /// the LIKE operator is appropriate.
        /// </summary>
        ENDSWITH,

        /// <summary>The 'contains' operator.  This operator is actually
        /// serialized in terms of the '=' with a surrounding right-side of '%'.  The service can treat this operator
        /// as a special token that has a modified behavior, but generally since it has already been wraped with '%%',
        /// the LIKE operator is appropriate.  This could be an operator requesting the librarian ILib::FindInLib grunt 
        /// for case-insensitive CONTAINS behavior.
        /// </summary>
        CONTAINS,

        /// <summary>The 'contains-whole-word' operator.  This operator is actually
        /// serialized in terms of the '=' with a surrounding right-side of '%'.  This operator is used by regular expression
        /// serializers to do rewrite behaviors.  For instance, in cases where it would be cumbersome to embed '\b' zero-width
        /// word start/end patterns with the right string, these serializers could put a word in quotes and use this operator
        /// to signal that the provider should embed the regular expression expansion in the location of %'s.
        /// </summary>
        CONTAINSWHOLEWORD,

        /// <summary>The 'matches-regex' operator that requests matches-regex behavior from the librarian's FindInLib
        /// grunt.</summary>
        MATCHESREGEX,

        /// <summary>The unary operator returning true if the operand's value is null</summary>
        ISNULL,

        /// <summary>The unary operator returning true if the operand's value is not-null</summary>
        ISNOTNULL,
    };

    /// <summary>
    /// The spatial predicates, matching the SQL spatial operators of the same names.
    /// </summary>
    [Serializable]
    public enum SpatialOperator
    {
        /// <summary>The SQL-Spatial Contains operator</summary>
        Contains,

        /// <summary>The SQL-Spatial Crosses operator</summary>
        Crosses,

        /// <summary>The SQL-Spatial Disjoint operator</summary>
        Disjoint,

        /// <summary>The SQL-Spatial Equals operator</summary>
        Equals,

        /// <summary>The SQL-Spatial Intersects operator</summary>
        Intersects,

        /// <summary>The SQL-Spatial Overlaps operator</summary>
        Overlaps,

        /// <summary>The SQL-Spatial Relate operator</summary>
        Relate,

        /// <summary>The SQL-Spatial Touches operator</summary>
        Touches,

        /// <summary>The SQL-Spatial Within operator</summary>
        Within
    }

    /// <summary>Specifies the way that LogicalOperators take precedent over each other, both effective and implicitly </summary>
    [Serializable]
    public enum LogicalOperator
    {
        /// <summary> Represents the "AND" logical operator</summary>
        AND,

        /// <summary> Represents the "OR" logical operator</summary>
        OR
    }
}
