/*
 * Builds a CAML <Query><Where> string from a map of field-name lists to search text. Each map
 * entry is turned into one operand by the nested SearchQueryOperand, and the operands are joined
 * with And. Within an entry, the number of fields and the number of words decide whether the text
 * is matched whole, ORed across fields, or split into words assigned to two fields. QueryBuilder
 * produces the element text.
 */
namespace RenlaLio.Layouts.RenlaLio {
	using System;
	using System.Collections.Generic;
	using System.Text.RegularExpressions;
	using Microsoft.SharePoint;
	

	/// <summary>
	/// Represents utility class for SharePoint 2007 search query
	/// </summary>
	public class SearchQueryBuilder {
		/// <summary>
		/// Each key lists the fields searched together for one entry, and the value is that entry's
		/// search text.
		/// </summary>
		private Dictionary<List<string>, string> hashSearchCriteries;
		private SPList list;

		public SearchQueryBuilder(Dictionary<List<string>, string> criteries, SPList list) {
			if (criteries == null) {
				throw new ArgumentNullException("criteries");
			}
			if (list == null) {
				throw new ArgumentNullException("list");
			}

			this.hashSearchCriteries = criteries;
			this.list = list;
		}

		/// <summary>
		/// Returns "" rather than an empty Query element when no entry produced a condition.
		/// </summary>
		public string BuildQuery() {
			string strWhere = BuildQueryWhereContent();
			if (!string.IsNullOrEmpty(strWhere)) {
				strWhere = string.Format(@"<Query><Where>{0}</Where></Query>", strWhere);
			}
			return strWhere;
		}

		public string BuildQueryWhereContent() {
			List<string> lstOperand = new List<string>();

			foreach (KeyValuePair<List<string>, string> kvp in hashSearchCriteries) {
				List<string> key = kvp.Key;
				// Spaces, commas and semicolons are trimmed from both ends, and an entry left
				// empty adds no condition.
				string value = kvp.Value.Trim(SearchQueryOperand.SeparateWordsSymbols);
				if (string.IsNullOrEmpty(value)) continue;

				List<SPField> fields = new List<SPField>();
				for (int i = 0; i < key.Count; i++) {
					string sField = key[i];
					SPField field = this.list.Fields[sField];
					fields.Add(field);
				}
				// Throws ArgumentException when a field type cannot be searched.
				// IsFieldSupportSearch checks this without throwing.
				string strOper = SearchQueryOperand.GetSearchQueryOperand(fields, value);
				lstOperand.Add(strOper);
			}

			return QueryBuilder.UnionOperands(lstOperand, "And");
		}

		public static bool IsFieldSupportSearch(SPField field) {
			return SearchQueryOperand.IsFieldSupportSearch(field);
		}

