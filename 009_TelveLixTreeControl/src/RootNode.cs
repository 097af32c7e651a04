namespace TelveLix.TreeControl
{
    /// <summary>
    /// The invisible folder node at the top of an LtiTreeView; its Children are the tree's rows.
    /// </summary>
    public class RootNode : Node
    {
        public RootNode() : base(true)
        {
        }
    }
}
