/*
 * Stores Keyword rows and the RuleKeyword link table that ties keywords to rules. Keywords are
 * read into a KeywordCollection through one private LoadFromDb that takes an optional WHERE
 * condition. New keyword IDs come from MAXID as the current maximum plus one. Rule lists are built
 * by reading rule IDs from the database and resolving each one through
 * RuleDataAccess.GetRuleDataByID, which works from that class's cache. Most write methods report
 * success only when exactly one row was affected; the bulk link deletes accept any positive count.
 */
using System;
using System.Collections;
using Salary.Common.Context;
using System.Data;
namespace Salary.Rule
{
	/// <summary>
	/// 操作关键字对象的静态类
	/// </summary>
	public class KeywordDataAccess
	{
		static KeywordDataAccess()
		{
		}
		/// <summary>
		/// Returns the next key_id as max(key_id) + 1. For example, with a maximum of 7 it returns
		/// 8.
		/// </summary>
		private static int MAXID(Context context)
		{
			int maxid;

            object obj = context.ExecuteScalar("select max(key_id) from Keyword");
			// max over an empty table yields NULL, which arrives as DBNull, so the first keyword
			// gets ID 1.
			if(obj is System.DBNull)
                return 1;

  		    // The unboxing cast requires the scalar to come back as an int.
  		    maxid = (int) obj;
			maxid++;
            return maxid;
		}
        /// <summary>
        /// 返回所有关联的规则
        /// </summary>
        public static ArrayList RelateRules(Keyword key,Context context)
        {
            ArrayList alRules = new ArrayList();
            // distinct makes each rule appear once, even if the link table holds the same pair
            // twice.
            string strsql = "select  distinct  rule_id from RuleKeyword where key_id="+key.ID.ToString();

            context.ExecuteReader(strsql);
            IDataReader idr = context.Reader;
            while(idr.Read())
            {
                Guid id = new  Guid(idr.GetString(0));
                // IDs not found in the rule cache resolve to null and are left out, so the list
                // can be shorter than the number of link rows.
                RuleData rd = Common.RuleDataAccess.GetRuleDataByID(id, context);
                if(rd!=null)
                    alRules.Add(rd);
             }
            context.Reader.Close();
            return alRules;
        }

        /// <summary>
        /// 没有关联的规则
        /// </summary>
        public static ArrayList NotRelateRules(Keyword key,Context context)
        {
            ArrayList alRules = new ArrayList();
            // Selects every rule with no link row for this keyword. Each ID is resolved the same
            // way as in RelateRules.
            string strsql = "select rule_id from [Rule] where rule_id not in (select rule_id from RuleKeyword where key_id =" + key.ID.ToString() + ")";
            
            context.ExecuteReader(strsql);
            IDataReader idr = context.Reader;
            while(idr.Read())
            {
                Guid id = new Guid(idr.GetString(0));
                RuleData rd = Common.RuleDataAccess.GetRuleDataByID(id, context);
                if(rd!=null)
                    alRules.Add(rd);
            }
            context.Reader.Close();
            return alRules;
        }

        public static KeywordCollection RelateKeywords(RuleData rule,Context context)
        {
            // Builds only the WHERE condition; LoadFromDb adds the select and the ordering.
            string condition = string.Format("key_id in (select key_id from RuleKeyword where rule_id={0})",context.db.DBString(rule.ID));
            return LoadFromDb(condition,context);
        }

        public static KeywordCollection NotRelateKeywords(RuleData rule,Context context)
        {
            // This is the inverse condition: keywords that have no link to this rule.
            string condition = string.Format("key_id not in (select key_id from RuleKeyword where rule_id={0})", context.db.DBString(rule.ID));
            return LoadFromDb(condition,context);
        }

        /// <summary>
        /// 得到全部关键字
        /// </summary>
        public static KeywordCollection  LoadFromDb(Context context)
        {
            // An empty condition makes LoadFromDb add no WHERE clause, so all keywords are
            // returned.
            return LoadFromDb("",context);
        }

