/*
 * Runs the data-modification features against a context from Host.Open("admin") that
 * Program.InsertEmployees has filled. The features covered are batch updates, translation of
 * created-object records, batch edits of an extension table, data-entry forms and spreadsheet
 * imports. Most tests save a definition, load it back, run it and then read the tables by SQL,
 * through RuleExecutionTests.Column or through Rows. Several also check that a refused run leaves
 * context.Transaction null.
 */
using System;
using System.Xml;
using Salary.Common.Context;
using Salary.Common.Etype;
using Salary.Common.Expression;
using Salary.Common.Field;
using Salary.DataModi;
using Salary.DataModi.Batch;
using Salary.DataModi.ExtPropertyBatchModi;
using Salary.DataConfig.Field;
using Salary.DataModi.Form;
using Salary.DataModi.Import;
using Salary.Example;
using Xunit;

namespace Salary.Tests
{
	public class DataModiTests
	{
		/// <summary>
		/// The expected columns show that only the third employee row has post_level=1 in employee
		/// type 2, so only that row changes and the other two keep DBNull; its 3000 and 1500 are
		/// gross_pay/2 and gross_pay/4 of that row.
		/// </summary>
		[Fact]
		public void BatchIsSavedLoadedAndRunOnTheRowsOfItsConditionAndEmployeeTypes()
		{
			Context context = Host.Open("admin");
			Program.InsertEmployees(context);
			Batch batch = new Batch();
			batch.Name = "调资";
			batch.Where = new Expression("post_level=1");
			foreach (string field in new[] { "post_pay", "base_pay" })
			{
				BatchItem item = new BatchItem(batch);
				item.ItemField = new DataField(field, "");
				item.ItemExpression = new Expression("gross_pay/" + (field == "post_pay" ? 2 : 4));
				batch.ModiItems.Add(item);
			}
			batch.ES = new EtypeSelection(batch, "2");
			context.BeginTransaction();
			batch.SaveAsNew(context);
			context.Commit();

			// A freshly made Guid matches no saved batch, so SearchByID must give null rather than
			// throw.
			Assert.Null(BatchDataAccess.SearchByID(Guid.NewGuid(), context));
			Batch loaded = BatchDataAccess.SearchByID(batch.ID, context);
			// The items load back in the order in which they were added.
			Assert.Equal(new[] { "post_pay", "base_pay" }, new[] { loaded.ModiItems[0].ItemField.FieldName, loaded.ModiItems[1].ItemField.FieldName });
			BatchExecutor executor = new BatchExecutor(loaded, Host.Runtime(context, 2), context);
			executor.Run();
			Assert.Equal(1, executor.Affected);
			Assert.Equal(new object[] { DBNull.Value, DBNull.Value, 3000m }, RuleExecutionTests.Column(context, "post_pay"));
			Assert.Equal(new object[] { DBNull.Value, DBNull.Value, 1500m }, RuleExecutionTests.Column(context, "base_pay"));

			context.BeginTransaction();
			loaded.Delete(context);
			context.Commit();
			// GetAllBatch being empty afterwards shows that Delete removed the batch record
			// itself.
			Assert.Empty(BatchDataAccess.GetAllBatch(context));
		}

		/// <summary>
		/// Translate gives each element a TranslatedMessage attribute. A person becomes name and
		/// section, a department pair becomes department and section, and a unit becomes its name.
		/// The same department pair dated 2025-03 gives an empty caption, so the lookup depends on
		/// the month in Date.
		/// </summary>
		[Fact]
		public void CreatedObjectRecordsAreTranslatedToTheNamesOfTheirMonth()
		{
			Context context = Host.Open("admin");
			Program.InsertEmployees(context);
			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<CreateObject><CreateObjectItem Type=\"人员\" ID1=\"2\" ID2=\"0\" Date=\"2026-03\"/><CreateObjectItem Type=\"部门\" ID1=\"10\" ID2=\"100\" Date=\"2026-03\"/><CreateObjectItem Type=\"部门\" ID1=\"10\" ID2=\"100\" Date=\"2025-03\"/><CreateObjectItem Type=\"单位\" ID1=\"20\" ID2=\"0\" Date=\"2026-03\"/></CreateObject>");
			string[] captions = new string[4];
			for (int i = 0; i < 4; i++)
			{
				// Translate changes the element in place, so the caption is read back from the
				// same node.
				new CreateObjectItemTranslator((XmlElement)doc.DocumentElement.ChildNodes[i]).Translate(context);
				captions[i] = ((XmlElement)doc.DocumentElement.ChildNodes[i]).GetAttribute("TranslatedMessage");
			}
			Assert.Equal(new[] { "李四 人事部", "人事部 薪资科", "", "财务部" }, captions);
		}

