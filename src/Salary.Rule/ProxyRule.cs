/*
 * A rule that stands for a group of other rules. LoadDetail reads every rule in the context and
 * keeps, in the returned order, those whose RuleAgentID equals this rule's ID. Items throws until
 * LoadDetail has run; the indexer reads the list directly.
 */
using System;
using System.Collections;
using Salary.Common;
using Salary.Common.Field;
using Salary.Common.Expression;
using Salary.Common.Context;
using Salary.Common.Time;
using Salary.Rule.Common;
using System.Data;
using System.Data.SqlClient;

namespace Salary.Rule
{
	public class ProxyRule : RuleData
	{
		private ArrayList _Items=null;
		public ArrayList Items
		{
			get
			{
				if(_Items==null)
					throw new Exception("使用Items前需要执行LoadDetail");
				return _Items;
			}
			set { _Items=value; }
		}

		public RuleData this[int index]
		{
			get { return (RuleData)(_Items[index]); }
			set { _Items[index]=value; }
		}

		public ProxyRule(Guid id):base(id)
		{
		}

		public void LoadDetail(Context context)
		{
			if(_Items==null)
				_Items=new ArrayList(10);
			else
				_Items.Clear();

			RuleData[] datas = RuleDataAccess.RuleDatas(context);
			for(int i=0;i<datas.Length;++i)
				if(datas[i].RuleAgentID == this.ID)
					this._Items.Add(datas[i]);
		}
	}
}
