// Part of the stand-in repository plug-in: the query builder's criterion on a property of the searched class.
using System;
using System.Globalization;
using RENRALIO.EC.AbstractUI;
using RENRALIO.EC.Persistence.Query;
using RENRALIO.ECSystem.Extensibility;

namespace StandInRepository
{
    /// <summary>
    /// The custom criterion the query builder attaches to an expression: it compares a property
    /// of the searched class with a value, a filter or another property, and reads as the
    /// property's label, the operator's name and the right side, e.g. "Rating GT 2 ". Like the
    /// text of the criteria themselves, the text ends with a space, so that the logical operator
    /// the builder appends stands apart from it. The class and the criterion are bound by the
    /// builder; the serialized form of the criterion holds neither.
    /// </summary>
    [ECExtension]
    [Serializable]
    public class PropertyPanelCriterion : StandInCustomCriterion
    {
        /// <summary>
        /// Gets the name the query builder asks for when it meets an expression.
        /// </summary>
        public override string Name
        {
            get { return "RENRALIO.EC.Controls.PropertyPanelCriterion"; }
        }

        /// <summary>
        /// Gets the text of the expression: the property's label, the operator's name and the
        /// right side, if the operator has one.
        /// </summary>
        public override string NaturalLanguage
        {
            get
            {
                Expression expression = (Expression)WhereCriterion;
                string text = expression.LeftSideProperty.DisplayLabel + " " + AUIQueryBuilder.RelationalOperatorToString(expression.Operator) + " ";

                FilterExpression filterExpression = expression as FilterExpression;
                PropertyExpression propertyExpression = expression as PropertyExpression;
                if (filterExpression != null)
                {
                    text += "\"" + filterExpression.Filter + "\" ";
                }
                else if (propertyExpression.RightSideProperty != null)
                {
                    text += propertyExpression.RightSideProperty.DisplayLabel + " ";
                }
                else if (propertyExpression.RightSideValue is string)
                {
                    text += "\"" + propertyExpression.RightSideValue + "\" ";
                }
                else if (propertyExpression.RightSideValue != null)
                {
                    text += Convert.ToString(propertyExpression.RightSideValue, CultureInfo.CurrentCulture) + " ";
                }
                return text;
            }
        }
    }
}
