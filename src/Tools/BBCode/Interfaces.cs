/*
 * Interfaces for a BBCode node tree: IBBCodeNode marks every node, and tags and child-holding
 * containers build on it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Documents;

namespace Dornebex.Noah.Lib.Tools.BBCode
{
    public interface IBBCodeWriter
    {
        /// <summary>
        /// Writers either append to a shared StringBuilder or return a string; plainText selects
        /// the output form.
        /// </summary>
        void ToString(StringBuilder output, bool plainText);
        string ToString(bool plainText);
    }

    public interface IBBCodeNode
    {
    }

    public interface IBBCodeNodeTag : IBBCodeNode
    {
    }

    public interface IBBCodeContainer : IBBCodeNodeTag
    {
        List<IBBCodeNode> Children { get; set; }
    }

    public interface IBBCodeInline
    {
        /// <summary>
        /// Produces a WPF Inline; the optional callback receives the Inline.
        /// </summary>
        Inline GetInline(Action<Inline> onConfigure = null);
    }

    /// <summary>
    /// Nodes that carry one string value.
    /// </summary>
    public interface IBBCodeNodeWithValue : IBBCodeNode
    {
        string Value { get; set; }
    }
}
