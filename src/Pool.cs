/*
 * Keeps a stack of reusable instances. Take pops one or creates a new one when the stack is empty,
 * Return pushes an item back, and setting Size preallocates only the increase over the previous
 * size.
 */
using System.Collections.Generic;

public class Pool<T> where T : class, new()
{
    private readonly Stack<T> stack;

    private int size;

    public Pool() : this(0)
    {
    }

    public Pool(int size)
    {
        stack = new Stack<T>(size);
        Size = size;
    }

    public T Take()
    {
        return stack.Count > 0 ? stack.Pop() : new T();
    }

    public void Return(T item)
    {
        stack.Push(item);
    }

    public int Size
    {
        get { return size; }
        // Shrinking Size removes nothing from the stack, and Available can exceed Size once
        // returned items pile up.
        set
        {
            // Add extra blocks if necessary
            int extraBlocks = value - size;
            if (extraBlocks > 0)
            {
                for (int i = 0; i < extraBlocks; i++)
                {
                    stack.Push(new T());
                }
            }

            // Store the new size
            size = value;
        }
    }

    public int Available
    {
        get { return stack.Count; }
    }
}
