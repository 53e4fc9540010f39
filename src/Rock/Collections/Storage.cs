/*
 * Keeps values packed in a caller-supplied dense storage and hands out handles that stay valid as
 * values move. Storage pairs that storage with a RemapTable: each add or remove runs in the table
 * first, and the storage then applies the slots the table reports, so both keep the same layout.
 * DeferredStorage queues changes under its own ids and replays them in order through a Storage in
 * Apply.
 */
using System.Collections.Generic;

/// <summary>Dense storage of values by slot (e.g. native arrays read by jobs), kept packed by <see cref="Storage{TStorage,T}"/>.</summary>
public interface IStorage
{
    int Capacity { get; }
    void Resize(int capacity);
    /// <summary>The value of lastSlot moves into removedSlot (equal when the last one was removed).</summary>
    void RemoveAtSwapBack(int removedSlot, int lastSlot);
}

public interface IStorage<T> : IStorage
{
    void Add(int slot, T value);
    void Update(int slot, T value);
}

/// <summary>Values in a packed storage, reached through stable handles (see <see cref="RemapTable"/>).</summary>
public class Storage<TStorage, T> where TStorage : IStorage<T>
{
    public TStorage Data;
    private readonly RemapTable m_table;

    public Storage(TStorage data)
    {
        Data = data;
        // The table's capacity is at least 1, so a storage of capacity 0 is resized to 1 on its
        // first Add.
        m_table = new RemapTable(data.Capacity);
    }

    public int Count => m_table.Count;

    public RemapTable.Handle Add(T value)
    {
        var handle = m_table.Add(out int slot);
        // The table doubles its capacity when full, so the storage must be resized before the
        // value is written past its old end; with capacity 4, the fifth Add gets slot 4 and both
        // grow to 8.
        if (m_table.Capacity > Data.Capacity)
            Data.Resize(m_table.Capacity);
        Data.Add(slot, value);
        return handle;
    }

    public bool Remove(RemapTable.Handle handle)
    {
        // The table goes first because it reports the slots, and the storage then makes the same
        // move; removing slot 0 of 3 values moves the value of slot 2 into slot 0.
        if (!m_table.Remove(handle, out int removedSlot, out int lastSlot))
            return false;
        Data.RemoveAtSwapBack(removedSlot, lastSlot);
        return true;
    }

    public bool Update(RemapTable.Handle handle, T value)
    {
        if (!m_table.TryGetSlot(handle, out int slot))
            return false;
        Data.Update(slot, value);
        return true;
    }

    public int GetSlot(RemapTable.Handle handle) => m_table.GetSlot(handle);
    public bool TryGetSlot(RemapTable.Handle handle, out int slot) => m_table.TryGetSlot(handle, out slot);
}

/// <summary>A storage whose changes are queued and applied together by <see cref="Apply"/> (when no job reads the data).</summary>
public class DeferredStorage<TStorage, T> where TStorage : IStorage<T>
{
    private enum Operation { Add, Remove, Update }

    private struct Change
    {
        public Operation Operation;
        public int Id;
        public T Value;
    }

    private readonly Storage<TStorage, T> m_storage;
    private readonly Queue<Change> m_queue;
    private readonly Dictionary<int, RemapTable.Handle> m_applied = new Dictionary<int, RemapTable.Handle>();
    private int m_lastId;

    public DeferredStorage(TStorage data, int queueCapacity)
    {
        m_storage = new Storage<TStorage, T>(data);
        m_queue = new Queue<Change>(queueCapacity);
    }

    /// <summary>
    /// Returned by reference so a struct storage can be changed in place rather than through a
    /// copy.
    /// </summary>
    public ref TStorage Data => ref m_storage.Data;
    public int QueueSize => m_queue.Count;

    public RemapTable.Handle Add(T value)
    {
        // Ids wrap to 1 after int.MaxValue because id 0 marks a handle without an item; these ids
        // are keys of m_applied, not ids of the table.
        m_lastId = m_lastId == int.MaxValue ? 1 : m_lastId + 1;
        m_queue.Enqueue(new Change { Operation = Operation.Add, Id = m_lastId, Value = value });
        return new RemapTable.Handle(m_lastId);
    }

    public void Remove(RemapTable.Handle handle) => m_queue.Enqueue(new Change { Operation = Operation.Remove, Id = handle.Id });

    public void Update(RemapTable.Handle handle, T value) => m_queue.Enqueue(new Change { Operation = Operation.Update, Id = handle.Id, Value = value });

    /// <summary>Slot of the value as applied, -1 when it is not (yet) in the storage.</summary>
    public int GetSlot(RemapTable.Handle handle) => m_applied.TryGetValue(handle.Id, out var applied) ? m_storage.GetSlot(applied) : -1;

    public void Apply()
    {
        while (m_queue.Count > 0)
        {
            var change = m_queue.Dequeue();
            switch (change.Operation)
            {
                case Operation.Add:
                    // The indexer overwrites an entry already stored under the same id instead of
                    // throwing.
                    m_applied[change.Id] = m_storage.Add(change.Value);
                    break;
                case Operation.Remove:
                    // A remove or update whose id no earlier Add in the queue created, or that was
                    // already removed, is skipped.
                    if (m_applied.TryGetValue(change.Id, out var removed))
                    {
                        m_storage.Remove(removed);
                        m_applied.Remove(change.Id);
                    }
                    break;
                case Operation.Update:
                    if (m_applied.TryGetValue(change.Id, out var updated))
                        m_storage.Update(updated, change.Value);
                    break;
            }
        }
    }
}
