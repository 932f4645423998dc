/*
 * Generic tree node holding a key, a list of values and its children in insertion order, each
 * child linked back through Parent. The indexer returns null for a missing key instead of
 * throwing.
 */
using System.Collections.Generic;

public class DictNode<TKey, TValue, TNode>
    where TNode : DictNode<TKey, TValue, TNode>, new()
{
    public TNode Parent;

    public TKey Key;
    public List<TValue> Values = new List<TValue>();

    public OrderedDictionary<TKey, TNode> Nodes = new OrderedDictionary<TKey, TNode>();

    public virtual TNode this[TKey key]
    {
        get
        {
            if (Nodes.ContainsKey(key)) { return Nodes[key]; }
            else { return null; }
        }
    }

    public void AddNode(TKey key)
    {
        AddNode(key, new TNode());
    }

    public void AddNode(TKey key, TNode node)
    {
        node.Key = key;
        node.Parent = this as TNode;
        Nodes.Add(key, node);
    }

    public void AddValue(TValue value)
    {
        Values.Add(value);
    }

    public void RemoveValue(TValue value)
    {
        Values.Remove(value);
    }
}
