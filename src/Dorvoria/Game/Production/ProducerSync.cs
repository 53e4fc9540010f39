/*
 * Mirrors a producer between server and clients: the getters read the local producer, while the
 * setters, AddRecipeAmount and TakeItems send commands that act on the producer once
 * ValidateCommand admits the sender. GetVersion raises the version whenever its cached snapshot
 * differs from the producer. Serialize then writes the state, and clients read it in Deserialize
 * and hand it to the producer as view data. Serialize and Deserialize must keep the same field
 * order.
 */
using UnityEngine;
using UnityEngine.Networking;

/// <summary>Synchronizes a producer's state to the clients and carries the players' commands to the server.</summary>
public class ProducerSync : NetworkStateComponent
{
    [NotNull, SerializeField] private Producer m_producer;
    [SerializeField] private ActiveUsers m_activeUsers;

    /// <summary>
    /// Snapshot of the values GetVersion last compared; only GetVersion reads and writes them.
    /// </summary>
    private Recipe m_recipe;
    private int m_stored, m_loaded, m_queue;
    private bool m_running;
    private ProducerState m_state;
    private float m_progressPerSecond;

    public Recipe ActiveRecipe => m_producer.ActiveRecipe;
    public float Progress => m_producer.Progress;
    public ProducerState State => m_producer.State;
    public int StoredItemAmount => m_producer.StoredItemCount;
    public bool CanPause => m_producer.CanPause;

    public bool IsRunning
    {
        get => m_producer.IsRunning;
        set => m_cmdSetRunning.CallCommand(this, value);
    }

    public int QueueSize
    {
        get => m_producer.QueueSize;
        set => m_cmdSetQueue.CallCommand(this, value);
    }

    protected override void Reset()
    {
        base.Reset();
        // Fills both references from components on the same object; m_activeUsers may stay null,
        // which ValidateCommand and GetPriority treat as no user restriction.
        TryGetComponent(out m_producer);
        TryGetComponent(out m_activeUsers);
    }

    /// <summary>Queues the recipe: adds to the queue when it is the active one, else makes it active with the amount.</summary>
    public void AddRecipeAmount(Recipe recipe, int amount) => m_cmdAddRecipe.CallCommand(this, recipe, amount);

    public void TakeItems(GameObject user) => m_cmdTakeItems.CallCommand(this);

    public override bool ValidateCommand(NetworkConnection sender, int cmdHash)
    {
        // With no ActiveUsers component every sender is admitted; otherwise the player issuing the
        // command must be an active user.
        return m_activeUsers == null || m_activeUsers.IsActiveUser(CommandContext.Player, ValidationFlags.None);
    }

    private void OnCmdAddRecipe(Recipe recipe, int amount)
    {
        // Marked before the early returns, so the sender gets the state again even when the
        // command changes nothing.
        MarkClientDirty(CommandContext.Sender);
        if (recipe == null || !m_producer.IsQueueable(recipe))
            return;
        // The same recipe with a queue size of at least zero only grows the queue, e.g. 3 plus 2
        // gives 5.
        if (m_producer.ActiveRecipe == recipe && m_producer.QueueSize >= 0)
            m_producer.QueueSize += amount;
        else
        {
            // Switching recipes first hands the stored products to the commanding player; if any
            // remain, the switch is dropped and the old recipe stays.
            m_producer.TakeItems(CommandContext.Player);
            if (m_producer.StoredItemCount > 0)
                return;
            m_producer.ActiveRecipe = recipe;
            m_producer.QueueSize = amount;
        }
    }

    protected override int GetVersion()
    {
        var p = m_producer;
        // This is 1 only while progress lies strictly between 0 and 1, else 0, so steady progress
        // from 0.3 to 0.6 raises no version, while starting or finishing does.
        float progressPerSecond = p.Progress > 0 && p.Progress < 1 ? 1 : 0;
        if (m_recipe != p.ActiveRecipe || m_stored != p.StoredItemCount || m_loaded != p.LoadedInputAmount || m_queue != p.QueueSize || m_running != p.IsRunning || m_state != p.State || m_progressPerSecond != progressPerSecond)
        {
            m_recipe = p.ActiveRecipe;
            m_stored = p.StoredItemCount;
            m_loaded = p.LoadedInputAmount;
            m_queue = p.QueueSize;
            m_running = p.IsRunning;
            m_state = p.State;
            m_progressPerSecond = progressPerSecond;
            CurrentVersion++;
        }
        return CurrentVersion;
    }

    protected override float GetPriority(int clientConnectionId, GameObject player, Vector3 playerPosition)
    {
        // Active users of this producer get the highest priority, and every other player gets 1.
        return m_activeUsers != null && m_activeUsers.Contains(player) ? float.MaxValue : 1f;
    }

    protected override bool Serialize(int clientConnectionId, NetworkWriter writer, int availableSpace, ref ServerCustomData customData)
    {
        // With fewer than 32 bytes of room nothing is written and false is returned.
        if (availableSpace < 32)
            return false;
        writer.SerializeDefinition(m_producer.ActiveRecipe);
        writer.WritePackedUInt32((uint)m_producer.StoredItemCount);
        writer.WritePackedUInt32((uint)m_producer.LoadedInputAmount);
        // Offset by one so a queue size of -1 travels as unsigned 0; Deserialize subtracts the one
        // again.
        writer.WritePackedUInt32((uint)(m_producer.QueueSize + 1));
        writer.WriteBool(m_producer.IsRunning);
        writer.WriteByte((byte)m_producer.State);
        writer.WriteFloat(m_producer.Progress);
        return true;
    }

    protected override void Deserialize(NetworkReader reader)
    {
        var recipe = (Recipe)reader.DeserializeDefinition();
        int stored = (int)reader.ReadPackedUInt32();
        int loaded = (int)reader.ReadPackedUInt32();
        int queue = (int)reader.ReadPackedUInt32() - 1;
        bool running = reader.ReadBool();
        var state = (ProducerState)reader.ReadByte();
        float progress = reader.ReadSingle();
        // Clients derive a rate of 1 / ProductionTime while in progress, e.g. 4 seconds gives 0.25
        // per second; the time is clamped to at least 0.01, which caps the rate at 100.
        m_producer.SetViewData(recipe, stored, loaded, queue, running, state, progress, progress > 0 && progress < 1 && recipe != null ? 1 / Mathf.Max(0.01f, recipe.ProductionTime) : 0);
    }

    /// <summary>
    /// Command handlers shared by all instances; each receives the component the command targets.
    /// </summary>
    static readonly CommandCall<ProducerSync, bool> m_cmdSetRunning = new CommandCall<ProducerSync, bool>((comp, data) => { comp.MarkClientDirty(CommandContext.Sender); comp.m_producer.IsRunning = data; });
    static readonly CommandCall<ProducerSync, int> m_cmdSetQueue = new CommandCall<ProducerSync, int>((comp, data) => { comp.MarkClientDirty(CommandContext.Sender); comp.m_producer.QueueSize = data; });
    static readonly CommandCall<ProducerSync, Recipe, int> m_cmdAddRecipe = new CommandCall<ProducerSync, Recipe, int>((comp, data) => comp.OnCmdAddRecipe(data.Item1, data.Item2));
    static readonly CommandCall<ProducerSync> m_cmdTakeItems = new CommandCall<ProducerSync>((comp, data) => comp.m_producer.TakeItems(CommandContext.Player));
}
