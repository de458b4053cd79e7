/*
 * Pairs one DynamoDB attribute name and value with a condition object, and converts the value to
 * an AttributeValue as soon as it is built. The condition produces the condition and update
 * expressions by reading this attribute's placeholders through GetConditionExpression and
 * GetUpdateExpression, so the attribute and its condition act as one unit.
 */
using Amazon.DynamoDBv2.Model;

namespace CaldeDor.Repositories.DynamoDB.Conditions
{
    public sealed class DdbAttribute
    {
        private readonly string _attributeName;

        private readonly string _attributeNamePlaceholder;
        private readonly string _attributeValuePlaceholder;

        private readonly object _value;
        private readonly AttributeValue _attributeValue;

        private readonly DdbConditionBase _condition;

        /// <summary>
        /// Uses the fixed placeholders #attributeName and :attributeValue; to combine several
        /// attributes in one request, use the other constructor so each attribute gets its own
        /// placeholders.
        /// </summary>
        public DdbAttribute(string attributeName, DdbConditionBase condition, object value)
            : this(attributeName, "#attributeName", ":attributeValue", condition, value)
        {
        }

        public DdbAttribute(string attributeName, string attributeNamePlaceholder, string attributeValuePlaceholder, DdbConditionBase condition, object value)
        {
            _attributeName = attributeName;

            _attributeNamePlaceholder = attributeNamePlaceholder;
            _attributeValuePlaceholder = attributeValuePlaceholder;

            _value = value;
            // Conversion runs here, so a null value throws ArgumentNullException and an empty
            // string throws DynamoDbRepositoryException while the attribute is being built.
            _attributeValue = DataExtentions.CreateAttributeValue(value);

            _condition = condition;
        }

        public string AttributeName
        {
            get { return _attributeName; }
        }

        public string AttributeNamePlaceholder
        {
            get { return _attributeNamePlaceholder; }
        }

        public string AttributeValuePlaceholder
        {
            get { return _attributeValuePlaceholder; }
        }

        public object Value
        {
            get { return _value; }
        }

        public AttributeValue AttributeValue
        {
            get { return _attributeValue; }
        }

        public DdbConditionBase Condition
        {
            get { return _condition; }
        }

        public string GetConditionExpression()
        {
            return Condition.GetConditionExpression(this);
        }

        public string GetUpdateExpression()
        {
            return Condition.GetUpdateExpression(this);
        }
    }
}
