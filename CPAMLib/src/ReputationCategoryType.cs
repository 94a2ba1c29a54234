/*
 * Reputation categories numbered from zero, with Unknown last at seven.
 */
namespace CPAMLib
{
    public enum ReputationCategoryType
    {
        Author=0,
        Authority,
        Debator,
        Editor,
        Enquirer,
        Organiser,
        Participant,
        Unknown                                     
    }
}
