/*
 * Parses RTF text into a tree of RtfTreeNode. The RtfReader drives the lexer and reports each token
 * to a builder, which opens a GROUP node at each '{', closes it at '}', and adds keywords, control
 * symbols and text runs to the group open at the time. RootNode is a ROOT node whose first child is
 * the outermost group, the one starting with \rtf1.
 */
using System.Collections.Generic;

namespace cyviRix.Framework.RTF
{
    public class RtfTree
    {
        private RtfTreeNode rootNode = new RtfTreeNode(RTF_NODE_TYPE.ROOT, "ROOT", false, 0);

        public RtfTreeNode RootNode
        {
            get { return rootNode; }
        }

        /// <summary>
        /// Parses the text into a new tree.
        /// </summary>
        /// <returns>0 if successfull, -1 if not</returns>
        public int LoadRtfText(string text)
        {
            var builder = new TreeBuilder();
            var reader = new RtfReader(builder);
            reader.LoadRtfText(text);
            int err = reader.Parse();
            rootNode = builder.Root;
            return err;
        }

        private class TreeBuilder : SARParser
        {
            private readonly Stack<RtfTreeNode> open = new Stack<RtfTreeNode>();

            public RtfTreeNode Root { get; private set; }

            public override void StartRtfDocument()
            {
                Root = new RtfTreeNode(RTF_NODE_TYPE.ROOT, "ROOT", false, 0);
                open.Clear();
                open.Push(Root);
            }

            public override void EndRtfDocument()
            {
            }

            public override void StartRtfGroup()
            {
                var group = new RtfTreeNode(RTF_NODE_TYPE.GROUP, "GROUP", false, 0);
                open.Peek().ChildNodes.Add(group);
                open.Push(group);
            }

            public override void EndRtfGroup()
            {
                // An unmatched '}' leaves the root open.
                if (open.Count > 1)
                {
                    open.Pop();
                }
            }

            public override void RtfKeyword(string key, bool hasParam, int param)
            {
                open.Peek().ChildNodes.Add(new RtfTreeNode(RTF_NODE_TYPE.KEYWORD, key, hasParam, param));
            }

            public override void RtfControl(string key, bool hasParam, int param)
            {
                open.Peek().ChildNodes.Add(new RtfTreeNode(RTF_NODE_TYPE.CONTROL, key, hasParam, param));
            }

            public override void RtfText(string text)
            {
                open.Peek().ChildNodes.Add(new RtfTreeNode(RTF_NODE_TYPE.TEXT, text, false, 0));
            }
        }
    }
}
