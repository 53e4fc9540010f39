// Stand-in for the GameAnalytics Unity SDK (GameAnalyticsSDK.Wrapper): turns custom fields into the JSON text the SDK
// sends (through Newtonsoft.Json).
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GameAnalyticsSDK.Wrapper
{
    public static class GA_Wrapper
    {
        public static string DictionaryToJsonString(IDictionary<string, object> dict) => JsonConvert.SerializeObject(dict);
    }
}
