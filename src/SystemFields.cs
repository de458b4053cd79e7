/*
 * Fixed attribute names for the identifier and audit fields, matching IDataPointEntity's ID,
 * creation and last-save properties.
 */
namespace CaldeDor.Repositories.DynamoDB
{
    public class SystemFields
    {
        public const string ID = @"ID";
        public const string CreatedDate = @"CREATEDDATE";
        public const string CreatedBy = @"CREATEDBY";
        public const string LastSavedDate = @"LASTSAVEDDATE";
        public const string LastSavedBy = @"LASTSAVEDBY";
    }
}
