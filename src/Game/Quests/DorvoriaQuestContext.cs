/*
 * Static shortcuts to the shared quest scene binding and the current player binding.
 */
namespace Rock.Quests
{
    public static class DorvoriaQuestContext
    {
        public static QuestSceneBinding SceneBinding => QuestSceneBinding.Instance;
        public static QuestPlayerBinding PlayerBinding => QuestPlayerBinding.Current;
    }
}