        private static KeywordCollection LoadFromDb(string querystr,Context context)
        {
            KeywordCollection alKeywords = new KeywordCollection();
            string strsql = "select * from Keyword";
            // The condition text is appended as given after " where ".
            if(querystr != "") strsql+= " where "+querystr;
            strsql +=  " order by [key]";

            context.ExecuteReader(strsql);
            IDataReader idr = context.Reader;
            while(idr.Read())
            {
                // Column 0 is read as an int, and columns 1 and 2 become "" when NULL.
                int id = idr.GetInt32(0);
                string key;
                if(idr.IsDBNull(1))
                    key = "";
                else
                    key = (string)idr.GetValue(1);

                string key_desc;
                if(idr.IsDBNull(2))
                    key_desc = "";
                else
                    key_desc = (string)idr.GetValue(2);

                Keyword kw = new Keyword(id,key,key_desc);
                // The collection drops a keyword whose ID is already present, so duplicate key_id
                // rows appear once.
                alKeywords.Add(kw);
            }
            context.Reader.Close();
            return alKeywords;
        }

        public static bool SaveToDb(Keyword key,Context context)
        {
            // ID 0 means the keyword has not been stored yet, so it is inserted; any other ID
            // updates the row with that ID.
            if(key.ID == 0)
                return AddToDb(key,context);
            else
                return UpdateToDb(key,context);
        }

        private static bool AddToDb(Keyword key,Context context)
        {
            // The new ID is written into the caller's object before the insert runs, so it stays
            // set even if the insert affects no row.
            key.ID = MAXID(context);
            int iResult = context.ExecuteNonQuery(string.Format("insert into Keyword (key_id,[key],key_desc)values({0},{1},{2})", key.ID.ToString(), context.db.DBString(key.Key), context.db.DBString(key.KeyDesc)));
 
            // Success means exactly one inserted row.
            if (iResult == 1)
                return true;
            else
                return false;
        }

        private static bool UpdateToDb(Keyword key,Context context)
        {
            // Updating an ID that does not exist affects zero rows and returns false.
            int iResult = context.ExecuteNonQuery(string.Format("update Keyword set [key]={0},key_desc={1} where key_id=" + key.ID.ToString(), context.db.DBString(key.Key), context.db.DBString(key.KeyDesc)));
            if(iResult == 1)
                return true;
            else
                return false;     
        }

        public static bool Delete(Keyword key,Context context)
        {
            // This removes only the Keyword row. Its RuleKeyword links are removed separately
            // through DelRelatRule(key, context).
            int iResult = context.ExecuteNonQuery("delete from Keyword where key_id=" + key.ID.ToString());
            if(iResult == 1)
                return true;
            else
                return false;
        }

        public static bool AddRelatRule(Keyword key,RuleData rule,Context context)
        {
            // Adds one rule–keyword link and returns true only when a single row was inserted.
            int iResult = context.ExecuteNonQuery(string.Format("insert into RuleKeyword(rule_id,key_id)values({0},{1})", context.db.DBString(rule.ID), key.ID.ToString()));
            if (iResult == 1)
                return true;
            else
                return false;
        }

          public static bool DelRelatRule(Keyword key,RuleData rule,Context context)
        {
            // Removes one specific link; returns false when that pair did not exist.
            int iResult = context.ExecuteNonQuery(string.Format("delete from RuleKeyword where rule_id={0} and key_id={1}",  context.db.DBString(rule.ID),key.ID.ToString()));
             if(iResult == 1)
                return true;
            else
                return false;
        }
        public static bool DelRelatRule(RuleData rule,Context context)
        {
            // Removes all links of a rule and returns true when at least one was deleted, so a
            // rule without links gives false.
            int iResult = context.ExecuteNonQuery(string.Format("delete from RuleKeyword where rule_id={0} ", context.db.DBString(rule.ID)));
            if (iResult >= 1)
                return true;
            else
                return false;
        }
         public static bool DelRelatRule(Keyword key,Context context)
        {
            // Removes all links of a keyword; as above, zero deleted rows gives false.
            int iResult = context.ExecuteNonQuery(string.Format("delete from RuleKeyword where key_id={0} ", key.ID.ToString()));
            if(iResult >= 1)
                return true;
            else
                return false;
        }
    }

}
