/*
 * Passes only when the item lacks the attribute, so a write cannot overwrite an existing value.
 */
namespace CaldeDor.Repositories.DynamoDB.Conditions
{
    public class IsNullCondition : DdbConditionBase
    {
        protected internal override string GetConditionExpression(DdbAttribute ddbAttribute)
        {
            return string.Format("attribute_not_exists({0})", ddbAttribute.AttributeNamePlaceholder);
        }
    }
}