		[Fact]
		public void ExtPropertyBatchIsSavedLoadedAndSupplementsOrOverwritesTheDegrees()
		{
			Context context = Host.Open("admin");
			Program.InsertEmployees(context);
			// Registers the extension table 学历 on the physical table EmpDegree with
			// edu_degree_level as key_field, which ExtTable then loads by name.
			context.ExecuteNonQuery("insert into ExtTable(table_name,phy_table_name,key_field) values('学历','EmpDegree','edu_degree_level')");
			ExtTable degree = new ExtTable("学历", context);
			// A Guid in the name keeps this saved batch apart from any other batch on the same
			// table.
			string name = "补录" + Guid.NewGuid();
			ExtPropBatchModi modi = new ExtPropBatchModi(degree, name, context);
			modi.SetCommonItem("学历等级", "2");
			modi.SetCommonItem("不存在的列", "2");
			// A common item on a column that the table does not have makes Execute return false.
			Assert.False(modi.Execute(Host.Runtime(context, 2), context));
			modi.SetFormulaItem("post_level=1", "学历津贴", "300");
			modi.SetFormulaItem("post_level=2", "学历津贴", "250");
			modi.SetEtype(new EtypeSelection("1"));
			modi.Save(context);

			ExtPropBatchModi loaded = new ExtPropBatchModi(degree, name, context);
			// Only one common item comes back, so the item on the unknown column is not kept once
			// the batch is saved and loaded.
			Assert.Single(loaded.CommonItems);
			Assert.Equal(2, loaded.Formulas.Length);
			Assert.True(loaded.Execute(Host.Runtime(context, 2), context));
			// Rows reads emp_id:level:pay. In supplement mode, employee 1 gets a new level-2 row
			// with the post_level=1 amount, while employee 2 keeps the 200 already in its level-2
			// row, an amount that no formula here gives.
			Assert.Equal("1:3:300,1:4:500,1:2:300,2:2:200", Rows(context));
			loaded.SupplementMode = false;
			loaded.Execute(Host.Runtime(context, 2), context);
			// With SupplementMode false, the same run overwrites employee 2's level-2 pay with the
			// post_level=2 amount.
			Assert.Equal("1:3:300,1:4:500,1:2:300,2:2:250", Rows(context));
		}

		[Fact]
		public void ExtPropertyBatchTakesAParameterValueForTheEmployeesOfItsDivisionOnly()
		{
			Context context = Host.Open("admin");
			Program.InsertEmployees(context);
			Program.DefineTableRules(context);
			context.ExecuteNonQuery("insert into ExtTable(table_name,phy_table_name,key_field) values('学历','EmpDegree','edu_degree_level')");
			ExtPropBatchModi modi = new ExtPropBatchModi(new ExtTable("学历", context), "标准" + Guid.NewGuid(), context);
			modi.SetEtype(new EtypeSelection("1"));
			modi.SupplementMode = false;
			modi.SetCommonItem("学历等级", "2");
			modi.SetParameter(Salary.Rule.Parameter.ParameterDataAccess.List(context)[0].ID, "etype_id=1", "post_level", "", "", "", "");
			modi.SetParameterItem("etype_id=1", "学历津贴", "无此值");
			modi.SetParameterItem("etype_id=1", "学历津贴", "基本工资");
			Assert.Single(modi.GetParameterItems("etype_id=1"));
			Assert.True(modi.Execute(Host.Runtime(context, 2), context));
			// Level-2 pay now comes from the parameter, 5000 for employee 1 and 4000 for employee
			// 2, replacing the fixed amounts from before.
			Assert.Equal("1:3:300,1:4:500,1:2:5000,2:2:4000", Rows(context));

			// A value that the parameter does not have leaves the column as it is.
			modi.SetCommonItem("学历等级", "3");
			modi.SetParameterItem("etype_id=1", "学历津贴", "无此值");
			Assert.True(modi.Execute(Host.Runtime(context, 2), context));
			// Employee 1 already had a level-3 row and keeps 300. Employee 2 gets a new level-3
			// row whose pay stays null, so nothing is printed after its last colon.
			Assert.Equal("1:3:300,1:4:500,1:2:5000,2:2:4000,2:3:", Rows(context));
		}

