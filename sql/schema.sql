-- Tables that the salary system's SQL reads and writes. Plain SQL for SQL Server and the stand-in.

create table [Rule] (
	rule_id varchar(36) not null primary key,
	rule_name varchar(100),
	rule_desc varchar(500),
	rule_type int,
	rule_agent varchar(36),
	rule_modi_date datetime,
	rule_run_mode int,
	rule_run_year int,
	rule_run_month varchar(50),
	rule_purview_type int
);

create table RuleEtype (
	rule_id varchar(36) not null,
	etype_selection varchar(500)
);

create table RulePurview (
	rule_id varchar(36) not null,
	scope_id int not null,
	execute_purview int
);

create table Keyword (
	key_id int not null primary key,
	[key] varchar(100),
	key_desc varchar(500)
);

create table RuleKeyword (
	rule_id varchar(36) not null,
	key_id int not null
);

create table [File] (
	file_id varchar(36) not null primary key,
	file_name varchar(200),
	file_num varchar(50),
	file_department varchar(100),
	file_accepter varchar(100),
	file_date datetime,
	keyword varchar(200),
	file_dir varchar(500)
);

create table Formula (
	formula_id varchar(36) not null primary key,
	rule_id varchar(36) not null,
	formula_name varchar(100),
	condition varchar(2000),
	target_field varchar(100),
	bgn_date datetime,
	end_date datetime,
	implement_date datetime,
	disable_date datetime
);

create table FormulaItem (
	formula_id varchar(36) not null,
	formula_sort int not null,
	formula_expression varchar(2000),
	named_expression int,
	formula_condition varchar(2000),
	named_condition int,
	formula_item_description varchar(200)
);

create table LineRule (
	line_id varchar(36) not null primary key,
	rule_id varchar(36) not null,
	line_name varchar(100),
	condition varchar(2000),
	bgn_date datetime,
	end_date datetime,
	implement_date datetime,
	disable_date datetime
);

create table LineItem (
	line_id varchar(36) not null,
	line_sort int not null,
	line_rule_id varchar(36) not null
);

create table CodeRule (
	code_id varchar(36) not null primary key,
	rule_id varchar(36) not null,
	code_desc varchar(200),
	condition varchar(2000),
	code_class varchar(200),
	code_dll varchar(200),
	bgn_date datetime,
	end_date datetime,
	implement_date datetime,
	disable_date datetime,
	code_parameters varchar(2000)
);

create table CodeField (
	code_id varchar(36) not null,
	field_name varchar(100) not null,
	read_write char(1) not null
);

create table CodeRefRule (
	code_id varchar(36) not null,
	rule_id varchar(36) not null
);

create table QueryRule (
	query_rule_id varchar(36) not null primary key,
	rule_id varchar(36) not null,
	query_id int,
	query_rule_name varchar(100),
	condition varchar(2000),
	query_datatype varchar(100),
	query_key varchar(100),
	query_fields varchar(2000),
	bgn_date datetime,
	end_date datetime,
	implement_date datetime,
	disable_date datetime
);

create table QueryItem (
	query_id int not null,
	query_sql varchar(4000)
);

create table FieldDictionary (
	field_name varchar(100) not null,
	table_name varchar(100) not null,
	field_type char(1),
	field_desc varchar(100),
	enum_id int,
	enum_field varchar(100)
);

create table ExtTable (
	table_name varchar(100) not null primary key,
	phy_table_name varchar(100) not null,
	key_field varchar(100) not null
);

create table ExtPropertyRule (
	ext_id varchar(36) not null primary key,
	rule_id varchar(36) not null,
	ext_name varchar(100),
	condition varchar(2000),
	ext_table varchar(100),
	access_mode int,
	access_filter varchar(2000),
	bgn_date datetime,
	end_date datetime,
	implement_date datetime,
	disable_date datetime
);

create table ExtPropertyRuleSetItem (
	ext_id varchar(36) not null,
	ext_datafield varchar(100),
	ext_expression varchar(2000),
	item_index int
);

create table ParamDiv (
	param_div_id int not null primary key,
	param_div_name varchar(100),
	param_div_type char(1),
	param_div_expression varchar(2000),
	param_div_input_param_datatype char(1)
);

create table ParamDivScale (
	param_div_id int not null,
	scale_sort int not null,
	scale_C varchar(100),
	scale_N int,
	scale_disp varchar(100),
	param_expression_value1 int,
	param_expression_value2 int
);

create table Parameter (
	param_id int not null primary key,
	param_name varchar(100),
	param_dim1 int,
	param_dim2 int,
	param_dim3 int,
	param_dim4 int,
	param_value varchar(2000),
	param_category varchar(100)
);

create table ParameterInstance (
	instance_id int not null primary key,
	parameter_id int not null,
	instance_name varchar(100),
	instance_memo varchar(500),
	instance_table varchar(100),
	bgn_date datetime,
	end_date datetime,
	implement_date datetime,
	disable_date datetime
);

create table ParamRule (
	paramrule_id varchar(36) not null primary key,
	param_id int,
	call_type int,
	rule_id varchar(36) not null,
	condition varchar(2000),
	param_div_count int,
	param_div1 varchar(2000),
	param_div2 varchar(2000),
	param_div3 varchar(2000),
	param_div4 varchar(2000),
	param_val_count int,
	param_val varchar(2000),
	bgn_date datetime,
	end_date datetime,
	implement_date datetime,
	disable_date datetime
);

