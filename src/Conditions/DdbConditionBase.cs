/*
 * Base for conditions that build a DynamoDB condition expression from an attribute's placeholders;
 * with the default placeholders the default update expression is SET #attributeName =
 * :attributeValue.
 */
using System;

namespace CaldeDor.Repositories.DynamoDB.Conditions
{
    public abstract class DdbConditionBase
    {
        protected internal abstract string GetConditionExpression(DdbAttribute ddbAttribute);

        protected internal virtual string GetUpdateExpression(DdbAttribute ddbAttribute)
        {
            if (ddbAttribute == null)
                throw new ArgumentNullException("ddbAttribute");

            return string.Format("SET {0} = {1}", ddbAttribute.AttributeNamePlaceholder, ddbAttribute.AttributeValuePlaceholder);
        }
    }
}
