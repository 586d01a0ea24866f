// Stand-in for the part of DevExpress XPO that the plug-in uses (not on NuGet): a Session, XPCursor over the objects
// of a session, and the criteria that the plug-in builds ("FIELD = ?" joined by an OR group), evaluated on the
// objects' values (string values compared case-insensitively).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DevExpress.Data.Filtering;

namespace DevExpress.Xpo
{
    /// <summary>An object whose member values criteria can read.</summary>
    internal interface IPersistentValues
    {
        object GetMemberValue(string member);
    }

    public class Session : IDisposable
    {
        internal virtual IEnumerable<object> GetObjects(Type type) => Enumerable.Empty<object>();

        public virtual void Dispose()
        {
        }
    }

    /// <summary>The objects of one type in a session that match the criteria.</summary>
    public class XPCursor : IEnumerable
    {
        private readonly Session session;
        private readonly Type type;
        private readonly CriteriaOperator criteria;

        public XPCursor(Session session, Type type) : this(session, type, null)
        {
        }

        public XPCursor(Session session, Type type, CriteriaOperator criteria)
        {
            this.session = session;
            this.type = type;
            this.criteria = criteria;
        }

        public int Count => Matches().Count();

        public IEnumerator GetEnumerator() => Matches().GetEnumerator();

        private IEnumerable<object> Matches()
        {
            return session.GetObjects(type).Where(o => criteria == null || criteria.Fit(o as IPersistentValues));
        }
    }
}

namespace DevExpress.Data.Filtering
{
    public abstract class CriteriaOperator
    {
        private static readonly Regex EqualsPattern = new Regex(@"^\s*\[?(\w+)\]?\s*=\s*\?\s*$");

        /// <summary>Parses "FIELD = ?" with one parameter.</summary>
        public static CriteriaOperator Parse(string criteria, params object[] parameters)
        {
            var match = EqualsPattern.Match(criteria ?? string.Empty);
            if (!match.Success || parameters == null || parameters.Length != 1)
                throw new NotSupportedException("Kriterium nicht unterstützt: " + criteria);
            return new EqualsOperator(match.Groups[1].Value, parameters[0]);
        }

        internal abstract bool Fit(DevExpress.Xpo.IPersistentValues values);
    }

    internal sealed class EqualsOperator : CriteriaOperator
    {
        private readonly string member;
        private readonly object value;

        public EqualsOperator(string member, object value)
        {
            this.member = member;
            this.value = value;
        }

        internal override bool Fit(DevExpress.Xpo.IPersistentValues values)
        {
            var actual = values?.GetMemberValue(member);
            if (actual == null || value == null)
                return actual == null && value == null;
            return string.Equals(actual.ToString().Trim(), value.ToString().Trim(), StringComparison.OrdinalIgnoreCase);
        }
    }

    public enum GroupOperatorType
    {
        And,
        Or,
    }

    public class GroupOperator : CriteriaOperator
    {
        public GroupOperatorType OperatorType { get; set; }

        public List<CriteriaOperator> Operands { get; } = new List<CriteriaOperator>();

        /// <summary>An empty group matches everything.</summary>
        internal override bool Fit(DevExpress.Xpo.IPersistentValues values)
        {
            var operands = Operands.Where(o => o != null).ToList();
            if (operands.Count == 0)
                return true;
            return OperatorType == GroupOperatorType.Or ? operands.Any(o => o.Fit(values)) : operands.All(o => o.Fit(values));
        }
    }
}
