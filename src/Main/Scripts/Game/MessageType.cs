/*
 * Holds one nested enum, EndMatchResult, whose only member is Draft.
 */
namespace Common
{
    public static class MessageType
    {
        public enum EndMatchResult
        {
            Draft
        }
    }
}
