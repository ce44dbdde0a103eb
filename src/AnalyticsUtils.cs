/*
 * Flattens an event's parameter dictionary into name-to-text pairs, keeping only the entries a
 * filter accepts and rendering each value either as its bucketed text through ToString or its raw
 * text through ToUnbucketedString.
 */
using System;
using System.Collections.Generic;

public static class AnalyticsUtils
{
    public static Dictionary<string, string> SelectParamsAsBucketed(
        Dictionary<AnalyticsParameter, AnalyticsValue> paramDict,
        Func<AnalyticsParameter, AnalyticsValue, bool> filter)
    {
        return SelectParamsImpl(paramDict, filter, eventParamValue => eventParamValue.ToString());
    }

    public static Dictionary<string, string> SelectParamsAsUnbucketed(
        Dictionary<AnalyticsParameter, AnalyticsValue> paramDict,
        Func<AnalyticsParameter, AnalyticsValue, bool> filter)
    {
        return SelectParamsImpl(paramDict, filter, eventParamValue => eventParamValue.ToUnbucketedString());
    }

    /// <summary>
    /// The filter sees both the parameter and its value. When two parameters share a name, the
    /// indexer lets the later one overwrite the earlier instead of throwing. An empty input gives
    /// an empty result.
    /// </summary>
    private static Dictionary<string, string> SelectParamsImpl(
        Dictionary<AnalyticsParameter, AnalyticsValue> paramDict,
        Func<AnalyticsParameter, AnalyticsValue, bool> filter,
        Func<AnalyticsValue, string> valueToString)
    {
        Dictionary<string, string> result = new Dictionary<string, string>();
        foreach (KeyValuePair<AnalyticsParameter, AnalyticsValue> paramAndValue in paramDict) {
            if (filter(paramAndValue.Key, paramAndValue.Value)) {
                result[paramAndValue.Key.name] = valueToString(paramAndValue.Value);
            }
        }
        return result;
    }
}