		/// <summary>
		/// Gives EmpDegree as emp_id:level:pay for each row, in emp_id then sort_index order. A
		/// null prints as an empty string because DBNull.ToString returns one.
		/// </summary>
		static string Rows(Context context)
		{
			System.Data.DataSet ds = new System.Data.DataSet();
			context.db.Fill(context.GetCommand("select emp_id,edu_degree_level,edu_degree_pay from EmpDegree order by emp_id,sort_index"), ds);
			string[] rows = new string[ds.Tables[0].Rows.Count];
			for (int i = 0; i < rows.Length; i++)
				rows[i] = string.Join(":", ds.Tables[0].Rows[i].ItemArray);
			return string.Join(",", rows);
		}

		/// <summary>
		/// Grants scope 1 write rights on every field in FieldDictionary except post_pay, which it
		/// may only read.
		/// </summary>
		static Context FormContext()
		{
			Context context = Host.Open("admin");
			Program.InsertEmployees(context);
			context.ExecuteNonQuery("insert into FieldPurview(scope_id,field_name,purview) select 1,field_name,'w' from FieldDictionary where field_name<>'post_pay'");
			context.ExecuteNonQuery("insert into FieldPurview(scope_id,field_name,purview) values(1,'post_pay','r')");
			return context;
		}

		[Fact]
		public void CreateFormAddsAnEmployeeToBothTablesAndRefusesOneWithoutName()
		{
			Context context = FormContext();
			Form form = Program.NewForm("新进人员", "emp_id*:人员编号", "emp_name:姓名", "dept_id:单位", "sec_id:部门", "etype_id:人员类型", "post_level:岗位级别");
			context.BeginTransaction();
			form.SaveAsNew(context);
			context.Commit();
			Form loaded = FormDataAccess.SearchByInstanceID(form.InstanceId, context);
			FormDataAccess.LoadDetail(loaded, context);
			FormCreateExecutor creator = loaded.BuildCreateExecutor(Host.Runtime(context, 2), new Salary.Common.Time.TimeScope(new DateTime(2026, 3, 1), context), context);
			System.Data.DataSet ds = creator.PrepareData();
			System.Data.DataRow row = ds.Tables[0].Rows[0];
			row["emp_name"] = "赵六";
			row["dept_id"] = 20;
			row["sec_id"] = 200;
			row["post_level"] = 2;
			XmlElement log = new XmlDocument().CreateElement("Log");
			// Accepting fills the new row's emp_id, 4 here, and writes the person to EmployeeFix
			// and post_level to EmployeeUnFix with bgn_date on the scope's first day.
			Assert.True(creator.AcceptData(ds, log));
			Assert.Equal(4, row["emp_id"]);
			Assert.Equal("赵六", context.ExecuteScalar("select emp_name from EmployeeFix where emp_id=4 and dept_id=20 and sec_id=200"));
			// bgn_date is matched as a prefix, so any time part after the date still matches.
			Assert.Equal(2, context.ExecuteScalar("select post_level from EmployeeUnFix where emp_id=4 and bgn_date like '2026-03-01%'"));
			Assert.Equal("1", ((XmlElement)log.FirstChild).GetAttribute("Affected"));

			// A newly prepared row has no name, so AcceptData refuses it, reports the one message
			// and leaves no transaction open.
			ds = creator.PrepareData();
			Assert.False(creator.AcceptData(ds, log));
			Assert.Equal(new[] { "增加人员必须添加姓名" }, creator.ErrorMessages);
			Assert.Null(context.Transaction);
		}

