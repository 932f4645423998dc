/*
 * Models the folder tree: each node's key is its full path, with levels joined by ">", and its
 * values are the ShoppingItem entries in that folder; the root has the empty key. Static helpers
 * split and rebuild such path names. GetFolderNode walks down through the chain of intermediate
 * path names, while GetPlainData flattens a subtree into path-to-items pairs and CloneNode copies
 * one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class FolderNode : DictNode<string, ShoppingItem, FolderNode>, ICloneable
{
    public const string FOLDER_SEPARATOR = ">";

    public FolderNode()
    {
        Key = "";
    }

    public void SortNodesByKeys(bool doSortSubNodes = true, bool isAccending = true)
    {
        if (isAccending)
        {
            SortNodes((values) => values.OrderBy((n) => n.Key), doSortSubNodes);
        }
        else
        {
            SortNodes((values) => values.OrderByDescending((n) => n.Key), doSortSubNodes);
        }
    }

    /// <summary>
    /// Reverses the current order of this node's children; with isAccending false nothing happens.
    /// Levels below are sorted by key, not reversed.
    /// </summary>
    public void SortNodesByRecent(bool doSortSubNodes = true, bool isAccending = true)
    {
        if (isAccending)
        {
            SortNodes((values) => values.Reverse<FolderNode>(), doSortSubNodes);
        }
    }

    /// <summary>
    /// Builds a new ordered dictionary from the sorter's output and swaps it in; doSortSubNodes
    /// sorts every level below by key ascending.
    /// </summary>
    void SortNodes(Func<IEnumerable<FolderNode>, IEnumerable<FolderNode>> sorter, bool doSortSubNodes = true)
    {
        OrderedDictionary<string, FolderNode> toCopy = new OrderedDictionary<string, FolderNode>();

        foreach (var item in sorter(Nodes.Values))
        {
            toCopy.Add(item.Key, item);
            if (doSortSubNodes)
            {
                item.SortNodesByKeys();
            }
        }

        Nodes = toCopy;
    }

    /// <summary>
    /// root.GetFolderNode("A&gt;B") gets the chain ["A", "A&gt;B"] and steps into "A". That node's
    /// chain is ["A&gt;B"], so it steps into "A&gt;B", whose chain is empty, and that node is
    /// returned. A missing link gives null unless isCreatingNodes adds it.
    /// </summary>
    public FolderNode GetFolderNode(string fullFolderName = "", bool isCreatingNodes = false)
    {
        var chain = GetFolderChain(Key, fullFolderName);

        if (this == null) { return null; }
        if (chain == null || chain.Length == 0) { return this; }


        var firstLink = chain[0];
        if (!Nodes.ContainsKey(firstLink) & isCreatingNodes) { AddNode(firstLink); }

        if (Nodes.ContainsKey(firstLink))
        {
            return (Nodes[firstLink]).GetFolderNode(fullFolderName, isCreatingNodes);
        }
        else { return null; }
    }

    /// <summary>
    /// Pre-order: this node's entry comes first, then each child's subtree in child order. The
    /// lists are the nodes' own Values lists, not copies.
    /// </summary>
    public OrderedDictionary<string, List<ShoppingItem>> GetPlainData()
    {
        var newScores = new OrderedDictionary<string, List<ShoppingItem>> {
                    { Key, Values }
                };

        foreach (var score in Nodes.Values)
        {
            newScores = MergeDicts(newScores, score.GetPlainData());
        }

        return newScores;
    }

    OrderedDictionary<string, List<ShoppingItem>> MergeDicts(OrderedDictionary<string, List<ShoppingItem>> a, OrderedDictionary<string, List<ShoppingItem>> b)
    {
        var result = new OrderedDictionary<string, List<ShoppingItem>>();

        foreach (var key in a.Keys)
        {
            result.Add(key, a[key]);
        }

        foreach (var key in b.Keys)
        {
            result.Add(key, b[key]);
        }

        return result;
    }

    static string[] GetShortFolderNames(string folderName)
    {
        return folderName.Split(new[] { FOLDER_SEPARATOR }, StringSplitOptions.RemoveEmptyEntries);
    }

    public static string[] GetFolderChain(string folderName)
    {
        return GetFolderChain("", folderName);
    }
    /// <summary>
    /// Returns the list of nodeNames, idependatly of level, necessary to go from A to B
    /// </summary>
    /// <param name="fromFolderName">Folder that is already existing</param>
    /// <param name="toFolderName">Folder that will exist</param>
    /// <returns></returns>
    public static string[] GetFolderChain(string fromFolderName, string toFolderName)
    {
        // From "A" to "A>B>C", "A" matches and is skipped, giving ["A>B", "A>B>C"]. From "" every
        // cumulative name is returned, so "A>B" gives ["A", "A>B"]. Once a segment differs or the
        // source runs out, every later name is included.
        var fromChain = GetShortFolderNames(fromFolderName);
        var toChain = GetShortFolderNames(toFolderName);
        var result = new List<string>();
        var nodeName = "";
        var existing = fromFolderName != "";

        for (int i = 0; i < toChain.Length; i++)
        {
            var link = toChain[i];
            if (nodeName != "") { nodeName += FOLDER_SEPARATOR; }
            nodeName += link;

            if (i >= fromChain.Length) { existing = false; }
            if (!existing || fromChain[i] != toChain[i])
            {
                existing = false;
                result.Add(nodeName);
            }
        }

        return result.ToArray();
    }

    /// <summary>
    /// "A&gt;B&gt;C" gives "A&gt;B"; a one-level name or the empty string gives "".
    /// </summary>
    public static string GetParentFolderName(string folderName)
    {
        var chain = GetFolderChain(folderName);
        if (chain == null || chain.Length <= 1) { return ""; }
        return chain[chain.Length - 2];
    }

    public static string GetShortFolderName(string folderName)
    {
        var chain = GetShortFolderNames(folderName);
        if (chain == null || chain.Length == 0) { return ""; }
        return chain[chain.Length - 1];
    }

    public static bool IsRootFolder(string folderName)
    {
        return GetParentFolderName(folderName) == "";
    }

    /// <summary>
    /// Counts non-empty segments: "" is 0 and "A&gt;B" is 2.
    /// </summary>
    public static int GetFolderLevel(string folderName)
    {
        return GetShortFolderNames(folderName).Length;
    }

    /// <summary>
    /// True only for a strict descendant, and the root is parent of any non-empty name. Segments
    /// are compared whole, so "AB" is not a child of "A".
    /// </summary>
    public static bool CheckIfChildFolder(string parentFullFolderName, string childFullFolderName)
    {
        if (childFullFolderName == "") { return false; }
        if (parentFullFolderName == "") { return true; }

        var parentNames = GetShortFolderNames(parentFullFolderName);
        var childNames = GetShortFolderNames(childFullFolderName);

        if (childNames.Length <= parentNames.Length) { return false; }

        bool result = true;
        for (int i = 0; i < parentNames.Length; i++)
        {
            if (childNames[i] != parentNames[i])
            {
                result = false;
                break;
            }
        }

        return result;
    }

    /// <summary>
    /// Swaps the old prefix for the new one, so "A&gt;B&gt;C" with "A&gt;B" renamed to "X" becomes
    /// "X&gt;C". Throws for the root or for a name outside the renamed folder.
    /// </summary>
    public static string RenameChildFolder(string childName, string parentOldName, string parentNewName)
    {
        if (parentOldName == "") { throw new ArgumentException("Can't rename root folder", nameof(parentOldName)); }
        if (parentOldName == childName) { return parentNewName; }

        if (CheckIfChildFolder(parentOldName, childName))
        {
            return parentNewName + childName.Substring(parentOldName.Length, childName.Length - parentOldName.Length);
        }
        else
        {
            throw new ArgumentException("Folder must be child of parent folder", nameof(parentOldName));
        }
    }

    /// <summary>
    /// The empty string acts as the root, so Combine("", "B") is "B" and Combine("A", "B") is
    /// "A&gt;B".
    /// </summary>
    public static string Combine(string parent, string relative)
    {
        if (parent == "") { return relative; }
        if (relative == "") { return parent; }
        return parent + FOLDER_SEPARATOR + relative;
    }

    public object Clone()
    {
        return CloneNode();
    }

    /// <summary>
    /// Copies the subtree with new Values lists holding the same items. AddNode reattaches each
    /// copied child to its copied parent, but the top copy keeps the original Parent, which does
    /// not list it among its Nodes.
    /// </summary>
    public FolderNode CloneNode()
    {
        var result = new FolderNode();

        result.Key = Key;
        result.Parent = Parent;
        result.Values = new List<ShoppingItem>(Values);

        foreach (var item in Nodes.Keys)
        {
            result.AddNode(item, Nodes[item].CloneNode());
        }

        return result;
    }
}
