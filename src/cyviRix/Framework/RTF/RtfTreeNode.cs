/*
 * One node of an RtfTree: the root, a group, or a keyword, control symbol or text run read by the
 * lexer. Groups and the root hold their nodes in ChildNodes; other nodes have an empty collection.
 */
namespace cyviRix.Framework.RTF
{
    public class RtfTreeNode
    {
        private readonly RtfNodeCollection children = new RtfNodeCollection();

        public RtfTreeNode()
            : this(RTF_NODE_TYPE.NONE, "", false, 0)
        {
        }

        internal RtfTreeNode(RTF_NODE_TYPE type, string key, bool hasParameter, int parameter)
        {
            NodeType = type;
            NodeKey = key;
            HasParameter = hasParameter;
            Parameter = parameter;
        }

        public RTF_NODE_TYPE NodeType { get; private set; }

        public string NodeKey { get; private set; }

        public bool HasParameter { get; private set; }

        public int Parameter { get; private set; }

        public RtfNodeCollection ChildNodes
        {
            get { return children; }
        }

        /// <summary>
        /// The first child node. An empty group, such as the one left where ink was cut out of a
        /// note, gives a NONE node, so a look at the first keyword of each group needs no null check.
        /// </summary>
        public RtfTreeNode FirstChild
        {
            get { return children.Count > 0 ? children[0] : new RtfTreeNode(); }
        }
    }
}
