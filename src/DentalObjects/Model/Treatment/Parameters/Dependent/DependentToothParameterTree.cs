using System.Collections.Generic;
using System.Linq;
using System.Text;
using DentalDB.DataAccess.Model.Treatment.Parameters;

namespace DentalDB.DentalObjects.Model.Treatment.Parameters.Dependent
{
    /// <summary>
    /// The dependent parameters of a tooth's textual parameter as a tree: a node's children are the
    /// dependents whose unique id continues the node's (see <see cref="DependentTextualParameter.UniqueId"/>).
    /// </summary>
    public class DependentToothParameterTree
    {
        private readonly List<DependentToothParameterTree> _children = new List<DependentToothParameterTree>();

        public DependentToothParameterTree(TextualDependentToothWorkParameter node)
        {
            Node = node;
        }

        public TextualDependentToothWorkParameter Node { get; private set; }

        public IEnumerable<DependentToothParameterTree> Children
        {
            get { return _children; }
        }

        /// <summary>
        /// The trees of the given dependents: those whose parent is not among them are roots.
        /// </summary>
        public static IList<DependentToothParameterTree> Build(IEnumerable<TextualDependentToothWorkParameter> parameters)
        {
            List<DependentToothParameterTree> all = parameters.Select(p => new DependentToothParameterTree(p)).ToList();
            List<DependentToothParameterTree> roots = new List<DependentToothParameterTree>();
            foreach (DependentToothParameterTree tree in all)
            {
                string parentId = ParentId(tree.Node.DependentParameterString);
                DependentToothParameterTree parent = all.FirstOrDefault(t => t.Node.DependentParameterString == parentId);
                (parent == null ? roots : parent._children).Add(tree);
            }
            return roots;
        }

        public bool ContainsChild(string shortName)
        {
            return _children.Any(c => c.Node.ShortName == shortName);
        }

        /// <summary>
        /// "parameter = value", one a line, children indented below their parent.
        /// </summary>
        public string GetTreeAsString()
        {
            StringBuilder text = new StringBuilder();
            Append(text, "");
            return text.ToString().TrimEnd();
        }

        private void Append(StringBuilder text, string indent)
        {
            text.AppendLine(indent + Node.DependentParameterString + " = " + Node.DependentParamValueString);
            foreach (DependentToothParameterTree child in _children)
            {
                child.Append(text, indent + "  ");
            }
        }

        private static string ParentId(string uniqueId)
        {
            int separator = uniqueId == null ? -1 : uniqueId.LastIndexOf(DependentTextualParameter.PathSeparator);
            return separator < 0 ? null : uniqueId.Substring(0, separator);
        }
    }
}