		private class SearchQueryOperand {
			public static readonly char[] SeparateWordsSymbols = new char[] { ' ', ',', ';' };
			/// <summary>
			/// Sorts longer strings first: ("abc","de") gives -1. Equal lengths give 0.
			/// </summary>
			private static int CompareStringLength(string s1, string s2) {
				int retVal = 0;
				if (s1.Length != s2.Length) {
					retVal = (s1.Length < s2.Length) ? 1 : -1;
				}
				return retVal;
			}
			/// <summary>
			/// Replaces LinkTitle and LinkTitleNoMenu with the list's Title field when it is found,
			/// so that the operator is chosen from Title's type.
			/// </summary>
			private static SPField FixSearchField(SPField field) {
				SPField originField = field;
				// SharePoint hack
				if (field.InternalName == "LinkTitle" || field.InternalName == "LinkTitleNoMenu") {
					SPList list = field.ParentList;
					if (list != null) {
						SPField titleField = Utility.GetFieldByInternalName(list.Fields, "Title");
						if (titleField != null) originField = titleField;
					}
				}
				return originField;
			}
			/// <summary>
			/// Returns count binary digits with the most significant bit first. For example, n=2
			/// and count=2 give {'1','0'}.
			/// </summary>
			private static char[] GetIntBinaryString(int n, int count) {
				char[] b = new char[count];
				int pos = count - 1;
				for (int i = 0; i < count; ++i) {
					if ((n & (1 << i)) != 0) {
						b[pos] = '1';
					} else {
						b[pos] = '0';
					}
					pos--;
				}
				return b;
			}
			private static string GetSearchArithmeticOperator(SPField field) {
				return GetSearchArithmeticOperator(field, true);
			}
			/// <summary>
			/// Integer, Counter and Choice use Eq, Text and Note use Contains, and Number uses Eq
			/// unless it is shown as a percentage. Currency and every other type yield "", which
			/// throws when bThrowException is set.
			/// </summary>
			private static string GetSearchArithmeticOperator(SPField field, bool bThrowException) {
				string strOper = "";
				switch (FixSearchField(field).Type) {
					case SPFieldType.Integer:
					case SPFieldType.Counter:
					case SPFieldType.Choice:
						strOper = "Eq";
						break;
					case SPFieldType.Text:
					case SPFieldType.Note:
						strOper = "Contains"; 
						break;
					case SPFieldType.Number:
						SPFieldNumber fieldNum = field as SPFieldNumber;
						if (fieldNum != null && !fieldNum.ShowAsPercentage) {
							strOper = "Eq";
						}
						break;
					case SPFieldType.Currency:
						strOper = "";
						break;
				}

				if (string.IsNullOrEmpty(strOper) && bThrowException) {
					throw new ArgumentException(string.Format("Search is not supported for '{0}' field", field.Title));
				}
				return strOper;
			}
			public static string GetSearchQueryOperand(List<SPField> fields, string searchValue) {
				string soper = "";

				int count = fields.Count;
				if (count <= 0) {
					return soper;
				}
				// With a single field, the whole value is matched without splitting it into words.
				if (count == 1) {
					SPField field = fields[0];
					return QueryBuilder.BuildQueryOperand(field, searchValue, GetSearchArithmeticOperator(field));
				}

				string[] aSearchWords = GetSearchWords(searchValue);
				if (aSearchWords.Length <= 0) {
					return soper;
				}

				// With one word and several fields, the word may match any of the fields.
				if (aSearchWords.Length == 1) {
					//Unite by OR
					List<string> lstMainOper = new List<string>();
					foreach (SPField field in fields) {
						string sOperand = QueryBuilder.BuildQueryOperand(field, searchValue, GetSearchArithmeticOperator(field));
						lstMainOper.Add(sOperand);
					}
					return QueryBuilder.UnionOperands(lstMainOper, "Or");
				}

				// Several words are handled only for exactly two fields. Otherwise the entry
				// yields "".
				if (count != 2) {
					return soper;
				}

				// Each digit of i picks the field for the matching word. With two words, i=0..3
				// gives 00, 01, 10 and 11, so each word is tried in each field, and each
				// combination is ANDed before all are ORed.
				int dim = aSearchWords.Length;
				int operPowN = dim * dim;
				List<string> lstOper = new List<string>();
				for (int i = 0; i < operPowN; ++i) {
					char[] abin = GetIntBinaryString(i, dim);
					List<string> lstOper2 = new List<string>();
					for (int j = 0; j < dim; ++j) {
						int nFieldIndex = int.Parse(abin[j].ToString());
						SPField field = fields[nFieldIndex];
						string sOperand = QueryBuilder.BuildQueryOperand(field, aSearchWords[j], GetSearchArithmeticOperator(field));
						lstOper2.Add(sOperand);
					}
					string sMainOper = QueryBuilder.UnionOperands(lstOper2, "And");
					lstOper.Add(sMainOper);
				}
				return QueryBuilder.UnionOperands(lstOper, "Or");
			}
			private static string[] GetSearchWords(string searchValue) {
				string[] aSearchWords = null;

				// Runs of spaces are collapsed, and separators next to each other produce no empty
				// words.
				searchValue = Regex.Replace(searchValue, @"( )+", " ");

				string[] aTmpSearchWords = searchValue.Split(SearchQueryOperand.SeparateWordsSymbols, StringSplitOptions.RemoveEmptyEntries);
				// With more than three words, the three longest are kept. Which of several words
				// of equal length is kept is not fixed by the sort.
				if (aTmpSearchWords.Length > MaximumSearchWords) {
					Array.Sort<string>(aTmpSearchWords, CompareStringLength);
					aSearchWords = new string[MaximumSearchWords];
					for (int i = 0; i < MaximumSearchWords; ++i) {
						aSearchWords[i] = aTmpSearchWords[i];
					}
					return aSearchWords;
				}
				return aTmpSearchWords;
			}
			public static bool IsFieldSupportSearch(SPField field) {
				return !string.IsNullOrEmpty(GetSearchArithmeticOperator(field, false));
			}

			private const int MaximumSearchWords = 3;
		}
	}
}
