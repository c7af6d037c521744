using System;
using System.Collections.Generic;
using System.Linq;

namespace Keysight.HiSlip.Client.Instruments
{
    /// <summary>
    /// Instrument register model 
    /// </summary>
    public class InstrumentRegisterModel : EventArgs, IEquatable<InstrumentRegisterModel>
    {
        #region Auxiliar class definition

        /// <summary>
        /// Auxiliar class to define tree nodes used from RegisterModel
        /// </summary>
        public class TreeNode
        {
            /// <summary>
            /// Instrument register information
            /// </summary>
            public InstrumentRegister RegisterInfo { get; set; }
            /// <summary>
            /// Parent mask to elavuate if inner registers must be evaluated 
            /// </summary>
            public uint ParentRelationMask { get; set; }
            /// <summary>
            /// The child list of registers
            /// </summary>
            public List<TreeNode> Childs { get; }

            /// <summary>
            /// A mask of zero means no parent bits select this node. A root with no relation keeps
            /// zero.
            /// </summary>
            public TreeNode()
            {
                ParentRelationMask = 0x00;
                Childs = new List<TreeNode>();
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// The list with all register defined
        /// </summary>
        public IList<InstrumentRegister> Registers { get; }
        /// <summary>
        /// The list with how registers are connected
        /// </summary>
        public IList<InstrumentRegisterRelation> Relations { get; }
        /// <summary>
        /// The register tree, built from the registers and their relations
        /// </summary>
        public TreeNode RegisterModelTree { get; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Register model complete 
        /// </summary>
        /// <param name="regs">Register list</param>
        /// <param name="rels">Register connection information</param>
        public InstrumentRegisterModel(IList<InstrumentRegister> regs, IList<InstrumentRegisterRelation> rels)
        {
            Registers = regs;
            Relations = rels;
            // The tree is always rooted at the register named "STB". The constructor throws if
            // regs has no STB entry or has more than one.
            RegisterModelTree = BuildTreeNode("STB", regs, rels);
        }

        /// <summary>
        /// Reset all registers to zero
        /// </summary>
        public void Reset()
        {
            ResetTree(RegisterModelTree);
        }

        /// <summary>
        /// Creates the hislip command to enable all events on the registers
        /// </summary>
        /// <returns>The command string</returns>
        public string CreateStatusEventConfigurationCommand()
        {
            string cmd = string.Empty;

            foreach (var register in Registers)
            {
                // Each register gives one "command mask;" pair. For example, "*ESE 32;*SRE 4".
                cmd += string.Format("{0} {1};", register.MaskCommand, register.Mask);
            }

            // The trailing separator is removed. An empty register list gives an empty string.
            return cmd.TrimEnd(';');
        }

        /// <summary>
        /// Find a register by name
        /// </summary>
        /// <param name="name">The register name</param>
        /// <returns>The register</returns>
        public InstrumentRegister FindRegister(string name)
        {
            // Single throws when the name is missing or appears more than once.
            return Registers.Single(n => n.Name == name);
        }

        /// <summary>
        /// Comparator for equality
        /// </summary>
        /// <param name="obj">Object to be compared</param>
        /// <returns>True if the object is type of InstrumentRegisterModel and has the same values. False otherwise</returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as InstrumentRegisterModel);
        }

        /// <summary>
        /// Comparator for equality
        /// </summary>
        /// <param name="other">An InstrumentRegisterModel object</param>
        /// <returns>True if the object is type with the same values. False otherwise</returns>
        public bool Equals(InstrumentRegisterModel other)
        {
            bool result = true;

            if (other == null)
            {
                result = false;
            }
            else
            {
                if (other.Registers.Count != this.Registers.Count)
                {
                    result = false;
                }
                else if (other.Relations.Count != this.Relations.Count)
                {
                    result = false;
                }
                else
                {
                    // These comparisons depend on order, so the same registers listed in a
                    // different order are not equal. Register Value takes part in the comparison.
                    result &= this.Relations.SequenceEqual(other.Relations);
                    result &= this.Registers.SequenceEqual(other.Registers);
                }
            }

            return result;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Build the tree using regs and rels
        /// </summary>
        /// <param name="headerName">The node header</param>
        /// <param name="regs">Register list</param>
        /// <param name="rels">Register connection information</param>
        /// <returns>The tree node of the register</returns>
        private TreeNode BuildTreeNode(string headerName, IEnumerable<InstrumentRegister> regs, IEnumerable<InstrumentRegisterRelation> rels)
        {
            // SingleOrDefault itself throws on duplicates; a null result here means the name was
            // not found.
            InstrumentRegister reg = regs.SingleOrDefault(r => r.Name == headerName);

            if (reg == null)
            {
                throw new ArgumentException("Register " + headerName + " is not single");
            }

            TreeNode node = new TreeNode() { RegisterInfo = reg};

            // A child listed under more than one relation makes SingleOrDefault throw.
            var relation = rels.SingleOrDefault(n => n.ChildName == reg.Name);
            if (relation != null)
            {
                node.ParentRelationMask = relation.RelationMask;
            }

            // Recursion follows the relations. A relation cycle has no stop and ends in a
            // StackOverflowException.
            foreach (var rel in rels.Where(c => c.ParentName == reg.Name))
            {
                node.Childs.Add(BuildTreeNode(rel.ChildName, regs, rels));
            }

            return node;
        }

        /// <summary>
        /// Sets the register value to zero recursively
        /// </summary>
        /// <param name="node">The node to reset</param>
        private void ResetTree(TreeNode node)
        {
            // This touches only registers reachable from the tree root; registers outside the tree
            // keep their values.
            node.RegisterInfo.Value = 0;
            foreach (var child in node.Childs)
            {
                ResetTree(child);
            }
        }


        #endregion
    }
}