		[Fact]
		public void NormalFormWritesOnlyTheFieldsThatTheScopeMayWriteAndOneTargetOnly()
		{
			Context context = FormContext();
			Form form = Program.NewForm("岗位调整", "emp_id*:人员编号", "emp_name!:姓名", "post_level:岗位级别", "post_pay:岗位工资");
			form[1].ItemLength = 8;
			context.BeginTransaction();
			form.SaveAsNew(context);
			string error;
			form.SaveAlias(new[] { "调资" }, context, out error);
			context.Commit();
			Assert.Equal(new[] { "调资" }, FormDataAccess.AliasList(context));
			Assert.True(context.Reader.IsClosed);
			Form loaded = FormDataAccess.SearchByInstanceID(form.InstanceId, context);
			FormDataAccess.LoadDetail(loaded, context);
			// SaveAsOld rewrites the loaded form in place, and reloading shows that ItemLength 8
			// survived.
			Assert.True(loaded.SaveAsOld(context));
			FormDataAccess.LoadDetail(loaded, context);
			Assert.Equal(8, loaded[1].ItemLength);
			Form copy = (Form)loaded.CloneAsNew(context);
			// CloneAsNew leaves the source's InstanceId alone, and the saved copy shares the form
			// ID, so SearchByID finds two forms.
			Assert.Equal(form.InstanceId, loaded.InstanceId);
			copy.SaveAsNew(context);
			Assert.Equal(2, FormDataAccess.SearchByID(form.ID, context).Length);
			copy.Delete(context);
			FormNormalExecutor editor = loaded.BuildNormalExecutor(Host.Runtime(context, 2), new Salary.Common.Time.TimeScope(new DateTime(2026, 3, 1), context), context);
			System.Data.DataSet ds = editor.PrepareData();
			// PrepareData gives one row per employee, three here.
			Assert.Equal(3, ds.Tables[0].Rows.Count);
			foreach (System.Data.DataRow row in ds.Tables[0].Rows)
			{
				row["post_level"] = 3;
				row["post_pay"] = 100;
				row["emp_name"] = "改名";
			}
			// Only post_level is stored. post_pay is read-only for scope 1 and stays null, and
			// emp_name is not written either, so no row is named 改名.
			Assert.True(editor.AcceptData(ds, new XmlDocument().CreateElement("Log")));
			Assert.Equal(new object[] { 3, 3, 3 }, RuleExecutionTests.Column(context, "post_level"));
			Assert.Equal(new object[] { DBNull.Value, DBNull.Value, DBNull.Value }, RuleExecutionTests.Column(context, "post_pay"));
			Assert.Equal(0L, Convert.ToInt64(context.ExecuteScalar("select count(*) from EmployeeFix where emp_name='改名'")));

			FormNormalExecutor mixed = Program.NewForm("混合", "emp_id*:人员编号", "post_level:岗位级别", "dept_name:单位名称").BuildNormalExecutor(Host.Runtime(context, 2), new Salary.Common.Time.TimeScope(context), context);
			// A form that mixes post_level with dept_name is not runable, and PrepareData then
			// gives null.
			Assert.False(mixed.Runable);
			Assert.Null(mixed.PrepareData());

			context.BeginTransaction();
			loaded.Delete(context);
			context.Commit();
			Assert.Null(FormDataAccess.SearchByInstanceID(form.InstanceId, context));
		}

		[Fact]
		public void CreateImportTurnsNamesIntoIDsAndRefusesPeopleAlreadyThere()
		{
			Context context = FormContext();
			Import import = Program.NewImport("新进人员导入", "姓名:emp_name*", "单位:dept_id", "部门:sec_id", "类型:etype_id", "岗位:post_level");
			ImportDataAccess.Insert(import, context);
			Import loaded = ImportDataAccess.SearchByID(import.ID, context);
			// The star on emp_name in the item list comes back as (k) in ToString.
			Assert.Equal("姓名=emp_name(k)|单位=dept_id|部门=sec_id|类型=etype_id|岗位=post_level", loaded.Items.ToString());
			Fetch.Common.Matrix sheet = Program.Sheet(new[] { "姓名", "单位", "部门", "类型", "岗位" }, new object[] { "孙七", "财务部", "核算科", "合同工", 2 });
			Salary.Common.Time.TimeScope march = new Salary.Common.Time.TimeScope(new DateTime(2026, 3, 1), context);
			ImportCreateExecutor creator = new ImportCreateExecutor(loaded, Host.Runtime(context, 2), march, sheet, new XmlDocument().CreateElement("Log"), context);
			Assert.True(creator.Execute());
			// The names in the sheet are turned into IDs: unit 20, department 200 and type 2.
			Assert.Equal(1L, Convert.ToInt64(context.ExecuteScalar("select count(*) from EmployeeFix where emp_name='孙七' and dept_id=20 and sec_id=200 and etype_id=2")));
			Assert.Equal(2, context.ExecuteScalar("select post_level from EmployeeUnFix u, EmployeeFix f where u.emp_id=f.emp_id and emp_name='孙七'"));

			creator = new ImportCreateExecutor(ImportDataAccess.SearchByID(import.ID, context), Host.Runtime(context, 2), march,
				Program.Sheet(new[] { "姓名", "单位", "部门", "类型", "岗位" }, new object[] { "孙七", "财务部", "核算科", "合同工", 2 }, new object[] { "周八", "无此单位", "核算科", "临时工", 1 }, new object[] { "吴九", null, "核算科", "合同工", 1 }), new XmlDocument().CreateElement("Log"), context);
			Assert.False(creator.Execute());
			// Errors come grouped by column in sheet order and then by row, and row 2 is the
			// second data row. Row 3 has no unit at all, and the department is refused on rows 2
			// and 3, neither of which has a valid unit.
			Assert.Equal(new[] { "第2行列单位值:无此单位不合法", "第3行缺少列单位", "第2行列部门值:核算科不合法", "第3行列部门值:核算科不合法", "第2行列人员类型值:临时工不合法" }, creator.ErrorMessages);
			Assert.Null(context.Transaction);

			ImportDataAccess.Delete(loaded, context);
			Assert.Empty(ImportDataAccess.List(context));
		}

