/*
 * Reputation levels rising from None at zero to Platinum at four.
 */
namespace CPAMLib
{
    public enum ReputationLevel
    {
        None = 0,
        Bronze,
        Silver,
        Gold,
        Platinum
    }
}
