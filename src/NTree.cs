/*
 * Builds a generic n-ary tree in which each node owns an ordered linked list of child nodes and a
 * fold flag. Traverse walks depth-first and hands each node to a visitor with its depth, and it
 * skips the children of folded nodes. GetTree flattens every descendant in pre-order and ignores
 * folding.
 */
using System.Collections.Generic;

public class NTree<T>
{
	public NTree(T data)
	{
        this.Data = data;

        this.Children = new LinkedList<NTree<T>>();
	}

    public LinkedList<NTree<T>> Children { get; private set; }
    public T Data { get; private set; }
    public bool IsFolding { get; set; }

    public void Clear()
    {
        this.Children.Clear();
    }

    /// <summary>
    /// Appends a new node to the end of the children and returns that node, so calls can be chained
    /// to build deeper levels.
    /// </summary>
    public NTree<T> AddChild(T data)
    {
        return this.Children.AddLast(new NTree<T>(data)).Value;
    }

    public void AddChildTree(NTree<T> child)
    {
        this.Children.AddLast(child);
    }

    /// <summary>
    /// Walks the linked list, counting idx down to zero. Index 2 returns the third child, and a
    /// negative or too-large index returns null.
    /// </summary>
    public NTree<T> GetChild(int idx)
    {
        foreach (NTree<T> child in this.Children)
            if (idx-- == 0)
                return child;
        return null;
    }

    /// <summary>
    /// The root itself is not in the result; only its descendants are, in pre-order.
    /// </summary>
    public List<NTree<T>> GetTree()
    {
        List<NTree<T>> treeList = new List<NTree<T>>();

        this.GetTreeRecursively(this, treeList);

        return treeList;
    }

    private void GetTreeRecursively(NTree<T> node, List<NTree<T>> output)
    {
        foreach (var child in node.Children)
        {
            output.Add(child);
            this.GetTreeRecursively(child, output);
        }
    }
    
    /// <summary>
    /// The node passed in is visited even when it is folded; only its children are skipped.
    /// </summary>
    public void Traverse(NTree<T> node, TreeVisitor<T> visitor, int depth)
    {
        // Post-increment passes the current depth to the visitor and gives the children depth + 1.
        // A root at 0 has children at 1 and grandchildren at 2.
        visitor.Invoke(node, depth++);

        if (node.IsFolding)
            return;

        foreach (NTree<T> kid in node.Children)
            Traverse(kid, visitor, depth);
    }
}

public delegate void TreeVisitor<T>(NTree<T> nodeData, int depth);