create table ComplexRule (
	complex_id varchar(36) not null primary key,
	complex_name varchar(100),
	call_type int,
	rule_id varchar(36) not null,
	condition varchar(2000),
	where_clause varchar(2000),
	bgn_date datetime,
	end_date datetime,
	implement_date datetime,
	disable_date datetime
);

create table ComplexRuleParameterTable (
	complex_id varchar(36) not null,
	item_index int not null,
	param_id int,
	param_alias varchar(100),
	relation_condition varchar(2000)
);

create table ComplexRuleSetItem (
	complex_id varchar(36) not null,
	set_target varchar(100),
	set_expression varchar(2000),
	item_index int
);

-- The data that the rules compute: employees, departments and sections. The Fix tables hold one
-- row per object, EmployeeUnFix, DepartmentUnFix and Section hold dated versions.
create table EmployeeFix (
	emp_id int not null primary key,
	emp_name varchar(50),
	etype_id int,
	dept_id int,
	sec_id int
);

create table EmployeeUnFix (
	emp_id int not null,
	bgn_date datetime,
	end_date datetime,
	implement_date datetime,
	disable_date datetime,
	post_level int,
	post_pay decimal(18,2),
	base_pay decimal(18,2),
	degree_level int,
	degree_pay decimal(18,2),
	gross_pay decimal(18,2),
	tax decimal(18,2)
);

create table DepartmentFix (
	dept_id int not null primary key,
	dept_name varchar(100),
	super_department int
);

create table DepartmentUnFix (
	dept_id int not null,
	bgn_date datetime,
	end_date datetime,
	implement_date datetime,
	disable_date datetime,
	dept_bonus decimal(18,2)
);

create table Section (
	sec_id int not null,
	sec_name varchar(100),
	dept_id int,
	super_section int,
	bgn_date datetime,
	end_date datetime,
	implement_date datetime,
	disable_date datetime
);

insert into FieldDictionary(field_name,table_name,field_type,field_desc) values
	('emp_id','EmployeeFix','I','人员编号'),('emp_name','EmployeeFix','S','姓名'),('etype_id','EmployeeFix','I','人员类型'),
	('dept_id','EmployeeFix','I','单位'),('sec_id','EmployeeFix','I','部门'),
	('post_level','EmployeeUnFix','I','岗位级别'),('post_pay','EmployeeUnFix','D','岗位工资'),('base_pay','EmployeeUnFix','D','基本工资'),
	('degree_level','EmployeeUnFix','I','学历级别'),('degree_pay','EmployeeUnFix','D','学历工资'),('gross_pay','EmployeeUnFix','D','应发工资'),
	('tax','EmployeeUnFix','D','个人所得税'),
	('dept_name','DepartmentFix','S','单位名称'),('super_department','DepartmentFix','I','上级单位'),('dept_bonus','DepartmentUnFix','D','单位奖金'),
	('sec_name','Section','S','部门名称'),('super_section','Section','I','上级部门');

create table FieldPurview (
	scope_id int not null,
	field_name varchar(100) not null,
	purview char(1)
);

create table Batch (
	id varchar(36) not null primary key,
	name varchar(100),
	batch_where varchar(2000)
);

create table BatchItems (
	batch_id varchar(36) not null,
	batch_items_fld varchar(100),
	batch_items_expression varchar(2000),
	batch_items_sort int
);

create table BatchEtype (
	batch_id varchar(36) not null,
	etype_selection varchar(500)
);

create table Form (
	form_id varchar(36) not null primary key,
	form_name varchar(100),
	form_desc varchar(500),
	form_target int
);

create table FormInstance (
	form_instance_id varchar(36) not null primary key,
	form_id varchar(36) not null,
	bgn_date datetime,
	end_date datetime,
	implement_date datetime,
	disable_date datetime
);

create table FormItem (
	item_form_id varchar(36) not null,
	item_name varchar(100),
	item_format varchar(100),
	item_length int,
	item_readonly int,
	item_expression varchar(2000),
	item_title varchar(100),
	item_iskey int,
	item_inorder int
);

create table FormEtypeDetail (
	form_id varchar(36) not null,
	etype_id int not null
);

create table FormAlias (
	form_id varchar(36) not null,
	form_alias varchar(100)
);

create table FormEtype (
	form_id varchar(36) not null,
	etype_selection varchar(500)
);

create table Etype (
	etype_id int not null primary key,
	etype_name varchar(100)
);

insert into Etype(etype_id,etype_name) values(1,'正式员工'),(2,'合同工');

create table EnumItem (
	enum_id int not null,
	proxy_key varchar(100) not null default '',
	item_id int not null,
	item_name varchar(100)
);

create table Import (
	import_id varchar(36) not null primary key,
	import_name varchar(100),
	import_target int,
	import_items varchar(2000),
	import_owner varchar(100),
	allow_multi int,
	import_desc varchar(500)
);

create table ImportEtype (
	import_id varchar(36) not null,
	etype_selection varchar(500)
);
