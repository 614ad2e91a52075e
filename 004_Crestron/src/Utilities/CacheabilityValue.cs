/*
 * Defines three cacheability values: Public (0), Private (1) and NoCache (2).
 */
namespace Crestron.Utilities
{
    public enum CacheabilityValue
    {
        Public,
        Private,
        NoCache
    }
}
