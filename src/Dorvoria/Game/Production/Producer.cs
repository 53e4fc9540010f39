/*
 * Runs production on the server and mirrors it on clients. Each frame the server pushes output and
 * advances progress while PreProcess allows it. When progress reaches one and an output can be
 * created, the server announces the recipe and counts the queue down. Clients only extrapolate
 * progress from the last state received through SetViewData. Subclasses supply inventories, input
 * loading and output creation through the abstract members. On the server a death drops any stored
 * outputs in a crate, and Save and Load carry the recipe, progress, queue size and pause state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>A station producing the active recipe as many times as queued (-1 is endless); clients get its state through <see cref="SetViewData"/>.</summary>
public abstract class Producer : NetworkBehaviour
{
    /// <summary>Raised for every recipe produced by any producer.</summary>
    public static event Action<RecipeProducedEvent> RecipeProduced;

    [SerializeField, Tooltip("Categories of the recipes this producer manufactures")]
    private RecipeCategory[] m_categories = EmptyArray<RecipeCategory>.Value;
    [SerializeField, Tooltip("Grouping of the recipes in the producer's window")]
    private RecipeGrouping m_grouping;
    [SerializeField, Tooltip("Production speed multiplier")]
    private float m_speed = 1;
    [SerializeField, Tooltip("Production can be paused by the players")]
    private bool m_canPause = true;
    [SerializeField]
    private GameObjectEvents m_events;

    private Recipe m_activeRecipe;
    private int m_queueSize;
    private float m_progress;
    private bool m_isRunning = true;
    private int m_storedItemCount;
    private bool m_inputsLoaded;
    private ProducerState m_state;
    private EventSubscriber<DeathEvent> m_death;
    private static readonly List<InventoryItem> m_dropItems = new List<InventoryItem>(8);

    /// <summary>Progress per second of the running production, as the clients see it.</summary>
    protected float m_viewProgressPerSecond;

    public ArrayReader<RecipeCategory> Categories => m_categories;
    public IRecipeGrouping Grouping => m_grouping;
    public bool CanPause => m_canPause;
    public ProducerState State => m_state;
    public float Progress => m_progress;
    public bool InputsLoaded => m_inputsLoaded;
    public virtual int LoadedInputAmount => m_inputsLoaded ? 1 : 0;
    /// <summary>Outputs are kept in the producer until taken (see <see cref="TakeItems"/>).</summary>
    public virtual bool UsesInternalStorage => false;
    protected bool InputsMissing => ActiveRecipe != null && !HasInputs(ActiveRecipe);
    protected abstract ProducerTexts Texts { get; }

    public Recipe ActiveRecipe
    {
        get => m_activeRecipe;
        set
        {
            // Changing the recipe resets progress; assigning the same recipe again keeps it.
            if (m_activeRecipe != value)
            {
                m_activeRecipe = value;
                m_progress = 0;
            }
        }
    }

    public int QueueSize
    {
        get => m_queueSize;
        // Any negative value acts as endless: PreProcess only stops at zero, and Complete only
        // counts down positive sizes.
        set => m_queueSize = value;
    }

    public bool IsRunning
    {
        get => m_isRunning;
        // A producer that cannot pause is always running: false is ignored when m_canPause is off.
        set => m_isRunning = value || !m_canPause;
    }

    public int StoredItemCount
    {
        get => m_storedItemCount;
        // Clamped at zero, so subtracting more than is stored leaves zero.
        set => m_storedItemCount = Math.Max(0, value);
    }

    protected virtual void Awake()
    {
        // Falls back to the events on this object or a parent; with none found, the death
        // subscription is never made.
        if (m_events == null)
            m_events = GetComponentInParent<GameObjectEvents>();
        if (m_events != null)
        {
            m_death.Init(m_events, OnDeathEvent);
            m_death.Subscribe();
        }
    }

    private void Update()
    {
        // The server simulates; clients advance the shown progress at the rate the server last
        // sent, capped at one, until the next SetViewData corrects it.
        if (NetworkServer.active)
            UpdateServer();
        else
            m_progress = Mathf.Min(1, m_progress + m_viewProgressPerSecond * Time.deltaTime);
        // UpdateClient runs after the client's progress step, so subclasses see this frame's
        // value.
        if (!NetworkServer.active)
            UpdateClient();
    }

    private void UpdateServer()
    {
        // Earlier output is pushed before this frame's production step.
        TryPushOutput();
        float progressPerSecond = 0;
        if (m_progress < 1 && PreProcess())
        {
            // For example, speed 2 and a 10 s recipe give 0.2 per second, so five seconds of
            // frames; the 0.01 floor keeps zero-time recipes from dividing by zero.
            progressPerSecond = m_speed / Mathf.Max(0.01f, m_activeRecipe.ProductionTime);
            UpdateProgress(progressPerSecond);
        }
        else if (m_progress < 1)
        {
            // When production can't advance, inputs are still synced, and they count as loaded
            // only with an active recipe and a nonzero queue.
            m_inputsLoaded = TrySyncInputs() && m_activeRecipe != null && m_queueSize != 0;
        }
        // If output creation fails, progress stays at one, both branches above are skipped, and
        // creation is retried next frame.
        if (m_progress >= 1 && TryCreateOutput())
        {
            OnRecipeProduced(m_activeRecipe);
            Complete();
        }
        // The rate used for client extrapolation is zero unless progress lies strictly between
        // zero and one.
        m_viewProgressPerSecond = m_progress > 0 && m_progress < 1 ? progressPerSecond : 0;
        m_state = GetState();
    }

    /// <summary>Whether production can go on this frame: running, a producible recipe queued and its inputs loaded.</summary>
    protected virtual bool PreProcess()
    {
        if (!m_isRunning || m_activeRecipe == null || m_queueSize == 0 || !IsProducible(m_activeRecipe))
            return false;
        m_inputsLoaded = TrySyncInputs();
        return m_inputsLoaded;
    }

    protected virtual void UpdateProgress(float progressPerSecond)
    {
        m_progress = Mathf.Min(1, m_progress + progressPerSecond * Time.deltaTime);
    }

    protected virtual void UpdateClient()
    {
    }

    private void Complete()
    {
        m_progress = 0;
        m_inputsLoaded = false;
        // Only positive queues count down; -1 stays endless.
        if (m_queueSize > 0)
            m_queueSize--;
    }

    /// <summary>Announces the produced recipe (on the object's events and to all listeners).</summary>
    private void OnRecipeProduced(Recipe recipe)
    {
        var args = new RecipeProducedEvent { Recipe = recipe };
        if (m_events != null)
            m_events.Raise(args);
        RecipeProduced?.Invoke(args);
    }

    protected abstract ProducerState GetState();
    protected abstract bool TryCreateOutput();
    protected abstract void TryPushOutput();
    /// <summary>Takes the active recipe's inputs (or gives back the inputs of another recipe); true when they are loaded.</summary>
    protected abstract bool TrySyncInputs();
    protected abstract int GetInputAmount(InventoryItem item);
    public abstract bool HasInputs(Recipe recipe);
    public abstract int GetLoadedAmount(ItemDefinition item, PropertySetReader stats);
    public abstract InventoryBase GetPullInventory();
    public abstract InventoryBase GetPushInventory();

    public virtual bool IsVisible(Recipe recipe) => recipe != null && recipe.HasCategory(m_categories);
    public virtual bool IsQueueable(Recipe recipe) => IsVisible(recipe);
    public virtual bool IsProducible(Recipe recipe) => IsQueueable(recipe);

    /// <summary>Fills the info with the recipe's inputs and how many of each the producer can get.</summary>
    public virtual void GetRecipeInfo(Recipe recipe, RecipeAvailabilityInfo info)
    {
        info.Reset(recipe);
        foreach (var input in recipe.UniqueInputs)
            info.AddInput(input.Item, input.Amount, GetInputAmount(input));
    }

    /// <summary>Puts the user's items into the producer (manual producers).</summary>
    public virtual void PlaceItems(GameObject user)
    {
    }

    /// <summary>Moves the stored outputs into the user's inventory, as many as fit.</summary>
    public void TakeItems(GameObject user)
    {
        // Subtracts what inventory.Add returns, so anything it reports as not taken stays stored.
        if (m_storedItemCount > 0 && m_activeRecipe != null && user != null && user.TryGetComponent(out Inventory inventory))
        {
            var output = m_activeRecipe.Output;
            m_storedItemCount -= inventory.Add(output.Item, output.Stats, m_storedItemCount);
        }
    }

    /// <summary>The state the server sent (clients).</summary>
    public virtual void SetViewData(Recipe activeRecipe, int storedItemAmount, int loadedInputAmount, int queueSize, bool isRunning, ProducerState state, float progress, float progressPerSecond)
    {
        m_activeRecipe = activeRecipe;
        m_storedItemCount = storedItemAmount;
        // Clients only learn whether inputs are loaded, not how many.
        m_inputsLoaded = loadedInputAmount > 0;
        m_queueSize = queueSize;
        m_isRunning = isRunning;
        m_state = state;
        m_progress = progress;
        m_viewProgressPerSecond = progressPerSecond;
    }

    private void OnDeathEvent(DeathEvent args)
    {
        // Only the server builds and spawns the drop crate.
        if (!NetworkServer.active)
            return;
        // The static list is shared by all producers; clearing it before and after use keeps items
        // from carrying over between deaths.
        m_dropItems.Clear();
        OnDeath(args, m_dropItems);
        // Nothing is spawned when no item is dropped or the created drop is not a DropCrate.
        if (m_dropItems.Count > 0 && InventoryDrop.CreateForPlayer(transform) is DropCrate crate)
        {
            crate.AddItems(new InventoryReader(m_dropItems.ToArray(), m_dropItems.Count));
            NetworkServer.Spawn(crate.gameObject);
        }
        m_dropItems.Clear();
    }

    /// <summary>Adds the items the destroyed producer drops: its stored outputs.</summary>
    protected virtual void OnDeath(DeathEvent eventArgs, List<InventoryItem> dropItemList)
    {
        if (m_storedItemCount > 0 && m_activeRecipe != null)
        {
            var output = m_activeRecipe.Output;
            dropItemList.Add(new InventoryItem(output.Item, m_storedItemCount, output.Stats));
            // Zeroing the count means TakeItems finds nothing once the outputs are dropped.
            m_storedItemCount = 0;
        }
    }

    protected void Save(DataProducer data)
    {
        data.ActiveRecipe = m_activeRecipe;
        data.Progress = m_progress;
        data.QueueSize = m_queueSize;
        data.IsPaused = !m_isRunning;
    }

    protected void Load(DataProducer data)
    {
        m_activeRecipe = data.ActiveRecipe;
        m_progress = data.Progress;
        m_queueSize = data.QueueSize;
        // Loading a paused state into a producer that cannot pause leaves it running, as the
        // IsRunning setter does.
        m_isRunning = !data.IsPaused || !m_canPause;
    }
}
