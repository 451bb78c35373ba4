// Part of the stand-in repository plug-in: the query builder's criterion on the instances related to the searched ones.
using System;
using RENRALIO.CCLObj.Schema;
using RENRALIO.EC.AbstractUI;
using RENRALIO.EC.Persistence.Query;
using RENRALIO.ECSystem.Extensibility;

namespace StandInRepository
{
    /// <summary>
    /// The custom criterion the query builder attaches to a related criterion: it asks for
    /// instances related through a relationship to instances of a class that satisfy the related
    /// criteria, and reads as the relationship's role label and the related class's label,
    /// followed by the related criteria in a group, e.g. "DocumentDescribesEquipment Equipment
    /// ( Tag EQ "P-101" ) ". The class and the criterion are bound by the builder; the serialized
    /// form of the criterion holds neither.
    /// </summary>
    [ECExtension]
    [Serializable]
    public class RelationshipCustomCriterion : StandInCustomCriterion
    {
        /// <summary>
        /// Gets the name the query builder asks for when it meets a related criterion.
        /// </summary>
        public override string Name
        {
            get { return "RENRALIO.EC.Controls.RelationshipCustomCriterion"; }
        }

        /// <summary>
        /// Gets the text of the related criterion: the role label, the related class and, in a
        /// group, the text of the related criteria if there are any.
        /// </summary>
        public override string NaturalLanguage
        {
            get
            {
                RelatedCriterion relatedCriterion = (RelatedCriterion)WhereCriterion;
                QueryRelatedClassSpecifier specifier = relatedCriterion.RelatedClassSpecifier;
                string text = CCLRelationshipClass.GetRoleLabel(specifier.RelationshipClass, specifier.RelatedDirection) + " " + specifier.RelatedClass.DisplayLabel + " ";
                if (relatedCriterion.RelatedWhereCriteria.Count > 0)
                {
                    text += AUIQueryBuilder.BeginGroupString + " "
                        + AUIQueryBuilder.GetNaturalLanguageEx(specifier.RelatedClass, relatedCriterion.RelatedWhereCriteria)
                        + AUIQueryBuilder.EndGroupString + " ";
                }
                return text;
            }
        }
    }
}
