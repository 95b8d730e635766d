/*
 * Records, reads back and renders the outcome of running a rule as an XML node named Rule.
 * RuleExeInfo writes the rule ID, the target month, a State attribute holding one of six fixed
 * Chinese texts, and a Message set by the outcome methods. RuleExeInfoTranslator later reads those
 * attributes, looks the rule up by ID and builds a readable line once. RulePurview finds the
 * purview that a rule's first purview attribute names as the one for running it.
 */
using System;
using System.Xml;
using System.Text;


using Fetch.Common;
using Salary.Common;
using Salary.Common.Context;
using Fetch.DatabaseAccess;
using Salary.DataAccess;
using Salary.Purview;
using Salary.Common.Etype;

namespace Salary.Rule
{
    public class RuleExeInfo : Salary.Common.ExecuteInfo.ExecuteInfoBase
    {
        public override string NodeName
        {
            get
            {
                return "Rule";
            }
        }
        /// <summary>
        /// The working month the run aims at, written out as Target.
        /// </summary>
        DateTime _Target;

        RuleData _rule;

        internal RuleExeInfo(RuleData rule, RuleExeInfo parent, DateTime target)
            : base(parent)
        {
            this._Target = target;
            this._Rule = rule;
            // init reads _rule, so the rule must be assigned before this call.
            this.init();
        }

        internal RuleExeInfo(XmlElement xml, RuleData rule, DateTime target)
            : base(xml)
        {
            this._Target = target;
            this._Rule = rule;
            this.init();
        }

        void init()
        {
            this["ID"] = this._rule.ID.ToString();
            // Invariant culture fixes the form as a four-digit year, a dash and a two-digit month
            // on any machine.
            this["Target"] = this._Target.ToString("yyyy-MM", System.Globalization.DateTimeFormatInfo.InvariantInfo);
        }

        internal RuleData _Rule
        {
            get
            {
                return this._rule;
            }
            set
            {
                this._rule = value;
            }
        }

        public RuleExeInfoCodeEnum RuleExeInfoCode
        {
            get
            {
                // Each known State text maps to one enum value; a missing attribute or any other
                // text reads as Normal.
                XmlAttribute attri = base.XmlElement.Attributes["State"];
                if (attri != null)
                    switch (attri.Value)
                    {
                        case "无权限":
                            return RuleExeInfoCodeEnum.NoPurview;
                        case "时间不符":
                            return RuleExeInfoCodeEnum.TimeOutRange;
                        case "无符合数据":
                            return RuleExeInfoCodeEnum.NoDataCompatible;
                        case "执行失败":
                            return RuleExeInfoCodeEnum.Fail;
                        case "无适合的计算方法实例":
                            return RuleExeInfoCodeEnum.NoInstance;
                        case "正常":
                            return RuleExeInfoCodeEnum.Normal;
                    }
                return RuleExeInfoCodeEnum.Normal;
            }
            set
            {
                // The attribute is created on first write. The setter writes exactly the texts the
                // getter recognizes, so a value survives a round trip.
                XmlAttribute attri = base.XmlElement.Attributes["State"];
                if(attri==null)
                {
                    attri = base.XmlElement.OwnerDocument.CreateAttribute("State");
                    base.XmlElement.Attributes.Append(attri);
                }

                switch (value)
                {
                    case RuleExeInfoCodeEnum.NoPurview:
                        attri.Value = "无权限";
                        break;
                    case RuleExeInfoCodeEnum.TimeOutRange:
                        attri.Value = "时间不符";
                        break;
                    case RuleExeInfoCodeEnum.NoDataCompatible:
                        attri.Value = "无符合数据";
                        break;
                    case RuleExeInfoCodeEnum.Fail:
                        attri.Value = "执行失败";
                        break;
                    case RuleExeInfoCodeEnum.NoInstance:
                        attri.Value = "无适合的计算方法实例";
                        break;
                    case RuleExeInfoCodeEnum.Normal:
                        attri.Value = "正常";
                        break;
                }
            }
        }

        public DateTime BeginTime
        {
            get
            {
                // Written and parsed with the "u" universal sortable pattern and invariant
                // culture, so writing and reading agree.
                return this.GetDateTime("Begin", "u");
            }
            set
            {
                this["Begin"] = value.ToString("u", System.Globalization.DateTimeFormatInfo.InvariantInfo);
            }
        }


        public void LackPurview(Scope scope, Purview.Purview purview)
        {
            this.RuleExeInfoCode = RuleExeInfoCodeEnum.NoPurview;
            // Each call overwrites Message, so after several calls only the last missing purview
            // is named.
            base.Message = String.Format("对指定范围：{0}内的数据执行计算方法时缺少权限：{1}", scope.Name, purview.Name);
        }

