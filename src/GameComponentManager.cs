/*
 * Keeps a set of game components and runs them as one component. Add and Remove maintain the
 * master collection and mirror each child into an update list sorted by UpdateOrder, a draw list
 * sorted by DrawOrder, a dispose list and, before Initialize, a queue of children waiting to be
 * initialized. Only enabled children sit in the update list and only visible ones in the draw
 * list. Handlers on each child's order, Enabled and Visible events keep both lists in step as
 * children change. Update and Draw call the children in list order, and Dispose passes disposal on
 * to the disposable children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using System.Collections.ObjectModel;

public class GameComponentManager<T> : DrawableGameComponent, ICollection<T>
    where T : IGameComponent
{
    /// <summary>
    /// Both events start with an empty handler, so raising them needs no null check.
    /// </summary>
    public event Action<T> ComponentAdded = (T c) => { };
    public event Action<T> ComponentRemoved = (T c) => { };

    #region Variables

    Collection<T> m_components;
    List<IGameComponent> m_uninitialized;
    List<IUpdateable> m_updateable;
    List<IDrawable> m_drawable;

    List<IDisposable> m_disposable;

    bool m_initialized;

    #endregion

    public GameComponentManager(Game game) : base(game)
    {
        m_components = new Collection<T>();
        m_uninitialized = new List<IGameComponent>();
        m_updateable = new List<IUpdateable>();
        m_drawable = new List<IDrawable>();

        m_disposable = new List<IDisposable>();
    }

    /// <summary>
    /// Derived classes get the live list, not a copy. An entry added through it skips
    /// BinaryInsert's sorted placement and event wiring.
    /// </summary>
    protected List<IUpdateable> UpdateableComponents
    {
        get
        {
            return m_updateable;
        }
    }

    protected List<IDrawable> DrawableComponents
    {
        get
        {
            return m_drawable;
        }
    }

    protected virtual void OnComponentAdded(T component)
    {
        // A child added after Initialize is initialized at once; before that it waits in
        // m_uninitialized so Initialize can run it in add order.
        if (m_initialized)
        {
            component.Initialize();
        }
        else
        {
            m_uninitialized.Add(component);
        }

        IUpdateable uComponent = component as IUpdateable;

        if (uComponent != null)
        {
            // Handlers are attached only when BinaryInsert returns true. It does so even for a
            // disabled child it leaves out of the list, so enabling that child later brings it in.
            if (BinaryInsert(uComponent))
            {
                uComponent.UpdateOrderChanged += ChildUpdateOrderChanged;
                uComponent.EnabledChanged += ChildEnabledChanged;
            }
        }

        IDrawable dComponent = component as IDrawable;

        if (dComponent != null)
        {
            if (BinaryInsert(dComponent))
            {
                dComponent.DrawOrderChanged += ChildDrawOrderChanged;
                dComponent.VisibleChanged += ChildVisibleChanged;
            }
        }

        IDisposable dispObj = component as IDisposable;

        if(dispObj != null)
        {
            m_disposable.Add(dispObj);
        }

        ComponentAdded(component);
    }

    protected virtual void OnComponentRemoved(T component)
    {
        // After Initialize the queue is already empty, so there is nothing to take out.
        if (!m_initialized)
        {
            m_uninitialized.Remove(component);
        }

        IUpdateable uComponent = component as IUpdateable;

        if (uComponent != null)
        {
            m_updateable.Remove(uComponent);
            uComponent.UpdateOrderChanged -=ChildUpdateOrderChanged;
            uComponent.EnabledChanged -= ChildEnabledChanged;
        }

        IDrawable dComponent = component as IDrawable;

        if (dComponent != null)
        {
            m_drawable.Remove(dComponent);
            dComponent.DrawOrderChanged -= ChildDrawOrderChanged;
            dComponent.VisibleChanged -= ChildVisibleChanged;
        }

        IDisposable dispObj = component as IDisposable;

        if(dispObj != null)
        {
            m_disposable.Remove(dispObj);
        }

        ComponentRemoved(component);
    }

    #region LifeCycle
    public override void Initialize()
    {
        base.Initialize();

        // The flag is set before the queue is drained, so a child added during another child's
        // Initialize is initialized directly rather than queued.
        m_initialized = true;

        while(m_uninitialized.Count > 0)
        {
            m_uninitialized[0].Initialize();
            m_uninitialized.RemoveAt(0);
        }
    }

    public override void Update(GameTime gameTime)
    {
        base.Update(gameTime);
        // A copy is walked, so a child changing order or enabled state during update neither
        // throws as an enumerator would nor makes the loop skip the next child.
        List<IUpdateable> updateable = new List<IUpdateable>(m_updateable);
        for (int i = 0; i < updateable.Count; i++)
        {
            updateable[i].Update(gameTime);
        }
    }

    private void ChildUpdateOrderChanged(object sender, EventArgs args)
    {
        ChildUpdateOrderChanged(sender as IUpdateable, args);
    }

    private void ChildEnabledChanged(object sender, EventArgs args)
    {
        ChildEnabledChanged(sender as IUpdateable, args);
    }

    private void ChildUpdateOrderChanged(IUpdateable sender, EventArgs args)
    {
        // Removing the child and inserting it again moves it to the spot for its new order. A
        // disabled child is not in the list, and BinaryInsert keeps it out.
        m_updateable.Remove(sender);
        BinaryInsert(sender);
    }

    private void ChildEnabledChanged(IUpdateable sender, EventArgs args)
    {
        try
        {
            // Enabled has just flipped. A child found and removed was enabled and is now disabled,
            // so removal is enough; a child not found has just been enabled and goes in at its
            // sorted place. Exceptions from either step are swallowed.
            if (!m_updateable.Remove(sender))
            {
                BinaryInsert(sender);
            }
        }
        catch
        {}
    }

    private bool BinaryInsert(IUpdateable uComponent)
    {
        // Take orders [0, 5, 5, 10]. A new child of order 5 gets a hit at 1 or 2, the tie walk
        // moves past both 5s, and it is inserted at 3. A child of order 7 misses with ~3, and
        // since entry 3 has order 10 it also goes in at 3. A child already in the list makes this
        // return false with nothing changed.
        int index = m_updateable.BinarySearch(uComponent, IUpdateableComparer.Default);

        // BinarySearch finds only a comparer-equal entry, so a non-negative result means an equal
        // order exists; ~index is the insertion point for a miss. Another child of equal order
        // is not this one: the child goes in after the ties all the same.
        if (index >= 0 && !m_updateable.Contains(uComponent)) index = ~index;
        if(index < 0)
        {
            index = ~index;

            while (index < m_updateable.Count && m_updateable[index].UpdateOrder == uComponent.UpdateOrder)
            {
                index++;
            }

            if(uComponent.Enabled)
            {
                m_updateable.Insert(index, uComponent);
            }
            return true;
        }
        return false;
    }

    public override void Draw(GameTime gameTime)
    {
        base.Draw(gameTime);
        // This refers to the same list as m_drawable; unlike Update, no copy is taken.
        List<IDrawable> drawable = m_drawable;

        for(int i = 0; i < drawable.Count; i++)
        {
            drawable[i].Draw(gameTime);
        }
    }

    private void ChildDrawOrderChanged(object sender, EventArgs args)
    {
        ChildDrawOrderChanged(sender as IDrawable, args);
    }

    private void ChildVisibleChanged(object sender, EventArgs args)
    {
        ChildVisibleChanged(sender as IDrawable, args);
    }

    private void ChildDrawOrderChanged(IDrawable sender, EventArgs args)
    {
        m_drawable.Remove(sender);
        BinaryInsert(sender);
    }

    private void ChildVisibleChanged(IDrawable sender, EventArgs args)
    {
        try
        {
            if(!m_drawable.Remove(sender))
            {
                BinaryInsert(sender);
            }
        }
        catch
        { }
    }

    private bool BinaryInsert(IDrawable dComponent)
    {
        int index = m_drawable.BinarySearch(dComponent, IDrawableComparer.Default);

        // Another child of equal order is not this one: the child goes in after the ties.
        if (index >= 0 && !m_drawable.Contains(dComponent)) index = ~index;
        if (index < 0)
        {
            index = ~index;

            while (index < m_drawable.Count && m_drawable[index].DrawOrder == dComponent.DrawOrder)
            {
                index++;
            }

            if (dComponent.Visible)
            {
                m_drawable.Insert(index, dComponent);
            }
            return true;
        }
        return false;
    }

    protected override void Dispose(bool disposing)
    {
        if(disposing)
        {
            // Disposal reaches only children that implement IDisposable, in the order they were
            // added, and only on the disposing path.
            for (int i = 0; i < m_disposable.Count; i++)
            {
                m_disposable[i].Dispose();
            }
        }

        base.Dispose(disposing);
    }
    #endregion

    #region Collection Methods
    public int Count
    {
        get { return m_components.Count; }
    }

    /// <summary>
    /// An index out of range returns default(T), which is null for reference types, instead of
    /// throwing.
    /// </summary>
    public T this[int index]
    {
        get
        {
            try
            {
                return m_components[index];
            }
            catch
            {
                return default(T);
            }
        }
    }

    bool ICollection<T>.IsReadOnly
    {
        get { return false; }
    }

    public void Add(T item)
    {
        // A child already present is ignored, so its handlers are never attached twice.
        if (!m_components.Contains(item))
        {
            m_components.Add(item);
            OnComponentAdded(item);
        }
    }

    public void Clear()
    {
        // Every child is detached from the update, draw and dispose lists before the collection
        // empties, and ComponentRemoved fires for each.
        for (int i = 0; i < m_components.Count; i++)
        {
            OnComponentRemoved(m_components[i]);
        }
        m_components.Clear();
    }

    public bool Contains(T item)
    {
        return m_components.Contains(item);
    }

    public void CopyTo(T[] array, int arrayIndex)
    {
        m_components.CopyTo(array, arrayIndex);
    }

    public bool Remove(T item)
    {
        // The child is detached from the other lists while still in the collection. The result
        // comes from the collection's own Remove, so false means the child was never there.
        if (m_components.Contains(item))
        {
            OnComponentRemoved(item);
        }
        return m_components.Remove(item);
    }

    public IEnumerator<T> GetEnumerator()
    {
        return m_components.GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return m_components.GetEnumerator();
    }
    #endregion
}

/// <summary>
/// Shorthand for a manager whose children can be any IGameComponent.
/// </summary>
public class GameComponentManager : GameComponentManager<IGameComponent>
{
    public GameComponentManager(Game game) : base(game) { }
}

public sealed class IUpdateableComparer : IComparer<IUpdateable>
{
    public static readonly IUpdateableComparer Default =
        new IUpdateableComparer();

    public IUpdateableComparer()
    { }

    /// <summary>
    /// A null sorts before any non-null and two nulls compare equal. Otherwise the lower
    /// UpdateOrder comes first, and equal orders compare as 0, which BinaryInsert's tie walk relies
    /// on.
    /// </summary>
    public int Compare(IUpdateable x, IUpdateable y)
    {
        if ((x == null) && (y == null))
        {
            return 0;
        }

        if (x == null)
        {
            return -1;
        }

        if ((y == null) || (x.UpdateOrder > y.UpdateOrder))
        {
            return 1;
        }
        else if (x.UpdateOrder < y.UpdateOrder)
        {
            return -1;
        }

        return 0;
    }

}

public sealed class IDrawableComparer : IComparer<IDrawable>
{
    public static readonly IDrawableComparer Default =
        new IDrawableComparer();

    public IDrawableComparer()
    { }

    /// <summary>
    /// Same ordering as IUpdateableComparer, keyed on DrawOrder.
    /// </summary>
    public int Compare (IDrawable x, IDrawable y)
    {
        if ((x == null) && (y == null))
        {
            return 0;
        }

        if (x == null)
        {
            return -1;
        }

        if ((y == null) || (x.DrawOrder > y.DrawOrder))
        {
            return 1;
        }
        else if (x.DrawOrder < y.DrawOrder)
        {
            return -1;
        }

        return 0;
    }

}
