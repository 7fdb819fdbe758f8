/*
 * Keeps a fixed list of up to 12 physics objects for one collision grid cell; objects added past
 * that limit are dropped silently. Objects added before LockStatics form a static prefix.
 * Reset(false) cuts Count back to that prefix, clearing only the later entries, while Reset(true)
 * empties the whole cell.
 */
namespace DrasaZo
{
    public class CollisionGridItem
    {
        const int maxItems = 12;
        public float height;
        public int Count;
        public PhysicsObject[] Items = new PhysicsObject[maxItems];
        public int StaticIndex = 0;

        internal void Reset(bool fullClear)
        {
            if (fullClear)
            {
                for (int i = 0; i < Count; i++)
                    Items[i] = null;

                Count = 0;
                StaticIndex = 0;
            }
            else
            {
                Count = StaticIndex;
            }
            
        }

        public void Add(PhysicsObject o)
        {
            if (Count < maxItems)
            {
                Items[Count] = o;
                Count++;
            }
        }

        public bool Contains(PhysicsObject o)
        {
            for (int i = 0; i < Count; i++)
                if (Items[i] == o)
                    return true;

            return false;
        }

        /// <summary>
        /// Removes the last matching entry by moving the final item into its slot, so order is not
        /// kept. An object that is not present leaves the cell unchanged.
        /// </summary>
        public void Remove(PhysicsObject o)
        {
            int removePoint = -1;
            for (int c = 0; c < Count; c++)
                if (Items[c] == o)
                {
                    removePoint = c;
                }

            if (removePoint > -1)
            {
                if (Count > 1)
                {
                    Items[removePoint] = Items[Count - 1];
                    Items[Count - 1] = null;
                    Count--;
                }
                else
                {
                    Items[removePoint] = null;
                    Count = 0;
                }
            }
        }

        internal void LockStatics()
        {
            StaticIndex = Count;
        }
    }
}
