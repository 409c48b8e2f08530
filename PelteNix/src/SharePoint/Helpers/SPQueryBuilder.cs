/*
 * Builds CAML query text for SharePoint lists from conditions added one call at a time. Each
 * condition is a Clause whose ToString gives CAML; EqualityClause and its subclasses render one
 * comparison element and differ only in the element name. The builder wraps every non-empty clause
 * in an AndBranch or OrBranch and keeps them in a list, and CompileBranches folds that list into
 * one nested string that CompileWhere wraps in Where. Sort fields are kept apart as Field objects,
 * and Compile puts OrderBy ahead of Where before ToQuery stores the text in an SPQuery.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.SharePoint;

namespace PelteNix.SharePoint.Helpers
{
    /// <summary>
    /// Joins clauses left to right in the order added: each new branch wraps everything before it.
    /// Example: A, And B, Or C gives &lt;Or&gt;&lt;And&gt;AB&lt;/And&gt;C&lt;/Or&gt;.
    /// </summary>
    public class SPQueryBuilder
    {

        /// <summary>
        /// Kept in the order added. The first branch's kind has no effect, because both AndBranch
        /// and OrBranch return their clause alone when nothing precedes them.
        /// </summary>
        private List<Branch> branches;
        /// <summary>
        /// Written into OrderBy in the order added.
        /// </summary>
        private List<Field> orderBys;

        public SPQueryBuilder()
        {
            branches = new List<Branch>();
            orderBys = new List<Field>();

        }


        /// <summary>
        /// Counts only conditions; sort fields added with OrderBy do not make this true.
        /// </summary>
        public bool HasBranches()
        {
            return branches.Count > 0;
        }

        public override string ToString()
        {
            return Compile();
        }


        public SPQuery ToQuery()
        {
            return ToQuery(false);
        }

        public SPQuery ToQuery(bool searchInSubFolders)
        {
            SPQuery query = new SPQuery();
            // OrderBy is placed before Where in the query text.
            query.Query = Compile();

            if (searchInSubFolders)
            {
                // Makes the query also return items in subfolders.
                query.ViewAttributes = "Scope=\"Recursive\"";
            }
            return query;
        }

        /// <summary>
        /// Example: OrderBy("Title", false) plus AndEquals("Status", "Open") gives an OrderBy with
        /// a descending FieldRef for Title, followed by a Where holding an Eq on Status with the
        /// Text value Open. With nothing added the result is an empty string.
        /// </summary>
        public string Compile()
        {
            return string.Format("{0}{1}", CompileOrderBy(), CompileWhere());
        }

        public string CompileWhere()
        {
            string whereClause = CompileBranches();

            // No branches means no Where element at all rather than an empty one.
            if (string.IsNullOrEmpty(whereClause))
            {
                return string.Empty;
            }
            return string.Format("<Where>{0}</Where>", whereClause);
        }

        public string CompileOrderBy()
        {
            if (orderBys.Count > 0)
            {
                StringBuilder sb = new StringBuilder();
                foreach (Field orderBy in orderBys)
                {
                    // Append(object) writes each Field through its ToString, giving one FieldRef
                    // per sort field.
                    sb.Append(orderBy);
                }
                return string.Format("<OrderBy>{0}</OrderBy>", sb.ToString());
            }
            return string.Empty;
        }

        /// <summary>
        /// Starts from an empty string and passes the text built so far to each branch in turn. The
        /// result has no Where wrapper, which lets another builder take it in as a single clause.
        /// </summary>
        public string CompileBranches()
        {
            string previous = string.Empty;
            foreach (Branch branch in branches)
            {
                previous = branch.Compile(previous);
            }
            return previous;
        }

        /// <summary>
        /// Empty clauses are skipped so they never produce an empty And or Or element.
        /// </summary>
        public void And(Clause clause)
        {
            if (!string.IsNullOrEmpty(clause.ToString()))
            {
                branches.Add(new AndBranch(clause));
            }
        }

        /// <summary>
        /// Only the other builder's conditions are taken over; its OrderBy fields are not.
        /// </summary>
        public void And(SPQueryBuilder query)
        {
            And(new Clause(query.CompileBranches()));
        }

        /// <summary>
        /// If the view has no Where, the extracted clause is empty and And(Clause) drops it.
        /// </summary>
        public void And(SPView view)
        {
            And(Clause.ExtractClauseInsideWhereBranch(view));
        }

        public void AndEquals(string fieldName, string valueTotest)
        {
            And(new EqualityClause(fieldName, valueTotest));
        }

        public void AndEquals(SPField field, string valueTotest)
        {
            // The SPField overloads use the field's internal name and its type string as the Value
            // Type instead of the default Text.
            And(new EqualityClause(field.InternalName, valueTotest, field.TypeAsString));
        }


        public void AndContains(string fieldName, string valueTotest)
        {
            And(new ContainsClause(fieldName, valueTotest));
        }

        public void AndContains(SPField field, string valueTotest)
        {
            And(new ContainsClause(field.InternalName, valueTotest, field.TypeAsString));
        }

        public void Or(Clause clause)
        {
            // Same rule as And: a clause with null or empty text adds no branch.
            if (!string.IsNullOrEmpty(clause.ToString()))
            {

                branches.Add(new OrBranch(clause));
            }
        }

        public void Or(SPQueryBuilder query)
        {
            // The other builder's conditions arrive as one clause, so they stay grouped: if it
            // holds A Or B and this builder holds C, the result is Or(C, Or(A, B)).
            Or(new Clause(query.CompileBranches()));
        }

        public void Or(SPView view)
        {
            Or(Clause.ExtractClauseInsideWhereBranch(view));
        }

        public void OrEquals(string fieldName, string valueTotest)
        {
            Or(new EqualityClause(fieldName, valueTotest));
        }

        public void OrEquals(SPField field, string valueTotest)
        {
            Or(new EqualityClause(field.InternalName, valueTotest, field.TypeAsString));
        }


        public void OrContains(string fieldName, string valueTotest)
        {
            Or(new ContainsClause(fieldName, valueTotest));
        }

        public void OrContains(SPField field, string valueTotest)
        {
            Or(new ContainsClause(field.InternalName, valueTotest, field.TypeAsString));
        }


        /// <summary>
        /// Sorts ascending, since Field starts with Ascending set to true.
        /// </summary>
        public void OrderBy(string fieldName)
        {
            orderBys.Add(new Field(fieldName));
        }

        public void OrderBy(string fieldName, bool ascending)
        {
            orderBys.Add(new Field(fieldName, ascending));
        }
    }


    /// <summary>
    /// Carries ready CAML text. The parameterless constructor leaves it null, which And and Or
    /// treat as empty and skip.
    /// </summary>
    public class Clause
    {
        private string clause;

        public Clause()
        {
        }

        public Clause(string clause)
        {
            this.clause = clause;
        }

        public override string ToString()
        {
            return clause;
        }

        /// <summary>
        /// Returns an empty clause when the view has no query or no Where element.
        /// </summary>
        public static Clause ExtractClauseInsideWhereBranch(SPView view)
        {
            // Only the part between the first Where start and end tags of the view's query is
            // kept.
            string query = view.Query;
            string clause = string.Empty;
            if (!string.IsNullOrEmpty(query))
            {
                // 7 is the length of "<Where>". If it is missing, IndexOf gives -1 and startIndex
                // becomes 6, so the text after that point is searched.
                int startIndex = query.IndexOf("<Where>") + 7;
                int endIndex = query.IndexOf("</Where>", startIndex);
                // An empty Where element gives startIndex equal to endIndex, so the clause stays
                // empty.
                if (startIndex < endIndex)
                {
                    clause = query.Substring(startIndex, endIndex - startIndex);
                }
            }
            return new Clause(clause);
        }
    }

    /// <summary>
    /// Example: new EqualityClause("Title", "A&amp;B") renders an Eq element with a FieldRef named
    /// Title and a Value of Type Text whose text is A&amp;amp;B.
    /// </summary>
    public class EqualityClause : Clause
    {
        private string valueToTest;
        private string fieldName;
        private string fieldType;

        public string FieldName
        {
            get { return fieldName; }
            set { fieldName = value; }
        }

        public string ValueToTest
        {
            get { return valueToTest; }
            set { valueToTest = value; }
        }

        public string FieldType
        {
            get { return fieldType; }
            set { fieldType = value; }
        }

        /// <summary>
        /// fieldType is written into the Type attribute as given, such as "Number" or "DateTime".
        /// </summary>
        public EqualityClause(string fieldName, string valueTotest, string fieldType)
        {
            FieldName = fieldName;
            ValueToTest = valueTotest;
            FieldType = fieldType;
        }
        /// <summary>
        /// Without a field type the value is compared as Text.
        /// </summary>
        public EqualityClause(string fieldName, string valueTotest)
            : this(fieldName, valueTotest, "Text")
        {
        }


        public override string ToString()
        {
            // The field name is written as given; the value is XML-escaped, so "&" and "<" stay text.
            return string.Format("<{3}><FieldRef Name=\"{0}\" /><Value Type=\"{2}\">{1}</Value></{4}>", FieldName, System.Security.SecurityElement.Escape(ValueToTest), FieldType, Operator, Operator);
        }

        /// <summary>
        /// Subclasses change only the CAML element name; markup and constructors stay shared.
        /// </summary>
        public virtual string Operator
        {
            get { return "Eq"; }
        }
    }

    /// <summary>
    /// Same markup as EqualityClause under a Neq element. The builder has no shortcut methods for
    /// this or the Geq, Gt, Leq and Lt clauses, so they are added through And(Clause) or
    /// Or(Clause).
    /// </summary>
    public class NeqClause : EqualityClause
    {
        public NeqClause(string fieldName, string valueTotest, string fieldType)
            : base(fieldName, valueTotest, fieldType)
        {

        }
        public NeqClause(string fieldName, string valueTotest)
            : base(fieldName, valueTotest)
        {

        }

        public override string Operator
        {
            get { return "Neq"; }
        }
    }

    /// <summary>
    /// Created by AndContains and OrContains; the two-argument form compares as Text like its base.
    /// </summary>
    public class ContainsClause : EqualityClause
    {
        public ContainsClause(string fieldName, string valueTotest)
            : base(fieldName, valueTotest)
        {

        }
        public ContainsClause(string fieldName, string valueTotest, string fieldType)
            : base(fieldName, valueTotest, fieldType)
        {

        }

        public override string Operator
        {
            get { return "Contains"; }
        }
    }

    public class GeqClause : EqualityClause
    {
        public GeqClause(string fieldName, string valueTotest)
            : base(fieldName, valueTotest)
        {

        }
        public GeqClause(string fieldName, string valueTotest, string fieldType)
            : base(fieldName, valueTotest, fieldType)
        {

        }
        public override string Operator
        {
            get { return "Geq"; }
        }
    }

    public class GtClause : EqualityClause
    {
        public GtClause(string fieldName, string valueTotest)
            : base(fieldName, valueTotest)
        {

        }
        public GtClause(string fieldName, string valueTotest, string fieldType)
            : base(fieldName, valueTotest, fieldType)
        {

        }

        public override string Operator
        {
            get { return "Gt"; }
        }
    }

    public class LeqClause : EqualityClause
    {
        public LeqClause(string fieldName, string valueTotest)
            : base(fieldName, valueTotest)
        {

        }
        public LeqClause(string fieldName, string valueTotest, string fieldType)
            : base(fieldName, valueTotest, fieldType)
        {

        }

        public override string Operator
        {
            get { return "Leq"; }
        }
    }

    public class LtClause : EqualityClause
    {
        public LtClause(string fieldName, string valueTotest)
            : base(fieldName, valueTotest)
        {

        }
        public LtClause(string fieldName, string valueTotest, string fieldType)
            : base(fieldName, valueTotest, fieldType)
        {

        }

        public override string Operator
        {
            get { return "Lt"; }
        }
    }

    /// <summary>
    /// Pairs a clause with how it joins the text built before it; the builder itself only creates
    /// AndBranch and OrBranch.
    /// </summary>
    public class Branch
    {
        protected Clause clause;

        public Clause Clause
        {
            get { return clause; }
            set { clause = value; }
        }

        public Branch(Clause clause)
        {
            this.Clause = clause;
        }

        /// <summary>
        /// A plain Branch ignores what came before and replaces it with its own clause.
        /// </summary>
        public virtual string Compile(string previous)
        {
            return clause.ToString();
        }
    }
    public class OrBranch : Branch
    {
        public OrBranch(Clause clause)
            : base(clause)
        {

        }
        public override string Compile(string previous)
        {
            // Nothing to join with yet, so the first branch yields just its clause.
            if (previous == string.Empty)
            {
                return clause.ToString();
            }

            // The earlier text always comes first, so nesting grows on the left: A then Or B gives
            // Or(A, B), and a further Or C gives Or(Or(A, B), C).
            return string.Format("<Or>{0}{1}</Or>", previous, clause.ToString());
        }
    }
    public class AndBranch : Branch
    {
        public AndBranch(Clause clause)
            : base(clause)
        {

        }

        public override string Compile(string previous)
        {
            if (previous == string.Empty)
            {
                return clause.ToString();
            }

            // Same shape as OrBranch, with And as the element name.
            return string.Format("<And>{0}{1}</And>", previous, clause.ToString());
        }
    }


    /// <summary>
    /// One sort field for the OrderBy element; Ascending starts as true.
    /// </summary>
    public class Field
    {
        private bool ascending = true;
        private string fieldName;

        public bool Ascending
        {
            get { return ascending; }
            set { ascending = value; }
        }

        public string FieldName
        {
            get { return fieldName; }
            set { fieldName = value; }
        }

        public Field(string fieldName)
        {
            FieldName = fieldName;
        }

        public Field(string fieldName, bool ascending)
            : this(fieldName)
        {
            // The name is set by the chained constructor before the direction is overridden.
            Ascending = ascending;
        } 

        /// <summary>
        /// Ascending is the CAML default, so the attribute is only written for descending order.
        /// </summary>
        public override string ToString()
        {
            if (!Ascending)
            {
                return string.Format("<FieldRef Name=\"{0}\" Ascending=\"False\" />", FieldName);
            }

            return string.Format("<FieldRef Name=\"{0}\" />", FieldName);
        }
    }
}
