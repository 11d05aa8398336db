/*
 * Builds CAML query fragments as strings for SPQuery objects. The BuildQueryOperand overloads turn
 * a field and a value into a comparison element. The object overload dispatches on lookup,
 * multi-choice, bool, null and other values. UnionOperands merges operand lists pairwise into
 * nested logical elements, because CAML And/Or take exactly two children.
 * AppendQueryOperandToQuery splices a new operand into the Where element of an existing query.
 * BuildDocumentQuery uses it, together with scope and folder settings, for document libraries.
 */
using System;


using System.Collections.Generic;
using System.Globalization;
using System.Security;
using System.Web.UI.WebControls;

using Microsoft.SharePoint;

namespace RenlaLio.Layouts.RenlaLio
{
    public class QueryBuilder
    {
        private const int MaximumSearchWords = 3;
        /// <summary>
        /// Placeholders are the operator element, the field internal name, the value type and the
        /// value text. For example, Eq, Title, Text, abc gives &lt;Eq&gt;&lt;FieldRef
        /// Name='Title'/&gt;&lt;Value Type='Text'&gt;abc&lt;/Value&gt;&lt;/Eq&gt;.
        /// </summary>
        private const string QueryElementFormat = "<{0}><FieldRef Name='{1}'/><Value Type='{2}'>{3}</Value></{0}>";

        public enum ArithmeticOperator
        {
            And,
            BeginsWith,
            Contains,
            DateRangesOverlap,
            Eq,
            Geq,
            Gt,
            IsNotNull,
            IsNull,
            Leq,
            Lt,
            Membership,
            Neq,
            Or
        }

        /// <summary>
        /// Indexed by the int value of ArithmeticOperator, so this array must list the same names
        /// in the same order as the enum.
        /// </summary>
        public static readonly string[] ArithmeticOperatorStrings =
            new string[] {
			    "And", 
			    "BeginsWith", 
			    "Contains", 
			    "DateRangesOverlap", 
			    "Eq", 
			    "Geq",
			    "Gt", 
			    "IsNotNull", 
			    "IsNull",
			    "Leq",
			    "Lt",
			    "Membership",
			    "Neq",
			    "Or"
		    };

        public static readonly char[] SeparateWordsSymbols = { ' ', ',', ';' };


        /// <summary>
        /// Rewrites query.Query so that its Where element holds the old Where content combined with
        /// the operand under the given operator. Text outside the Where element is preserved.
        /// </summary>
        public static void AppendQueryOperandToQuery
                        (
                            SPQuery query,
                            string operand,
                            ArithmeticOperator arithmeticOperator
                        )
        {
            const string nameTagWhere = "<Where>";
            const string nameTagEndWhere = "</Where>";

            string theQuery = query.Query;

            string valueBeforeTag = "";
            string valueAfterTag = "";

            string theOperand = "";

            if (
                    !string.IsNullOrEmpty(theQuery)
                )
            {
                // The tag search ignores case, so "<where>" also matches.
                int indexWhere
                    = theQuery.IndexOf
                            (
                                nameTagWhere,
                                StringComparison.InvariantCultureIgnoreCase
                            );

                // Points just past the closing tag, so Substring from here yields whatever follows
                // the Where element.
                int indexEndWhere
                    = theQuery.IndexOf
                            (
                                nameTagEndWhere,
                                StringComparison.InvariantCultureIgnoreCase
                            )
                        + nameTagEndWhere.Length;

                if (
                        (-1 != indexWhere)
                            &&
                        (-1 != indexEndWhere)
                    )
                {
                    // Content before and after the Where element, such as an OrderBy, is kept
                    // verbatim around the rebuilt element.
                    valueBeforeTag
                        = theQuery.Substring(0, indexWhere);

                    valueAfterTag
                        = theQuery.Substring(indexEndWhere);

                    // The inner content: it starts after "<Where>" and its length runs up to the
                    // start of "</Where>".
                    theOperand
                        = theQuery.Substring
                                (
                                    indexWhere + nameTagWhere.Length,
                                    indexEndWhere
                                        - nameTagEndWhere.Length
                                        - indexWhere
                                        - nameTagWhere.Length
                                );
                }
                else if (-1 == indexWhere)
                {
                    // With no Where element at all, the whole existing query is kept after the new
                    // one. For example, "<OrderBy>x</OrderBy>" becomes
                    // "<Where>op</Where><OrderBy>x</OrderBy>".
                    valueAfterTag = theQuery;
                }
            }

            theOperand = theOperand.Trim();

            // An empty existing Where uses the operand alone; the operator is not applied.
            if (string.IsNullOrEmpty(theOperand))
            {
                theOperand = operand;
            }
            else
            {
                // Otherwise the old and new operands are wrapped in the operator element, for
                // example <And>old new</And>. If the new operand is empty, UnionOperands drops it
                // and only the old content remains.
                theOperand
                    = QueryBuilder.UnionOperands
                                    (
                                        ArithmeticOperatorStrings[(int)arithmeticOperator],
                                        theOperand,
                                        operand
                                    );
            }

            query.Query
                = valueBeforeTag
                    + nameTagWhere
                    + theOperand
                    + nameTagEndWhere
                    + valueAfterTag;
        }

