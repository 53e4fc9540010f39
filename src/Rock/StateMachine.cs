namespace Rock
{
    /// <summary>State machine of an owner: the current state is a method called with the owner on each update.</summary>
    public class StateMachine<TOwner>
    {
        public delegate void State(TOwner owner);

        private readonly TOwner m_owner;

        public State Current { get; private set; }

        public StateMachine(TOwner owner) => m_owner = owner;

        public void Update() => Current?.Invoke(m_owner);
    }
}
