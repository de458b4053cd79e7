/*
 * Passes when the attribute is absent or its stored value is below the new one, so 5 may replace
 * 3.
 */
namespace CaldeDor.Repositories.DynamoDB.Conditions
{
    public sealed class GreaterThanCondition : DdbConditionBase
    {
        protected internal override string GetConditionExpression(DdbAttribute ddbAttribute)
        {
            return string.Format("attribute_not_exists({0}) OR {0} < {1}", ddbAttribute.AttributeNamePlaceholder, ddbAttribute.AttributeValuePlaceholder);
        }
    }
}