        public static SPQuery BuildDocumentQuery
                                (
                                    SPList list,
                                    SPFolder parentFolder,
                                    LookupDocumentViewMode viewMode
                                 )
        {
            SPQuery resultQuery = new SPQuery();

            SPViewScope scope = SPViewScope.Default;

            // For lists that are not document libraries, no scope, filter or folder is applied and
            // an empty SPQuery is returned.
            if (list.BaseType == SPBaseType.DocumentLibrary)
            {
                switch (viewMode)
                {
                    case LookupDocumentViewMode.ItemsAndFolders:
                        scope = SPViewScope.Default;
                        break;
                    case LookupDocumentViewMode.ItemsAndFoldersRecursively:
                        scope = SPViewScope.RecursiveAll;
                        break;
                    case LookupDocumentViewMode.ItemsOnly:
                        scope = SPViewScope.FilesOnly;
                        break;
                    case LookupDocumentViewMode.ItemsOnlyRecursively:
                        scope = SPViewScope.Recursive;
                        break;
                    case LookupDocumentViewMode.FoldersOnly:
                        scope = SPViewScope.Default;
                        break;
                    case LookupDocumentViewMode.FoldersOnlyRecursively:
                        scope = SPViewScope.RecursiveAll;
                        break;
                    default:
                        break;
                }

                // The folder-only modes add a filter requiring the content type to equal "Folder",
                // on top of the scope chosen above.
                if (
                        LookupDocumentViewMode.FoldersOnly == viewMode
                            ||
                        LookupDocumentViewMode.FoldersOnlyRecursively == viewMode
                    )
                {
                    // If the list lacks this field, no filter is added, and files are returned
                    // along with folders.
                    SPField field = Utility.GetFieldById(list.Fields, FieldUtility.FieldID_contentType);

                    if (null != field)
                    {
                        string fieldOperand =
                            QueryBuilder.BuildQueryOperand
                                    (
                                        field,
                                        "Folder",
                                        QueryBuilder.ArithmeticOperator.Eq
                                    );

                        QueryBuilder.AppendQueryOperandToQuery
                                        (
                                            resultQuery,
                                            fieldOperand,
                                            QueryBuilder.ArithmeticOperator.And
                                        );
                    }
                }

                if (null != parentFolder)
                {
                    resultQuery.Folder = parentFolder;
                }
            }

            // Default scope leaves ViewAttributes unset; other scopes give, for example,
            // Scope="RecursiveAll".
            if (scope != SPViewScope.Default)
            {
                resultQuery.ViewAttributes = string.Format("Scope=\"{0}\"", scope);
            }

            return resultQuery;
        }

