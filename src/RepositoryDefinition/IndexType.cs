/*
 * Bit flags naming the key parts an index has; Hash | Range is 3 for a composite key.
 */
using System;

namespace CaldeDor.Repositories.DynamoDB.RepositoryDefinition
{
    [Flags]
    public enum IndexType
    {
        Unspecified = 0,
        Hash = 1,
        Range = 2,
    }
}
