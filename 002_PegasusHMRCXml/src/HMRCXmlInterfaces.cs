using System;

namespace Pegasus.HMRCXmlInterfaces
{
    /// <summary>
    /// Named string settings that steer the library.
    /// </summary>
    public interface IApiControl
    {
        string GetOverride(string name);
    }

    public interface IPayeDps
    {
        IResult DeleteToken(string ggUsername);
        IResult DpsQuery(string ggUsername, string ggPassword, string entity, string dataType, string fromIndex, string fromDate);
        IResult DpsRetrieve(string ggUsername, string ggPassword, string entity, string dataType, string fromIndex, string fromDate);
    }

    public enum ResponseType
    {
        OK,
        ClientProblem,
        InternalProblem,
        AuthenticationProblem,
        AuthorizationProblem,
        ServiceUnavailable
    }

    public interface IResult
    {
        int ResponseCode { get; set; }
        ResponseType ResponseType { get; set; }
        bool Success { get; set; }
        string Message { get; set; }
    }

    public class Result : IResult
    {
        public int ResponseCode { get; set; }
        public ResponseType ResponseType { get; set; }
        public bool Success { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// Handed in by the library's caller: keeps sign-in tokens between calls.
    /// </summary>
    public interface IHostStorage
    {
        /// <summary>The stored token for the identity, or null.</summary>
        PersistableToken GetToken(string identity);
        void SaveToken(PersistableToken token);
        void DeleteToken(string identity);
    }

    /// <summary>
    /// Handed in by the library's caller: receives the library's log lines.
    /// </summary>
    public interface IHostLogging
    {
        void LogInfo(string action, string message);
        void LogError(string action, string message, string detail);
    }

    public class PersistableToken
    {
        public string Identity { get; set; }
        /// <summary>A hash of the password the token was issued for, never the password.</summary>
        public string GGPassword { get; set; }
        public DateTime IssuedAt { get; set; }
        public string Content { get; set; }
    }
}
