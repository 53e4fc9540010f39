/*
 * Base for quest tasks: UpdateProgress runs the subclass check inside a debugger event scope and
 * reports completion when it returns true.
 */
namespace Rock.Quests
{
    public abstract class Task : QuestBehaviour
    {
        protected abstract bool OnUpdateProgress();

        public bool UpdateProgress()
        {
            using (QuestDebuggerEvent.Begin(this))
            {
                if (OnUpdateProgress())
                {
                    QuestDebuggerEvent.TaskCompleted(this);
                    return true;
                }

                return false;
            }
        }
    }
}
