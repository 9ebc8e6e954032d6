// Stand-in for the Facebook SDK for Unity (Facebook.Unity), written for this project: not the real SDK.
// Result interfaces with the members the game reads, and the one plain class behind them all.

using System.Collections.Generic;

namespace Facebook.Unity
{
    /// <summary>What every FB call answers with.</summary>
    public interface IResult
    {
        /// <summary>Error text, or null when the call succeeded (a cancel is not an error).</summary>
        string Error { get; }

        /// <summary>True when the user backed out of the dialog or login.</summary>
        bool Cancelled { get; }

        /// <summary>The answer as JSON text.</summary>
        string RawResult { get; }

        /// <summary>RawResult parsed into a dictionary (MiniJSON style values).</summary>
        IDictionary<string, object> ResultDictionary { get; }
    }

    /// <summary>Result of FB.LogInWithReadPermissions.</summary>
    public interface ILoginResult : IResult
    {
    }

    /// <summary>Result of FB.API.</summary>
    public interface IGraphResult : IResult
    {
    }

    /// <summary>Result of FB.AppRequest.</summary>
    public interface IAppRequestResult : IResult
    {
        /// <summary>Id of the request that was sent, or null.</summary>
        string RequestID { get; }

        /// <summary>Ids of the recipients the request went to (empty when none).</summary>
        IEnumerable<string> To { get; }
    }

    /// <summary>Result of FB.ShareLink.</summary>
    public interface IShareResult : IResult
    {
    }

    /// <summary>Result of FB.Mobile.AppInvite.</summary>
    public interface IAppInviteResult : IResult
    {
    }

    /// <summary>The stand-in's single result type; it answers as whichever interface was asked for.</summary>
    internal sealed class StandInResult : ILoginResult, IGraphResult, IAppRequestResult, IShareResult, IAppInviteResult
    {
        public string Error { get; private set; }
        public bool Cancelled { get; private set; }
        public string RawResult { get; private set; }
        public IDictionary<string, object> ResultDictionary { get; private set; }
        public string RequestID { get; private set; }
        public IEnumerable<string> To { get; private set; }

        private StandInResult()
        {
            To = new List<string>();
        }

        /// <summary>A successful answer whose JSON is built from the given object.</summary>
        public static StandInResult Success(object body)
        {
            var result = new StandInResult();
            result.SetBody(body);
            return result;
        }

        /// <summary>The user backed out: Cancelled true, no error.</summary>
        public static StandInResult Cancel()
        {
            var result = new StandInResult();
            result.Cancelled = true;
            result.SetBody(new Dictionary<string, object> { { "cancelled", true } });
            return result;
        }

        /// <summary>A failed answer: Error set, RawResult holds the error as Graph does.</summary>
        public static StandInResult Failure(string message)
        {
            var result = new StandInResult();
            result.Error = message;
            result.SetBody(new Dictionary<string, object>
            {
                { "error", new Dictionary<string, object> { { "message", message }, { "type", "StandInException" } } },
            });
            return result;
        }

        /// <summary>A successful app request sent to the given ids.</summary>
        public static StandInResult Request(string requestId, List<string> to)
        {
            var result = Success(new Dictionary<string, object> { { "request", requestId }, { "to", to } });
            result.RequestID = requestId;
            result.To = to;
            return result;
        }

        private void SetBody(object body)
        {
            RawResult = Newtonsoft.Json.JsonConvert.SerializeObject(body);
            ResultDictionary = Facebook.MiniJSON.Json.Deserialize(RawResult) as Dictionary<string, object>;
        }
    }
}
