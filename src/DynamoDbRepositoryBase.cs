/*
 * Declares an internal repository base class that has no members.
 */
namespace CaldeDor.Repositories.DynamoDB
{
    internal class DynamoDbRepositoryBase
    { }
}
