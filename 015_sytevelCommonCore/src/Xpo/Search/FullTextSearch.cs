namespace sytevel.Common.Core.Xpo.Search
{
	using System;
	using DevExpress.Data.Filtering;
	using DevExpress.Xpo;
	using System.Linq;
	using System.Reflection;
	using Enumerations;
	using sytevel.Common.Extensions;

	/// <summary>
	/// <para>A static class that defines FullText Search extensions(functions) for XPO data objects.</para> <para>
	/// Syntax:true:[funcname() | [Search]](&lt;property_name&gt;, searchTerm)true:<br /></para> Like:<br /> Search( Nachname,
	/// 'mustermann')<br /> Search( Nachname, 'must*')<br /> To use functions, you should call this very simple code only ONE time before
	/// using the FullTextFunctions.<br />
	///  FullTextSearch.RegisterFunctions();
	/// </summary>
	public static class FullTextSearch
	{
		public const string FUNCTION_SEARCH = "Search";

		/// <summary>
		/// Placeholder so LINQ queries can name Search; the criteria engine formats the actual SQL.
		/// It always returns true if it is called directly in memory.
		/// </summary>
		public static bool Search(object propertyOrEntity, object searchTerm)
		{
			return true;
		}

		private static void RegisterOperator<T>()
			where T : ICustomFunctionOperator, ICustomFunctionOperatorQueryable, new()
		{
			CriteriaOperator.RegisterCustomFunction(new T());
		}

		/// <summary>
		/// Registration has to run once before any criteria or LINQ expression uses Search.
		/// </summary>
		public static void RegisterFunctions()
		{
			RegisterOperator<SearchOperator>();
		}

		public static FullTextSearchConfig Config = FullTextSearchConfig.German;

		/// <summary>
		/// Turns the user's search text into the full-text query syntax: the words are joined with
		/// "&amp;" (all must match) and a trailing '*' becomes a prefix match, e.g. "Max must*" gives
		/// "Max &amp; must:*". Query operator characters in the words are dropped.
		/// </summary>
		public static string FormatSearchTerm(IDBDataLayer dataLayer, string searchTerm)
		{
			if (string.IsNullOrWhiteSpace(searchTerm))
			{
				return searchTerm;
			}

			var words = searchTerm.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)
				.Select(word => new { Text = new string(word.Where(c => "&|!():'*\\".IndexOf(c) < 0).ToArray()), IsPrefix = word.EndsWith("*") })
				.Where(word => word.Text.Length > 0)
				.Select(word => word.IsPrefix ? word.Text + ":*" : word.Text);

			return string.Join(" & ", words);
		}

		private abstract class AbstractOperator : ICustomFunctionOperatorQueryable
		{
			protected abstract string GetName();

			public MethodInfo GetMethodInfo()
			{
				// The method is found by name, so FUNCTION_SEARCH has to stay the same as the name
				// of the static Search method.
				return typeof(FullTextSearch).GetMethod(this.GetName());
			}

			public string Name
			{
				get { return this.GetName(); }
			}
		}

		private class SearchOperator : AbstractOperator, ICustomFunctionOperatorFormattable
		{
			public const string FunctionName = FUNCTION_SEARCH;

			protected override string GetName()
			{
				return FunctionName;
			}

			object ICustomFunctionOperator.Evaluate(params object[] operands)
			{
				// In-memory evaluation is not supported, so Search can only be run by the
				// database.
				throw new NotSupportedException();
			}

			Type ICustomFunctionOperator.ResultType(params Type[] operands)
			{
				return typeof(bool);
			}

			/// <summary>
			/// Operand 0 is the column, operand 1 the formatted search term; both are matched in the
			/// text search configuration set in Config.
			/// </summary>
			string ICustomFunctionOperatorFormattable.Format(Type providerType, params string[] operands)
			{
				string config = Config.GetEnumValue();
				return string.Format("(to_tsvector('{0}', {1}) @@ to_tsquery('{0}', {2}))", config, operands[0], operands[1]);
			}
		}
	}
}
