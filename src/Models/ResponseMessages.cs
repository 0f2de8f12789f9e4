/*
 * Groups the fixed lowercase reply words as compile-time constants, so callers share one spelling.
 */
namespace Branevan.Models
{
    public static class ResponseMessages
    {
        public const string COMPLETED = "completed";
        public const string ERROR = "error";
        public const string ABORT = "abort";
        public const string SKIP = "skip";
        public const string OK = "ok";
    }
}