        public void OutOfTimeMessage(Salary.Common.Time.TimeScope time)
        {
            this.RuleExeInfoCode = RuleExeInfoCodeEnum.TimeOutRange;
            // The state is set even with no rule; in that case Message is left as it was.
            if (this._rule != null)
            {
                StringBuilder buf = new StringBuilder("只能于");
                // A RunYear of 0 is written as every year. For RunYear 0 and months {1,7}, the
                // text lists 1,7 as the allowed months and then the target year and month.
                if (this._rule.RunYear != 0)
                {
                    buf.Append(this._rule.RunYear);
                    buf.Append("年");
                }
                else
                    buf.Append("每年");
                if (this._rule.RunMonth != null)
                {
                    for (int i = 0; i < this._rule.RunMonth.Length; i++)
                    {
                        if (i > 0)
                            buf.Append(",");
                        buf.Append(this._rule.RunMonth[i]);
                    }
                }
                buf.Append("月执行，于要求的目标");
                buf.Append(DateFormat.Format(time.FromDate,"yyyy年MM月"));
                buf.Append("不符");
                base.Message = buf.ToString();
            }
        }

        public void OutofRange()
        {
            this.RuleExeInfoCode = RuleExeInfoCodeEnum.NoDataCompatible;
            base.Message = "没有符合条件的数据";
        }

        public void Error(Exception ex, string msg)
        {
            this.RuleExeInfoCode = RuleExeInfoCodeEnum.Fail;
            base.Message = "执行失败";
            // The generic text set above is replaced. The new text is msg and a separator when msg
            // is non-empty, then the exception message, then the inner message only when it
            // differs, then a separator and the stack trace.
            StringBuilder buf = new StringBuilder();
            if (msg != String.Empty)
                buf.Append(msg).Append("；");

            buf.Append(ex.Message);
            if (ex.InnerException != null)
                if (ex.InnerException.Message != ex.Message)
                    buf.Append(ex.InnerException.Message);
            buf.Append("；").Append(ex.StackTrace);
            base.Message = buf.ToString();
        }
        public void NoInstance(Salary.Common.Time.TimeScope time)
        {
            this.RuleExeInfoCode = RuleExeInfoCodeEnum.NoInstance;
            base.Message = String.Format("没有符合{0}的计算方法", DateFormat.Format(time.FromDate,"yyyy年MM月"));
        }
        public void Normal(long cnt)
        {
            this.RuleExeInfoCode = RuleExeInfoCodeEnum.Normal;
            // A count of zero or less gives the no-change text.
            if (cnt > 0)
                base.Message = String.Format("修改了{0}项数据", cnt);
            else
                base.Message = "未修改任何数据";
        }
    }

    public class RuleExeInfoTranslator : Salary.Common.ExecuteInfo.ExecuteInfoTranslator
    {
        public RuleExeInfoTranslator(XmlElement xml)
            : base(xml)
        {
        }
        public override void Translate(Context context)
        {
            // Runs once: a non-empty TranslatedMessage means the line was already built.
            if (this.Get("TranslatedMessage") != String.Empty)
                return;
            StringBuilder buf = new StringBuilder();
            Guid id = new Guid(this.Get("ID"));
            // Only the normal state adds the target month before Message; other states append
            // Message directly after the rule description.
            if (this.Get("State") == "正常")
            {
                RuleData rd = Common.RuleDataAccess.GetRuleDataByID(id, context);
                buf.Append("执行计算方法：");
                buf.Append(rd.RuleName).Append("，").Append(rd.RuleDesc);
                buf.Append(" 目标时间：").Append(this.Get("Target")).Append("，").Append(this.Get("Message"));

                this.Set(buf.ToString());
            }
            else
            {
                RuleData rd = Common.RuleDataAccess.GetRuleDataByID(id, context);
                buf.Append("执行计算方法：");
                buf.Append(rd.RuleName).Append("，").Append(rd.RuleDesc);
                buf.Append(this.Get("Message"));
                this.Set(buf.ToString());
            }
            base.Translate(context);
        }
    }

    public class RulePurview : Salary.Purview.ObjectPurview
    {
        public RulePurview(RuleData rule)
            : base(rule)
        {

        }

        /// <summary>
        /// Looks up the purview named by the rule's first purview attribute, the same name
        /// ExecuteDirect passes to HasPurview.
        /// </summary>
        public Salary.Purview.Purview ExecutePurview
        {
            get
            {
                return this.GetPurviewByName(((RuleData)base.IPO).PurviewAttribute[0].Value);
            }
        }

        public string execute_purview_name
        {
            // Gives an empty string when no such purview is found.
            get
            {
                Salary.Purview.Purview pvl = this.ExecutePurview;
                if (pvl != null)
                    return pvl.Name;
                else
                    return "";
            }
        }
    }
}
