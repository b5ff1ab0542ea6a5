/*
 * Result of an app link, exposing its URL, target URL, ref and extra values.
 */
namespace Facebook.Unity
{
    using System.Collections.Generic;

    public interface IAppLinkResult : IResult
    {
        IDictionary<string, object> Extras { get; }

        string Ref { get; }

        string TargetUrl { get; }

        string Url { get; }
    }
}