        /// <summary>
        /// Compares by lookup item id rather than by display text, through LookupId='TRUE'. The
        /// operator is formatted with the enum's ToString, which yields the same element names as
        /// ArithmeticOperatorStrings.
        /// </summary>
        private static string BuildLookupQueryOperand
                                (
                                    SPField fieldLookup,
                                    int idVal,
                                    QueryBuilder.ArithmeticOperator arithmeticOperator
                                )
        {
            const string lookupOeprandFormat =
@"
<{0}>
    <FieldRef Name='{1}' LookupId='TRUE'/>
    <Value Type='Lookup'>{2}</Value>
</{0}>";
            return string.Format
                                (
                                    lookupOeprandFormat,
                                    arithmeticOperator,
                                    fieldLookup.InternalName,
                                    idVal
                                );
        }

        /// <summary>
        /// Returns "" for a null field. An empty value yields an element with an empty Value only
        /// for Eq; any other operator returns "". Values are XML-escaped, so "A&amp;B" is written
        /// as A&amp;amp;B.
        /// </summary>
        public static string BuildQueryOperand
                                (
                                    SPField field,
                                    string fieldValue,
                                    QueryBuilder.ArithmeticOperator arithmeticOperator
                                )
        {
            string resultQueryOperand = "";

            if (null == field)
            {
                return resultQueryOperand;
            }

            string nameOperator = ArithmeticOperatorStrings[(int)arithmeticOperator];

            if (string.IsNullOrEmpty(fieldValue))
            {
                if (arithmeticOperator == QueryBuilder.ArithmeticOperator.Eq)
                {
                    resultQueryOperand
                        = string.Format
                                (
                                    QueryBuilder.QueryElementFormat,
                                    nameOperator,
                                    field.InternalName,
                                    field.Type.ToString(),
                                    ""
                                );
                }
            }
            else
            {
                resultQueryOperand
                    = string.Format
                            (
                                QueryBuilder.QueryElementFormat,
                                nameOperator,
                                field.InternalName,
                                field.Type.ToString(),
                                SecurityElement.Escape(fieldValue)
                            );
            }

            return resultQueryOperand;
        }

        /// <summary>
        /// Uses the operator text verbatim as the element name. It returns "" when the field is
        /// null or the value is empty, whatever the operator.
        /// </summary>
        public static string BuildQueryOperand
                                (
                                    SPField field,
                                    string fieldValue,
                                    string arithmeticOperator
                                )
        {
            string resultQueryOperand = "";

            if (null != field)
            {
                if (!string.IsNullOrEmpty(fieldValue))
                {
                    resultQueryOperand
                        = string.Format
                                (
                                    QueryBuilder.QueryElementFormat,
                                    arithmeticOperator,
                                    field.InternalName,
                                    field.Type.ToString(),
                                    SecurityElement.Escape(fieldValue)
                                );
                }
            }

            return resultQueryOperand;
        }

