
/*
 * Sort orders and auto-select criteria for duplicates. Both enums number from 0, with
 * SizeDescending and OldestCreated first.
 */
namespace GUI.Win.Model
{
    public enum DuplicatesSortOrder
    {
        SizeDescending,
        SizeAscending,
        ModifiedDescending,
        ModifiedAscending,
        FileType
    }

    public enum DuplicatesAutoSelectCriteria
    {
        OldestCreated,
        NewestCreated,
        OldestModified,
        NewestModified
    }
}
