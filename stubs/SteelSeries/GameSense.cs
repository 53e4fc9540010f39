// Stand-in for SteelSeries GameSense (SteelSeries.GameSense): no SteelSeries Engine and no device here, so events are dropped.
namespace SteelSeries.GameSense
{
    public static class GameSense
    {
        public static void SendEvent(string eventName, int value) { }
    }
}
