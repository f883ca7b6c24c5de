/*
 * A tree node with a fixed name, child branches and leaf item names. Parent is set by whoever adds
 * the node, and Find searches only the direct child branches.
 */
using System;
using System.Collections;

namespace HDAPluginDBA
{
	/// <summary>
	/// Summary description for ClassNode.
	/// </summary>
	public class Node
	{
		#region Public Members
        public Node(string name)
        {
            Name = name;
            Branches = new ArrayList();
            Items = new ArrayList();
        }

        public string Name
        {
            get;
            private set;
        }

        public ArrayList Branches
        {
            get;
            private set;
        }

        public ArrayList Items
        {
            get;
            private set;
        }

        public Node Parent
        {
            get;
            set;
        }

        public string Tag
        {
            get;
            set;
        }

 		/// <summary>
 		/// The match is case-sensitive and the first match wins; Items are not searched, and null
 		/// means no such branch.
 		/// </summary>
 		public Node Find (string branchName)
		{
			foreach (Node node in Branches)
			{
				if (node.Name.Equals(branchName))
				{
					return node;
				}
			}
			return null;
		}
		#endregion
	}
}
