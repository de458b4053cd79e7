/*
 * Passes when the attribute is absent or its stored value exceeds the new one, so 3 may replace 5.
 */
namespace CaldeDor.Repositories.DynamoDB.Conditions
{
    public sealed class LessThanCondition : DdbConditionBase
    {
        protected internal override string GetConditionExpression(DdbAttribute ddbAttribute)
        {
            return string.Format("attribute_not_exists({0}) OR {0} > {1}", ddbAttribute.AttributeNamePlaceholder, ddbAttribute.AttributeValuePlaceholder);
        }
    }
}
