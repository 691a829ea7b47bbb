-- VALVINOR.BAL 使用的系统表
create table Sys_ActionConfig ([TableName] varchar(100) not null primary key, [WriteLog] boolean not null default 0, [Memo] varchar(200) null);
create table Sys_ActionLog ([ID] int auto_increment primary key, [TableName] varchar(100), [KeyValue] varchar(100), [Act] int, [TerNO] varchar(20), [DateTime] datetime);
create table Sys_BRConfig ([ID] char(36) not null primary key, [Key] varchar(100) not null, [Value] varchar(4000) null);
create table BRConfig ([key] varchar(100) not null primary key, [value] varchar(4000) null);
create table BRConfig1 ([key] varchar(100) not null primary key, [value] varchar(4000) null);
create table Sys_Log ([TableName] varchar(100), [ID] varchar(100), [Key] varchar(100), [UserName] varchar(50), [Date] datetime, [Action] varchar(20), [Content] varchar(4000));
create table Sys_Module ([ID] int auto_increment primary key, [NO] varchar(50), [Name] varchar(100), [IsLeaf] boolean not null default 1);
create table Sys_ScopeSource ([ID] int auto_increment primary key, [Name] varchar(100), [TableName] varchar(100), [KeyField] varchar(100), [DisplayField] varchar(100));
create table Sys_NoConfig ([Name] varchar(100) not null primary key, [Caption] varchar(100), [Value] varchar(4000), [AbleValue] varchar(4000));