		[Fact]
		public void NormalImportChecksEveryRowBeforeItWritesAny()
		{
			Context context = FormContext();
			Import import = Program.NewImport("基本工资导入", "姓名:emp_name*", "基本工资:base_pay");
			ImportDataAccess.Insert(import, context);
			Salary.Common.Time.TimeScope march = new Salary.Common.Time.TimeScope(new DateTime(2026, 3, 1), context);
			ImportNormalExecutor importer = new ImportNormalExecutor(ImportDataAccess.SearchByID(import.ID, context), Host.Runtime(context, 2), march,
				Program.Sheet(new[] { "姓名", "基本工资" }, new object[] { "张三", 5300 }, new object[] { "无名氏", 1 }), new XmlDocument().CreateElement("Log"), context);
			Assert.False(importer.Execute());
			// The first row names a real employee, yet base_pay stays null for all three
			// employees, because the check of row 2 fails first.
			Assert.Equal(new[] { "第2行无法找到相应数据" }, importer.ErrorMessages);
			Assert.Equal(new object[] { DBNull.Value, DBNull.Value, DBNull.Value }, RuleExecutionTests.Column(context, "base_pay"));

			// Renaming employee 2 to 张三 makes two employees share that name, so row 2 matches more
			// than one employee.
			context.ExecuteNonQuery("update EmployeeFix set emp_name='张三' where emp_id=2");
			importer = new ImportNormalExecutor(ImportDataAccess.SearchByID(import.ID, context), Host.Runtime(context, 2), march,
				Program.Sheet(new[] { "姓名", "基本工资" }, new object[] { "王五", 5300 }, new object[] { "张三", 1 }), new XmlDocument().CreateElement("Log"), context);
			Assert.False(importer.Execute());
			Assert.Equal(new[] { "第2行对应多条数据" }, importer.ErrorMessages);

			importer = new ImportNormalExecutor(ImportDataAccess.SearchByID(import.ID, context), Host.Runtime(context, 2), march,
				Program.Sheet(new[] { "姓名", "基本工资" }, new object[] { "王五", 5300 }), new XmlDocument().CreateElement("Log"), context);
			Assert.True(importer.Execute());
			// Only 王五's row, the third employee, now has 5300.
			Assert.Equal(new object[] { DBNull.Value, DBNull.Value, 5300m }, RuleExecutionTests.Column(context, "base_pay"));

			// A row that fails as it is written takes the rows before it back.
			context.ExecuteNonQuery("create trigger no_base_pay_1 before update on EmployeeUnFix when new.base_pay=1 begin select raise(abort,'base_pay 1'); end");
			importer = new ImportNormalExecutor(ImportDataAccess.SearchByID(import.ID, context), Host.Runtime(context, 2), march,
				Program.Sheet(new[] { "姓名", "基本工资" }, new object[] { "王五", 5400 }, new object[] { "王五", 1 }), new XmlDocument().CreateElement("Log"), context);
			Assert.False(importer.Execute());
			Assert.Equal(new object[] { DBNull.Value, DBNull.Value, 5300m }, RuleExecutionTests.Column(context, "base_pay"));
		}
	}
}
