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
	query_id int not null
);

create table FieldDictionary (
	field_name varchar(100) not null,
	table_name varchar(100) not null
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
