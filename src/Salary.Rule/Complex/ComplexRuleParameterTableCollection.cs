/*
 * Typed list of a complex rule's parameter tables. Add, Insert and the indexer accept entries
 * unchecked, while Remove matches entries by alias.
 */
using System;
using System.Collections;

namespace Salary.Rule.Complex
{
	[Serializable()]
	public class ComplexRuleParameterTableCollection : CollectionBase
	{
		public ComplexRuleParameterTableCollection()
		{
		}
		public ComplexRuleParameterTable this[int index]
		{
			get
			{
				return (ComplexRuleParameterTable)(List[index]);
			}
			set
			{
				List[index] = value;
			}
		}
		public int Add(ComplexRuleParameterTable value)
		{
			return (List.Add(value));
		}
		public void Insert(int index, ComplexRuleParameterTable value)
		{
			List.Insert(index, value);
		}
		/// <summary>
		/// Removes only the first entry whose alias equals the given one, ignoring case; the loop
		/// stops after one removal.
		/// </summary>
		public void Remove(ComplexRuleParameterTable obj)
		{
			for (int i = 0; i < List.Count; i++)
			if (string.Compare(this[i].Alias, obj.Alias,true)==0)
			{
				List.RemoveAt(i);
                break;
			}
		}
	}
}
