using System;

// Stable handles to the slots of a dense array: items are added at the end and removed by moving the last item
// into the freed slot (swap back), and the handles keep pointing at their item.
public class RemapTable
{
    // Id of a stored item; default is no item.
    public readonly struct Handle : IEquatable<Handle>
    {
        internal readonly int Id;

        internal Handle(int id) { Id = id; }

        public bool IsValid => Id > 0;

        public bool Equals(Handle other) => Id == other.Id;
        public override bool Equals(object obj) => obj is Handle other && Equals(other);
        public override int GetHashCode() => Id;
    }

    private int[] m_slotOfId;   // by handle id: slot + 1, 0 when the id is free
    private int[] m_idOfSlot;   // by slot: handle id
    private int[] m_freeIds;
    private int m_freeCount;
    private int m_count;

    public RemapTable(int capacity)
    {
        capacity = Math.Max(capacity, 1);
        m_slotOfId = new int[capacity + 1];
        m_idOfSlot = new int[capacity];
        m_freeIds = new int[capacity];
        for (int i = 0; i < capacity; i++) m_freeIds[i] = capacity - i;
        m_freeCount = capacity;
    }

    public int Count => m_count;
    public int Capacity => m_idOfSlot.Length;

    // Adds an item at the end (slot 'index'); the capacity doubles when full.
    public Handle Add(out int index)
    {
        if (m_freeCount == 0) Grow();
        int id = m_freeIds[--m_freeCount];
        index = m_count++;
        m_idOfSlot[index] = id;
        m_slotOfId[id] = index + 1;
        return new Handle(id);
    }

    // Removes the item: the item of 'lastIndex' is to be moved to 'removedIndex' (they are equal when it was the last).
    public bool Remove(Handle handle, out int removedIndex, out int lastIndex)
    {
        removedIndex = lastIndex = GetSlot(handle);
        if (removedIndex < 0) return false;
        lastIndex = --m_count;
        int lastId = m_idOfSlot[lastIndex];
        m_idOfSlot[removedIndex] = lastId;
        m_slotOfId[lastId] = removedIndex + 1;
        m_slotOfId[handle.Id] = 0;
        m_freeIds[m_freeCount++] = handle.Id;
        return true;
    }

    // Slot of the item, -1 when the handle has no item.
    public int GetSlot(Handle handle) => handle.Id > 0 && handle.Id < m_slotOfId.Length ? m_slotOfId[handle.Id] - 1 : -1;

    public bool TryGetSlot(Handle handle, out int slot)
    {
        slot = GetSlot(handle);
        return slot >= 0;
    }

    private void Grow()
    {
        int oldCapacity = Capacity, capacity = oldCapacity * 2;
        Array.Resize(ref m_slotOfId, capacity + 1);
        Array.Resize(ref m_idOfSlot, capacity);
        Array.Resize(ref m_freeIds, capacity);
        for (int id = capacity; id > oldCapacity; id--) m_freeIds[m_freeCount++] = id;
    }
}