        /// <summary>
        /// Builds an operand from a value of any type. Multi-value inputs become several operands
        /// joined with Or when bUnionWhenMultiple is set, otherwise with And. Null and empty values
        /// become IsNull or IsNotNull checks.
        /// </summary>
        public static string BuildQueryOperand
                                (
                                    SPField field,
                                    object fieldValue,
                                    QueryBuilder.ArithmeticOperator arithmeticOperator,
                                    bool bUnionWhenMultiple
                                )
        {
            string result = "";

            if (null != field)
            {
                // Set when the value should be written by the generic single-element formatting at
                // the end. It stays false when a lookup or multi-choice branch has already
                // produced the result.
                bool bValueType = false;

                if (null != fieldValue)
                {
                    // Null when the field is not a lookup field; lookup values are then compared
                    // by their text instead of their id.
                    SPFieldLookup fieldLookup = field as SPFieldLookup;

                    if (fieldValue is SPFieldLookupValueCollection)
                    {
                        SPFieldLookupValueCollection lookupValuesCollection
                            = fieldValue as SPFieldLookupValueCollection;

                        // An empty collection is treated as a null value and ends up as an
                        // IsNull/IsNotNull check.
                        if (
                                null != lookupValuesCollection
                                    &&
                                0 < lookupValuesCollection.Count
                            )
                        {
                            List<string> listOperands
                                = new List<string>();

                            // Produces one operand per value. For example, ids 1, 2, 3 with Or
                            // give <Or><Or>a b</Or>c</Or>.
                            for (int i = 0; i < lookupValuesCollection.Count; i++)
                            {
                                SPFieldLookupValue value = lookupValuesCollection[i];

                                string fieldResOperand
                                    = null == fieldLookup
                                        ? QueryBuilder.BuildQueryOperand
                                                        (
                                                            field,
                                                            value.LookupValue,
                                                            arithmeticOperator
                                                        )
                                        : QueryBuilder.BuildLookupQueryOperand
                                                        (
                                                            fieldLookup,
                                                            value.LookupId,
                                                            arithmeticOperator
                                                        );

                                listOperands.Add(fieldResOperand);
                            }

                            result
                                = QueryBuilder.UnionOperands
                                                (
                                                    listOperands,
                                                    bUnionWhenMultiple ? QueryBuilder.ArithmeticOperatorStrings[(int)QueryBuilder.ArithmeticOperator.Or]
                                                                        : QueryBuilder.ArithmeticOperatorStrings[(int)QueryBuilder.ArithmeticOperator.And]
                                                );
                        }
                        else
                        {
                            fieldValue = null;
                            bValueType = true;
                        }
                    }
                    else if (fieldValue is SPFieldLookupValue)
                    {
                        SPFieldLookupValue lookupValue = fieldValue as SPFieldLookupValue;

                        if (null != lookupValue)
                        {
                            result
                                = null == fieldLookup
                                    ? QueryBuilder.BuildQueryOperand
                                                    (
                                                        field,
                                                        lookupValue.LookupValue,
                                                        arithmeticOperator
                                                    )
                                    : QueryBuilder.BuildLookupQueryOperand
                                                    (
                                                        fieldLookup,
                                                        lookupValue.LookupId,
                                                        arithmeticOperator
                                                    );
                        }
                        else
                        {
                            bValueType = true;
                        }
                    }
                    else if (fieldValue is SPFieldMultiChoiceValue)
                    {
                        // Each selected choice is compared as text through the enum-operator
                        // overload.
                        SPFieldMultiChoiceValue multiChoiceValue = fieldValue as SPFieldMultiChoiceValue;

                        if (
                                null != multiChoiceValue
                                    &&
                                0 < multiChoiceValue.Count
                            )
                        {
                            List<string> listOperands = new List<string>();

                            for (int i = 0; i < multiChoiceValue.Count; i++)
                            {
                                string stringValue = multiChoiceValue[i];

                                string fieldResOperand = QueryBuilder.BuildQueryOperand
                                                                        (
                                                                            field,
                                                                            stringValue,
                                                                            arithmeticOperator
                                                                        );

                                listOperands.Add(fieldResOperand);
                            }

                            result
                                = QueryBuilder.UnionOperands
                                                (
                                                    listOperands,
                                                    bUnionWhenMultiple ? QueryBuilder.ArithmeticOperatorStrings[(int)QueryBuilder.ArithmeticOperator.Or]
                                                                        : QueryBuilder.ArithmeticOperatorStrings[(int)QueryBuilder.ArithmeticOperator.And]
                                                );
                        }
                        else
                        {
                            fieldValue = null;
                            bValueType = true;
                        }
                    }
                    else if (fieldValue is bool)
                    {
                        // Booleans are written as "1" or "0".
                        fieldValue = (bool)fieldValue ? "1" : "0";

                        bValueType = true;
                    }
                    else
                    {
                        // Any other type, including DateTime and numbers, is formatted in the
                        // final step.
                        bValueType = true;
                    }
                }

                // A null or empty value gives IsNull when the operator is Eq or IsNull, and
                // IsNotNull for every other operator. For example, Neq with null gives IsNotNull.
                if
                (
                    null == fieldValue
                        ||
                    ((fieldValue is string) && string.IsNullOrEmpty((string)fieldValue))
                )
                {
                    string nameNullOperator
                        = arithmeticOperator == QueryBuilder.ArithmeticOperator.Eq
                            ||
                            arithmeticOperator == QueryBuilder.ArithmeticOperator.IsNull
                            ? QueryBuilder.ArithmeticOperatorStrings[(int)QueryBuilder.ArithmeticOperator.IsNull]
                            : QueryBuilder.ArithmeticOperatorStrings[(int)QueryBuilder.ArithmeticOperator.IsNotNull];

                    const string fieldOperandFormat =
@"
<{0}>
    <FieldRef Name='{1}'/>
</{0}>";
                    result
                        = string.Format
                                    (
                                        fieldOperandFormat,
                                        nameNullOperator,
                                        field.InternalName
                                    );
                }
                else
                {
                    if (bValueType)
                    {
                        // SPFieldType.Invalid is written as Text.
                        string fieldType = field.Type == SPFieldType.Invalid ? "Text" : field.Type.ToString();

                        // DateTime values use the sortable "s" pattern, such as
                        // 2000-01-31T13:45:00. Other values use their invariant-culture string,
                        // XML-escaped.
                        result
                            = string.Format
                                        (
                                            QueryBuilder.QueryElementFormat,
                                            arithmeticOperator,
                                            field.InternalName,
                                            fieldType,
                                            fieldValue is DateTime ? ((DateTime)fieldValue).ToString("s", CultureInfo.InvariantCulture) : SecurityElement.Escape(Convert.ToString(fieldValue, CultureInfo.InvariantCulture))
                                        );
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Null fields are skipped.
        /// </summary>
        public static string BuildViewFieldsPart(params SPField[] fields)
        {
            List<string> listInternalNames = new List<string>();

            for (int i = 0; i < fields.Length; i++)
            {
                SPField field = fields[i];

                if (null != field)
                {
                    listInternalNames.Add(field.InternalName);
                }
            }

            return QueryBuilder.BuildViewFieldsPart(listInternalNames.ToArray());
        }

        /// <summary>
        /// Returns bare FieldRef elements without an enclosing ViewFields tag; empty names are
        /// skipped. For example, "Title", "ID" gives &lt;FieldRef Name='Title'/&gt;&lt;FieldRef
        /// Name='ID'/&gt;.
        /// </summary>
        public static string BuildViewFieldsPart(params string[] fieldInternalNames)
        {
            string result = "";

            if (0 < fieldInternalNames.Length)
            {
                string fieldTag = "<FieldRef Name='{0}'/>";

                for (int i = 0; i < fieldInternalNames.Length; i++)
                {
                    string nameField = fieldInternalNames[i];

                    if (!string.IsNullOrEmpty(nameField))
                    {
                        result += string.Format(fieldTag, nameField);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Each pass wraps neighbouring pairs in operandTag and carries an odd last item over
        /// unchanged, then recurses until one operand remains. For five operands a to e with Or,
        /// the passes give [Or(ab), Or(cd), e], then [Or(Or(ab)Or(cd)), e], then one. An empty list
        /// gives "". Empty strings are not filtered here.
        /// </summary>
        public static string UnionOperands(List<string> listOperands, string operandTag)
        {
            string result = "";

            if (!(0 < listOperands.Count))
            {
                return result;
            }
            else if (1 == listOperands.Count)
            {
                return listOperands[0];
            }

            List<string> listNewOperands = new List<string>();

            for (int i = 0; i < listOperands.Count; i += 2)
            {
                string optA = listOperands[i];

                if (listOperands.Count == i + 1)
                {
                    listNewOperands.Add(optA);
                }
                else
                {
                    string optB = listOperands[i + 1];

                    string newOperand
                        = string.Format
                                (
                                    "<{0}>{1}{2}</{0}>",
                                    operandTag,
                                    optA,
                                    optB
                                );

                    listNewOperands.Add(newOperand);
                }
            }

            return QueryBuilder.UnionOperands(listNewOperands, operandTag);
        }

        public static string UnionOperands(string operandTag, params string[] operands)
        {
            string result = "";

            // A null array gives "". Empty entries are dropped before pairing, so a single
            // non-empty operand is returned unwrapped.
            if (null == operands)
            {
                return result;
            }

            List<string> listOparands = new List<string>();

            for (int i = 0; i < operands.Length; i++)
            {
                string operand = operands[i];

                if (!string.IsNullOrEmpty(operand))
                {
                    listOparands.Add(operand);
                }
            }

            return QueryBuilder.UnionOperands(listOparands, operandTag);
        }
    }
}
