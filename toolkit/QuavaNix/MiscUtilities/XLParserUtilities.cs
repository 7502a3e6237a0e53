/*
 * Wraps XLParser's Excel formula parser and walks or rebuilds its Irony parse trees. Both parse
 * methods swallow every exception and return null, so callers such as DriverDeterminer must check
 * for null. The traversals enumerate nodes breadth-first or depth-first, and GetFormulaFromTree
 * writes a tree back out as formula text.
 */
using Irony.Parsing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using XLParser;

namespace QuavaNix.MiscUtilities
{
    public static class XLParserUtilities
    {
        public static ParseTreeNode ParseFormula(string xlFormula)
        {
            try
            {
                // Any exception, not only a parse error, is discarded here and the method falls
                // through to return null.
                return ExcelFormulaParser.Parse(xlFormula);
            }
            catch
            {
            }

            return null;
        }

        public static ParseTree GetTreeFromFormula(string xlFormula)
        {
            try
            {
                return ExcelFormulaParser.ParseToTree(xlFormula);
            }
            catch
            {
            }

            return null;
        }

        /// <summary>Breadth first traversal of a tree of ParseTreeNodes</summary>
        /// <param name="root">The root of the tree</param>
        /// <returns>An enumerable whose iterator kicks off the process</returns>
        public static IEnumerable<ParseTreeNode> AllNodesBreadthFirst(this ParseTreeNode root)
        {
            // Because this method is an iterator, the null check runs only when enumeration
            // begins, not at the call itself.
            if (root == null) { throw new ArgumentNullException("root"); }

            Queue<ParseTreeNode> queue = new Queue<ParseTreeNode>();
            queue.Enqueue(root);
            // The queue yields nodes level by level: for SUM(A1,B1) the root comes first, then its
            // children in order, then their children.
            while (queue.Count > 0)
            {
                ParseTreeNode node = queue.Dequeue();
                yield return node;
                foreach (ParseTreeNode child in node.ChildNodes) { queue.Enqueue(child); }
            }
        }

        /// <summary>Depth first traversal of a tree of ParseTreeNodes</summary>
        /// <param name="root">The root of the tree</param>
        /// <returns>An enumerable whose iterator kicks off the process</returns>
        public static IEnumerable<ParseTreeNode> AllNodesDepthFirst(this ParseTreeNode root)
        {
            if (root == null) { throw new ArgumentNullException("root"); }

            // This method is not an iterator, so the null check here throws immediately at the
            // call.
            return ExcelFormulaParser.AllNodes(root);
        }

        public static string GetFormulaFromTree(this ParseTree tree)
        {
            StringBuilder stringBuilder = new StringBuilder();
            GetFormulaFromTreeRecursive(tree.Root, stringBuilder);

            return stringBuilder.ToString();
        }

        // Modified to reconstruct formulas that only have a FORMULA token and NOT a FORMULA_NOERR token
        private static void GetFormulaFromTreeRecursive(ParseTreeNode node, StringBuilder sb)
        {
            // A parentheses node wraps whatever it emits in "(" and ")", with the opening bracket
            // written before its own token or children.
            if (node.IsParentheses())
                sb.Append("(");

            // A node with a token is a leaf whose text is copied verbatim. Function calls that are
            // not operators write their token text, then each argument, then a closing ")".
            if (node.Token != null)
                sb.Append(node.Token.Text);
            else if (node.IsFunction() && !node.IsBinaryOperation() && !node.IsUnaryOperation())
            {
                sb.Append(node.FindTokenAndGetText());
                var arguments = node.GetFunctionArguments().ToList();
                foreach (var argument in arguments)
                {
                    GetFormulaFromTreeRecursive(argument, sb);

                    // Commas go only between arguments, never after the last one.
                    if (argument != arguments.Last())
                        sb.Append(",");
                }
                sb.Append(")");
            }
            else
            {
                // Every other node, including operators, just concatenates its children in tree
                // order, so an operator token lands between its operands.
                foreach (var child in node.ChildNodes)
                {
                    GetFormulaFromTreeRecursive(child, sb);
                }
            }

            if (node.IsParentheses())
                sb.Append(")");
        }
    }
}
